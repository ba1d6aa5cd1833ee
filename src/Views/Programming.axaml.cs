/*
 * Code-behind for an Avalonia user control that builds its content from markup when constructed.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RcmxGui.Views;

public partial class Programming : UserControl
{
    public Programming()
    {
        // Loads the markup; named child controls exist only after this call.
        InitializeComponent();
    }
}
