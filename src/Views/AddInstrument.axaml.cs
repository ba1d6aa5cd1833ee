/*
 * Closes this window with whatever value the view model's AddDevice emits, and answers its
 * SearchDialog interaction by showing a modal search window and passing back that window's result.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Reactive;
using Avalonia.ReactiveUI;
using ReactiveUI;
using RcmxGui.ViewModels;

namespace RcmxGui.Views;

public partial class AddInstrument : ReactiveWindow<AddInstrumentViewModel>
{
    public AddInstrument()
    {
        InitializeComponent(true);
        // Each emitted value becomes this window's dialog result; the subscription ends when the
        // window deactivates.
        this.WhenActivated(action => action(ViewModel!.AddDevice.Subscribe(Close)));
        this.WhenActivated(action => action(ViewModel!.SearchDialog.RegisterHandler(DoShowDialogAsync)));
    }

    private async Task DoShowDialogAsync(IInteractionContext<Unit, SearchInstrumentsViewModel?> interaction)
    {
        var dialog = new SearchInstruments { DataContext = new SearchInstrumentsViewModel() };
        var result = await dialog.ShowDialog<SearchInstrumentsViewModel>(this);
        // Null when the search window closes without a result.
        interaction.SetOutput(result);
    }
}
