/*
 * Edits the month part of a date, either as a number or as a full or abbreviated month name, and
 * offers a drop-down list of the twelve months. The Pattern property picks the segment through
 * CreateSegment. A later change rebuilds that segment and, when a segments executor exists, puts
 * it into the executor's document at FieldIndex. The drop-down is a FieldDropDownCombo that
 * AttachDropDown inserts into the template's PART_ContentRoot grid and DetachDropDown removes, and
 * IsDropDownOpen follows the combo's open state under a coerce rule. Editor text changes raise
 * ItemsSourceChanged, which re-selects the matching list entry; entering or leaving edit mode
 * opens or cancels the list on a deferred dispatcher pass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using System.Globalization;
using GrapeCity.Windows.Text;
using GrapeCity.Spreadsheet.IO.OpenXml;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Represents a DateMonthField.
    /// </summary>
    [TemplatePart(Name = "PART_ContentRoot", Type = typeof(Grid))]
    [DesignTimeVisible(false)]
    public class DateMonthField : DateInputField, IDropDown, IListDropDown
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DateMonthField" /> class.
        /// </summary>
        public DateMonthField()
        {
            // Pattern still holds its registered default, Number, at this point, so the field
            // starts with the numeric segment; the subscription below routes later editor text
            // changes through RaiseSelectionChanged into HandleSelectionChanged, which keeps the
            // list's selection in step with the typed value.
            segment = CreateSegment(Pattern);

            ((IListDropDown)this).ItemsSourceChanged += HandleSelectionChanged;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DateMonthField" /> class which use the pattern specified by <paramref name="pattern" />.
        /// </summary>
        /// <param name="pattern">The month pattern for this field.</param>
        public DateMonthField(MonthPattern pattern)
        {
            // The enum check comes first, so an undefined MonthPattern fails here with an
            // ArgumentException carrying the numeric value instead of reaching CreateSegment's
            // default case.
            if (!ControlBase.IsEnumDefined(typeof(MonthPattern), pattern))
            {
                throw new ArgumentException(SR.GetString("InvalidEnumValue", typeof(MonthPattern).Name, ((UInt64)pattern).ToString()), "pattern");
            }

            this.segment = CreateSegment(pattern);

            // The segment is already built for this pattern, but assigning a non-default Pattern
            // still fires OnPropertyChanged, which builds the segment a second time and copies the
            // prompt character into it.
            this.Pattern = pattern;

            ((IListDropDown)this).ItemsSourceChanged += HandleSelectionChanged;
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Identifies the <see cref="Pattern"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PatternProperty =
            DependencyProperty.Register(
                "Pattern",
                typeof(MonthPattern),
                typeof(DateMonthField),
                new PropertyMetadata(MonthPattern.Number, OnPropertyChanged),
                IsValidEnumValueMonthPattern);

        /// <summary>
        /// Identifies the <see cref="AllowDropDownOpen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowDropDownOpenProperty =
            DependencyProperty.Register(
                nameof(AllowDropDownOpen),
                typeof(bool),
                typeof(DateMonthField),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="AutoOpenDropDown"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AutoOpenDropDownProperty =
            DependencyProperty.Register(
                nameof(AutoOpenDropDown),
                typeof(bool),
                typeof(DateMonthField),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="IsDropDownOpen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register(
                nameof(IsDropDownOpen),
                typeof(bool),
                typeof(DateMonthField),
                new UIPropertyMetadata(false,
                    new PropertyChangedCallback(OnIsDropDownOpenChanged),
                    new CoerceValueCallback(CoerceIsDropDownOpen)));

        #endregion

        #region Fields

        /// <summary>
        /// Concrete type follows Pattern: NumericSegment for Number, ItemListSegment for the two
        /// name patterns; the Items and SelectedIndex members cast it on that basis, so it must be
        /// replaced whenever Pattern changes.
        /// </summary>
        private ISegment segment;

        /// <summary>
        /// Backing delegate for the explicitly implemented IListDropDown.ItemsSourceChanged event;
        /// only RaiseSelectionChanged invokes it.
        /// </summary>
        private EventHandler itemsSourceChanged;

        /// <summary>
        /// Looked up again from the current template on every AttachDropDown, so after a template
        /// change it refers to the new grid.
        /// </summary>
        private Grid partRoot;

        private const string PART_Root = "PART_ContentRoot";

        /// <summary>
        /// Created on the first AttachDropDown that finds a template root and then kept across
        /// detach and attach, so the same combo instance moves into each new template.
        /// </summary>
        private FieldDropDownCombo fieldDropDownCombo;

        /// <summary>
        /// Editor input container that carries the PreviewKeyDown hook; it keeps its last value
        /// when AttachDropDown finds no editor scope.
        /// </summary>
        private InputContainer targetElement;

        internal static RoutedUICommand switchDropDownCommand;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the <see cref="MonthPattern"/> value that specifies the date time pattern of this field.
        /// This is a dependency property.
        /// </summary>
        /// <returns>The <see cref="MonthPattern"/> value.</returns>
        public MonthPattern Pattern
        {
            get { return (MonthPattern)GetValue(PatternProperty); }
            set { SetValue(PatternProperty, value); }
        }

        internal override ISegment Segment
        {
            get { return segment; }
        }

        internal static RoutedUICommand SwitchDropDownCommand
        {
            get
            {
                // EnsureCommand fills the static field by reference on first access; later reads
                // take the cached instance from the else branch.
                if (DateMonthField.switchDropDownCommand == null)
                {
                    return CommandBindingHelper.EnsureCommand(
                        ref DateMonthField.switchDropDownCommand,
                        "SwitchDropDownCommand",
                        "SwitchDropDownCommand",
                        typeof(DateMonthField));
                }
                else
                {
                    return DateMonthField.switchDropDownCommand;
                }
            }
        }

        /// <summary>
        /// Null when the value holder is missing or is not a MonthField; CreateValueHolder produces
        /// a MonthField only when DateEditor exists.
        /// </summary>
        internal MonthField DisplayElement
        {
            get
            { return base.ValueHolder as MonthField; }
        }

        /// <summary>
        /// Gets or sets the value that indicates whether to open drop-down list automatically when focus entered this field.
        /// </summary>
        /// <returns>True to open drop-down automatically, otherwise false.</returns>
        public bool AutoOpenDropDown
        {
            get { return (bool)GetValue(AutoOpenDropDownProperty); }
            set { SetValue(AutoOpenDropDownProperty, value); }
        }

        /// <summary>
        /// When overridden in a derived class, gets or sets a value indicating whether the respective dropdown control is open.
        /// </summary>
        /// <returns>true to open the dropdown control; otherwise, false.</returns>
        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        /// <summary>
        /// When overridden in a derived class, gets or sets whether allow the respective dropdown open.
        /// </summary>
        /// <returns>The value of this property true to allow open the dropdown control; otherwise, false.</returns>
        public bool AllowDropDownOpen
        {
            get { return (bool)GetValue(AllowDropDownOpenProperty); }
            set { SetValue(AllowDropDownOpenProperty, value); }
        }
        #endregion

        #region Events

        event EventHandler IListDropDown.ItemsSourceChanged { add { this.itemsSourceChanged += value; } remove { this.itemsSourceChanged -= value; } }
        /// <summary>
        /// The delegate is copied before the null check so the check and the call see the same
        /// handler list.
        /// </summary>
        internal void RaiseSelectionChanged(EventArgs e)
        {
            EventHandler h = this.itemsSourceChanged;
            if (h != null)
                h(this, e);
        }

        /// <summary>
        /// The list is rebuilt on every read from the current segment; for the name patterns it is
        /// the segment items' texts in item order, so month 1 comes first.
        /// </summary>
        string[] IListDropDown.Items
        {
            get
            {
                List<string> items = new List<string>();
                if (this.Pattern == MonthPattern.Number)
                {
                    // In Number mode the list is the twelve months padded to the segment's minimum
                    // length, "01" through "12"; the segment itself takes 0 to 99.
                    var seg = (NumericSegment)this.Segment;
                    var pl = seg.MinimumLength;
                    for (int i = 1; i <= 12; i++)
                    {
                        items.Add(i.ToString("D" + pl.ToString()));
                    }
                }
                else
                {
                    var segment = (ItemListSegment)this.Segment;
                    var segitems = segment.Items;
                    foreach (var item in segitems)
                    {
                        items.Add(item.Text);
                    }
                }
                return items.ToArray();
            }
        }

        /// <summary>
        /// Maps the segment's current value to a list index so EnsureSelectedItemVisible can select
        /// the matching entry in the combo.
        /// </summary>
        int IListDropDown.SelectedIndex
        {
            get
            {
                if (this.Pattern == MonthPattern.Number)
                {
                    var seg = (NumericSegment)this.Segment;
                    var value = seg.Value;
                    // A value outside 1 to 12 has no matching list entry, so -1 reports
                    // "no selection".
                    if (value < 1 || value > 12)
                        return -1;
                    // The list starts at month 1, so a value of 7 maps to index 6.
                    return value - 1;
                }
                else
                {
                    // For the name patterns the segment's own SelectedIndex is used directly,
                    // since the list was built from its items in the same order.
                    var segment = (ItemListSegment)this.Segment;
                    return segment.SelectedIndex;
                }
            }
            // An index of -1 is ignored in both modes, so a cleared drop-down selection leaves the
            // typed month as it is.
            set
            {
                if (value != -1)
                {
                    if (this.Pattern == MonthPattern.Number)
                    {
                        var segment = (NumericSegment)this.Segment;
                        string text;
                        if (value != -1)
                        {
                            // Index to month: index 6 becomes month 7, formatted with
                            // MinimumLength digits, so "07" when that length is 2.
                            var numValue = 1 + value;
                            text = numValue.ToString("D" + segment.MinimumLength.ToString());
                        }
                        else
                            text = string.Empty;
                        // The caret position is taken from the old selection end, clamped to the
                        // old text length, before the text is replaced, and the selection is then
                        // collapsed to that position.
                        int selectionStart = Math.Min(segment.SelectionEnd, segment.Length);
                        segment.SetText(ref text);
                        segment.SetSelection(selectionStart, selectionStart);
                    }
                    else
                    {
                        var segment = (ItemListSegment)this.Segment;
                        segment.SelectedIndex = value;
                    }
                }
            }
        }

        /// <summary>
        /// Interface entry points for the owning editor; they forward to the same private methods
        /// that OnApplyTemplate, OnAttached and OnDetach use.
        /// </summary>
        void IListDropDown.AttachDropDown()
        {
            this.AttachDropDown();
        }

        void IListDropDown.DetachDropDown()
        {
            this.DetachDropDown();
        }
        #endregion
        #region Methods

        /// <summary>
        /// Auto-open is queued at Background priority so it runs after base.OnEditEnter and
        /// higher-priority queued work; OnActiveChanging_BeginInvoke then opens the list only when
        /// both AllowDropDownOpen and AutoOpenDropDown are true.
        /// </summary>
        internal override void OnEditEnter()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(this.OnActiveChanging_BeginInvoke));
            base.OnEditEnter();
        }

        internal override void OnEditLeave()
        {
            // Closing is deferred in the same way, so the list is cancelled after leaving edit
            // mode has completed.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(this.DateMonthField_OnActiveChanged));
            base.OnEditLeave();
        }

        void CancelDropDown()
        {
            if (this.IsDropDownOpen)
            {
                // Clearing the local value lets the property fall back to its other value sources;
                // only if one of them still yields true is false then set as a local value.
                this.ClearValue(DateMonthField.IsDropDownOpenProperty);

                if (this.IsDropDownOpen)
                    this.IsDropDownOpen = false;
            }
        }

        /// <summary>
        /// Runs the base type's shared setup, points the default style key at this type, and
        /// registers a class handler so item clicks raised by any instance's combo reach
        /// OnItemMouseDown.
        /// </summary>
        static DateMonthField()
        {
            DateInputField.InitializeDateFieldType();
            System.Type ownerType = typeof(DateMonthField);
            DefaultStyleKeyProperty.OverrideMetadata(ownerType, new FrameworkPropertyMetadata(ownerType));
            EventManager.RegisterClassHandler(ownerType, FieldDropDownCombo.ItemMouseDownEvent, new RoutedEventHandler(OnItemMouseDown));
        }

        internal FieldDropDownCombo FieldDropDown
        {
            get { return this.fieldDropDownCombo; }
        }

        /// <summary>
        /// Handlers are added on each call, so every AttachDropDown must be matched by a
        /// DetachDropDown, as OnApplyTemplate and OnAttached do, or the open, close and key
        /// handlers would run more than once.
        /// </summary>
        private void AttachDropDown()
        {
            this.partRoot = GetTemplateChild(PART_Root) as Grid;
            if (this.partRoot != null)
            {
                if (this.fieldDropDownCombo == null)
                {
                    this.fieldDropDownCombo = new FieldDropDownCombo();
                }

                this.fieldDropDownCombo.DropDownOpened += this.field_DropDownOpened;
                this.fieldDropDownCombo.DropDownClosed += this.field_DropDownClosed;

                // The Contains and IsDescendantOf checks keep the combo from being added to the
                // grid twice; WPF allows an element only one logical parent.
                if (!this.partRoot.Children.Contains(this.fieldDropDownCombo) &&
                    !this.fieldDropDownCombo.IsDescendantOf(this.partRoot))
                {
                    // Index 0 makes the combo the first child of the grid, so later children are
                    // drawn over it.
                    this.partRoot.Children.Insert(0, this.fieldDropDownCombo);
                }
            }

            if (this.Editor != null && this.Editor.UiScope != null)
            {
                this.targetElement = this.Editor.UiScope.InputContainer;
            }

            if (this.targetElement != null)
            {
                this.targetElement.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.targetElement_PreviewKeyDown));
            }
        }

        /// <summary>
        /// Reverses AttachDropDown: key hook, combo events, then the combo's removal from the grid;
        /// the combo instance stays for reuse, and RemoveHandler matches because delegates to the
        /// same method and target compare equal.
        /// </summary>
        private void DetachDropDown()
        {
            if (this.targetElement != null)
            {
                this.targetElement.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.targetElement_PreviewKeyDown));
            }

            if (this.fieldDropDownCombo != null)
            {
                this.fieldDropDownCombo.DropDownOpened -= this.field_DropDownOpened;
                this.fieldDropDownCombo.DropDownClosed -= this.field_DropDownClosed;
            }

            if (this.partRoot != null && this.fieldDropDownCombo != null)
            {
                this.partRoot.Children.Remove(this.fieldDropDownCombo);
            }
        }

        /// <summary>
        /// The combo's own open and close events are mirrored into IsDropDownOpen; closing goes
        /// through CancelDropDown so the property is cleared rather than forced.
        /// </summary>
        private void field_DropDownOpened(object sender, EventArgs e)
        {
            this.IsDropDownOpen = true;
        }

        private void field_DropDownClosed(object sender, EventArgs e)
        {
            CancelDropDown();
        }

        private static void OnItemMouseDown(object sender, RoutedEventArgs e)
        {
            var field = sender as DateMonthField;
            // Acts only on clicks whose source is this field's own combo, and only when an input
            // container exists; focus returns there and the event is marked handled.
            if (field != null && e.OriginalSource == field.fieldDropDownCombo && field.targetElement != null)
            {
                field.targetElement.Focus();
                e.Handled = true;
            }
        }

        private void CloseDropDown()
        {
            // Same clear-then-force pattern as CancelDropDown, applied to the combo's
            // ComboBox.IsDropDownOpen property.
            if (this.fieldDropDownCombo != null && this.fieldDropDownCombo.IsDropDownOpen)
            {
                this.fieldDropDownCombo.ClearValue(ComboBox.IsDropDownOpenProperty);

                if (this.fieldDropDownCombo.IsDropDownOpen)
                    this.fieldDropDownCombo.IsDropDownOpen = false;
            }
        }

        private void targetElement_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // While the list is open, every preview key press in the editor is offered to the
            // combo's HandleKeyDown first.
            if (this.IsDropDownOpen && this.fieldDropDownCombo != null)
            {
                this.fieldDropDownCombo.HandleKeyDown(e);
            }
        }

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Detaching before the base call takes the combo out of the old template's grid before
            // the new template is applied; attaching afterwards finds the new PART_ContentRoot.
            this.DetachDropDown();

            base.OnApplyTemplate();

            this.AttachDropDown();
        }

        /// <summary>
        /// With ensureVisible false, as on a pattern change, any open list is closed before its
        /// items are replaced; with true, as on opening, the items are refreshed and the current
        /// value's entry is selected.
        /// </summary>
        private void UpdateItemsSource(bool ensureVisible)
        {
            if (this.fieldDropDownCombo == null)
                return;

            if (!ensureVisible)
            {
                if (this.IsDropDownOpen)
                    this.IsDropDownOpen = false;
                if (this.fieldDropDownCombo != null && this.fieldDropDownCombo.IsDropDownOpen)
                    this.fieldDropDownCombo.IsDropDownOpen = false;
            }

            this.fieldDropDownCombo.ItemsSource = ((IListDropDown)this).Items;

            if (ensureVisible)
                this.EnsureSelectedItemVisible();
        }

        private void EnsureSelectedItemVisible()
        {
            if (this.IsDropDownOpen && this.fieldDropDownCombo != null)
            {
                var index = ((IListDropDown)this).SelectedIndex;
                // An index past the combo's item count leaves the combo's selection unchanged; -1,
                // for example month 0 or 13 in Number mode, clears it instead.
                if (index >= this.fieldDropDownCombo.Items.Count)
                    return;
                if (index == -1)
                {
                    this.fieldDropDownCombo.ClearValue(Selector.SelectedIndexProperty);
                    return;
                }
                this.fieldDropDownCombo.SelectedIndex = index;
            }
        }

        /// <summary>
        /// The text-change hook is added on attach; when the field is already initialized the
        /// drop-down is reattached so targetElement takes the new editor's input container.
        /// </summary>
        internal override void OnAttached()
        {
            base.OnAttached();
            if (this.Editor != null)
            {
                this.Editor.TextChanged += this.OnEditorTextChanged;
                if (this.IsInitialized)
                {
                    this.DetachDropDown();
                    this.AttachDropDown();
                }
            }
        }

        internal override void OnDetach()
        {
            if (this.Editor != null)
            {
                // Mirrors OnAttached: the text-change hook comes off and, once initialized, the
                // drop-down is detached before the base class detaches.
                this.Editor.TextChanged -= this.OnEditorTextChanged;
                if (this.IsInitialized)
                {
                    this.DetachDropDown();
                }
            }

            base.OnDetach();
        }

        internal void OnEditorTextChanged(object sender, EventArgs e)
        {
            // Only the editor's active field reacts, so typing in another field of the same editor
            // does not move this field's list selection.
            if (this.Editor != null && this.Editor.ActiveField == this)
            {
                RaiseSelectionChanged(EventArgs.Empty);
            }
        }

        internal void HandleSelectionChanged(object sender, EventArgs e)
        {
            this.EnsureSelectedItemVisible();
        }

        internal override CalendarHostBase CreateValueHolder()
        {
            // Returns null until a DateEditor is present; the MonthField holder receives the
            // current Pattern.
            if (DateEditor == null)
                return null;
            return new MonthField(DateEditor.ValueHolder, this.Pattern);
        }

        /// <summary>
        /// The two name patterns share ItemListSegment and differ only in the name array passed in;
        /// any other pattern value throws.
        /// </summary>
        private ISegment CreateSegment(MonthPattern pattern)
        {
            switch (pattern)
            {
                case MonthPattern.Number:
                    return new NumericSegment(2, 0, 99);
                case MonthPattern.FullMonthName:
                case MonthPattern.AbbreviatedMonthName:
                    return new ItemListSegment(CreateMonthNamesSegmentItems(pattern));
                default:
                    throw new ArgumentException("Invalid pattern.");
            }
        }

        /// <summary>
        /// Names are read from CalendarDefaults.Current once, when the segment is built.
        /// </summary>
        private ItemListSegment.SegmentItem[] CreateMonthNamesSegmentItems(MonthPattern pattern)
        {
            var items = new List<ItemListSegment.SegmentItem>();
            string[] months = null;
            switch (pattern)
            {
                case MonthPattern.FullMonthName:
                    months = CalendarDefaults.Current.MonthNames;
                    break;
                case MonthPattern.AbbreviatedMonthName:
                    months = CalendarDefaults.Current.AbbreviatedMonthNames;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(pattern));
            }

            // Only entries 0 to 11 are used; a shorter array throws, and entries past index 11 are
            // ignored.
            if (months.Length < 12)
                throw new ArgumentException("MonthNames");

            // Each item pairs a display name with its month number and alternative strings: month
            // 3 has both "03" and "3", while months 10 to 12 have only their two-digit form.
            items.Add(new ItemListSegment.SegmentItem(months[0], 1, new string[] { "01", "1" }));
            items.Add(new ItemListSegment.SegmentItem(months[1], 2, new string[] { "02", "2" }));
            items.Add(new ItemListSegment.SegmentItem(months[2], 3, new string[] { "03", "3" }));
            items.Add(new ItemListSegment.SegmentItem(months[3], 4, new string[] { "04", "4" }));
            items.Add(new ItemListSegment.SegmentItem(months[4], 5, new string[] { "05", "5" }));
            items.Add(new ItemListSegment.SegmentItem(months[5], 6, new string[] { "06", "6" }));
            items.Add(new ItemListSegment.SegmentItem(months[6], 7, new string[] { "07", "7" }));
            items.Add(new ItemListSegment.SegmentItem(months[7], 8, new string[] { "08", "8" }));
            items.Add(new ItemListSegment.SegmentItem(months[8], 9, new string[] { "09", "9" }));
            items.Add(new ItemListSegment.SegmentItem(months[9], 10, new string[] { "10" }));
            items.Add(new ItemListSegment.SegmentItem(months[10], 11, new string[] { "11" }));
            items.Add(new ItemListSegment.SegmentItem(months[11], 12, new string[] { "12" }));
            return items.ToArray();
        }

        /// <summary>
        /// Rebuilds the segment for the new pattern. With a segments executor the swap runs as an
        /// Execute operation on the shared document; without one only the field's own reference
        /// changes. Either way the list source and text snapshot are refreshed afterwards.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            var field = dp as DateMonthField;
            if (field != null)
            {
                var newValue = (MonthPattern)e.NewValue;
                if (field.SegmentsExecutor != null)
                {
                    field.SegmentsExecutor.Execute(new OperationCallback(ApplyPatternChange), field.SegmentsExecutor.CreateContext());
                }
                else
                {
                    field.Pattern = newValue;
                    field.segment = field.CreateSegment(newValue);
                    ((AbstractSegment)field.Segment).InheritPromptChar = true;
                    field.Segment.PromptChar = field.PromptChar;
                    ((AbstractSegment)field.Segment).InheritPromptChar = false;
                }

                field.UpdateItemsSource(false);
                field.UpdateTextSnapshot();

                void ApplyPatternChange(OperationTarget target, OperationContext context)
                {
                    field.Pattern = newValue;
                    var newSegment = field.CreateSegment(newValue);
                    ((AbstractSegment)newSegment).InheritPromptChar = true;
                    newSegment.PromptChar = field.PromptChar;
                    ((AbstractSegment)newSegment).InheritPromptChar = false;

                    // The replacement at FieldIndex is wrapped in BlockChanged and
                    // BlockChangeReleased only when the segment collection already reports
                    // IsModified; otherwise it is assigned plainly.
                    bool needFormatterChange = field.SegmentsExecutor.Document.Segments.IsModified;
                    if (needFormatterChange)
                    {
                        field.SegmentsExecutor.Document.Segments.BlockChanged();
                    }
                    field.SegmentsExecutor.Document.Segments[field.FieldIndex] = newSegment;
                    if (needFormatterChange)
                    {
                        field.SegmentsExecutor.Document.Segments.BlockChangeReleased();
                    }

                    // The field's own reference is updated after the document holds the new
                    // segment, the display element gets the current Formatter, and the target's
                    // selection is reset last.
                    field.segment = newSegment;
                    if (field.DisplayElement != null)
                        field.DisplayElement.Formatter = field.Formatter;

                    ((SegmentedText2)target).ResetSelection();
                }
            }
        }

        private static bool IsValidEnumValueMonthPattern(object value)
        {
            return ControlBase.IsEnumDefined(typeof(MonthPattern), value);
        }

        /// <summary>
        /// Opening needs the editor's UI scope to be a GcDateTime; the items are filled and the
        /// matching entry selected before the combo opens. On close, a submitted selection in a
        /// writable editor is synced on a later Background pass, provided the combo still has a
        /// selection then.
        /// </summary>
        private static void OnIsDropDownOpenChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            var field = dp as DateMonthField;
            if (field != null &&
                field.fieldDropDownCombo != null &&
                field.Editor != null &&
                field.Editor.UiScope != null)
            {
                var isDropDownOpen = (bool)e.NewValue;
                var gyDateTimeEditor = field.Editor.UiScope as GcDateTime;
                if (isDropDownOpen)
                {
                    if (gyDateTimeEditor != null)
                    {
                        field.UpdateItemsSource(true);
                        field.fieldDropDownCombo.IsDropDownOpen = true;
                    }
                }
                else
                {
                    field.CloseDropDown();
                    if (field.fieldDropDownCombo.SelectionSubmitted && !field.Editor.ReadOnly)
                    {
                        field.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(
                            delegate ()
                            {
                                if (field.fieldDropDownCombo != null &&
                                field.fieldDropDownCombo.SelectedIndex != -1)
                                {
                                    field.Editor.ProcessSyncDropDownData(field);
                                }
                            }));

                    }
                }
            }
            field.UpdateVisualState();
        }

        /// <summary>
        /// The requested value is kept only when AllowDropDownOpen is true and the date editor's
        /// own picker drop-down is closed, so this list does not open while the picker is open;
        /// without a combo the result is false.
        /// </summary>
        private static object CoerceIsDropDownOpen(DependencyObject dp, object value)
        {
            var field = dp as DateMonthField;
            if (field != null && field.fieldDropDownCombo != null)
            {
                var dateTimePickerIsDropDownOpen = false;
                if (field.DateEditor != null)
                    dateTimePickerIsDropDownOpen = field.DateEditor.IsDropDownOpenInternal;
                return field.AllowDropDownOpen && (bool)value && (dateTimePickerIsDropDownOpen == false);
            }
            return false;
        }

        internal override void UpdateVisualState(bool animate)
        {
            // The ActiveDropDown visual state applies only while the field is active and its list
            // is open; otherwise the base class picks the state.
            if (this.IsActive && this.IsDropDownOpen)
            {
                VisualStateManager.GoToState(this, "ActiveDropDown", animate);
            }
            else
            {
                base.UpdateVisualState(animate);
            }
        }

        /// <summary>
        /// Each attribute is written only when ShouldSerialize reports it: booleans as "1" or "0",
        /// Pattern as its integer value, numbers in invariant culture, and Value only when it is
        /// set.
        /// </summary>
        internal override void WriteFieldXml(XmlWriter writer)
        {
            writer.WriteStartElement(nameof(DateMonthField));

            if (this.ShouldSerialize(DateMonthField.AllowDropDownOpenProperty))
                writer.WriteAttributeString(nameof(AllowDropDownOpen), this.AllowDropDownOpen ? "1" : "0");
            if (this.ShouldSerialize(DateMonthField.AutoOpenDropDownProperty))
                writer.WriteAttributeString(nameof(AutoOpenDropDown), this.AutoOpenDropDown ? "1" : "0");
            if (this.ShouldSerialize(DateMonthField.PatternProperty))
                writer.WriteAttributeString(nameof(Pattern), ((int)this.Pattern).ToString(CultureInfo.InvariantCulture));
            if (this.ShouldSerialize(DateMonthField.PromptCharProperty))
                writer.WriteAttributeString(nameof(PromptChar), this.PromptChar.ToString(CultureInfo.InvariantCulture));
            if (this.ShouldSerialize(DateMonthField.SpinIncrementProperty))
                writer.WriteAttributeString(nameof(SpinIncrement), this.SpinIncrement.ToString(CultureInfo.InvariantCulture));
            if (this.ShouldSerialize(DateMonthField.ValueProperty) &&
                this.Value != null)
            {
                writer.WriteAttributeString(nameof(Value), ((int)this.Value).ToString(CultureInfo.InvariantCulture));
            }

            writer.WriteEndElement();
        }

        internal override void ReadFieldXml(XmlReader reader)
        {
            // Attributes are read in whatever order they appear; unknown names are skipped and
            // PromptChar takes the first character of its attribute.
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    switch (reader.Name)
                    {
                        case nameof(AllowDropDownOpen):
                            this.AllowDropDownOpen = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case nameof(AutoOpenDropDown):
                            this.AutoOpenDropDown = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case nameof(Pattern):
                            // Setting Pattern rebuilds the segment through OnPropertyChanged, and
                            // the property's validation callback rejects numbers that are not
                            // defined MonthPattern values.
                            this.Pattern = (MonthPattern)int.Parse(reader.Value);
                            break;
                        case nameof(PromptChar):
                            this.PromptChar = reader.Value[0];
                            break;
                        case nameof(SpinIncrement):
                            this.SpinIncrement = int.Parse(reader.Value);
                            break;
                        case nameof(Value):
                            this.Value = int.Parse(reader.Value);
                            break;
                    }

                }
                while (reader.MoveToNextAttribute());
            }
        }

        private void OnActiveChanging_BeginInvoke()
        {
            if (this.AllowDropDownOpen && this.AutoOpenDropDown)
            {
                this.IsDropDownOpen = true;
            }
        }

        private void DateMonthField_OnActiveChanged()
        {
            this.CancelDropDown();
        }
        #endregion

        public object FieldIndex { get; set; }
        public bool ShouldSerialize(global::System.Windows.DependencyProperty allowDropDownOpenProperty) => default!;
    }
}
