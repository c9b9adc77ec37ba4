using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Fast.Config;

namespace Fast.Wpf
{
    /// <summary>
    /// Single-select radio. Rendered with the same <see cref="LabeledBoolCheck"/> mark
    /// and label as <see cref="CheckBox"/> but in its radio form. Grouping is by
    /// <see cref="GroupName"/> within the same window.
    /// </summary>
    public sealed class RadioButton : ChromeControl
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
            nameof(Caption), typeof(object), typeof(RadioButton),
            new PropertyMetadata(null, (d, _) => (d as RadioButton)?.ApplyChrome()));

        /// <summary>
        /// Localization key; drives the label (localized repaint) when set.
        /// </summary>
        public static readonly DependencyProperty TextKeyProperty = DependencyProperty.Register(
            nameof(TextKey), typeof(string), typeof(RadioButton),
            new PropertyMetadata(null, (d, _) => (d as RadioButton)?.ApplyChrome()));

        /// <summary>Radios sharing the same group name (within the same window) are mutually exclusive.</summary>
        public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register(
            nameof(GroupName), typeof(string), typeof(RadioButton), new PropertyMetadata(null));

        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            nameof(IsChecked), typeof(bool), typeof(RadioButton),
            new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) =>
                {
                    if (d is not RadioButton r) return;
                    var value = (bool)e.NewValue;
                    // Only pushes to the inner check when it differs, so a change that came from
                    // the inner check does not echo back.
                    if (r._check.IsChecked != value) r._check.IsChecked = value;
                    // A radio being checked unchecks the others in its group.
                    if (value) r.UncheckGroupSiblings();
                    // Raised after the group siblings are unchecked, so handlers see the group
                    // already settled.
                    r.IsCheckedChanged?.Invoke(r, EventArgs.Empty);
                }));

        private bool _syncing;
        private string? _accessKey;

        // Same drawing as CheckBox, flipped to its radio form.
        private readonly LabeledBoolCheck _check = new LabeledBoolCheck
        {
            AllowUiZoom = false,
            Margin = new Thickness(0),
            IsRadio = true
        };

        public object Caption
        {
            get => GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        public string TextKey
        {
            get => (string)GetValue(TextKeyProperty);
            set => SetValue(TextKeyProperty, value);
        }

        public string GroupName
        {
            get => (string)GetValue(GroupNameProperty);
            set => SetValue(GroupNameProperty, value);
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public event EventHandler? IsCheckedChanged;

        public RadioButton()
        {
            Focusable = true;

            _check.IsCheckedChanged += (_, _) =>
            {
                // Skips changes made by OnApplyChrome's own sync; user clicks on the inner check
                // flow into IsChecked here.
                if (_syncing) return;
                IsChecked = _check.IsChecked;          // two-way
            };
            Content = _check;

            ApplyChrome();
            ApplyDisabledLook();
            // Release the dynamic mnemonic when this control is unloaded.
            Unloaded += (_, _) => CaptionMnemonic.Unbind(this, ref _accessKey);
        }

        public RadioButton Attach(FastServices services)
        {
            base.Attach(services);
            return this;
        }

        protected override void OnApplyChrome()
        {
            // Caption takes precedence over TextKey; with both null the label is empty.
            var text = Caption?.ToString() ?? TextKey ?? "";
            _check.TextKey = TextKey;
            _check.Text = text;
            // The flag stops the inner check's change handler from writing IsChecked back while
            // this method pushes the value down.
            _syncing = true;
            _check.IsChecked = IsChecked;
            _syncing = false;
            // Keep the radio form of the mark.
            _check.IsRadio = true;

            var group = InputChrome.Brushes(Palette).Item1;
            var foreground = Palette.Brush("Foreground");
            var border = Palette.Brush("CheckBoxBorderColor");
            var mark = ChromeSystemColors.ContrastOf(group);
            _check.ApplyTheme(foreground, border, Palette.FontSize);
            _check.Check.CheckBackground = group;
            _check.Check.CheckForeground = mark;
            _check.Check.CheckBorderBrush = border;
            // Re-run on every chrome pass so the access key follows the current caption; the
            // previous key is passed by ref so it can be replaced.
            CaptionMnemonic.Bind(this, _check.MnemonicCaption, ref _accessKey);
        }

        protected override void OnAccessKey(AccessKeyEventArgs e)
        {
            // A disabled radio ignores its access key, leaving the event for other handlers.
            if (!IsEnabled) return;
            // Select this radio (which un-checks the rest of its group), then move focus here.
            IsChecked = true;
            Focus();
        }

        // ── Disabled look ─────────────────────────────────────────

        protected override void ApplyDisabledLook() => DimWhenDisabled(0.45, null);

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (!IsEnabled)
            {
                base.OnKeyDown(e);
                return;
            }

            // Space/Enter select this radio.
            if (e.Key is Key.Enter or Key.Space)
            {
                IsChecked = true;
                e.Handled = true;
                return;
            }

            // Arrow keys move between the radios of the same group.
            if (e.Key is Key.Right or Key.Down or Key.Left or Key.Up)
            {
                var forward = e.Key is Key.Right or Key.Down;
                // The arrow is only marked handled when focus actually moved, so an ungrouped
                // radio lets the key go on routing.
                if (MoveGroup(forward)) e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Moves check & focus to the next/previous enabled radio of the same group (cyclic).
        /// Returns true if it moved (there was another radio in the group).
        /// </summary>
        private bool MoveGroup(bool forward)
        {
            // Disabled radios are skipped, so arrows never land on them; if fewer than two enabled
            // radios remain, nothing moves and the key stays unhandled.
            var siblings = CollectGroup().Where(r => r.IsEnabled).ToList();
            if (siblings.Count < 2) return false;
            var index = siblings.IndexOf(this);
            if (index < 0) return false;
            // Backward adds Count-1 instead of subtracting 1 so the index never goes negative:
            // with 3 radios at index 0, (0+2)%3 = 2 wraps to the last one.
            var next = siblings[(index + (forward ? 1 : siblings.Count - 1)) % siblings.Count];
            next.IsChecked = true;
            next.Focus();
            return true;
        }

        private void UncheckGroupSiblings()
        {
            foreach (var radio in CollectGroup())
                if (!ReferenceEquals(radio, this) && radio.IsChecked)
                    radio.IsChecked = false;
        }

        /// <summary>All RadioButtons of the same window with the same GroupName.</summary>
        private List<RadioButton> CollectGroup()
        {
            var group = GroupName;
            var list = new List<RadioButton>();
            // A null or empty group name yields no siblings, so such a radio is never unchecked by
            // others and arrows do nothing.
            if (string.IsNullOrEmpty(group)) return list;
            // Outside a window the search starts at this control itself, so only radios nested
            // under it are found.
            var root = Window.GetWindow(this) as DependencyObject ?? this;
            CollectGroup(root, group, list);
            return list;
        }

        private static void CollectGroup(DependencyObject root, string group, List<RadioButton> list)
        {
            int n = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < n; i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                // Names compare ordinally and case-sensitively; the search keeps descending into a
                // matching radio's own children.
                if (child is RadioButton r && string.Equals(r.GroupName, group, StringComparison.Ordinal))
                    list.Add(r);
                CollectGroup(child, group, list);
            }
        }
    }
}
