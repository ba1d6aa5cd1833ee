using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using RcmxGui.Models;
using RcmxGui.ViewModels;
using RcmxGui.Views;
using Xunit;

namespace RcmxGui.Tests
{
    /// <summary>
    /// The jobs that the simulated instrument does without a device
    /// </summary>
    public class SimulatedInstrumentTests
    {
        [AvaloniaFact]
        public void StartShowsEveryTabWithTheSimulatedInstrumentActive()
        {
            MainViewModel main = new MainViewModel();
            MainWindow window = new MainWindow { DataContext = main };
            window.Show();

            // Assert.Single fails unless the new view model holds exactly one instrument, which
            // must be the simulated one and already active.
            InstrumentService simulated = Assert.Single(main.Instruments);
            Assert.True(simulated.Simulated);
            Assert.Same(simulated, main.ActiveService);
            // The six default aliases make row 6 the last visible switch row, so row 7 is expected
            // hidden.
            Assert.Equal(new[] { "Switch 1", "Switch 2", "Switch 3", "Switch 4", "Switch 5", "Switch 6" },
                simulated.ModuleList.Select(m => m.Alias));
            Assert.True(main.MySwitchControlViewModel.Row6_Visible);
            Assert.False(main.MySwitchControlViewModel.Row7_Visible);

            // A step is added before the tabs are visited so the Automation grid has a row to draw
            // when it is checked after the loop.
            main.MyAutomationViewModel.AddStep.Execute(null);
            TabControl tabs = window.GetVisualDescendants().OfType<TabControl>().Single();
            Assert.Equal(new[] { "Switch Control", "Programming", "Automation", "Configuration" },
                tabs.Items.Cast<TabItem>().Select(t => t.Header));
            for (int index = 0; index < 4; index++)
            {
                tabs.SelectedIndex = index;
                // A layout pass puts the newly selected tab's content into the visual tree before
                // its buttons are searched.
                window.UpdateLayout();
                Assert.NotEmpty(((Control)tabs.SelectedContent).GetVisualDescendants().OfType<Button>());
            }
            // Index 2 is Automation, where the step added earlier shows a dwell of "100".
            tabs.SelectedIndex = 2;
            window.UpdateLayout();
            // The step's row is drawn only when the DataGrid has its theme.
            Assert.Contains(window.GetVisualDescendants().OfType<DataGrid>().Single().GetVisualDescendants(),
                v => v is TextBox { Text: "100" });
        }

        [AvaloniaFact]
        public async Task SwitchingAndRenamingOnTheSwitchControlTab()
        {
            Session session = new Session();
            SwitchControlViewModel switchControl = session.Main.MySwitchControlViewModel;
            InstrumentService simulated = session.Main.ActiveService;

            // Setting the selected alias is what sends the switch command; the instrument changes
            // later, so the test polls instead of asserting at once.
            switchControl.Module3_SelectedPathAlias = "Port 2";
            switchControl.Module2_Alias = "Bypass";

            // ModuleList is zero-based, so Module3 on the view model is index 2 and Module2 is
            // index 1.
            await Session.Until(() => simulated.ModuleList[2].CurrentPath.State == State.Port_2);
            await Session.Until(() => simulated.ModuleList[1].Alias == "Bypass");
            // History lines end with the command and its reply, separated by tabs: port 2 on the
            // third module gives "SP4T:3:STATE:2" answered "1".
            Assert.Contains(simulated.CommandHistory, line => line.EndsWith("\tSP4T:3:STATE:2\t1"));
            Assert.Empty(session.Errors);
        }

        [AvaloniaFact]
        public async Task AutomationRunsItsStepsForTheCountedCycles()
        {
            Session session = new Session();
            AutomationViewModel automation = session.Main.MyAutomationViewModel;
            Module sp6t = session.Main.ActiveService.ModuleList[3];
            automation.AddStep.Execute(null);
            automation.AddStep.Execute(null);
            automation.AutomationSteps[1].SelectedModule = sp6t;
            // Only the second step is pointed at the fourth module, so after two cycles the module
            // must be left on this step's path.
            automation.AutomationSteps[1].SelectedPath = sp6t.Paths[5];
            automation.Continuous = false;
            automation.Cycled = true;
            automation.NumberOfCycles = "2";

            automation.RunSteps.Execute(null);

            // With Cycled set and NumberOfCycles "2", the run ends with "Complete" and a count of
            // 2 instead of running on.
            await Session.Until(() => automation.StatusBarText == "Complete");
            Assert.Equal("Cycle Count: 2", automation.CycleCountText);
            Assert.Equal(State.Port_5, sp6t.CurrentPath.State);
            Assert.True(automation.DeleteSingleStepEnabled);
            Assert.Empty(session.Errors);
        }

