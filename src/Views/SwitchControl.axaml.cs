/*
 * Lets Enter in a text box end editing by moving keyboard focus to the switch label.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

using RcmxGui.ViewModels;

using Renci.SshNet;

using Avalonia.Controls.ApplicationLifetimes;

namespace RcmxGui.Views
{
    public partial class SwitchControl : UserControl
    {

        public SwitchControl()
        {
            InitializeComponent();

        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Enter) {
                // Focus leaves the text box; the key event is not marked handled, so it still
                // reaches other handlers.
                SwitchLabel.Focus();
            }
        }
    }

}
