/*
 * Edits a comma-separated cell value through a borderless text box and a popup of checkboxes that
 * stay in step with each other. Begin themes the controls, builds one checkbox per distinct option
 * from the column's source list and from the tokens already in the value, and fills the text box.
 * The two sync methods copy state in opposite directions and share the _sync flag, so a change
 * made by one is not echoed back by the other. TryGetValue turns the final text into a compact
 * string or CsvText, depending on the column type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Fast.Model;
using Fast.Wpf;

namespace Fast.Grid.Editors
{
    /// <summary>Editor for comma-separated values: a text box holds the raw
    /// "a,b,c" text, with checkboxes toggling options on/off. Editing either updates the other.</summary>
    public sealed class CsvCheckListEditor : ICellEditor
    {
        /// <summary>
        /// Opened after Begin and by the Down key; with StaysOpen set it does not close on outside
        /// clicks, only through Escape or Close.
        /// </summary>
        private readonly Popup _popup;
        private readonly Border _popupChrome;
        private readonly Border _buttonBar;
        private readonly System.Windows.Controls.Button _allButton;
        private readonly System.Windows.Controls.Button _noneButton;
        /// <summary>
        /// Set while one direction of syncing runs, so the change events it causes return at once
        /// instead of writing back.
        /// </summary>
        private bool _sync;        // re-entrancy guard between text box and checkboxes
        /// <summary>
        /// Stored by Begin and read by TryGetValue to pick between a plain string and CsvText.
        /// </summary>
        private System.Type _targetType;
        private readonly System.Windows.Controls.TextBox _box = new System.Windows.Controls.TextBox();
        private readonly StackPanel _list = new StackPanel();
        /// <summary>
        /// Holds the same checkboxes as _list in the same order; each checkbox's Tag is its label
        /// string, used for matching tokens.
        /// </summary>
        private readonly List<LabeledBoolCheck> _checks = new List<LabeledBoolCheck>();

        /// <summary>
        /// Builds the control tree once; colours are left unset here because Begin applies them
        /// from each cell's palette.
        /// </summary>
        public CsvCheckListEditor()
        {
            // "Check all" / "Clear" buttons (styled to the doc theme in Begin).
            _allButton = new System.Windows.Controls.Button { Content = "Check all", MinWidth = 72, Margin = new Thickness(0, 0, 6, 0), Padding = new Thickness(8, 2, 8, 2) };
            _noneButton = new System.Windows.Controls.Button { Content = "Clear", MinWidth = 56, Padding = new Thickness(8, 2, 8, 2) };
            // Both buttons go through SetAll, which checks or clears every option and then
            // rewrites the text a single time.
            _allButton.Click += delegate { SetAll(true); };
            _noneButton.Click += delegate { SetAll(false); };
            _buttonBar = new Border
            {
                Padding = new Thickness(6, 5, 6, 5),
                BorderThickness = new Thickness(0, 1, 0, 0),
                Child = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { _allButton, _noneButton } }
            };

            // The button bar is docked at the bottom and added first, so the scrolling option list
            // fills the space above it.
            var panel = new DockPanel { LastChildFill = true };
            DockPanel.SetDock(_buttonBar, Dock.Bottom);
            panel.Children.Add(_buttonBar);
            panel.Children.Add(new ScrollViewer { Content = _list, MaxHeight = 240, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Padding = new Thickness(6, 4, 6, 4) });

            _popupChrome = new Border { Child = panel, BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(3), MinWidth = 180 };

            _popup = new Popup
            {
                Child = _popupChrome,
                StaysOpen = true,
                AllowsTransparency = true,
                Placement = PlacementMode.Bottom,
                PlacementTarget = _box,
                VerticalOffset = 2
            };

            // Typing in the box re-checks the options; the reverse direction is wired per checkbox
            // in Begin.
            _box.TextChanged += delegate { SyncChecksFromText(); };
        }

        public FrameworkElement Element => _box;

        public void Begin(CellEditContext ctx)
        {
            // Begin clears and rebuilds the option list, so each call starts from a fresh set of
            // checkboxes.
            _targetType = ctx.TargetType;
            EditorStyling.MakeBorderless(_box, ctx);
            PopupThemeStyling.ApplyChrome(_popupChrome, ctx.Palette);
            PopupThemeStyling.ApplyToolbar(_buttonBar, ctx.Palette);
            PopupThemeStyling.ApplyButton(_allButton, ctx.Palette);
            PopupThemeStyling.ApplyButton(_noneButton, ctx.Palette);

            _list.Children.Clear();
            _checks.Clear();

            // Build the option set from the column's source list (distinct),
            // add the tokens already in the cell value, then sort.
            var labels = DistinctSourceItems(ctx.SourceList);
            // InitialText wins over the stored value; otherwise CsvText contributes its Text, any
            // other value its ToString, and null gives an empty string.
            string current = ctx.InitialText ?? (ctx.Value is CsvText csv ? csv.Text : ctx.Value?.ToString() ?? string.Empty);
            foreach (var extra in ParseTokens(current))
            {
                // Tokens in the cell that no source item displays as (ignoring case) become extra
                // options, so they can be unchecked too.
                if (!labels.Exists(s => string.Equals(DisplayOf(s), extra, System.StringComparison.CurrentCultureIgnoreCase))) labels.Add(extra);
            }
            // Sorting comes after the extras are added, so source items and extras are mixed in
            // one case-insensitive alphabetical order.
            labels.Sort((a, b) => string.Compare(DisplayOf(a), DisplayOf(b), System.StringComparison.CurrentCultureIgnoreCase));

            var checkForeground = PopupThemeStyling.CellForeground(ctx);
            var borderBrush = ctx.Palette.Brush("CheckBoxBorderColor");
            var checkBackground = InputChrome.Brushes(ctx.Palette).Item1;
            // A zoom of zero or less falls back to 1, so sizes never collapse; at zoom 1.5 the
            // check box is 24 by 24 and the margin 3,1.5.
            double z = ctx.Zoom > 0 ? ctx.Zoom : 1;
            foreach (var item in labels)
            {
                string label = DisplayOf(item);
                // Items whose display text is empty get no checkbox, because an empty token can
                // never appear in parsed text.
                if (label.Length == 0) continue;
                var cb = new LabeledBoolCheck { Text = label, AllowUiZoom = false, Tag = label, Margin = new Thickness(2 * z, 1 * z, 2 * z, 1 * z) };
                cb.CheckHaloColor = CheckHalo.FromFast((item as IColoredListItem)?.Background);
                cb.ApplyTheme(checkForeground, borderBrush, ctx.FontSize);
                cb.Check.CheckBackground = checkBackground;
                // The tick colour is derived from the check background so it contrasts with it.
                cb.Check.CheckForeground = ChromeSystemColors.ContrastOf(checkBackground);
                cb.Check.Zoom = z;
                cb.Check.Width = cb.Check.Height = 16 * z;
                cb.SetHaloPad(2 * z);
                cb.Label.FontFamily = ctx.Typeface.FontFamily;
                cb.Label.FontWeight = ctx.Typeface.Weight;
                cb.Label.FontStyle = ctx.Typeface.Style;
                cb.IsCheckedChanged += delegate { SyncTextFromChecks(); };
                _checks.Add(cb);
                _list.Children.Add(cb);
            }

            // Pass the raw string through (no quoting) as the initial value;
            // keep keyboard-replaced text put, else select the existing content.
            _box.Text = current;
            // Typed starting text keeps the caret at its end; otherwise all text is selected so
            // typing replaces it.
            if (ctx.InitialText != null) _box.CaretIndex = _box.Text.Length;
            else _box.SelectAll();
            // Setting Text raises TextChanged only when the text actually changes, so this
            // explicit call makes sure the checkboxes just built reflect the text.
            SyncChecksFromText();

            // Opening is queued at Loaded priority so the popup is placed after layout work queued
            // ahead of it; the cast gives BeginInvoke a concrete delegate type.
            _box.Dispatcher.BeginInvoke((System.Func<bool>)(() => _popup.IsOpen = true), DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Splits on commas, trims, and drops empty pieces; " a, ,b " gives ["a","b"]. Tokens keep
        /// their order and duplicates.
        /// </summary>
        private static List<string> ParseTokens(string text) =>
            text.Split(',').Select(t => t.Trim()).Where(t => t.Length > 0).ToList();

        /// <summary>
        /// Colored list items use their DisplayText; other items use ToString, and null becomes an
        /// empty string.
        /// </summary>
        private static string DisplayOf(object item) => (item as IColoredListItem)?.DisplayText ?? item?.ToString() ?? string.Empty;

        /// <summary>
        /// Keeps the first item for each display text, comparing case-insensitively, and skips
        /// empty ones; a null source gives an empty list.
        /// </summary>
        private static List<object> DistinctSourceItems(System.Collections.Generic.IReadOnlyList<object> source)
        {
            var result = new List<object>();
            var seen = new System.Collections.Generic.HashSet<string>(System.StringComparer.CurrentCultureIgnoreCase);
            foreach (var item in source ?? System.Array.Empty<object>())
            {
                string s = DisplayOf(item);
                if (s.Length == 0) continue;
                if (seen.Add(s)) result.Add(item);
            }
            return result;
        }

        /// <summary>
        /// Checks exactly those options whose label appears among the typed tokens, ignoring case;
        /// tokens with no matching option are left alone in the text.
        /// </summary>
        private void SyncChecksFromText()
        {
            if (_sync) return;
            _sync = true;
            try
            {
                var tokens = new HashSet<string>(ParseTokens(_box.Text), System.StringComparer.CurrentCultureIgnoreCase);
                foreach (var cb in _checks) cb.IsChecked = tokens.Contains((string)cb.Tag);
            }
            finally { _sync = false; }
        }

        /// <summary>
        /// Puts checked labels first in option order, then typed tokens that match no option. With
        /// options Blue and Red, text "blue,Extra" and Red just checked, the result is
        /// "Blue,Red,Extra", so matched tokens take the label's casing.
        /// </summary>
        private void SyncTextFromChecks()
        {
            if (_sync) return;
            _sync = true;
            try
            {
                var checked_ = _checks.Where(c => c.IsChecked).Select(c => (string)c.Tag).ToList();
                var known = new HashSet<string>(_checks.Select(c => (string)c.Tag), System.StringComparer.CurrentCultureIgnoreCase);
                // Preserve any user-typed values that aren't in the options list.
                var others = ParseTokens(_box.Text).Where(t => !known.Contains(t));
                _box.Text = string.Join(",", checked_.Concat(others));
            }
            finally { _sync = false; }
        }

        /// <summary>
        /// _sync is held across the loop so each checkbox change does not rewrite the text; the
        /// single rewrite follows once the flag is cleared.
        /// </summary>
        private void SetAll(bool isChecked)
        {
            _sync = true;
            try { foreach (var cb in _checks) cb.IsChecked = isChecked; }
            finally { _sync = false; }
            SyncTextFromChecks();
        }

        /// <summary>
        /// Always succeeds; the text is normalised through ParseTokens, so "a, b,,c" is stored as
        /// "a,b,c".
        /// </summary>
        public bool TryGetValue(out object value)
        {
            var text = string.Join(",", ParseTokens(_box.Text));
            value = TypeUtil.Strip(_targetType) == typeof(string) ? (object)text : new CsvText(text);
            return true;
        }

        public bool HandlesKey(Key key)
        {
            // With the popup already closed, Escape returns false and is left to the caller.
            if (key == Key.Escape && _popup.IsOpen) { _popup.IsOpen = false; return true; }         // close popup, keep editing
            if (key == Key.Down && !_popup.IsOpen) { _popup.IsOpen = true; return true; }           // open popup
            return false;
        }

        public void FocusEditor() => _box.Focus();

        /// <summary>
        /// Only hides the popup; the text box and its contents are left as they are.
        /// </summary>
        public void Close() => _popup.IsOpen = false;
    }
}
