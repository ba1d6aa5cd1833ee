/*
 * Opens modal dialogs on behalf of the view model: each of three interactions gets a handler that
 * builds a dialog and its view model, waits for it to close over this window, and hands a result
 * back to the caller.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.ReactiveUI;
using ReactiveUI;
using RcmxGui.ViewModels;

namespace RcmxGui.Views;

public partial class MainWindow : ReactiveWindow<MainViewModel>
{
    public MainWindow()
    {
        InitializeComponent();

        // Handing each registration to the activation action disposes it on deactivation;
        // ViewModel must already be set at activation.
        this.WhenActivated(action => action(ViewModel!.AddInstrumentDialog.RegisterHandler(DoShowDialogAsync)));
        this.WhenActivated(action => action(ViewModel!.ErrorDialog.RegisterHandler(DoShowErrorAsync)));
        this.WhenActivated(action => action(ViewModel!.ModuleDetailsDialog.RegisterHandler(DoShowModuleDetailsAsync)));
    }

    private async Task DoShowErrorAsync(IInteractionContext<string, bool> interaction)
    {
        var viewModel = new ErrorDialogViewModel(interaction.Input);
        var errorDialog = new ErrorDialog(viewModel);
        // The dialog's return value is ignored; the answer is the view model's OkButtonPressed,
        // read after closing.
        await errorDialog.ShowDialog<ErrorDialogViewModel?>(this);
        interaction.SetOutput(viewModel.OkButtonPressed);
    }

    private async Task DoShowDialogAsync(IInteractionContext<Unit, AddInstrumentViewModel?> interaction)
    {
        var dialog = new AddInstrument();

        var viewModel = new AddInstrumentViewModel();

        dialog.DataContext = viewModel;

        // Whatever the dialog closes with becomes the output; null when it closes without a value.
        var result = await dialog.ShowDialog<AddInstrumentViewModel?>(this);
        interaction.SetOutput(result);
    }

    private async Task DoShowModuleDetailsAsync(IInteractionContext<Models.Module, ModuleDetailsViewModel> interaction)
    {
        var dialog = new ModuleDetails()
        {
            DataContext = new ModuleDetailsViewModel(interaction.Input)
        };

        var result = await dialog.ShowDialog<ModuleDetailsViewModel?>(this);
        interaction.SetOutput(result!);
    }
}
