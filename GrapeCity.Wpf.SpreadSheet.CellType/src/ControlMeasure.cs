/*
 * Measures text with a control's font settings, using a single "W" when no string is given.
 */
using System.Windows;
using System.Windows.Controls;

internal class ControlMeasure
{
	public static Size MeasureControl(System.Windows.Controls.Control textBox)
	{
		return TextMeasurer.MeasureText("W", textBox);
	}
	public static Size MeasureControl(Control textBox, string str)
	{
		return TextMeasurer.MeasureText(str, textBox);
	}

}
