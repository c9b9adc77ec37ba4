/*
 * Holds one process-wide selection of SMP keys plus a current key, compared ordinally.
 * SetSelection normalises the keys and picks the current one. It raises SelectionChanged through
 * NotifySelectionChanged only when the set or the current key changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views
{
    /// <summary>
    /// Shared multi-select coordinator for SMP keys; several views subscribe to follow the selection.
    /// </summary>
    public sealed class SmpKeySelectionCoordinator
    {
        public static SmpKeySelectionCoordinator Current { get; } = new();

        public IReadOnlySet<string> SelectedKeys { get; private set; }
            = new HashSet<string>(StringComparer.Ordinal);

        public string CurrentKey { get; private set; }

        private SmpKeySelectionCoordinator()
        { }

        public event EventHandler SelectionChanged;

        public void NotifySelectionChanged(object sender)
        {
            SelectionUpdateBatch.Notify(nameof(SmpKeySelectionCoordinator), sender, () =>
                SelectionChanged?.Invoke(sender, EventArgs.Empty));
        }

        public void SetSelection(object sender, IEnumerable<string> keys, string currentKey = null)
        {
            // Blank keys are dropped and the rest are trimmed before deduplication, so " K1" and
            // "K1" become one entry.
            var set = keys
                .Where(k => !string.IsNullOrWhiteSpace(k))
                .Select(k => k.Trim())
                .ToHashSet(StringComparer.Ordinal);

            string current;
            // The requested current key is used, trimmed, when it is in the set. Otherwise the
            // first key in case-insensitive order is used, or null for an empty set. For example,
            // {K2, k1} with no current key gives k1.
            if (!string.IsNullOrWhiteSpace(currentKey) && set.Contains(currentKey.Trim()))
                current = currentKey.Trim();
            else
                current = set
                    .OrderBy(k => k, StringComparer.OrdinalIgnoreCase)
                    .FirstOrDefault();

            var changed = !SelectedKeys.SetEquals(set) || !string.Equals(CurrentKey, current, StringComparison.Ordinal);
            SelectedKeys = set;
            CurrentKey = current;

            if (changed)
                NotifySelectionChanged(sender);
        }
    }
}
