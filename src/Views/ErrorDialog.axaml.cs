/*
 * Avalonia error window bound to its view model; pressing OK sets that model's OkButtonPressed
 * flag, then closes, letting the caller read the flag afterward.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using RcmxGui.ViewModels;

namespace RcmxGui.Views
{
    public partial class ErrorDialog : Window
    {
		ErrorDialogViewModel thisVM;
        public ErrorDialog(ErrorDialogViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            thisVM = viewModel;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
			// Set before Close so the flag is already recorded when the window closes.
			thisVM.OkButtonPressed = true;
			Close();
        }
    }
}
