/*
 * Drives the view models against the device that StandInDevice serves on this machine, over SSH on
 * port 2222, Telnet on 2323 and HTTP on 8080. Each test builds a Session whose Errors collects the
 * messages shown, adds the device, and acts through the view models. It waits with Session.Until
 * for the asynchronous updates and then reads the device back with raw commands. Disposing the
 * device partway through makes it unreachable.
 */
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using RcmxGui.Models;
using RcmxGui.ViewModels;
using Xunit;

namespace RcmxGui.Tests
{
    /// <summary>
    /// The jobs that talk to a device over the LAN, here the stand-in of stubs/device
    /// </summary>
    public class LanDeviceTests
    {
        [AvaloniaTheory]
        [InlineData("SSH", "2222")]
        [InlineData("Telnet", "2323")]
        [InlineData("HTTP", "8080")]
        public async Task AddingTheDeviceOverEachProtocolListsItWithItsModules(string protocol, string port)
        {
            using StandInDevice device = new StandInDevice();
            Session session = new Session();
            // The label is taken from PropertyChanged because the summary updates it
            // asynchronously, after the add has returned.
            string shownLabel = null;
            session.Main.MyInstrumentSummaryViewModel.PropertyChanged += (sender, e) =>
                shownLabel = e.PropertyName == "Label" ? session.Main.MyInstrumentSummaryViewModel.Label : shownLabel;

            await session.AddLanDevice(protocol, port, StandInDevice.Password);

            await Session.Until(() => shownLabel == "Bench controller");
            Assert.Empty(session.Errors);
            InstrumentService instrument = session.Main.ActiveService;
            // The session's first instrument plus the one just added.
            Assert.Equal(2, session.Main.Instruments.Count);
            Assert.Equal(("RC-4M", "11408230001", "B7", "Ethernet"),
                (instrument.ModelName, instrument.SerialNumber, instrument.Firmware, instrument.Connection));
            // Module order, types and aliases follow the device's units reply, at addresses 1 to
            // 4.
            Assert.Equal(new[] { "Antenna select", "Bypass", "Filter bank", "Transfer" }, instrument.ModuleList.Select(m => m.Alias));
            Assert.Equal(new[] { ModuleType.SP4T, ModuleType.SPDT, ModuleType.SP6T, ModuleType.MTS }, instrument.ModuleList.Select(m => m.Type));
            // Module 2 (SPDT) shows Port 1 and module 3 (SP6T) shows Disconnected, the states read
            // at connect.
            Assert.Equal("Port 1", session.Main.MySwitchControlViewModel.Module2_SelectedPathAlias);
            Assert.Equal("Disconnected", session.Main.MySwitchControlViewModel.Module3_SelectedPathAlias);
            Assert.Equal(protocol.ToUpper(), session.Main.MyInstrumentSummaryViewModel.Protocol);
            Assert.True(session.Main.MyInstrumentSummaryViewModel.ProtocolVisible);

            // Switching to the first instrument hides the protocol, and switching back shows it
            // again.
            session.Main.ActiveService = session.Main.Instruments[0];
            Assert.False(session.Main.MyInstrumentSummaryViewModel.ProtocolVisible);
            session.Main.ActiveService = instrument;
            Assert.True(session.Main.MyInstrumentSummaryViewModel.ProtocolVisible);
        }

        [AvaloniaTheory]
        [InlineData("SSH", "2222")]
        [InlineData("Telnet", "2323")]
        [InlineData("HTTP", "8080")]
        public async Task AWrongPasswordShowsAnErrorAndAddsNothing(string protocol, string port)
        {
            using StandInDevice device = new StandInDevice();
            Session session = new Session();

            // Each protocol refuses at its own point of the connect, but every one must give a
            // single error and leave only the first instrument listed.
            await session.AddLanDevice(protocol, port, "wrong");

            Assert.StartsWith("An unexpected error occurred: ", Assert.Single(session.Errors));
            Assert.Single(session.Main.Instruments);
        }

        [AvaloniaFact]
        public async Task SearchListsTheDeviceAndPickingItFillsTheAddress()
        {
            using StandInDevice device = new StandInDevice();
            AddInstrumentViewModel add = new AddInstrumentViewModel();
            SearchInstrumentsViewModel search = null;
            // The handler answers the search dialog itself: it waits for the one answer, selects
            // it and returns the view model, from which the address is taken.
            add.SearchDialog.RegisterHandler(async context =>
            {
                search = new SearchInstrumentsViewModel();
                await Session.Until(() => search.Devices.Count == 1);
                search.SelectedInstrument = search.Devices[0];
                context.SetOutput(search);
            });

            add.SearchInstrumentsCommand.Execute(null);

            await Session.Until(() => add.IpAddress == "127.0.0.1");
            // The selection text carries every discovered field, the serial number and Telnet port
            // included.
            Assert.Contains("SerialNumber: 11408230001", search.SelectedItemString);
            Assert.Contains("TelnetPort: 2323", search.SelectedItemString);
        }

