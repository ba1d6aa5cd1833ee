/*
 * Holds a dialog's message text and an OK-pressed flag that starts false.
 */
using Avalonia.Controls;
using RcmxGui.Models;

namespace RcmxGui.ViewModels
{
    public class ErrorDialogViewModel
    {
        public string ErrorMessage { get; set; }
        public bool OkButtonPressed { get; set; } = false;

        public ErrorDialogViewModel(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }
    }
}
