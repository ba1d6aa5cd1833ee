/*
 * Drives a user-built sequence of instrument steps from the UI. Steps can be added, deleted,
 * renumbered, saved to CSV and loaded from CSV. They run in forward, reverse or back-and-forth
 * order, either until stopped or for a set number of cycles. The run loop in OnRunSteps executes
 * inside Task.Run and works with OnStopSteps and OnPauseSteps through the shared runStopped and
 * RunPaused flags and the tokenSource cancellation source. The *Enabled properties, set together
 * by setButtonStates, lock the editing controls during a run and restore them afterwards, and
 * problems are reported through the Error event.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using RcmxGui.Models;
using Path = RcmxGui.Models.Path;

namespace RcmxGui.ViewModels;

public class AutomationViewModel : ReactiveObject
{
    /// <summary>
    /// Watches the main view model's ActiveService by property name, so every instrument switch
    /// goes through the Instrument setter below and clears the step list. Each command is bound to
    /// one of the private handlers further down.
    /// </summary>
    public AutomationViewModel(MainViewModel mainViewModel)
    {
        mainViewModel.PropertyChanged += delegate (object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActiveService")
            {
                Instrument = mainViewModel.ActiveService;
            }
        };

        this.AddStep = ReactiveCommand.Create(this.OnAddStep);
        this.DeleteStep = ReactiveCommand.Create<AutomationStepViewModel>(vm => this.OnDeleteStep(vm));
        this.ClearSteps = ReactiveCommand.Create(this.OnClearSteps);
        this.RunSteps = ReactiveCommand.Create(this.OnRunSteps);
        this.StopSteps = ReactiveCommand.Create(this.OnStopSteps);
        this.PauseSteps = ReactiveCommand.Create(this.OnPauseSteps);
        this.SaveSteps = ReactiveCommand.Create(this.OnSaveSteps);
        this.LoadSteps = ReactiveCommand.Create(this.OnLoadSteps);
    }

    /// <summary>
    /// Errors are passed as a single message string. Inside this class this delegate name hides
    /// System.EventHandler, and RaiseError does nothing when no handler is attached.
    /// </summary>
    public delegate void EventHandler(string message);
    public event EventHandler Error;
    public void RaiseError(string message)
    {
        Error?.Invoke(message);
    }
    public ICommand AddStep { get; }
    public ICommand DeleteStep { get; }
    public ICommand ClearSteps { get; }
    public ICommand RunSteps { get; }
    public ICommand StopSteps { get; }
    public ICommand PauseSteps { get; }
    public ICommand SaveSteps { get; }
    public ICommand LoadSteps { get; }
    /// <summary>
    /// The direction flags are read only when a run starts. ForwardDirection is checked first, then
    /// ReverseDirection, and any other combination gives the back-and-forth order, so BiDirection
    /// itself is not read in this class.
    /// </summary>
    public bool ForwardDirection { get; set; } = true;
    public bool ReverseDirection { get; set; }
    public bool BiDirection { get; set; }
    /// <summary>
    /// Chooses between the loop that runs until stopped and the counted loop that takes its count
    /// from NumberOfCycles.
    /// </summary>
    public bool Continuous { get; set; } = true;
    public Module Module { get; set; }

    private ObservableCollection<AutomationStepViewModel> automationSteps = new();
    public ObservableCollection<AutomationStepViewModel> AutomationSteps { get { return automationSteps; } }
    /// <summary>
    /// The run loop polls this every 100 ms before a step starts. A pause therefore takes effect
    /// between steps, not during a step's dwell.
    /// </summary>
    public bool RunPaused { get; set; }

    private InstrumentService instrument;
    public InstrumentService Instrument
    {
        get { return instrument; }
        set 
        {
            // Steps were built with the previous instrument, so a real change discards them.
            // Assigning the same instrument again keeps the list.
            if (instrument != value)
            {
                instrument = value;
                this.RaisePropertyChanged();
                automationSteps.Clear();
            }
        }
    }

    /// <summary>
    /// Kept as text and parsed only inside the counted run loop. A non-numeric value makes that
    /// parse throw inside the run task, where the general catch in OnRunSteps reports it.
    /// </summary>
    private string numberOfCycles;
    public string NumberOfCycles
    {
        get { return numberOfCycles; }
        set 
        { 
            numberOfCycles = value;
            this.RaisePropertyChanged();
        }
    }

    private bool cycled;
    public bool Cycled
    {
        get { return cycled; }
        set
        {
            cycled = value;
            this.RaisePropertyChanged();
        }
    }

    private bool continuousEnabled = true;
    public bool ContinuousEnabled
    {
        get { return continuousEnabled; }
        set 
        { 
            continuousEnabled = value;
            this.RaisePropertyChanged();
        }
    }

    private bool deleteSingleStepEnabled = true;
    public bool DeleteSingleStepEnabled
    {
        get { return deleteSingleStepEnabled; }
        set
        {
            deleteSingleStepEnabled = value;
            this.RaisePropertyChanged();
        }
    }

    private bool clearAllStepsEnabled = true;
    private bool cyclesEnabled = true;
    private bool reverseDirectionEnabled = true;
    private bool forwardDirectionEnabled = true;
    private bool biDirectionEnabled = true;
    private bool stopButtonEnabled = false;
    private bool addButtonEnabled = true;
    private bool pauseButtonEnabled = false;
    private bool runButtonEnabled = false;
    /// <summary>
    /// A fresh source is created at the start of every run, so a cancellation left from an earlier
    /// stop does not end the next run at its first dwell.
    /// </summary>
    private CancellationTokenSource tokenSource = new CancellationTokenSource();

    /// <summary>
    /// UnitList holds the units accepted when loading a file, and millisecondsPerUnit converts a
    /// dwell to milliseconds: a dwell of 2 in "min" becomes 2 * 60000 = 120000 ms. The two must
    /// hold the same keys, because the run loop indexes the dictionary with each step's units.
    /// </summary>
    private List<string> UnitList = new() { "ms", "s", "min", "hour" };
    private Dictionary<string, int> millisecondsPerUnit = new()
    {
        { "ms", 1 },
        { "s", 1000 },
        { "min", 60000 },
        { "hour", 3600000 }
    };

    public bool CyclesEnabled
    {
        get { return cyclesEnabled; }
        set 
        { 
            cyclesEnabled = value;
            this.RaisePropertyChanged();
        }
    }

    public bool ForwardDirectionEnabled
    {
        get { return forwardDirectionEnabled; }
        set 
        { 
            forwardDirectionEnabled = value;
            this.RaisePropertyChanged();
        }
    }

    public bool ReverseDirectionEnabled
    {
        get { return reverseDirectionEnabled; }
        set 
        { 
            reverseDirectionEnabled = value;
            this.RaisePropertyChanged();
        }
    }

    public bool BiDirectionEnabled
    {
        get { return biDirectionEnabled; }
        set 
        { 
            biDirectionEnabled = value;
            this.RaisePropertyChanged();
        }
    }
    
    public bool ClearAllStepsEnabled
    {
        get { return clearAllStepsEnabled; }
        set 
        { 
            clearAllStepsEnabled = value;
            this.RaisePropertyChanged();
        }
    }

    public bool StopButtonEnabled
    {
        get { return stopButtonEnabled; }
        set
        {
            stopButtonEnabled = value;
            this.RaisePropertyChanged();
        }
    }

    public bool AddButtonEnabled
    {
        get { return addButtonEnabled; }
        set 
        { 
            addButtonEnabled = value;
            this.RaisePropertyChanged();
        }
    }

    public bool PauseButtonEnabled
    {
        get { return pauseButtonEnabled; }
        set
        {
            pauseButtonEnabled = value;
            this.RaisePropertyChanged();
        }
    }

    public bool RunButtonEnabled
    {
        get { return runButtonEnabled; }
        set
        {
            runButtonEnabled = value;
            this.RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Switches every control flag between the running and idle layouts. Entering the running state
    /// also clears runStopped, which lets the run loops start. Leaving it clears RunPaused so the
    /// next run does not begin paused.
    /// </summary>
    private void setButtonStates(bool testRunning)
    {
        if (testRunning)
        {
            DeleteSingleStepEnabled = false;
            AddButtonEnabled = false;
            ClearAllStepsEnabled = false;
            StopButtonEnabled = true;
            PauseButtonEnabled = true;
            ForwardDirectionEnabled = false;
            ReverseDirectionEnabled = false;
            BiDirectionEnabled = false;
            ContinuousEnabled = false;
            CyclesEnabled = false;
            RunButtonEnabled = false;
            runStopped = false;
        }
        else
        {
            DeleteSingleStepEnabled = true;
            ForwardDirectionEnabled = true;
            ReverseDirectionEnabled = true;
            BiDirectionEnabled = true;
            ContinuousEnabled = true;
            CyclesEnabled = true;
            RunPaused = false;
            StopButtonEnabled = false;
            PauseButtonEnabled = false;
            RunButtonEnabled = true;
            AddButtonEnabled = true;
            ClearAllStepsEnabled = true;
        }
    }

    /// <summary>
    /// Validates every dwell, builds the ordered step list, then awaits the loop run inside
    /// Task.Run, so an exception from a step reaches the catch blocks below. Being async void
    /// behind a command, it reports failures only through RaiseError.
    /// </summary>
    private async void OnRunSteps()
    {
        // cycleCount is the number shown to the user and starts at 1. The counted loop keeps its
        // own zero-based cycle index.
        int cycleCount = 1;
        var runCompleted = false;
        setButtonStates(true);

        tokenSource = new CancellationTokenSource();
        List<AutomationStepViewModel> mySteps = new();

        foreach (var step in automationSteps)
        {
            // All steps are validated before any runs, so one bad dwell cancels the whole run with
            // nothing executed. The 100 ms minimum applies only to steps in "ms"; in other units
            // any integer passes here.
            try
            {
                int dwellTime = int.Parse(step.DwellTime);
                if (step.Units == "ms" && dwellTime < 100)
                {
                    // Thrown only so that a too-short dwell shares the catch below with parse
                    // failures.
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                this.RaiseError($"Step {step.StepNumber} dwell time is invalid. Must be integer value and " +
                    $"greater than or equal to 100ms.");
                setButtonStates(false);
                return;
            }
        }

        // Builds mySteps in run order. With steps A, B, C, D, forward gives A B C D and reverse
        // gives D C B A.
        if (ForwardDirection)
        {
            foreach (var step in automationSteps)
            {
                mySteps.Add(step);
            }
        }
        else if (ReverseDirection)
        {
            for (int stepNumber = automationSteps.Count; stepNumber > 0; stepNumber--)
            {
                mySteps.Add(automationSteps[stepNumber - 1]);
            }
        }
        else
        {
            // Back-and-forth order runs all steps forward, then walks back over the inner steps
            // without repeating either end. With A, B, C, D the second loop adds index 2 (C) and
            // index 1 (B), giving A B C D C B, so the next cycle's A follows B. With one or two
            // steps the second loop adds nothing.
            foreach (var step in automationSteps)
            {
                mySteps.Add(step);
            }

            for (int stepNumber = automationSteps.Count - 1; stepNumber > 1; stepNumber--)
            {
                mySteps.Add(automationSteps[stepNumber - 1]);
            }
        }

        // An empty list skips the run and only restores the idle controls.
        if (automationSteps.Count > 0)
        {
            try
            {
                await Task.Run(async () =>
                {
                    if (Continuous)
                    {
                        // This loop has no end of its own. It exits only when runStopped is set,
                        // either by OnStopSteps or by the cancellation catch below.
                        while (!this.runStopped)
                        {                            
                            StatusBarText = "Running...";
                            foreach (var step in mySteps)
                            {
                                // Highlights the active step. A break skips the white reset below,
                                // and OnStopSteps whitens every step instead.
                                step.Background = Brushes.LightBlue;
                                var dwellTime = millisecondsPerUnit[step.Units] * int.Parse(step.DwellTime);

                                // A zero dwell, which only units other than "ms" can pass
                                // validation with, still waits 1 ms before the step runs.
                                if (dwellTime == 0)
                                {
                                    await Task.Delay(1);
                                }

                                while (RunPaused && !runStopped)
                                {
                                    await Task.Delay(100);
                                }

                                // Updated for every step, so the text always shows the cycle in
                                // progress.
                                CycleCountText = $"Cycle Count: {cycleCount}";

                                try
                                {
                                    // Once stopped, the step's action is skipped. The dwell below
                                    // then throws at once because the token is already cancelled,
                                    // which ends the pass.
                                    if (!this.runStopped)
                                    {
                                        await step.Run();
                                    }

                                    // This delay is the point where a run can be stopped.
                                    // OnStopSteps cancels the token, the delay throws, and the
                                    // catch below marks the run stopped and leaves the step loop.
                                    // Any other failure goes on to the error report below.
                                    await Task.Delay(dwellTime, tokenSource.Token);
                                    await Task.Yield();
                                }
                                catch (OperationCanceledException)
                                {
                                    // A stop ends the current pass here, and runStopped also ends
                                    // the outer loop. Each run makes a new source, so this one is
                                    // disposed.
                                    runStopped = true;
                                    tokenSource.Dispose();
                                    break;
                                }

                                step.Background = Brushes.White;
                            }
                            cycleCount++;
                        }
                    }
                    else
                    {
                        StatusBarText = "Running...";

                        // The for statement has no increment. cycle advances at the end of a pass
                        // only if no stop happened; otherwise the loop breaks. With NumberOfCycles
                        // "3" it runs three full passes, showing cycle counts 1, 2 and 3.
                        for (int cycle = 0; cycle < int.Parse(this.numberOfCycles);)
                        {
                            foreach (var step in mySteps)
                            {
                                step.Background = Brushes.LightBlue;
                                var dwellTime = millisecondsPerUnit[step.Units] * int.Parse(step.DwellTime);

                                if (dwellTime == 0)
                                {
                                    await Task.Delay(1);
                                }

                                while (RunPaused && !runStopped)
                                {
                                    await Task.Delay(100);
                                }
                                
                                CycleCountText = $"Cycle Count: {cycleCount}";

                                try
                                {
                                    if (!this.runStopped)
                                    {
                                        await step.Run();
                                    }
                                    await Task.Delay(dwellTime, tokenSource.Token);
                                    await Task.Yield();
                                }
                                catch (OperationCanceledException)
                                {
                                    runStopped = true;
                                    tokenSource.Dispose();
                                    break;
                                }

                                step.Background = Brushes.White;
                            }

                            cycleCount++;

                            if (!this.runStopped)
                            {
                                cycle++;
                            }
                            else
                            {
                                break;
                            }
                        }

                        // Set even when the loop ended by a stop. The runStopped test after the
                        // await tells the two cases apart.
                        runCompleted = true;
                    }
                });
            }
            catch (InvalidOperationException ex)
            {
                // An exception from a step, or from parsing inside the task, lands in one of these
                // catches. Each reports the message and calls OnStopSteps to restore the idle
                // controls and cancel the token.
                this.RaiseError(ex.Message);
                OnStopSteps();
            }
            catch (Renci.SshNet.Common.SshOperationTimeoutException ex)
            {
                this.RaiseError(ex.Message);
                OnStopSteps();
            }
            catch (Exception ex)
            {
                this.RaiseError(ex.Message);
                OnStopSteps();
            }
        }
        else
        {
            setButtonStates(false);
        }

        // Marks a counted run that finished on its own as complete and re-enables the controls.
        // Continuous runs never reach this, because runCompleted stays false for them.
        if (!this.runStopped && runCompleted)
        {
            this.StatusBarText = "Complete";
            DeleteSingleStepEnabled = true;
            StopButtonEnabled = false;
            PauseButtonEnabled = false;
            RunButtonEnabled = true;
            ClearAllStepsEnabled = true;
            AddButtonEnabled = true;
            ForwardDirectionEnabled = true;
            ReverseDirectionEnabled = true;
            BiDirectionEnabled = true;
            ContinuousEnabled = true;
            CyclesEnabled = true;
        }
    }

    /// <summary>
    /// Called from the Stop command and from the error catches in OnRunSteps. runStopped ends the
    /// pause wait and skips further step actions, while cancelling the token interrupts the dwell
    /// currently being awaited.
    /// </summary>
    private void OnStopSteps()
    {
        setButtonStates(false);
        runStopped = true;
        StatusBarText = "Stopped";
        PauseStepsButtonText = "Pause";
        CycleCountText = String.Empty;

        foreach (var step in AutomationSteps)
        {
            step.Background = Brushes.White;
        }

        tokenSource.Cancel();
    }

    /// <summary>
    /// Toggles RunPaused, which the run loop checks before the next step. The button text flips
    /// between Pause and Resume to match.
    /// </summary>
    private void OnPauseSteps()
    {
        if (this.RunPaused)
        {
            PauseStepsButtonText = "Pause";
            this.RunPaused = false;
        }
        else
        {
            StatusBarText = "Paused";
            PauseStepsButtonText = "Resume";
            this.RunPaused = true;
        }
    }

    private string pauseStepsButtonText = "Pause";
    private bool runStopped;

    public string PauseStepsButtonText
    {
        get { return pauseStepsButtonText; }
        set
        {
            pauseStepsButtonText = value;
            this.RaisePropertyChanged();
        }
    }

    public static FilePickerFileType CsvType { get; } = new("CSV Files Only")
    {
        Patterns = new[] { "*.csv" }
    };

    /// <summary>
    /// Needs an instrument, because every row is matched against its module list. The list is
    /// cleared before reading and again on any failure, so a bad file never leaves a partial set of
    /// steps.
    /// </summary>
    private async void OnLoadSteps()
    {
        if (Instrument == null)
        {
            this.RaiseError("No devices found.");
            return;
        }

        var provider = TopLevel.GetTopLevel(App.TopLevel).StorageProvider;    
        var files = await provider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Open Automation File",
            AllowMultiple = false,
            FileTypeFilter = new[] { CsvType }
        });

        if (files.Count > 0)
        {
            try 
            {
                AutomationSteps.Clear();
                await loadAutomationFile(files[0]);
                RunButtonEnabled = true;
            }
            catch (Exception ex)
            {
                AutomationSteps.Clear();
                this.RaiseError("Could not load automation file: " + ex.Message);
            }
        }
        
    }

    /// <summary>
    /// Asks the user where to save the steps as CSV. A cancelled picker returns null, and then
    /// nothing is written.
    /// </summary>
    private async void OnSaveSteps()
    {
        if (AutomationSteps.Count == 0)
        {
            this.RaiseError("They are no automation steps to save");
            return;
        }

        var provider = TopLevel.GetTopLevel(App.TopLevel).StorageProvider;    
        var file = await provider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Save Automation File",
            DefaultExtension = ".csv",
            FileTypeChoices = new[] { CsvType }
        });

        if (file is not null)
        {
            try
            {
                await saveAutomationFile(file);
            }
            catch (Exception ex)
            {
                this.RaiseError("Could not save automation file. " + ex.Message);
            }                
        }
    }

    /// <summary>
    /// A step can only be added once the instrument reports at least one module. New steps are
    /// numbered after the current count, so with three steps the next one is 4.
    /// </summary>
    private void OnAddStep()
    {
        if (Instrument != null && Instrument.ModuleList.Count > 0)
        {
            AutomationStep step = new(Instrument, automationSteps.Count + 1);
            var stepVM = new AutomationStepViewModel(instrument, step);

            // Both handlers are detached again in OnDeleteStep.
            stepVM.Delete += OnDeleteStep;
            stepVM.CheckDwellTime += OnCheckDwellTime;
            automationSteps.Add(stepVM);

            if (!RunButtonEnabled)
            {
                RunButtonEnabled = true;
            }
        }
    }

    /// <summary>
    /// Removes the step and renumbers the rest from 1 so numbers stay contiguous. Deleting step 2
    /// of 4 leaves the remaining steps numbered 1, 2 and 3.
    /// </summary>
    private void OnDeleteStep(AutomationStepViewModel vm)
    {
        vm.Delete -= OnDeleteStep;
        vm.CheckDwellTime -= OnCheckDwellTime;
        automationSteps.Remove(vm);

        for (int stepNumber = 0; stepNumber < automationSteps.Count; stepNumber++)
        {
            automationSteps[stepNumber].StepNumber = stepNumber + 1;
        }
    }

    /// <summary>
    /// Raised by a step view model with a bad dwell, and reported with the same wording as the
    /// pre-run check.
    /// </summary>
    private void OnCheckDwellTime(AutomationStepViewModel step)
    {
        this.RaiseError($"Step {step.StepNumber} dwell time is invalid. Must be integer value and greater than or equal to 100ms.");
    }


    private string cycleCountText;
    public string CycleCountText
    {
        get { return cycleCountText; }
        set 
        { 
            cycleCountText = value;
            this.RaisePropertyChanged();
        }
    }

    private string statusBarText;
    public string StatusBarText
    {
        get { return statusBarText; }
        set 
        { 
            statusBarText = value;
            this.RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Empties the list and resets the status texts and the Run button. The cancellation source is
    /// disposed here; OnRunSteps creates a new one at its start.
    /// </summary>
    private void OnClearSteps()
    {
        automationSteps.Clear();
        tokenSource.Dispose();
        RunButtonEnabled = false;
        this.StatusBarText = String.Empty;
        this.CycleCountText = String.Empty;
    }

    /// <summary>
    /// Writes a header row and one comma-separated row per step, in the column order
    /// loadAutomationFile reads: address, module alias, path alias, units, dwell time.
    /// </summary>
    async Task saveAutomationFile(IStorageFile file)
    {
        await using var stream = await file.OpenWriteAsync();
        using var streamWriter = new StreamWriter(stream);
        
        streamWriter.WriteLine("Address,Module,Path,Units,Dwell Time");
        foreach (var step in AutomationSteps)
        {
            streamWriter.WriteLine($"{step.Address},{step.SelectedModule.Alias},{step.SelectedPath.Alias}," +
                $"{step.Units},{step.DwellTime}");
        }

        streamWriter.Close();
    }

    /// <summary>
    /// Rebuilds steps from a CSV in the saveAutomationFile layout. After the skipped header, each
    /// row needs at least five fields: an integer address, a module matching that address and alias
    /// on the current instrument, one of that module's path aliases, a unit from UnitList and a
    /// dwell above zero. The first failure throws and ends the load.
    /// </summary>
    async Task loadAutomationFile(IStorageFile file)
    {
        await using var stream = await file.OpenReadAsync();
        using var streamReader = new StreamReader(stream);
        
        var stepNumber = 0;
        await streamReader.ReadLineAsync();

        while (!streamReader.EndOfStream)
        {
            var step = new AutomationStep(Instrument, ++stepNumber);
            var moduleFound = false;
            var pathFound = false;
            var unitsValid = false;
            var dwellTimeValid = false;

            var currentModule = new Module(ModuleType.SPDT, 1, "foo");
            var line = await streamReader.ReadLineAsync();

            List<string> elements = line.Split(',').ToList();

            if (elements.Count < 5)
            {
                throw new Exception($"Invalid format at line number {stepNumber + 1}");
            }

            if (!Int32.TryParse(elements[0], out var moduleAddress))
            {
                throw new Exception($"Invalid format at line number {stepNumber + 1}");
            }

            var moduleAlias = elements[1];

            // Address and alias must both match, so a module with a new alias or at another
            // address is rejected.
            foreach (var module in Instrument.ModuleList)
            {
                if (module.Address == moduleAddress && module.Alias == moduleAlias)
                {
                    currentModule = module;
                    moduleFound = true;
                    break;
                }
            }

            if (!moduleFound)
            {
                throw new Exception($"Module '{moduleAlias}' at address '{moduleAddress}' was not found in the connected instrument");
            }

            var pathAlias = elements[2];

            foreach (var path in currentModule.Paths)
            {
                if (path.Alias == pathAlias)
                {
                    pathFound = true;
                    break;
                }
            }

            if (!pathFound)
            {
                throw new Exception($"Path '{pathAlias}' in module '{moduleAlias}' was not found in the connected instrument");
            }

            var timeUnits = elements[3];

            foreach (var unit in UnitList)
            {
                if (timeUnits == unit)
                {
                    unitsValid = true;
                    break;
                }
            }

            if (!unitsValid)
            {
                throw new Exception($"Dwell time units '{timeUnits}' at line number {stepNumber + 1} is not valid.");
            }
                
            // The file check only requires a positive integer. The 100 ms minimum for "ms" is
            // enforced when a run starts.
            if (Int32.TryParse(elements[4], out var dwellTime) 
                && dwellTime > 0)
            {
                dwellTimeValid = true;
            }

            if (!dwellTimeValid)
            {
                throw new Exception($"Dwell time at line number {stepNumber + 1} is not valid. " +
                    $"Must be integer value greater than zero");
            }

            // The check above only records that a match exists, so the path is looked up again
            // here. With no break, the last path carrying the alias is the one used.
            var selectedPath = new Path(string.Empty, State.Disconnected);

            foreach (var path in currentModule.Paths)
            {
                if (path.Alias == pathAlias)
                {
                    selectedPath = path;
                }
            }

            step.Module = currentModule;
            step.Path = selectedPath;
            step.Units = timeUnits;
            step.DwellTime = elements[4];
            step.StepNumber = stepNumber;

            // The view model receives the same parsed values as the model step. It is wired to the
            // delete and dwell handlers just as OnAddStep wires new steps.
            var stepVM = new AutomationStepViewModel(instrument, step);

            stepVM.SelectedModule = currentModule;
            stepVM.Address = currentModule.Address;
            stepVM.StepNumber = stepNumber;
            stepVM.Delete += OnDeleteStep;
            stepVM.CheckDwellTime += OnCheckDwellTime;
            stepVM.Units = timeUnits;
            stepVM.DwellTime = elements[4];
            stepVM.SelectedPath = selectedPath;

            AutomationSteps.Add(stepVM);
        }
    }
}
