/*
 * Window for searching instruments that closes through its button and hands its view model back to
 * whoever opened it.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;

namespace RcmxGui.Views;

public partial class SearchInstruments : ReactiveWindow<ViewModels.SearchInstrumentsViewModel>
{
    public SearchInstruments()
    {
        InitializeComponent();
    }

    private void OnCloseButtonClicked(object sender, RoutedEventArgs e)
    {
        // The view model is passed as the dialog result, so a caller awaiting ShowDialog gets it
        // back.
        Close(ViewModel);
    }
}
