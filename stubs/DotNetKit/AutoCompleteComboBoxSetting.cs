// Stand-in for the outside DotNetKit auto-complete combo box settings: written from the callers in Fast.Grid and Fast.Wpf (filter, delay, suggestion cap).
namespace DotNetKit.Windows.Controls;

/// <summary>How an <see cref="AutoCompleteComboBox"/> filters its items while the user types.</summary>
public class AutoCompleteComboBoxSetting
{
    internal static AutoCompleteComboBoxSetting Default { get; } = new();

    /// <summary>The filter for <paramref name="query"/>; by default an item matches when its text contains the query, ignoring case.</summary>
    public virtual Predicate<object> GetFilter(string query, Func<object, string> stringFromItem) =>
        item => string.IsNullOrEmpty(query)
                || stringFromItem(item).Contains(query, StringComparison.CurrentCultureIgnoreCase);

    /// <summary>How long after the last keystroke the suggestions are refreshed.</summary>
    public virtual TimeSpan Delay => TimeSpan.FromMilliseconds(300);

    /// <summary>At most this many items are listed.</summary>
    public virtual int MaxSuggestionCount => 100;
}
