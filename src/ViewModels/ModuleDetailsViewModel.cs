/*
 * Holds the state of a module-details window: eight port labels start as "Port 1" through "Port
 * 8", and a rack-module flag notifies bound views of changes.
 */
using HidSharp.Reports;
using ReactiveUI;

namespace RcmxGui.ViewModels
{
    public partial class ModuleDetailsViewModel : ViewModelBase
    {
        public ModuleDetailsViewModel()
        {
            Label0 = "Port 1";
            Label1 = "Port 2";
            Label2 = "Port 3";
            Label3 = "Port 4";
            Label4 = "Port 5";
            Label5 = "Port 6";
            Label6 = "Port 7";
            Label7 = "Port 8";
        }

        public bool IsRackModule
        {
            get => _isRackModule;
            // RaiseAndSetIfChanged writes the field and raises a notification only when the new
            // value differs from the stored one.
            set => this.RaiseAndSetIfChanged(ref _isRackModule, value);
        }

        private bool _isRackModule;
    }
}