        [AvaloniaFact]
        public async Task SwitchingNamingAndReadingBackOnTheDevice()
        {
            using StandInDevice device = new StandInDevice();
            Session session = new Session();
            await session.AddLanDevice("Telnet", "2323", StandInDevice.Password);
            InstrumentService instrument = session.Main.ActiveService;
            SwitchControlViewModel switchControl = session.Main.MySwitchControlViewModel;
            string shownAlias = null;
            switchControl.PropertyChanged += (sender, e) =>
                shownAlias = e.PropertyName == "Module4_Alias" ? switchControl.Module4_Alias : shownAlias;

            // Setting the path alias sends the state command; the wait checks the module's current
            // path.
            switchControl.Module1_SelectedPathAlias = "Port 3";
            await Session.Until(() => instrument.ModuleList[0].CurrentPath.State == State.Port_3);
            switchControl.Module4_Alias = "Crossover";
            session.Main.MyInstrumentSummaryViewModel.Label = "Rack A";
            await Session.Until(() => instrument.Label == "Rack A" && shownAlias == "Crossover");
            // Raw queries read the device back; "SP4T:1:STATE?" returns "3" after the switch to
            // Port 3.
            Assert.Equal("3", await instrument.WriteToDevice("SP4T:1:STATE?"));
            Assert.Equal("Crossover", await instrument.WriteToDevice(":UNIT:4:LABEL?"));
            Assert.Equal("Rack A", await instrument.WriteToDevice(":LABEL?"));

            // Another client switches the device; the Switch Control tab reads it back when shown.
            await instrument.WriteToDevice("SP6T:3:STATE:5");
            // Moving to tab 1 and back to tab 0 shows Switch Control again, which picks up the
            // changed SP6T state.
            session.Main.SelectedTabIndex = 1;
            session.Main.SelectedTabIndex = 0;
            await Session.Until(() => switchControl.Module3_SelectedPathAlias == "Port 5");
            Assert.Empty(session.Errors);
        }

        [AvaloniaFact]
        public async Task ModuleDetailsShowEachPortsCountAndSaveEditedLabels()
        {
            using StandInDevice device = new StandInDevice();
            Session session = new Session();
            await session.AddLanDevice("HTTP", "8080", StandInDevice.Password);
            InstrumentService instrument = session.Main.ActiveService;
            // Switching to Port 2, Port 3, then Port 2 adds two cycles to port 2 and one to port
            // 3, giving counts 0, 2, 1, 0 for ports 1 to 4 of the SP4T.
            foreach (string path in new[] { "Port 2", "Port 3", "Port 2" })
            {
                session.Main.MySwitchControlViewModel.Module1_SelectedPathAlias = path;
                await Session.Until(() => instrument.ModuleList[0].CurrentPath.Alias == path);
            }
            ModuleDetailsViewModel details = null;
            session.Main.ModuleDetailsDialog.RegisterHandler(context =>
            {
                details = new ModuleDetailsViewModel(context.Input);
                // Label1 is the second port, whose path is Paths[2] because Paths[0] is
                // Disconnected.
                details.Label1 = "Mixer";
                context.SetOutput(details);
            });

            session.Main.MySwitchControlViewModel.Switch1ShowCycles.Execute(null);

            await Session.Until(() => details != null && instrument.ModuleList[0].Paths[2].Alias == "Mixer");
            Assert.Equal(new[] { "0", "2", "1", "0" }, new[] { details.Cycles0, details.Cycles1, details.Cycles2, details.Cycles3 });
            // The SP4T has four ports, so the index and cycle fields numbered 3 show and those
            // numbered 4 stay hidden.
            Assert.True(details.CyclesLabelVisible && details.CyclesVisible3 && details.IndexVisible3);
            Assert.False(details.CyclesVisible4 || details.IndexVisible4);
            // One port-label write per port of the SP4T, four in all, although only one label was
            // edited.
            await Session.Until(() => instrument.CommandHistory.Count(line => line.Contains(":PLABEL:")) == 4);
            Assert.Equal("Mixer", await instrument.WriteToDevice(":UNIT:1:PORT:2:PLABEL?"));
            Assert.Empty(session.Errors);
        }

        [AvaloniaFact]
        public async Task ALostDeviceIsReportedAndNeitherLabelsNorRunsGoOn()
        {
            using StandInDevice device = new StandInDevice();
            Session session = new Session();
            await session.AddLanDevice("HTTP", "8080", StandInDevice.Password);
            InstrumentService instrument = session.Main.ActiveService;
            session.Main.ModuleDetailsDialog.RegisterHandler(context =>
            {
                ModuleDetailsViewModel details = new ModuleDetailsViewModel(context.Input) { Label0 = "Mixer" };
                // The device goes away before the dialog returns, so saving Label0 fails.
                device.Dispose();
                context.SetOutput(details);
            });

            session.Main.MySwitchControlViewModel.Switch1ShowCycles.Execute(null);

            await Session.Until(() => session.Errors.Count == 1);
            // Paths[1] keeps the alias "Port 1" because the label write failed.
            Assert.Equal("Port 1", instrument.ModuleList[0].Paths[1].Alias);

            AutomationViewModel automation = session.Main.MyAutomationViewModel;
            automation.AddStep.Execute(null);
            automation.RunSteps.Execute(null);

            // Running the step on the lost device gives a second error; afterwards Run is enabled
            // again and Stop is disabled.
            await Session.Until(() => session.Errors.Count == 2);
            Assert.All(session.Errors, error => Assert.Contains("Connection refused", error));
            Assert.True(automation.RunButtonEnabled && !automation.StopButtonEnabled);
        }

