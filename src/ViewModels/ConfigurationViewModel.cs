/*
 * Backs a configuration page for the active instrument: it copies the device's ethernet settings
 * and switch startup mode into bound properties, and writes them back through commands. The main
 * view model drives it. A change of ActiveService replaces Instrument, and whenever tab index 3 is
 * or becomes selected, the configuration is read from the device and copied into the properties.
 * Static IP, gateway and subnet values are split into four per-octet boxes on load and joined with
 * dots on save. Ports of 0 or 65535 show as empty boxes, which turn into ignore flags on save. The
 * firmware command warns the user, waits for the main view model's dialog acknowledgement, resets
 * the bootloader, runs an updater extracted from embedded resources and reconnects over USB, while
 * every user-facing message, successes included, leaves through the Error event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Metrics;
using System.Diagnostics.Tracing;
using System.IO;
using Path = System.IO.Path;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using ReactiveUI;
using RcmxGui.Models;

namespace RcmxGui.ViewModels;
/// <summary>
/// Every property setter here raises PropertyChanged on each assignment, even for an unchanged
/// value, except Instrument, which compares references first.
/// </summary>
public class ConfigurationViewModel : ReactiveObject
{
    /// <summary>
    /// Kept so the firmware flow can poll the main view model's dialog flags and, on failure,
    /// remove the device from its Instruments list.
    /// </summary>
    private MainViewModel mainVm;
    /// <summary>
    /// Signature of the Error event: a single message string, used for failures and success notices
    /// alike.
    /// </summary>
    public delegate void EventHandler(string message);
    /// <summary>
    /// Signature of the Log event: whether logging is on, plus the chosen file path, which is empty
    /// when logging is switched off.
    /// </summary>
    public delegate void LoggingHandler(bool enable, string filePath);
    private const int IP_FIELDS = 3;

    /// <summary>
    /// Raised through RaiseError for every message this view model shows, including confirmations
    /// such as a successful ethernet write.
    /// </summary>
    public event EventHandler? Error;
    /// <summary>
    /// Raised only from SetLogging, which onEnableLogging calls once a file is chosen or logging is
    /// turned off.
    /// </summary>
    public event LoggingHandler? Log;

    public Interaction<string, string[]> SelectFilesInteraction => selectFilesInteraction;
    /// <summary>
    /// Each command wraps an async void handler, so executing it returns at once while the device
    /// work continues on the awaiting context.
    /// </summary>
    public ICommand SaveStatesCommand { get; }
    public ICommand UpdateEthernetCommand { get; }
    public ICommand UpdateFirmwareCommand { get; }
    public ICommand ErrorLoggingCommand { get; }

    public void RaiseError(string message)
        => Error?.Invoke(message);

    public void SetLogging(bool enable, string filePath)
        => Log?.Invoke(enable, filePath);

    /// <summary>
    /// Paired with SetToLastStates: updateUiBoundProperties always leaves exactly one of the two
    /// true, and only this flag is sent when saving.
    /// </summary>
    public bool SetToDefaultStates
    {
        get => setToDefaultStates;
        set
        {
            setToDefaultStates = value;
            this.RaisePropertyChanged();
        }
    }
    public bool ErrorLogging
    {
        get => errorLogging;
        set
        {
            errorLogging = value;
            this.RaisePropertyChanged();
        }
    }

    public bool SetToLastStates
    {
        get => setToLastStates;
        set
        {
            setToLastStates = value;
            this.RaisePropertyChanged();

        }
    }

    /// <summary>
    /// Loaded from Instrument.MacAddress but not copied into the configuration that
    /// OnSaveEthernetConfig writes.
    /// </summary>
    public string MacAddress
    {
        get => macAddress;
        set
        {
            macAddress = value;
            this.RaisePropertyChanged();
        }
    }

    public bool UseDhcpMode
    {
        get => useDhcpMode;
        set
        {
            useDhcpMode = value;
            this.RaisePropertyChanged();
        }
    }

    public string DhcpHostname
    {
        get => dhcpHostname;
        set
        {
            dhcpHostname = value;
            this.RaisePropertyChanged();
        }
    }

    public string DhcpModeIpAddress
    {
        get => dhcpModeIpAddress;
        set
        {
            dhcpModeIpAddress = value;
            this.RaisePropertyChanged();
        }
    }
    public string DhcpModeSubnetMask
    {
        get => dhcpModeSubnetMask;
        set
        {
            dhcpModeSubnetMask = value;
            this.RaisePropertyChanged();
        }
    }

    public string DhcpModeGateway
    {
        get => dhcpModeGateway;
        set
        {
            dhcpModeGateway = value;
            this.RaisePropertyChanged();
        }
    }

    public bool UseStaticMode
    {
        get => useStaticMode;
        set
        {
            useStaticMode = value;
            this.RaisePropertyChanged();
        }
    }

    public string StaticModeIpAddress_1
    {
        get => staticModeIpAddress_1;
        set
        {
            staticModeIpAddress_1 = value;
            this.RaisePropertyChanged();
        }
    }
    public string StaticModeIpAddress_2
    {
        get => staticModeIpAddress_2;
        set
        {
            staticModeIpAddress_2 = value;
            this.RaisePropertyChanged();
        }
    }
    public string StaticModeIpAddress_3
    {
        get => staticModeIpAddress_3;
        set
        {
            staticModeIpAddress_3 = value;
            this.RaisePropertyChanged();
        }
    }
    public string StaticModeIpAddress_4
    {
        get => staticModeIpAddress_4;
        set
        {
            staticModeIpAddress_4 = value;
            this.RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Same four-box split as the static IP, applied to the subnet mask.
    /// </summary>
    public string StaticModeSubnetMask_1
    {
        get => staticModeSubnetMask_1;
        set
        {
            staticModeSubnetMask_1 = value;
            this.RaisePropertyChanged();
        }
    }
    public string StaticModeSubnetMask_2
    {
        get => staticModeSubnetMask_2;
        set
        {
            staticModeSubnetMask_2 = value;
            this.RaisePropertyChanged();
        }
    }
    public string StaticModeSubnetMask_3
    {
        get => staticModeSubnetMask_3;
        set
        {
            staticModeSubnetMask_3 = value;
            this.RaisePropertyChanged();
        }
    }
    public string StaticModeSubnetMask_4
    {
        get => staticModeSubnetMask_4;
        set
        {
            staticModeSubnetMask_4 = value;
            this.RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Same four-box split as the static IP, applied to the gateway.
    /// </summary>
    public string StaticModeGateway_1
    {
        get => staticModeGateway_1;
        set
        {
            staticModeGateway_1 = value;
            this.RaisePropertyChanged();
        }
    }
    public string StaticModeGateway_2
    {
        get => staticModeGateway_2;
        set
        {
            staticModeGateway_2 = value;
            this.RaisePropertyChanged();
        }
    }
    public string StaticModeGateway_3
    {
        get => staticModeGateway_3;
        set
        {
            staticModeGateway_3 = value;
            this.RaisePropertyChanged();
        }
    }
    public string StaticModeGateway_4
    {
        get => staticModeGateway_4;
        set
        {
            staticModeGateway_4 = value;
            this.RaisePropertyChanged();
        }
    }

    public string SshUsername
    {
        get => sshUsername;
        set
        {
            sshUsername = value;
            this.RaisePropertyChanged();
        }
    }
    /// <summary>
    /// Loaded from the device's cached configuration and sent back unchanged unless the user edits
    /// it.
    /// </summary>
    public string EthernetPassword
    {
        get => ethernetPassword;
        set
        {
            ethernetPassword = value;
            this.RaisePropertyChanged();
        }
    }  

    public bool RequirePassword
    {
        get => requirePassword;
        set
        {
            requirePassword = value;
            this.RaisePropertyChanged();
        }
    }

    public bool SshEnabled
    {
        get => sshEnabled;
        set
        {
            sshEnabled = value;
            this.RaisePropertyChanged();
        }
    }
    public bool HttpEnabled
    {
        get => httpEnabled;
        set
        {
            httpEnabled = value;
            this.RaisePropertyChanged();
        }
    }
    public bool TelnetEnabled
    {
        get => telnetEnabled;
        set
        {
            telnetEnabled = value;
            this.RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Held as text so an empty box can mean "not configured"; OnSaveEthernetConfig turns it into
    /// an ignore flag or parses it with int.Parse.
    /// </summary>
    public string SshPort
    {
        get => sshPort;
        set
        {
            sshPort = value;
            this.RaisePropertyChanged();
        }
    }

    public string HttpPort
    {
        get => httpPort;
        set
        {
            httpPort = value;
            this.RaisePropertyChanged();
        }
    }

    public string TelnetPort
    {
        get => telnetPort;
        set
        {
            telnetPort = value;
            this.RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Only a different reference triggers updateUiBoundProperties, so refreshing the same instance
    /// after a reconnect goes through getCurrentConfigs instead.
    /// </summary>
    public InstrumentService? Instrument
    {
        get => instrument;
        set
        {
            if (instrument != value)
            {
                instrument = value;
                this.RaisePropertyChanged();
                updateUiBoundProperties();
            }
        }
    }

    /// <summary>
    /// Default startup mode stays selected until a device's own setting is loaded.
    /// </summary>
    private bool setToDefaultStates = true;
    private bool setToLastStates;
    private string macAddress;
    private string dhcpHostname;
    private bool useDhcpMode;
    private string dhcpModeIpAddress;
    private string dhcpModeSubnetMask;
    private string dhcpModeGateway;
    private bool useStaticMode;
    private string staticModeIpAddress_1;
    private string staticModeIpAddress_2;
    private string staticModeIpAddress_3;
    private string staticModeIpAddress_4;
    private string staticModeSubnetMask_1;
    private string staticModeSubnetMask_2;
    private string staticModeSubnetMask_3;
    private string staticModeSubnetMask_4;
    private string staticModeGateway_1;
    private string staticModeGateway_2;
    private string staticModeGateway_3;
    private string staticModeGateway_4;
    private string sshUsername;
    private string ethernetPassword;
    private bool requirePassword;
    private bool sshEnabled;
    private bool httpEnabled;
    private bool telnetEnabled;
    /// <summary>
    /// Empty means no port configured, matching how 0 and 65535 are shown on load.
    /// </summary>
    private string sshPort = string.Empty;
    private string httpPort = string.Empty;
    private string telnetPort = string.Empty;
    private InstrumentService? instrument;
    private EthernetConfiguration ethernetConfiguration = new EthernetConfiguration();
    private readonly Interaction<string, string[]> selectFilesInteraction;
    private bool errorLogging;
    /// <summary>
    /// Picker filters shared by the logging save dialog and the firmware open dialog.
    /// </summary>
    public static FilePickerFileType TxtType { get; } = new FilePickerFileType("Text File")
    { Patterns = new[] { "*.txt" } };
    public static FilePickerFileType HexType { get; } = new FilePickerFileType("Hex Files Only")
    { Patterns = new[] { "*.hex" } };

    /// <summary>
    /// Instrument is not read from the main view model here, so it stays null until ActiveService
    /// is next raised.
    /// </summary>
    public ConfigurationViewModel(MainViewModel mainViewModel)
    {
        mainVm = mainViewModel;
        // VM should listen for changes to the active device through the MainViewModel.
        mainViewModel.PropertyChanged += (sender, e) =>
        {
            if(e.PropertyName == "ActiveService")
            {
                // Setting Instrument first shows the cached configuration at once; the fetch below
                // then replaces it with values read from the device.
                Instrument = mainViewModel.ActiveService;
                // Automatically update the configuration view if tab is already in config view.
                if(mainViewModel.SelectedTabIndex == 3)
                {
                    getCurrentConfigs();
                }
                
            }
        };
        // A second handler for tab changes, so selecting index 3 re-reads the device on every
        // visit, not just the first.
        mainViewModel.PropertyChanged += (sender, e) =>
        {
            if(e.PropertyName == "SelectedTabIndex" && mainViewModel.SelectedTabIndex == 3)
            {
                getCurrentConfigs();
            }
        };
        selectFilesInteraction = new Interaction<string, string[]>();
        SaveStatesCommand = ReactiveCommand.Create(OnSaveStates);
        UpdateEthernetCommand = ReactiveCommand.Create(OnSaveEthernetConfig);
        UpdateFirmwareCommand = ReactiveCommand.Create(OnUpdateFirmware);
        ErrorLoggingCommand = ReactiveCommand.Create(onEnableLogging);
    }

    /// <summary>
    /// Copies Instrument's cached EthernetConfig, MAC address and startup mode into the bound
    /// properties; with a null Instrument it does nothing, leaving earlier values on screen.
    /// </summary>
    private void updateUiBoundProperties()
    {
        if(Instrument != null)
        {
            // Octet boxes are cleared first, so a device whose static address is null or has fewer
            // than four parts shows empty boxes rather than the previous device's octets.
            StaticModeIpAddress_1 = string.Empty;
            StaticModeIpAddress_2 = string.Empty;
            StaticModeIpAddress_3 = string.Empty;
            StaticModeIpAddress_4 = string.Empty;

            StaticModeGateway_1 = string.Empty;
            StaticModeGateway_2 = string.Empty;
            StaticModeGateway_3 = string.Empty;
            StaticModeGateway_4 = string.Empty;

            StaticModeSubnetMask_1 = string.Empty;
            StaticModeSubnetMask_2 = string.Empty;
            StaticModeSubnetMask_3 = string.Empty;
            StaticModeSubnetMask_4 = string.Empty;

            MacAddress = Instrument.MacAddress;
            DhcpHostname = Instrument.EthernetConfig.DhcpHostname;
            DhcpModeIpAddress = Instrument.EthernetConfig.DhcpModeIpAddress;
            DhcpModeSubnetMask = Instrument.EthernetConfig.DhcpModeSubnetMask;
            DhcpModeGateway = Instrument.EthernetConfig.DhcpModeGateway;
            UseStaticMode = Instrument.EthernetConfig.UseStaticMode;
            UseDhcpMode = Instrument.EthernetConfig.UseDhcpMode;

            if(Instrument.EthernetConfig.StaticModeIpAddress != null)
            {
                var tempIpFields = Instrument.EthernetConfig.StaticModeIpAddress.Split('.');
                if(tempIpFields.Length >= 4)
                {
                    // Update Static Ip address fields
                    StaticModeIpAddress_1 = tempIpFields[0];
                    StaticModeIpAddress_2 = tempIpFields[1];
                    StaticModeIpAddress_3 = tempIpFields[2];
                    StaticModeIpAddress_4 = tempIpFields[3];
                }
            }
            if(Instrument.EthernetConfig.StaticModeGateway != null)
            {
                var tempGatewayFields = Instrument.EthernetConfig.StaticModeGateway.Split('.');
                if(tempGatewayFields.Length >= 4)
                {
                    StaticModeGateway_1 = tempGatewayFields[0];
                    StaticModeGateway_2 = tempGatewayFields[1];
                    StaticModeGateway_3 = tempGatewayFields[2];
                    StaticModeGateway_4 = tempGatewayFields[3];
                }
            }
            if(Instrument.EthernetConfig.StaticModeSubnetMask != null)
            {
                var tempSubnetFields = Instrument.EthernetConfig.StaticModeSubnetMask.Split('.');
                if(tempSubnetFields.Length >= 4)
                {
                    StaticModeSubnetMask_1 = tempSubnetFields[0];
                    StaticModeSubnetMask_2 = tempSubnetFields[1];
                    StaticModeSubnetMask_3 = tempSubnetFields[2];
                    StaticModeSubnetMask_4 = tempSubnetFields[3];
                }
            }
            SshUsername = Instrument.EthernetConfig.SshUsername;
            EthernetPassword = Instrument.EthernetConfig.EthernetPassword;
            RequirePassword = Instrument.EthernetConfig.RequirePassword;
            SshEnabled = Instrument.EthernetConfig.SshEnabled;
            HttpEnabled = Instrument.EthernetConfig.HttpEnabled;
            TelnetEnabled = Instrument.EthernetConfig.TelnetEnabled;
            // Either value shows as an empty box, and saving an empty box sets IgnoreSshEnable
            // instead of writing a port.
            if (Instrument.EthernetConfig.SshPort == 65535 || Instrument.EthernetConfig.SshPort == 0)
            {
                // Port is not configured.
                SshPort = string.Empty;
            } else
            {
                SshPort = Instrument.EthernetConfig.SshPort.ToString();
            }
            if (Instrument.EthernetConfig.HttpPort == 65535 || Instrument.EthernetConfig.HttpPort == 0)
            {
                // Port is not configured.
                HttpPort = string.Empty;
            } else
            {
                HttpPort = Instrument.EthernetConfig.HttpPort.ToString();
            }
            // Same rule as SSH and HTTP: 0 or 65535 becomes an empty box.
            if (Instrument.EthernetConfig.TelnetPort == 65535 || Instrument.EthernetConfig.TelnetPort == 0)
            {
                TelnetPort = string.Empty;
            } else
            {
                TelnetPort = Instrument.EthernetConfig.TelnetPort.ToString();
            }

            // Both radio flags are set together, so exactly one is true after loading.
            if(Instrument.StartupStatesDefault) 
            {
                SetToDefaultStates = true;
                SetToLastStates = false;
            } else
            {
                SetToDefaultStates = false;
                SetToLastStates = true;
            }
        }
    }

    /// <summary>
    /// Asks for a log file only when logging is being switched on. Cancelling the picker turns the
    /// checkbox back off, so the UI never shows logging as enabled without a file. Switching
    /// logging off raises the Log event with false.
    /// </summary>
    private async void onEnableLogging()
    {
        string filePath = string.Empty;
        if(ErrorLogging)
        {
            // App.TopLevel supplies the window whose storage provider shows the picker; with the
            // overwrite prompt off, an existing log file can be chosen without a warning.
            var storageProvider = TopLevel.GetTopLevel(App.TopLevel).StorageProvider;
            var file = await storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Save or select existing logging file",
                DefaultExtension = ".txt",
                FileTypeChoices = new[] { TxtType },
                ShowOverwritePrompt = false
            });
            if (file != null)
            {
                filePath = file.Path.LocalPath;
                SetLogging(ErrorLogging, filePath);
            } else
            {
                ErrorLogging = false;
            }
        }
        else
        {
            SetLogging(ErrorLogging, filePath);
        }
    }

    /// <summary>
    /// Simulated devices return silently, a missing device or an ethernet connection is refused
    /// with a message, and only then is a configuration built from the bound properties and
    /// written.
    /// </summary>
    private async void OnSaveEthernetConfig()
    {
        if (Instrument != null && Instrument.Simulated)
        {
            return;
        }
        if(Instrument == null)
        {
            RaiseError("No devices found.");
            return;
        }
        // The write and the USB reconnect after it run only when the device is not connected over
        // ethernet.
        if(Instrument.ComType == ComType.ethernet)
        {
            RaiseError("Device must be connected via USB to update ethernet configuration");
            return;
        }
        try
        {
            // A fresh object is filled from the bound properties, leaving
            // Instrument.EthernetConfig untouched here.
            var newEthernetConfig = new EthernetConfiguration();
            newEthernetConfig.DhcpHostname = DhcpHostname;
            newEthernetConfig.DhcpModeIpAddress = DhcpModeIpAddress;
            newEthernetConfig.DhcpModeSubnetMask = DhcpModeSubnetMask;
            newEthernetConfig.DhcpModeGateway = DhcpModeGateway;
            newEthernetConfig.UseStaticMode = UseStaticMode;
            newEthernetConfig.UseDhcpMode = UseDhcpMode;
            newEthernetConfig.StaticModeIpAddress = $"{StaticModeIpAddress_1}.{StaticModeIpAddress_2}.{staticModeIpAddress_3}.{staticModeIpAddress_4}";
            newEthernetConfig.StaticModeGateway = $"{StaticModeGateway_1}.{staticModeGateway_2}.{staticModeGateway_3}.{staticModeGateway_4}";
            newEthernetConfig.StaticModeSubnetMask = $"{staticModeSubnetMask_1}.{staticModeSubnetMask_2}.{staticModeSubnetMask_3}.{staticModeSubnetMask_4}";
            newEthernetConfig.SshUsername = SshUsername;
            newEthernetConfig.EthernetPassword = EthernetPassword;
            newEthernetConfig.RequirePassword = RequirePassword;
            newEthernetConfig.SshEnabled = SshEnabled;
            newEthernetConfig.HttpEnabled = HttpEnabled;
            newEthernetConfig.TelnetEnabled = TelnetEnabled;
            // An empty port box sets the matching Ignore flag and leaves the port unset; otherwise
            // int.Parse throws FormatException on non-numeric text, which the catch below reports.
            if(SshPort == string.Empty)
            {
                newEthernetConfig.IgnoreSshEnable = true;
            } else
            {
                newEthernetConfig.SshPort = int.Parse(SshPort);
            }
            if(HttpPort == string.Empty)
            {
                newEthernetConfig.IgnoreHttpEnable = true;
            } else
            {
                newEthernetConfig.HttpPort = int.Parse(HttpPort);
            }
            if(TelnetPort == string.Empty)
            {
                newEthernetConfig.IgnoreTelnetEnable = true;
            } else
            {
                newEthernetConfig.TelnetPort = int.Parse(TelnetPort);
            }
            // Awaited before the delay and reconnect, so a failed write skips both and goes
            // straight to the error message.
            await Instrument!.SetEthernetConfiguration(newEthernetConfig);
            // Waits seven seconds after the write, without blocking the UI, before the device is
            // reconnected.
            await Task.Delay(7000);
            // Sent through Error, the same channel as failures.
            RaiseError("Ethernet configuration updated successfully");
            // Clear the module list before reinitializing connection.
            Instrument!.ModuleList.Clear();
            // Reconnects over USB by serial number, then re-reads the configuration so the boxes
            // show what the device now holds.
            await Instrument!.ConnectToDeviceUsb(Instrument!.SerialNumber);
            getCurrentConfigs();
        }
        catch (Exception e)
        {
            // Covers parse, write and reconnect failures alike; only the exception message is
            // passed on.
            RaiseError("Error setting ethernet configuration: " + e.Message);
        }
    }

    /// <summary>
    /// Returns the local path of the single chosen .hex file; a cancelled picker throws
    /// FileLoadException, which OnUpdateFirmware reports before anything has been done to the
    /// device.
    /// </summary>
    private async Task<string> OpenFileDialog()
    {
        var response = string.Empty;

        var topLevel = TopLevel.GetTopLevel(App.TopLevel);
        var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Select firmware file",
            AllowMultiple = false,
            FileTypeFilter = new[] { HexType }
        });
        if (files.Count >= 1)
        {
            response = files[0].Path.LocalPath;
        }
        else
        {
            throw new FileLoadException("No firmware file selected!");
        }
        return response;
    }

    /// <summary>
    /// The order is: warning and acknowledgement, file choice, bootloader reset, a 2 s pause,
    /// updater extraction, running and awaiting the updater, then cache clearing and USB reconnect.
    /// Cancelling at either of the first two steps leaves the device untouched.
    /// </summary>
    private async void OnUpdateFirmware()
    {

        if (Instrument != null && Instrument.Simulated)
        {
            return;
        }
        if (Instrument == null)
        {
            RaiseError("No devices found.");
            return;
        }
        // Checks Protocol for serial, whereas the ethernet save checks ComType.
        if (Instrument!.Protocol != ProtocolType.serial)
        {
            RaiseError("Device must be connected via USB to update firmware.");
            return;
        }
        try
        {
            // The warning goes out through Error, and the loop below then polls every 100 ms until
            // the main view model marks the dialog acknowledged.
            RaiseError("Leave device powered on and connected for the duration of the firmware update process. " +
                "Failure to do so can render the device inoperable!");
            // Wait for user to acknowledge error.
            while(!mainVm.configDialogAcknowledged)
            {
                await Task.Delay(100);
            }
            // Cleared so the next dialog waits for its own acknowledgement instead of passing
            // straight through.
            mainVm.configDialogAcknowledged = false;
            if(!mainVm.ErrorDialogOkButtonHit)
            {
                // User selected cancel, do not continue update process.
                return;
            }
            // Chosen before the bootloader reset, so a cancelled picker ends the update with the
            // device still running its current firmware.
            var firmwareFilePath = await OpenFileDialog();
            // circumvent JSON backslash issues
            firmwareFilePath = firmwareFilePath.Replace('/', '\\');
            // Need to disconnect before copying embedded file resource
            await Instrument!.ResetBootloader();
            // Delay 2 seconds for device to fully reset.
            await Task.Delay(2000);
            // Firmware update in embedded resources as a .exe file

            var resourceName = "UpgradeFirmware.exe";
            // Manifest resource names join the default namespace, folder and file name with dots.
            var fullResourceName = $"RcmxGui.Resources.{resourceName}";
            // Written to the temp folder; FileMode.Create below overwrites any earlier copy.
            var tempFilePath = Path.Combine(Path.GetTempPath(), resourceName);
            // The using blocks close the extracted copy before Process.Start runs it.
            using (Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(fullResourceName)!)
            using (var fileStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write))
            {
                resourceStream.CopyTo(fileStream);
            }
            // Execute the temporary file
            var guiExePath = Process.GetCurrentProcess().MainModule.FileName;
            var startInfo = new ProcessStartInfo(tempFilePath);
            // Both paths go into one ArgumentList entry, so the updater receives them as a single
            // argument even when they contain spaces.
            startInfo.ArgumentList.Add($"FILE$?{firmwareFilePath}GUI$?{guiExePath}");
            // Clears attributes such as read-only on the extracted copy before it is started.
            File.SetAttributes(tempFilePath, FileAttributes.Normal);
            using var updater = Process.Start(startInfo)!;
            // Awaiting exit keeps the UI responsive, and the reconnect below starts only after the
            // updater has finished.
            await updater.WaitForExitAsync();
            
            // Clear the module list after install.
            Instrument!.ModuleList.Clear();
            // Command history and the switch and system query lists are emptied too, so nothing
            // cached from before the update remains when reconnecting.
            Instrument.CommandHistory.Clear();
            Instrument.SwitchCommands.Clear();
            Instrument.SwitchQueries.Clear();
            Instrument.SystemQueries.Clear();
            await Instrument!.ConnectToDeviceUsb(Instrument!.SerialNumber);
        }
        catch (FileLoadException f)
        {
            // OpenFileDialog raises this when no file is chosen, which happens before the
            // bootloader reset.
            RaiseError("Error updating firmware. " + f.Message);
        }
        catch (Exception)
        {
            // The bootloader can cause an exception when the device first enters the program.
            // It is safe to discard this exception and clear it from the list of devices.
            mainVm.Instruments.Remove(Instrument);            
        }
    }

    /// <summary>
    /// Reads the ethernet configuration and then the switch startup states, then calls
    /// updateUiBoundProperties directly, because the Instrument setter skips an unchanged
    /// reference. Callers do not await it.
    /// </summary>
    private async void getCurrentConfigs()
    {
        if(Instrument != null)
        {
            try
            {
                await Instrument!.GetEthernetConfiguration();
                await Instrument!.GetSwitchStartupStates();
                updateUiBoundProperties();
            }
            catch (Exception e)
            {
                RaiseError("Could not get Ethernet configuration. " + e.Message);
            }
        }
    }

    /// <summary>
    /// A simulated device only stores the flag on Instrument; a real one is sent
    /// setToDefaultStates, where true selects default startup states and false selects last states.
    /// </summary>
    private async void OnSaveStates()
    {
        if (Instrument != null && Instrument.Simulated)
        {
            Instrument!.StartupStatesDefault = setToDefaultStates;
            return;
        }
        if(Instrument == null)
        {
            RaiseError("No devices found.");
            return;
        }
        try
        {
            // Only the default flag is sent; SetToLastStates is its complement and is not passed.
            await Instrument!.SaveSwitchStates(setToDefaultStates);
            RaiseError("Updated switch startup modes successfully");
        }
        catch (Exception e)
        {
            RaiseError("An unexpected error occurred: " + e.Message);
        }
    }
}
