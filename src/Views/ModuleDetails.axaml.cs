/*
 * Code-behind for the module-details window: closing passes the view model back as the dialog
 * result, and the clear button resets every port label to its default text.
 */
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using RcmxGui.ViewModels;

namespace RcmxGui.Views;

public partial class ModuleDetails : ReactiveWindow<ModuleDetailsViewModel>
{
    public ModuleDetails()
    {
        InitializeComponent();

        // In the designer, the constructor returns before the Closed handler is attached.
        if (Avalonia.Controls.Design.IsDesignMode)
        {
            return;
        }

        Closed += (sender, e) =>
        {
            var _ = ViewModel;
        };
    }

    private void OnCloseButtonClicked(object sender, RoutedEventArgs e)
    {
        Close(ViewModel);
    }

    private void OnClearButtonClicked(object sender, RoutedEventArgs e)
    {
        // These defaults must match the ones in the view model constructor, or clearing gives
        // different labels than a new window.
        ViewModel!.Label0 = "Port 1";
        ViewModel.Label1 = "Port 2";
        ViewModel.Label2 = "Port 3";
        ViewModel.Label3 = "Port 4";
        ViewModel.Label4 = "Port 5";
        ViewModel.Label5 = "Port 6";
        ViewModel.Label6 = "Port 7";
        ViewModel.Label7 = "Port 8";
    }
}