        [AvaloniaTheory]
        [InlineData(false, null, "1")]
        [InlineData(true, null, "-1")]
        [InlineData(false, "1", "-1")]
        public async Task AutomationReportsARunThatCannotGoOnAndReturnsToIdle(bool continuous, string cycles, string dwellSeconds)
        {
            Session session = new Session();
            AutomationViewModel automation = session.Main.MyAutomationViewModel;
            automation.AddStep.Execute(null);
            automation.AutomationSteps[0].Units = "s";
            automation.AutomationSteps[0].DwellTime = dwellSeconds;
            automation.Continuous = continuous;
            automation.Cycled = !continuous;
            automation.NumberOfCycles = cycles;

            automation.RunSteps.Execute(null);

            await Session.Until(() => session.Errors.Count == 1);
            Assert.Equal("Stopped", automation.StatusBarText);
            Assert.True(automation.RunButtonEnabled && automation.AddButtonEnabled && !automation.StopButtonEnabled);
        }

        [AvaloniaFact]
        public void AutomationRefusesADwellUnder100Milliseconds()
        {
            Session session = new Session();
            AutomationViewModel automation = session.Main.MyAutomationViewModel;
            automation.AddStep.Execute(null);
            // With the default units, "50" is below the 100 ms minimum, unlike the seconds-based
            // dwells above.
            automation.AutomationSteps[0].DwellTime = "50";

            automation.RunSteps.Execute(null);

            string invalid = "Step 1 dwell time is invalid. Must be integer value and greater than or equal to 100ms.";
            // The same message arrives twice, and the run never starts, so the status bar text
            // stays null.
            Assert.Equal(new[] { invalid, invalid }, session.Errors);
            Assert.True(automation.RunButtonEnabled);
            Assert.Null(automation.StatusBarText);
        }

        [AvaloniaFact]
        public async Task StartupStatesAreKeptOnTheSimulatedInstrument()
        {
            Session session = new Session();
            ConfigurationViewModel configuration = session.Main.MyConfigurationViewModel;
            configuration.SetToDefaultStates = false;
            configuration.SetToLastStates = true;

            configuration.SaveStatesCommand.Execute(null);
            // The default flag is flipped back without saving. Selecting tab 3, Configuration, is
            // expected to reload the saved choice from the instrument, restoring last-states.
            configuration.SetToDefaultStates = true;
            session.Main.SelectedTabIndex = 3;

            await Session.Until(() => configuration.SetToLastStates && !configuration.SetToDefaultStates);
            Assert.False(session.Main.ActiveService.StartupStatesDefault);
            Assert.Empty(session.Errors);
        }

        [AvaloniaFact]
        public async Task DataLogHoldsEachCommandAndReplyWhileLoggingIsOn()
        {
            string logFile = System.IO.Path.GetTempFileName();
            string secondLogFile = System.IO.Path.GetTempFileName();
            Session session = new Session();
            SwitchControlViewModel switchControl = session.Main.MySwitchControlViewModel;
            ConfigurationViewModel configuration = session.Main.MyConfigurationViewModel;
            // Logging to the first file is switched on before the first switch, so that command
            // and its reply must appear in it.
            configuration.SetLogging(true, logFile);
            switchControl.Module1_SelectedPathAlias = "Port 2";
            await Session.Until(() => session.Main.ActiveService.ModuleList[0].CurrentPath.State == State.Port_2);

            configuration.ErrorLogging = false;
            // With ErrorLogging cleared, the command turns logging off, so the following switch to
            // port 1 must leave no line in the file.
            configuration.ErrorLoggingCommand.Execute(null);
            switchControl.Module1_SelectedPathAlias = "Port 1";
            await Session.Until(() => session.Main.ActiveService.ModuleList[0].CurrentPath.State == State.Port_1);

            string log = File.ReadAllText(logFile);
            // A logged line ends with ": ", the command, a tab, the reply and "\n".
            Assert.Contains(": SPDT:1:STATE:2\t1\n", log);
            Assert.DoesNotContain("SPDT:1:STATE:1", log);

            configuration.SetLogging(true, secondLogFile);
            switchControl.Module1_SelectedPathAlias = "Port 2";
            await Session.Until(() => session.Main.ActiveService.ModuleList[0].CurrentPath.State == State.Port_2);
            configuration.ErrorLoggingCommand.Execute(null);

            Assert.Contains(": SPDT:1:STATE:2\t1\n", File.ReadAllText(secondLogFile));
            // Logging to the second file must leave the first file exactly as it was read before.
            Assert.Equal(log, File.ReadAllText(logFile));
            Assert.Empty(session.Errors);
        }

        [AvaloniaTheory]
        [InlineData(null, "80", "Data is missing: ")]
        [InlineData("127.0.0.x", "80", "Data format is incorrect: ")]
        [InlineData("127.0.0.1", "eighty", "Data format is incorrect: ")]
        public async Task AddingALanDeviceWithMissingOrMalformedDataAddsNothing(string ipAddress, string port, string error)
        {
            Session session = new Session();

            await session.AddLanDevice("HTTP", port, StandInDevice.Password, ipAddress);

            Assert.StartsWith(error, Assert.Single(session.Errors));
            Assert.Single(session.Main.Instruments);
        }

        [AvaloniaFact]
        public void TheFirmwareUpdaterIsCarriedByTheProgram()
        {
            using Stream updater = typeof(App).Assembly.GetManifestResourceStream("RcmxGui.Resources.UpgradeFirmware.exe");

            Assert.NotNull(updater);
        }
    }
}
