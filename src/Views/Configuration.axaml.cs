/*
 * Code-behind of the Configuration view; it only loads its markup.
 */
using Avalonia.Controls;

namespace RcmxGui.Views;

public partial class Configuration : UserControl
{
    public Configuration()
    {
        InitializeComponent();
    }
}
