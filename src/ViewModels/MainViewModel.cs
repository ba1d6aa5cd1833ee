/*
 * Acts as the window's root view model. It owns the instrument list, the active instrument and
 * five child view models, and passes itself to each child's constructor. Errors from the
 * children's Error events all go to OnErrorRaised and the ErrorDialog interaction, which the view
 * answers; module edits and logging toggles arrive through events the same way. Instruments enter
 * the list from the constructor's USB scan, the refresh command, or the add-instrument dialog for
 * Ethernet devices. Each instrument is built with the one DataLogger held here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Threading;
using ReactiveUI;
using RcmxGui.Models;

namespace RcmxGui.ViewModels
{
    public class MainViewModel : ReactiveObject
    {
        /// <summary>
        /// Set by OnErrorRaised when a firmware-update message has been shown; nothing in this
        /// class clears it again.
        /// </summary>
        public bool configDialogAcknowledged { get; set; }
        public bool ErrorDialogOkButtonHit { get; set; }
        public Interaction<Unit, AddInstrumentViewModel> AddInstrumentDialog { get; }
        public Interaction<Module, ModuleDetailsViewModel> ModuleDetailsDialog { get; }
        /// <summary>
        /// A single logger shared by every InstrumentService this class creates, so enabling or
        /// closing it affects all instruments at once.
        /// </summary>
        DataLogger dataLogger;

        private Window _mainWindow;

        /// <summary>
        /// Mirrors whether OnLoggingEnabled last turned logging on; CloseLogSession relies on it to
        /// decide whether to close the logger.
        /// </summary>
        public bool loggingEnabled = false;

        public Interaction<string, bool> ErrorDialog { get; }

        public ObservableCollection<InstrumentService> Instruments { get; set; } = new ObservableCollection<InstrumentService>();

        int selectedIndex = 0;
        int selectedTabIndex = 0;

        InstrumentService activeService;
        public InstrumentService ActiveService
        {
            get { return activeService; }
            set
            {
                activeService = value;
                this.RaisePropertyChanged(nameof(ActiveService));
            }
        }


        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                // The new value is stored and announced even when it is out of range, for example
                // -1 while the list is empty, but ActiveService and the child views then keep
                // their previous instrument.
                selectedIndex = value;
                this.RaisePropertyChanged(nameof(SelectedIndex));
                if (selectedIndex < 0 || selectedIndex >= Instruments.Count)
                    return;
                // With Instruments holding [A, B], setting 1 makes B active and hands B to the
                // switch and programming views.
                ActiveService = Instruments[selectedIndex];
                // Update instrument in Switch and Program views
                MySwitchControlViewModel.Instrument = ActiveService;
                MyProgrammingViewModel.Instrument = ActiveService;
            }
        }

        public int SelectedTabIndex
        {
            get { return selectedTabIndex; }
            set
            {
                selectedTabIndex = value;
                this.RaisePropertyChanged(nameof(SelectedTabIndex));
            }
        }

        public ICommand RefreshDevices { get; }
        public ICommand AddInstrumentCommand { get; }

        public InstrumentSummaryViewModel MyInstrumentSummaryViewModel { get; private set; }
        public SwitchControlViewModel MySwitchControlViewModel { get; private set; }
        public ProgrammingViewModel MyProgrammingViewModel { get; private set; }
        public ConfigurationViewModel MyConfigurationViewModel { get; private set; }
        public AutomationViewModel MyAutomationViewModel { get; private set; }

        public delegate void EventHandler(string message);
        public event EventHandler Error;

        public MainViewModel()
        {
            // Child view models are built before the interactions and event hookups below, and
            // each gets this instance so it can reach shared state such as ActiveService.
            RefreshDevices = ReactiveCommand.Create(OnRefreshDevices);
            MySwitchControlViewModel = new SwitchControlViewModel(this);
            MyProgrammingViewModel = new ProgrammingViewModel(this);
            MyConfigurationViewModel = new ConfigurationViewModel(this);
            MyAutomationViewModel = new AutomationViewModel(this);
            MyInstrumentSummaryViewModel = new InstrumentSummaryViewModel(this);

            AddInstrumentDialog = new Interaction<Unit, AddInstrumentViewModel>();
            ErrorDialog = new Interaction<string, bool>();
            ModuleDetailsDialog = new Interaction<Module, ModuleDetailsViewModel>();
            AddInstrumentCommand = ReactiveCommand.CreateFromTask(OnAddDevice);

            MyConfigurationViewModel.Error += OnErrorRaised;
            MySwitchControlViewModel.Error += OnErrorRaised;
            MyAutomationViewModel.Error += OnErrorRaised;
            MyProgrammingViewModel.Error += OnErrorRaised;
            MySwitchControlViewModel.EditedModule += OnModuleRaised;
            MyConfigurationViewModel.Log += OnLoggingEnabled;
            MyInstrumentSummaryViewModel.Error += OnErrorRaised;

            dataLogger = new DataLogger();
            // initialScan is async void, so the constructor returns before the scan finishes and
            // Instruments fills in later on the UI context.
            initialScan();
        }

        /// <summary>
        /// The child Error events all end here; the awaited dialog result is kept in
        /// ErrorDialogOkButtonHit for other code to read.
        /// </summary>
        public async void OnErrorRaised(string message)
        {
            ErrorDialogOkButtonHit = await ErrorDialog.Handle(message);
            // Brute force way to deal with config update cycle
            if (message.Contains("firmware update process"))
            { configDialogAcknowledged = true; }
        }

        public async void OnLoggingEnabled(bool enabled, string filePath)
        {
            try
            {
                if (enabled == true)
                {
                    loggingEnabled = true;
                    // Enabled is set only after StartLogging completes, so instruments see logging
                    // as on only once the logger has started.
                    await dataLogger.StartLogging(filePath);
                    dataLogger.Enabled = true;

                }
                else
                {
                    loggingEnabled = false;
                    // When disabling, Enabled is cleared before Close so nothing is flagged for
                    // writing during the close.
                    dataLogger.Enabled = false;
                    dataLogger.Close();
                }
            }
            catch (Exception)
            {
                string action;
                if (enabled == true)
                    action = "enable";
                else
                    action = "disable";
                // Failures in either direction are reported through the same path as child errors
                // rather than rethrown, because an async void handler cannot pass exceptions back
                // to the raising view model.
                OnErrorRaised("Unexpected error: could not " + action + " logging");
            }

        }

        public async void OnModuleRaised(Module module)
        {
            try
            {
                // The switch counter is read from the active instrument before the details dialog
                // opens. Any exception here or in the dialog, including a null ActiveService,
                // skips UpdateModule and shows the error dialog instead.
                await ActiveService.GetSwitchCounter(module);
                ModuleDetailsViewModel details = await ModuleDetailsDialog.Handle(module);
                MySwitchControlViewModel.UpdateModule(module, details);
            }
            catch (Exception ex)
            {
                await ErrorDialog.Handle("An unexpected error occurred: " + ex.Message);
            }
        }

        public void CloseLogSession()
        {
            if (loggingEnabled == true)
                dataLogger.Close();
        }

       
        /// <summary>
        /// A null dialog result, such as from a cancelled dialog, ends the method without change.
        /// </summary>
        public async Task OnAddDevice()
        {
            try
            {
                AddInstrumentViewModel input = await AddInstrumentDialog.Handle(Unit.Default);
                if (input != null)
                {
                    bool alreadyAdded = false;
                    foreach (InstrumentService instrument in Instruments)
                    {
                        // Only Ethernet entries are compared, by IP address and port together, so
                        // USB instruments never count as duplicates here.
                        if (instrument.ComType == ComType.ethernet)
                        {
                            if (instrument.IpAddress == input.IpAddress && instrument.Port == input.Port)
                            {
                                alreadyAdded = true;
                                break;
                            }
                        }
                    }
                    if (!alreadyAdded)
                    {
                        InstrumentService new_instrument = new InstrumentService(ComType.ethernet, dataLogger);
                        // The connection is awaited before the instrument is added, so a connect
                        // failure throws into the catches below and nothing is listed.
                        await new_instrument.ConnectToDeviceEthernet(input);
                        Instruments.Add(new_instrument);
                        // ActiveService and the switch view are updated directly; SelectedIndex is
                        // left unchanged.
                        ActiveService = new_instrument;
                        MySwitchControlViewModel.Instrument = new_instrument;
                    }
                }

            }
            catch (ArgumentNullException ex)
            {
                await ErrorDialog.Handle("Data is missing: " + ex.Message);
            }
            catch (FormatException ex)
            {
                await ErrorDialog.Handle("Data format is incorrect: " + ex.Message);
            }
            catch (Exception ex)
            {
                await ErrorDialog.Handle("An unexpected error occurred: " + ex.Message);
            }
        }


        public async void OnRefreshDevices()
        {
            List<string> connectedDevice = new List<string>();
            InstrumentService instrument = new InstrumentService(ComType.usb, dataLogger);
            bool newDeviceFound = false;

            try
            {
                // If this call throws, connectedDevice stays as filled so far; after the error
                // dialog the loop runs over those serials, and with none it also shows the
                // no-new-devices dialog.
                InstrumentService.GetConnectedSerialNumbers(ref connectedDevice);
            }
            catch (Exception ex)
            {

                await ErrorDialog.Handle(ex.Message);
            }

            foreach (string serialNumber in connectedDevice)
            {
                try
                {
                    bool matchFound = false;
                    foreach (InstrumentService listedInstrument in Instruments)
                    {
                        // Entries flagged Simulated are ignored, so a serial matching only such an
                        // entry is treated as new.
                        if (serialNumber == listedInstrument.SerialNumber && listedInstrument.Simulated == false)
                        {
                            matchFound = true;
                            instrument = listedInstrument;
                            break;
                        }
                    }
                    if (matchFound && instrument.ComType != ComType.ethernet)
                    {
                        continue;
                    }
                    // Set only for a serial that is not listed yet, so the "No new devices"
                    // dialog appears when every connected device is already in the list.
                    newDeviceFound = true;
                    InstrumentService new_instrument = new InstrumentService(ComType.usb, dataLogger);
                    // Each serial has its own try, so a device that fails to connect shows an
                    // error and the loop moves on to the next serial.
                    await new_instrument.ConnectToDeviceUsb(serialNumber);
                    Instruments.Add(new_instrument);
                    ActiveService = new_instrument;
                    MySwitchControlViewModel.Instrument = new_instrument;
                }
                catch (Exception ex)
                {
                    await ErrorDialog.Handle(ex.Message);
                }
            }

            // A serial that failed to connect has already set newDeviceFound, so this dialog does
            // not appear in that case.
            if (newDeviceFound == false)
            {
                await ErrorDialog.Handle("No new devices found. Make sure devices are connected via USB and powered on.");
            }
        }

        private async void initialScan()
        {
            List<string> connectedDevice = new List<string>();
            try
            {
                InstrumentService.GetConnectedSerialNumbers(ref connectedDevice);
                // Unlike the refresh, one failing device ends the whole scan in the catch below,
                // and the later steps are skipped.
                foreach (string serialNumber in connectedDevice)
                {
                    InstrumentService new_instrument = new InstrumentService(ComType.usb, dataLogger);
                    await new_instrument.ConnectToDeviceUsb(serialNumber);
                    Instruments.Add(new_instrument);
                }
                InstrumentService simulated = new InstrumentService(ComType.usb, dataLogger);
                // This instrument is added after all serials found, so First() below picks the
                // first connected USB device, or this one when none were found.
                await simulated.ConnectToDeviceUsb("");
                Instruments.Add(simulated);
                ActiveService = Instruments.First();
                MySwitchControlViewModel.Instrument = ActiveService;


            }
            catch (Exception ex)
            {
                await ErrorDialog.Handle(ex.Message);
            }
        }
    }
}
