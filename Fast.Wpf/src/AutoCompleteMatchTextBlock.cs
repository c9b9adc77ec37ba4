using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using DotNetKit.Windows.Controls;

namespace Fast.Wpf;

/// <summary>
/// Dropdown item label with autocomplete match highlighting: the characters matched by the
/// combo's search text render semi-bold with a subtle highlight-colored background. The
/// highlight only applies to the dropdown list items of an editable combo.
/// </summary>
public sealed class AutoCompleteMatchTextBlock : TextBlock
{
	/// <summary>
	/// Fallback text, shown when neither a combo selection nor a data context supplies one.
	/// </summary>
	public static readonly DependencyProperty SourceTextProperty = DependencyProperty.Register(
		nameof(SourceText),
		typeof(string),
		typeof(AutoCompleteMatchTextBlock),
		new PropertyMetadata("", (d, _) => ((AutoCompleteMatchTextBlock)d).Rebuild()));

	/// <summary>
	/// The combo found at Attach. Its handlers are removed on Unload so the combo does not keep
	/// unloaded items alive.
	/// </summary>
	private System.Windows.Controls.ComboBox? _combo;
	/// <summary>
	/// Stops handlers from being added twice when Loaded fires again without an Unloaded between.
	/// </summary>
	private bool _hooked;

	public AutoCompleteMatchTextBlock()
	{
		VerticalAlignment = VerticalAlignment.Center;
		TextWrapping = TextWrapping.NoWrap;
		Loaded += (_, _) => Attach();
		Unloaded += (_, _) => Detach();
		DataContextChanged += (_, _) => Rebuild();
	}

	public string SourceText
	{
		get => (string)GetValue(SourceTextProperty);
		set => SetValue(SourceTextProperty, value ?? "");
	}

	private void Attach()
	{
		if (_hooked)
			return;
		_combo = FindAncestorCombo(this);
		if (_combo == null)
			return;
		_hooked = true;
		// AddHandler catches TextChanged bubbling up from the combo's inner editable TextBox, so
		// each keystroke redraws the highlight.
		_combo.AddHandler(System.Windows.Controls.TextBox.TextChangedEvent, new TextChangedEventHandler(OnComboTextChanged));
		_combo.SelectionChanged += OnSelectionChanged;
		if (_combo is AutoCompleteComboBox)
			_combo.DropDownOpened += OnDropDownOpened;
		Rebuild();
	}

	private void Detach()
	{
		if (!_hooked || _combo == null)
			return;
		_combo.RemoveHandler(System.Windows.Controls.TextBox.TextChangedEvent, new TextChangedEventHandler(OnComboTextChanged));
		_combo.SelectionChanged -= OnSelectionChanged;
		_combo.DropDownOpened -= OnDropDownOpened;
		_combo = null;
		_hooked = false;
	}

	private void OnComboTextChanged(object sender, TextChangedEventArgs e) => Rebuild();

	private void OnSelectionChanged(object sender, SelectionChangedEventArgs e) => Rebuild();

	private void OnDropDownOpened(object sender, EventArgs e) => Rebuild();

	private void Rebuild()
	{
		var text = ResolveDisplayText();
		// Clears on every rebuild; empty text leaves the block blank.
		Inlines.Clear();
		if (string.IsNullOrEmpty(text))
			return;

		var spans = ShouldHighlightMatches()
			? AutoCompleteMatch.GetHighlightSpans(text, CurrentQuery())
			: new List<(int, int)>();
		if (spans.Count == 0)
		{
			Inlines.Add(new Run(text));
			return;
		}

		var background = ResolveHighlightBackground();
		var foreground = ResolveHighlightForeground();
		var cursor = 0;
		// Spans come in ascending order without overlap. The cursor adds the plain text between
		// them, then the tail after the last span.
		foreach (var (start, length) in spans)
		{
			if (start > cursor)
				Inlines.Add(new Run(text.Substring(cursor, start - cursor)));
			var matched = new Run(text.Substring(start, length))
			{
				FontWeight = FontWeights.SemiBold
			};
			if (foreground != null)
				matched.Foreground = foreground;
			if (background != null)
				Inlines.Add(new Span(matched) { Background = background });
			else
				Inlines.Add(matched);
			cursor = start + length;
		}
		if (cursor < text.Length)
			Inlines.Add(new Run(text.Substring(cursor)));
	}

	private string ResolveDisplayText()
	{
		// Before Attach runs, the combo is looked up on demand, so bindings set during template
		// creation can still resolve text.
		var combo = _combo ?? FindAncestorCombo(this);
		// Outside the dropdown list (the closed combo's own content): the selected value,
		// falling back to the combo's text.
		if (!IsInsideSelectorItem(this))
		{
			if (combo?.SelectedItem != null)
				return ResolveSourceText(combo.SelectedItem, combo);
			if (!string.IsNullOrEmpty(combo?.Text))
				return combo.Text;
		}
		// A list item shows its data context; SourceText is used only when there is no data
		// context.
		if (DataContext != null)
			return ResolveSourceText(DataContext, combo);
		return SourceText ?? "";
	}

	private string CurrentQuery() => _combo?.Text ?? FindAncestorCombo(this)?.Text ?? "";

	/// <summary>
	/// Dropdown *list* items only, and only while the editable search filter is active. The closed
	/// combo box's committed value must render plain, never highlighted.
	/// </summary>
	private bool ShouldHighlightMatches()
	{
		if (!IsInsideSelectorItem(this))
			return false;
		var combo = _combo ?? FindAncestorCombo(this);
		return combo is { IsEditable: true };
	}

	private Brush ResolveHighlightBackground()
	{
		// A subtle Highlight-colored background, independent of the item's selection state.
		if (_combo?.TryFindResource(SystemColors.HighlightBrushKey) is SolidColorBrush highlight)
		{
			var color = highlight.Color;
			// Alpha 72 of 255 (about 28%) keeps the highlight color faint enough for the text to
			// stay readable over it.
			return new SolidColorBrush(Color.FromArgb(72, color.R, color.G, color.B));
		}
		return new SolidColorBrush(Color.FromArgb(72, 255, 196, 0));
	}

	private Brush? ResolveHighlightForeground() =>
		// The semibold weight alone marks the match; the item's own foreground is kept.
		null;

	private static string ResolveSourceText(object data, System.Windows.Controls.ComboBox? combo) =>
		data switch
		{
			string s => s,
			IColoredListItem item => item.DisplayText,
			null => "",
			_ when combo != null => ComboDropDownSizer.GetDisplayText(combo, data),
			_ => data.ToString() ?? ""
		};

	private static bool IsInsideSelectorItem(DependencyObject current)
	{
		while (current != null)
		{
			if (current is ComboBoxItem or ListBoxItem)
				return true;
			// Falls back to the logical parent for elements outside the visual tree, such as
			// content inside the popup.
			current = VisualTreeHelper.GetParent(current) ?? (current as FrameworkElement)?.Parent;
		}
		return false;
	}

	private static System.Windows.Controls.ComboBox? FindAncestorCombo(DependencyObject current)
	{
		while (current != null)
		{
			if (current is System.Windows.Controls.ComboBox combo)
				return combo;
			current = VisualTreeHelper.GetParent(current) ?? (current as FrameworkElement)?.Parent;
		}
		return null;
	}
}
