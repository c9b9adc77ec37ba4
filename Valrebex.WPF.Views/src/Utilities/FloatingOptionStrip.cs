using System.Globalization;
using System.Windows.Controls;
using Fast.Wpf;
using Valrebex.WPF.Views.Suite;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// A captioned group of keyed options (checks, numbers and texts) that wrap to the available width,
/// as used by the grid configuration panes. Every option edit raises its own callback and then
/// <see cref="Changed"/>.
/// </summary>
public sealed class FloatingOptionStrip : ChromeControl
{
	private readonly Fast.Wpf.Label _caption = new() { FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 2) };
	private readonly WrapPanel _items = new();
	private readonly Dictionary<string, LabeledBoolCheck> _checks = new(StringComparer.Ordinal);
	private readonly Dictionary<string, Fast.Wpf.TextBox> _texts = new(StringComparer.Ordinal);
	private readonly Dictionary<string, FrameworkElement> _options = new(StringComparer.Ordinal);
	private readonly List<string[]> _exclusiveGroups = [];
	private bool _syncingGroup;

	public FloatingOptionStrip()
	{
		var root = new StackPanel();
		root.Children.Add(_caption);
		root.Children.Add(_items);
		Content = root;
	}

	/// <summary>Raised after any option is edited.</summary>
	public event Action? Changed;

	public string Caption
	{
		get => _caption.Text;
		set => _caption.Text = value ?? string.Empty;
	}

	public void AddCheck(string key, string label, bool isChecked, Action<bool>? changed, string? toolTip = null)
	{
		var check = FastAppServices.Attach(new LabeledBoolCheck { Text = label, IsChecked = isChecked, Margin = new Thickness(0, 2, 12, 2) });
		if (!string.IsNullOrEmpty(toolTip))
			check.ToolTip = toolTip;
		check.IsCheckedChanged += (_, _) =>
		{
			if (_syncingGroup)
				return;
			EnforceExclusiveGroups(key, check.IsChecked);
			changed?.Invoke(check.IsChecked);
			Changed?.Invoke();
		};
		_checks[key] = check;
		AddOption(key, check);
	}

	/// <summary>A whole-number field; text that does not parse or lies outside min..max is not applied.</summary>
	public void AddNumber(string key, string label, int value, Action<int>? changed, string? toolTip = null,
		int min = int.MinValue, int? max = null, double width = 48)
	{
		var box = NewTextBox(value.ToString(CultureInfo.CurrentCulture), width, toolTip);
		box.TextChanged += (_, _) =>
		{
			if (!int.TryParse(box.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int v) || v < min || (max is { } m && v > m))
				return;
			changed?.Invoke(v);
			Changed?.Invoke();
		};
		_texts[key] = box;
		AddOption(key, Labeled(label, box));
	}

	/// <summary>A text field; returns the box so a caller can commit on focus loss or keys instead of on each change.</summary>
	public Fast.Wpf.TextBox AddText(string key, string label, string value, Action<string>? onChanged, string? toolTip = null, double width = 120)
	{
		var box = NewTextBox(value ?? string.Empty, width, toolTip);
		box.TextChanged += (_, _) =>
		{
			onChanged?.Invoke(box.Text ?? string.Empty);
			Changed?.Invoke();
		};
		_texts[key] = box;
		AddOption(key, string.IsNullOrEmpty(label) ? box : Labeled(label, box));
		return box;
	}

	/// <summary>Within the group exactly one check stays on: checking one clears the others, and unchecking the last one is undone.</summary>
	public void SetExclusiveGroup(string groupName, params string[] keys) => _exclusiveGroups.Add(keys);

	public bool GetChecked(string key) => _checks.TryGetValue(key, out var check) && check.IsChecked;

	public bool TryGetCheck(string key, out LabeledBoolCheck? check) => _checks.TryGetValue(key, out check);

	public void SetChecked(string key, bool value)
	{
		if (_checks.TryGetValue(key, out var check) && check.IsChecked != value)
			check.IsChecked = value;
	}

	public string? GetText(string key) => _texts.TryGetValue(key, out var box) ? box.Text : null;

	/// <summary>Removes every option, so the strip can be filled again.</summary>
	public void Clear()
	{
		_items.Children.Clear();
		_checks.Clear();
		_texts.Clear();
		_options.Clear();
		_exclusiveGroups.Clear();
	}

	public void SetText(string key, string value)
	{
		if (_texts.TryGetValue(key, out var box) && !string.Equals(box.Text, value, StringComparison.Ordinal))
			box.Text = value ?? string.Empty;
	}

	public void SetOptionVisibility(string key, bool visible)
	{
		if (_options.TryGetValue(key, out var element))
			element.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
	}

	protected override void OnApplyChrome()
	{
	}

	private void EnforceExclusiveGroups(string key, bool isChecked)
	{
		foreach (string[] group in _exclusiveGroups)
		{
			if (!group.Contains(key, StringComparer.Ordinal))
				continue;
			_syncingGroup = true;
			try
			{
				if (isChecked)
				{
					foreach (string other in group)
						if (other != key && _checks.TryGetValue(other, out var c))
							c.IsChecked = false;
				}
				else if (!group.Any(GetChecked) && _checks.TryGetValue(key, out var self))
				{
					self.IsChecked = true;
				}
			}
			finally
			{
				_syncingGroup = false;
			}
		}
	}

	private static Fast.Wpf.TextBox NewTextBox(string text, double width, string? toolTip)
	{
		var box = FastAppServices.Attach(new Fast.Wpf.TextBox { Text = text, Width = width, VerticalAlignment = VerticalAlignment.Center });
		if (!string.IsNullOrEmpty(toolTip))
			box.ToolTip = toolTip;
		return box;
	}

	private static FrameworkElement Labeled(string label, FrameworkElement editor)
	{
		var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 12, 2) };
		row.Children.Add(FastAppServices.Attach(new Fast.Wpf.Label { Text = label, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 6, 0) }));
		row.Children.Add(editor);
		return row;
	}

	private void AddOption(string key, FrameworkElement element)
	{
		_options[key] = element;
		_items.Children.Add(element);
	}
}