        [AvaloniaFact]
        public async Task ConfigurationTabReadsTheDeviceAndSavesTheStartupMode()
        {
            using StandInDevice device = new StandInDevice();
            Session session = new Session();
            await session.AddLanDevice("SSH", "2222", StandInDevice.Password);
            ConfigurationViewModel configuration = session.Main.MyConfigurationViewModel;

            // Tab 3 is Configuration, and showing it reads the network settings and the MAC
            // address.
            session.Main.SelectedTabIndex = 3;
            await Session.Until(() => configuration.MacAddress == "02:00:5E:10:00:01");
            // The static address is split into four octet fields.
            Assert.Equal(("127", "0", "0", "1"), (configuration.StaticModeIpAddress_1, configuration.StaticModeIpAddress_2,
                configuration.StaticModeIpAddress_3, configuration.StaticModeIpAddress_4));
            Assert.Equal(("2222", "8080", "2323", "admin"), (configuration.SshPort, configuration.HttpPort,
                configuration.TelnetPort, configuration.SshUsername));
            Assert.True(configuration.UseStaticMode && configuration.RequirePassword && configuration.SetToDefaultStates);

            configuration.SetToDefaultStates = false;
            configuration.SetToLastStates = true;
            // Saving with last-state startup sends the startup command, which the device then
            // reports as LAST.
            configuration.SaveStatesCommand.Execute(null);

            await Session.Until(() => session.Errors.Contains("Updated switch startup modes successfully"));
            Assert.Equal("LAST", await session.Main.ActiveService.WriteToDevice(":STARTUP?"));
        }

        [AvaloniaFact]
        public async Task NetworkSettingsAreWrittenBackButTheIgnoredServices()
        {
            using StandInDevice device = new StandInDevice();
            Session session = new Session();
            await session.AddLanDevice("Telnet", "2323", StandInDevice.Password);
            InstrumentService instrument = session.Main.ActiveService;
            await instrument.GetEthernetConfiguration();
            EthernetConfiguration config = instrument.EthernetConfig;
            config.DhcpHostname = "bench-2";
            config.HttpEnabled = false;
            config.SshPort = 2022;
            // IgnoreSshEnable keeps SshEnabled and SshPort out of the write, so SshPort reads back
            // as 2222 while the hostname and HttpEnabled change.
            config.IgnoreSshEnable = true;

            await instrument.SetEthernetConfiguration(config);
            await instrument.GetEthernetConfiguration();

            Assert.Equal(("bench-2", false, 2222), (instrument.EthernetConfig.DhcpHostname,
                instrument.EthernetConfig.HttpEnabled, instrument.EthernetConfig.SshPort));
        }

        [AvaloniaFact]
        public async Task NetworkAndFirmwareUpdatesAreRefusedOverTheLan()
        {
            using StandInDevice device = new StandInDevice();
            Session session = new Session();
            await session.AddLanDevice("HTTP", "8080", StandInDevice.Password);

            // Both updates need a USB connection, so each gives its own error, in this order.
            session.Main.MyConfigurationViewModel.UpdateEthernetCommand.Execute(null);
            session.Main.MyConfigurationViewModel.UpdateFirmwareCommand.Execute(null);

            Assert.Equal(new[] { "Device must be connected via USB to update ethernet configuration",
                "Device must be connected via USB to update firmware." }, session.Errors);
        }

        [AvaloniaFact]
        public async Task ProgrammingTabSendsACommandAndShowsTheReply()
        {
            using StandInDevice device = new StandInDevice();
            Session session = new Session();
            await session.AddLanDevice("SSH", "2222", StandInDevice.Password);
            ProgrammingViewModel programming = session.Main.MyProgrammingViewModel;
            // The pick lists come from the modules read at connect: state 0 of SP4T 1 and the
            // state query of MTS 4.
            Assert.Contains("SP4T:1:STATE:0", programming.SwitchCommands);
            Assert.Contains("MTS:4:STATE?", programming.SwitchQueries);

            programming.SystemQuery = ":SN?";
            programming.SendCommand.Execute(null);

            // The status line is written asynchronously; the pattern expects one leading token,
            // the command, the serial number reply and a newline.
            await Session.Until(() => programming.StatusLine?.Contains(":SN?") == true);
            Assert.Matches(@"^\S+\s+:SN\?\s+11408230001\n$", programming.StatusLine);
        }
    }
}
