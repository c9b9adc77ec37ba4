/*
 * Shows one color as a filled swatch, sample text in a contrasting foreground, a hex string and,
 * if there is one, a known name. The constructor and the SelectedColor change callback both call
 * UpdatePreview, so the display always follows the property.
 */
using Fast.Wpf;
using System.Windows.Controls;
using System.Windows.Media;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Controls;

/// <summary>
/// Represents the ColorPreviewPanel class.
/// </summary>
public partial class ColorPreviewPanel : UserControl
{
	/// <summary>
	/// Implements SelectedColorProperty.
	/// </summary>
	public static readonly DependencyProperty SelectedColorProperty =
		DependencyProperty.Register(
			"SelectedColor",
			typeof(Color),
			typeof(ColorPreviewPanel),
			new FrameworkPropertyMetadata(Colors.White, FrameworkPropertyMetadataOptions.AffectsRender, OnSelectedColorChanged));

	/// <summary>
	/// Gets or sets SelectedColor.
	/// </summary>
	public Color SelectedColor
	{
		get => (Color)GetValue(SelectedColorProperty);
		set => SetValue(SelectedColorProperty, value);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="ColorPreviewPanel"/> class.
	/// </summary>
	public ColorPreviewPanel()
	{
		InitializeComponent();
		// WPF does not raise the change callback for the default value (White), so the first
		// render happens here. It must come after InitializeComponent because UpdatePreview sets
		// properties on the named elements.
		UpdatePreview(SelectedColor);
	}

	private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		if (d is not ColorPreviewPanel panel)
		{
			return;
		}

		if (e.NewValue is not Color color)
		{
			return;
		}

		panel.UpdatePreview(color);
	}

	private void UpdatePreview(Color color)
	{
		SwatchBorder.Background = new SolidColorBrush(color);
		SampleText.Foreground = color.ContrastForegroundBrush();

		// A fully opaque color (alpha 255) is shown as RGB-only hex. Any lower alpha uses the ARGB
		// form, so the transparency still shows in the text.
		ColorText.Text = color.A == 255
			? ValrebexColorFormatter.FormatHexRgb(color)
			: ValrebexColorFormatter.FormatHexArgb(color);

		// When the color has no known name, the text is set to blank, which clears any name left
		// from the previous color.
		KnownNameText.Text = ValrebexColorFormatter.TryGetKnownName(color) ?? string.Empty;
	}
}
