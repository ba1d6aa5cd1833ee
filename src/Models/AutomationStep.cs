using Avalonia.Media;
using ReactiveUI;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace RcmxGui.Models
{
    /// <summary>
    /// Model that represents a single step in an Automation
    /// </summary>
    public class AutomationStep : ReactiveObject
    {
        private InstrumentService thisSwitchBox;
        /// <summary>
        /// This field is never read; the public DeleteThisStepEnabled property keeps its own value
        /// and starts false.
        /// </summary>
        private bool deleteThisStepEnabled = true;

        /// <summary>
        /// Called when this step is deleted from the Automation
        /// </summary>
        /// <param name="step">Step that was deleted</param>
        public delegate void DeleteEventHandler(AutomationStep step);

        /// <summary>
        /// Raised when this step is to be deleted
        /// </summary>
        public event DeleteEventHandler Delete;

        /// <summary>
        /// Step number this step is used for
        /// </summary>
        public int StepNumber { get; set; }

        /// <summary>
        /// Module to execute in this step
        /// </summary>
        public Module Module { get; set; }

        /// <summary>
        /// Path to execute this step
        /// </summary>
        public Path Path { get; set; }

        /// <summary>
        /// Time to wait in this step
        /// </summary>
        public string DwellTime { get; set; }

        /// <summary>
        /// Time units this step will wait
        /// </summary>
        public string Units { get; set; }

        /// <summary>
        /// Brush containing the background color of this step
        /// </summary>
        public IBrush Background { get; set; } = Brushes.White;

        /// <summary>
        /// Is this step allowed to be deleted?
        /// </summary>
        public bool DeleteThisStepEnabled { get; set; }

        /// <summary>
        /// User interface command handler that is raised when this step should be deleted
        /// </summary>
        public ICommand DeleteThisStep { get; }

        // Public constructor
        public AutomationStep(InstrumentService instrument, int stepNumber)
        {
            thisSwitchBox = instrument;

            // The module list and the first module's path list must each hold at least one entry;
            // First() throws on an empty sequence, so the step cannot be built without them.
            Module = thisSwitchBox.ModuleList.First();
            Path = thisSwitchBox.ModuleList.First().Paths.First();
            Units = "ms";

            StepNumber = stepNumber;

            // The command runs RaiseDeleteEvent, so binding it in the view is what asks the owner
            // to remove this step.
            DeleteThisStep = ReactiveCommand.Create(RaiseDeleteEvent);
        }

        // Raises the delete event
        private void RaiseDeleteEvent()
        {
            // Invoke on an event with no subscribers throws, so the owner must attach a Delete
            // handler before the command can fire.
            Delete.Invoke(this);
        }

        /// <summary>
        /// Executes this step now
        /// </summary>
        public async Task Run()
        {
            // The caller awaits the switch change, so an exception from SetSwitchState reaches it.
            await thisSwitchBox.SetSwitchState(Module, Path);
        }
    }
}
