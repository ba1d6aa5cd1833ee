using Avalonia.Controls;
using Avalonia.Input;

using RcmxGui;

namespace RcmxGui.Views;

public partial class InstrumentSummary : UserControl
{
    public InstrumentSummary()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Label binding commits only on LostFocus, so Enter moves focus to the focusable label to
    /// write the edit back.
    /// </summary>
    private void TextBox_KeyDown(object? sender, KeyEventArgs e)
    {
        // Enter pressed? Remove focus from TextBox to trigger LostFocus
        if (e.Key == Key.Enter)
            Label_Label.Focus();
    }
}
