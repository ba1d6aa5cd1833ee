/*
 * Blocks text typed into NumCyclesField unless every character in it is a digit.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace RcmxGui.Views;

public partial class Automation : UserControl
{
    public Automation()
    {
        InitializeComponent();
        // Tunnel routing lets this handler mark input handled before the text box inserts it.
        NumCyclesField.AddHandler(TextInputEvent, textInput, RoutingStrategies.Tunnel);
    }

    private void textInput(object? sender, TextInputEventArgs e)
	{
		var text = e.Text;
		for (int i = 0; i < text.Length; i++)
		{
			if (!char.IsDigit(text[i]))
			{
				e.Handled = true;
			}
		}
	}
}
