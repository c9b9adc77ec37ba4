/*
 * Auto-complete settings for grid combo boxes that show suggestions with no delay and no limit on
 * their number, and that show the full list when the query equals UnfilteredQuery.
 */
using System;

using Fast.Wpf;

namespace Fast.Grid.Editors
{
    /// <summary>Auto-complete setting without delay or suggestion cap; the
    /// <see cref="UnfilteredQuery"/> text shows every item.</summary>
    internal sealed class GridAutoCompleteComboBoxSetting : WildcardAutoCompleteComboBoxSetting
    {
        public string UnfilteredQuery { get; set; }

        public override TimeSpan Delay => TimeSpan.Zero;

        public override int MaxSuggestionCount => int.MaxValue;

        public override Predicate<object> GetFilter(string query, Func<object, string> stringFromItem)
        {
            // The match is exact and case-sensitive; when UnfilteredQuery is null every query goes
            // to the base wildcard filter.
            if (UnfilteredQuery != null && string.Equals(query, UnfilteredQuery, StringComparison.CurrentCulture))
                return _ => true;
            return base.GetFilter(query, stringFromItem);
        }
    }
}
