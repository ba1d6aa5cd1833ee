/*
 * Wraps one AutomationStep so it can be edited in a list of steps, writing most edits straight
 * through to that model. The constructor offers the instrument's modules and selects the step's
 * module, and the setter for that module fills Paths, picks the first path and copies the address.
 * After that the step gets default units and dwell time. The owning list listens to two events:
 * Delete when the delete command runs, and CheckDwellTime when a dwell time is not a whole number
 * or is under 100 ms.
 */
using Avalonia.Media;
using RcmxGui.Models;
using ReactiveUI;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace RcmxGui.ViewModels
{
    public class AutomationStepViewModel : ReactiveObject
    {
        /// <summary>
        /// The model that the StepNumber, Background, SelectedModule, SelectedPath, DwellTime and
        /// Units setters write through to.
        /// </summary>
        private readonly AutomationStep automationStep;
        private readonly InstrumentService instrument;

        /// <summary>
        /// The owner handles this to remove the given step from its list.
        /// </summary>
        public delegate void DeleteEventHandler(AutomationStepViewModel automationStepVm);
        public event DeleteEventHandler? Delete;

        public ICommand DeleteThisStep { get; }

        /// <summary>
        /// Raised from the DwellTime setter so the owner can warn about the entered value.
        /// </summary>
        public delegate void CheckDwellTimeEventHandler(AutomationStepViewModel vm);

        public event CheckDwellTimeEventHandler? CheckDwellTime;

        /// <summary>
        /// Empty until a module is selected, then replaced by that module's own path list.
        /// </summary>
        private List<Path> paths = new();

        /// <summary>
        /// Only "ms" gets the under-100 check in DwellTime.
        /// </summary>
        private List<string> unitsList = new() { "ms", "s", "min", "hour" };

        private IBrush background = Brushes.White;

        /// <summary>
        /// Kept only in the view model and never written to the step.
        /// </summary>
        private bool deleteThisStepEnabled = true;

        public AutomationStepViewModel(InstrumentService instrumentService, AutomationStep step)
        {
            instrument = instrumentService;
            automationStep = step;

            Modules = instrument.ModuleList;
            // Going through the setter replaces the step's path with the first path of its module,
            // so a step that had another path loses it.
            SelectedModule = step.Module;
            Address = SelectedModule.Address;

            StepNumber = step.StepNumber;

            // Units is set before DwellTime because the dwell check reads Units. The step's own
            // units and dwell time are overwritten with "ms" and "100", and "100" ms is not short
            // enough to raise the warning.
            Units = "ms";
            
            DwellTime = "100";

            DeleteThisStep = ReactiveCommand.Create(RaiseDeleteEvent);
        }

        public bool DeleteThisStepEnabled
        {
            get { return deleteThisStepEnabled; }
            set
            {
                deleteThisStepEnabled = value;
                this.RaisePropertyChanged(nameof(DeleteThisStepEnabled));
            }
        }

        public Task Run()
        {
            // Hands back the model's task and does no work of its own.
            return automationStep.Run();
        }

        void RaiseDeleteEvent()
        {
            // Passes this instance so the handler knows which step to remove.
            Delete(this);
        }

        void RaiseCheckDwellTimeEvent()
        {
            CheckDwellTime(this);
        }

        public IBrush Background
        {
            get { return background; }
            set
            {
                // The early return skips both the model write and the notification when the same
                // brush is set again.
                if (value == background)
                {
                    return;
                }

                background = value;
                automationStep.Background = value;
                this.RaisePropertyChanged(nameof (Background));
            }
        }

        int stepNumber;
        public int StepNumber
        {
            get
            {
                return stepNumber;
            }
            set
            {
                // If the step's number equals the current value, starting at 0, nothing is written
                // or raised.
                if (stepNumber == value )
                {
                    return;
                }

                stepNumber = value;
                automationStep.StepNumber = value;
                this.RaisePropertyChanged();
            }
        }

        int address;
        public int Address 
        { 
            get
            {
                return address;
            }
            set
            {
                // Kept only in the view model and never written to the step. Selecting a module
                // refreshes it.
                if (address == value)
                {
                    return;
                }

                address = value;
                this.RaisePropertyChanged();
            }
        }
        List<Module> modules;
        public List<Module> Modules
        {
            get
            {
                return modules;
            }
            set
            {
                modules = value;
                this.RaisePropertyChanged();
            }
        }

        Module selectedModule;
        public Module SelectedModule {
            get
            {
                return selectedModule;
            }
            set
            {
                // A null value is ignored, so clearing the selection in the view keeps the current
                // module.
                if (selectedModule == value || value == null)
                {
                    return;
                }

                selectedModule = value;
                automationStep.Module = value;
                // Paths must be set before SelectedPath reads from them. First requires the module
                // to have at least one path.
                Paths = selectedModule.Paths;
                SelectedPath = Paths.First();
                Address = selectedModule.Address;
                this.RaisePropertyChanged();
            }
        }

        public List<Path> Paths 
        {
            get
            {
                return paths;
            }
            set
            {
                paths = value;
                this.RaisePropertyChanged();
            }
        }

        Path selectedPath;

        public Path SelectedPath 
        {
            get
            {
                return selectedPath;
            }
            set
            {
                // A null value is ignored, so the step keeps its current path.
                if (value == selectedPath || value == null)
                {
                    return;
                }

                selectedPath = value;
                automationStep.Path = value;
                this.RaisePropertyChanged();
            }
        }

        string dwellTime;
        public string DwellTime 
        { 
            get
            {
                return dwellTime;
            }
            set
            {
                if (value == dwellTime || value == null)
                {
                    return;
                }

                // The warning is raised for text that is not an integer, or for fewer than 100 in
                // ms. For example, "50" with ms warns but "50" with s does not. The value is still
                // stored either way.
                if (!int.TryParse(value, out var asInt) || asInt < 100 && Units == "ms")
                {
                    RaiseCheckDwellTimeEvent();    
                }

                // The value is stored even when the warning was raised.
                dwellTime = value;
                automationStep.DwellTime = value;
                this.RaisePropertyChanged();
            }
        }

        public List<string> UnitsList
        {
            get { return unitsList; }
        }

        string units;
        public string Units
        {
            get
            {
                return units;
            }
            set
            {
                if (value == units || value == null)
                {
                    return;
                }

                // Changing units does not re-check the current dwell time, because only the
                // DwellTime setter runs that check.
                units = value;
                automationStep.Units = value;
                this.RaisePropertyChanged();
            }
        }
    }
}
