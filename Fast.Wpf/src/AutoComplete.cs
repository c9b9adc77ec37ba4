/*
 * Plugs subsequence matching into the autocomplete combo and builds its dropdown item template.
 * The filter hands each item's text to AutoCompleteMatch.IsMatch, so an empty query keeps every
 * item, and a query like "ac" keeps "Black" because a and c appear in that order. The template
 * docks a ColorSwatch on the left and fills the rest with an AutoCompleteMatchTextBlock, which
 * does the match highlighting. The swatch and the text foreground use priority bindings that fall
 * through to the next source when one yields nothing usable.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using DotNetKit.Windows.Controls;

namespace Fast.Wpf;

public class WildcardAutoCompleteComboBoxSetting : AutoCompleteComboBoxSetting
{
	/// <summary>
	/// The returned predicate captures query. When stringFromItem yields null or empty for a
	/// non-null item, the item's ToString is matched instead, so items without a text path still
	/// filter.
	/// </summary>
	public override Predicate<object> GetFilter(string query, Func<object, string> stringFromItem) => item =>
	{
		var text = stringFromItem(item);
		if (string.IsNullOrEmpty(text) && item is not null)
			text = item?.ToString() ?? "";
		return AutoCompleteMatch.IsMatch(text, query);
	};
}

/// <summary>
/// Dropdown item visuals: filter-aware bold highlight with a subtle highlight-colored background.
/// </summary>
public static class AutoCompleteHighlight
{
	public static void ApplyItemTemplate(System.Windows.Controls.ComboBox combo, string? textPath = null)
	{
		// WPF refuses a combo that has both DisplayMemberPath and ItemTemplate set, so the path is
		// cleared before the template is assigned.
		combo.DisplayMemberPath = null;
		combo.ItemTemplate = CreateItemTemplate(textPath);
	}

	public static DataTemplate CreateItemTemplate(string? textPath = null)
	{
		var root = new FrameworkElementFactory(typeof(DockPanel));

		var swatch = new FrameworkElementFactory(typeof(ColorSwatch));
		swatch.SetValue(DockPanel.DockProperty, Dock.Left);
		// Binds against the item itself: its SwatchBrush property wins, otherwise its Background.
		// NullToUnsetConverter turns anything that is not a Brush, Color or FastColor into
		// UnsetValue, which makes the PriorityBinding try the next entry.
		var swatchBinding = new PriorityBinding();
		swatchBinding.Bindings.Add(new Binding(nameof(ColorSwatch.SwatchBrush))
		{
			Converter = NullToUnsetConverter.Instance
		});
		swatchBinding.Bindings.Add(new Binding(nameof(ColorSwatch.Background))
		{
			Converter = NullToUnsetConverter.Instance
		});
		swatch.SetBinding(ColorSwatch.SwatchProperty, swatchBinding);
		root.AppendChild(swatch);

		var text = new FrameworkElementFactory(typeof(AutoCompleteMatchTextBlock));
		var foreground = new PriorityBinding();
		// Foreground comes from the nearest ComboBoxItem, then ListBoxItem, then the ComboBox
		// itself, taking the first of these three that resolves.
		foreground.Bindings.Add(AncestorForeground(typeof(ComboBoxItem)));
		foreground.Bindings.Add(AncestorForeground(typeof(ListBoxItem)));
		foreground.Bindings.Add(AncestorForeground(typeof(System.Windows.Controls.ComboBox)));
		text.SetBinding(TextBlock.ForegroundProperty, foreground);
		if (string.IsNullOrEmpty(textPath))
		{
			// A binding without a path passes the whole item, and ItemCaptionConverter reduces it
			// to a caption string.
			text.SetBinding(AutoCompleteMatchTextBlock.SourceTextProperty, new Binding
			{
				Converter = ItemCaptionConverter.Instance
			});
		}
		else
		{
			text.SetBinding(AutoCompleteMatchTextBlock.SourceTextProperty, new Binding(textPath));
		}
		root.AppendChild(text);

		return new DataTemplate { VisualTree = root };
	}

	private static Binding AncestorForeground(Type ancestorType) => new Binding(nameof(TextBlock.Foreground))
	{
		RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, ancestorType, 1)
	};

	private sealed class ItemCaptionConverter : System.Windows.Data.IValueConverter
	{
		public static readonly ItemCaptionConverter Instance = new ItemCaptionConverter();

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
			value switch
			{
				string s => s,
				IColoredListItem item => item.DisplayText,
				null => "",
				_ => value.ToString() ?? ""
			};

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
			System.Windows.Data.Binding.DoNothing;
	}

	private sealed class NullToUnsetConverter : System.Windows.Data.IValueConverter
	{
		public static readonly NullToUnsetConverter Instance = new NullToUnsetConverter();

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
			value is Brush || value is Color || value is FastColor ? value : DependencyProperty.UnsetValue;

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
			System.Windows.Data.Binding.DoNothing;
	}
}
