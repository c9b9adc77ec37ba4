/*
 * Shows a message box with the standard MessageBox parameters. The overload without an owner
 * passes a null owner. The owner overload initializes FastAppServices and then hands the call to
 * Fast.Wpf.MessageBox, returning its result.
 */
namespace Valrebex.WPF.Views.Dialog;

/// <summary>
/// Represents the WpfMessageBox class.
/// </summary>
public static class WpfMessageBox
{
	/// <summary>
	/// Implements Show.
	/// </summary>
	public static MessageBoxResult Show(
		string text,
		string caption,
		MessageBoxButton buttons = MessageBoxButton.OK,
		MessageBoxImage image = MessageBoxImage.None,
		MessageBoxResult defaultResult = MessageBoxResult.None)
		=> Show(null, text, caption, buttons, image, defaultResult);

	/// <summary>
	/// Implements Show.
	/// </summary>
	public static MessageBoxResult Show(
		Window? owner,
		string text,
		string caption,
		MessageBoxButton buttons = MessageBoxButton.OK,
		MessageBoxImage image = MessageBoxImage.None,
		MessageBoxResult defaultResult = MessageBoxResult.None)
	{
		Suite.FastAppServices.Initialize();
		return Fast.Wpf.MessageBox.Show(owner, text, caption, buttons, image, defaultResult);
	}
}
