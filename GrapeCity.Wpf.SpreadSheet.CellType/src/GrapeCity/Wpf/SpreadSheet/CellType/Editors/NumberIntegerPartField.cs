/*
 * Edits the integer part of a number editor. It exposes Value, GroupSeparator and SpinIncrement as
 * dependency properties, plus MinDigits, MaxDigits and group sizes. While no editor is attached,
 * digit bounds and group sizes sit in tags and the separator and value are stored as local values;
 * OnTagsRestored and RestoreLocalValues replay them into the IntegerSegment once it exists. Value
 * changes are merged with the fraction segment's value and pushed into the DigitFormatter through
 * SegmentsExecutor. Spin commands compute a new value clamped to the editor's effective range. A
 * pending text prefix is folded into the shown text, caret and IME offsets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.Spreadsheet;
using GrapeCity.Windows.Text;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Represents the entity field for editing the integer part in <see cref="GcNumber"/>.
    /// </summary>
    [DesignTimeVisible(false)]
    public class NumberIntegerPartField : NumberField, ISpinable, SpinnableField, INotifyPropertyChanged
    {
        /// <summary>
        /// Keys passed to GetTag/SetTag. Each is created lazily by its setter and reset to null by
        /// OnTagsReset. A null key means the getter falls back to its default (0 for MinDigits, 28
        /// for MaxDigits, null for group sizes).
        /// </summary>
        private object minDigitsTag;
        private object maxDigitsTag;
        private object groupSizesTag;
        private decimal cachedValue;
        /// <summary>
        /// Text assigned through the DisplayText setter. When it is longer than Text, its extra
        /// leading characters are shown before the segment text and are counted by the IME and
        /// caret members below.
        /// </summary>
        private string pendingText;
        /// <summary>
        /// Backing delegate for the explicitly implemented INotifyPropertyChanged event; in this
        /// class it is raised only by the GroupSizes setter.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;

        public static readonly DependencyProperty SpinIncrementProperty;
        public static readonly DependencyProperty GroupSeparatorProperty;
        public static readonly DependencyProperty ValueProperty;

        /// <summary>
        /// False while group sizes are being rebuilt under syncRoot. The GroupSizes getter skips
        /// the lock only when this is true and the collection already exists.
        /// </summary>
        private bool groupSizesReady;
        internal ObservableCollection<IntegerItem> groupSizesItems;
        private bool isValueSyncing;
        /// <summary>
        /// Starts true. SetDigitRange clears it whenever the maximum actually changes, and
        /// ResetMaxDigits sets it back after restoring the maximum.
        /// </summary>
        private bool isMaxDigitsDefault = true;
        /// <summary>
        /// Guards groupSizesItems, groupSizesReady and the derived GroupSizeArray, so the
        /// collection and the array stay consistent while either is rebuilt.
        /// </summary>
        private readonly object syncRoot = new object();

        #region Constructors/Destructor.

        /// <summary>
        /// Initializes a new instance of the <see cref="NumberIntegerPartField"/> class.
        /// </summary>
        public NumberIntegerPartField()
        { }

        static NumberIntegerPartField()
        {
            // Runs before any registration below, so NumberField's static setup happens before
            // this type adds its own metadata and commands.
            NumberField.EnsureTypeInitialized();
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumberIntegerPartField),
                new FrameworkPropertyMetadata(typeof(NumberIntegerPartField)));
            Type typeNumberIntegerPartField = typeof(NumberIntegerPartField);
            // Reuses the editor control's SpinIncrement property with a default of 1 and the
            // Inherits option, so a value set on an ancestor flows down unless it is set locally.
            // CoerceSpinIncrement can still replace the result.
            SpinIncrementProperty = FieldsEditorControl.SpinIncrementProperty.AddOwner(typeNumberIntegerPartField,
                new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.Inherits,
                null, new CoerceValueCallback(CoerceSpinIncrement)));
            // The default separator is the first character of the current thread culture's
            // NumberGroupSeparator, read once when the type initializes. Later culture changes do
            // not alter this default, but InitializeGroupSeparator reads the culture again on
            // attach.
            GroupSeparatorProperty = DependencyProperty.Register(nameof(GroupSeparator), typeof(char),
                typeNumberIntegerPartField, new FrameworkPropertyMetadata(
                    Thread.CurrentThread.CurrentCulture.NumberFormat.NumberGroupSeparator[0],
                    FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure,
                    new PropertyChangedCallback(OnGroupSeparatorChanged),
                    new CoerceValueCallback(CoerceGroupSeparator)), new ValidateValueCallback(IsValidGroupSeparator));
            // Value is a nullable decimal with a default of 0. It binds two-way by default and
            // pushes to its source on LostFocus. Every assignment passes through OnCoerceValue
            // before OnValueChanged sees it.
            ValueProperty = DependencyProperty.Register("Value", typeof(decimal?),
                typeNumberIntegerPartField, new FrameworkPropertyMetadata(new decimal(0),
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                new PropertyChangedCallback(OnValueChanged), new CoerceValueCallback(OnCoerceValue),
                true, System.Windows.Data.UpdateSourceTrigger.LostFocus));
            // Binds the Up and Down keys to the spin commands. Both commands share CanExecuteSpin,
            // which takes the direction from the command it is asked about.
            CommandBindingHelper.RegisterCommandHandler(typeNumberIntegerPartField, FieldsEditingCommands.SpinUp,
                new ExecutedRoutedEventHandler(ExecuteSpinUp), new CanExecuteRoutedEventHandler(CanExecuteSpin),
                new InputGesture[] { new KeyGesture(Key.Up) });
            CommandBindingHelper.RegisterCommandHandler(typeNumberIntegerPartField, FieldsEditingCommands.SpinDown,
                new ExecutedRoutedEventHandler(ExecuteSpinDown), new CanExecuteRoutedEventHandler(CanExecuteSpin),
                new InputGesture[] { new KeyGesture(Key.Down) });
        }

        internal static void ExecuteSpinUp(object sender, ExecutedRoutedEventArgs e)
        {
            NumberIntegerPartField integerpart = sender as NumberIntegerPartField;
            // Acts only when an editor is attached, editable and enabled, and Spin.p_axq is true.
            // Otherwise the command does nothing.
            if (integerpart != null && integerpart.Editor != null && !integerpart.Editor.ReadOnly &&
                integerpart.Editor.Enabled && integerpart.Editor.Spin.p_axq)
            {
                // A null parameter falls back to SpinIncrement. CanExecuteSpin refuses non-int
                // parameters, so the cast relies on that check having run.
                integerpart.DoSpinUp(e.Parameter == null ? integerpart.SpinIncrement : (int)e.Parameter);
            }
        }

        internal static void ExecuteSpinDown(object sender, ExecutedRoutedEventArgs e)
        {
            NumberIntegerPartField integerpart = sender as NumberIntegerPartField;
            if (integerpart != null && integerpart.Editor != null && !integerpart.Editor.ReadOnly &&
                integerpart.Editor.Enabled && integerpart.Editor.Spin.p_axq)
            {
                integerpart.DoSpinDown(e.Parameter == null ?
                    integerpart.SpinIncrement : (int)e.Parameter);
            }
        }
        /// <summary>
        /// Leaves the event unhandled when another handler already handled it, the sender is not
        /// spinnable, or the field cannot spin. That way CanExecute stays at its default and other
        /// handlers may still decide.
        /// </summary>
        internal static void CanExecuteSpin(object sender, CanExecuteRoutedEventArgs e)
        {
            // If has been marked as handled, then skip.
            if (e.Handled || !(sender is SpinnableField))
                return;
            // if not a valid parameter then skip.
            if (e.Parameter != null && !(e.Parameter is int))
                return;
            NumberIntegerPartField integerpart = sender as NumberIntegerPartField;
            if (integerpart != null && integerpart.Editor != null && !integerpart.Editor.ReadOnly
                && integerpart.Editor.Enabled && integerpart.Editor.Spin.p_axq)
            {
                // The host editor decides whether spinning by this increment is possible. The
                // increment is passed as a decimal, and the flag is true only for SpinUp.
                e.CanExecute = integerpart.HostEditor.CanSpinField(integerpart,
                        (decimal)(e.Parameter == null ? integerpart.SpinIncrement : (int)e.Parameter),
                        FieldsEditingCommands.SpinUp == e.Command);
                e.Handled = true;
            }
        }
        #endregion
        #region Properties. (Public)
        /// <summary>
        /// Gets or sets the character used for digit grouping.
        /// </summary>
        /// <value>The character used for digit grouping. It can be any character except numeric character. The default value is
        /// the current format culture's group separator.</value>
        public char GroupSeparator
        {
            get { return (char)GetValue(GroupSeparatorProperty); }
            set { SetValue(GroupSeparatorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the number of digits in each group to the left of the decimal of currency values.
        /// </summary>
        /// <value>The number of digits in each group to the left of the decimal of currency values. The default value is an
        /// System.Int32[] with one element set to the value of 3.</value>
        public ObservableCollection<IntegerItem> GroupSizes
        {
            get
            {
                // Double-checked lazy creation. The fast path returns the existing collection, and
                // the lock is taken only when it has not been built yet or a rebuild is under way.
                if (!groupSizesReady || groupSizesItems == null)
                {
                    lock (syncRoot)
                    {
                        if (groupSizesItems == null)
                        {
                            groupSizesReady = false;
                            // Built from GroupSizeArray when one exists, from the current
                            // culture's NumberGroupSizes in the designer, and left empty
                            // otherwise.
                            var temp = new ObservableCollection<IntegerItem>();
                            if (GroupSizeArray != null)
                            {
                                foreach (var value in GroupSizeArray)
                                {
                                    temp.Add((IntegerItem)value);
                                }
                            }
                            else if (DesignerProperties.GetIsInDesignMode(this))
                            {
                                int[] groupSizes = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSizes;
                                for (int i = 0; i < groupSizes.Length; i++)
                                {
                                    temp.Add(new IntegerItem(groupSizes[i]));
                                }
                            }
                            // Subscribing before publishing means any later edit to the collection
                            // is written back to GroupSizeArray by OnGroupSizesCollectionChanged.
                            temp.CollectionChanged += OnGroupSizesCollectionChanged;
                            groupSizesItems = temp;
                            groupSizesReady = true;
                        }
                    }
                }
                return groupSizesItems;
            }
            set
            {
                // Null is rejected. Assigning the collection that is already held does nothing,
                // not even a notification.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                if (value != groupSizesItems)
                {
                    lock (syncRoot)
                    {
                        groupSizesReady = false;
                        var count = value.Count;
                        var list = new List<int>(count);
                        for (var i = 0; i < count; i++)
                        {
                            var groupSize = (int)value[i];
                            // Zero sizes are dropped except in the last position. For example,
                            // {3,0,2} becomes {3,2}, while {3,2,0} stays {3,2,0}.
                            if (groupSize != 0 || i == (count - 1))
                            {
                                list.Add(groupSize);
                            }
                        }
                        // Pushed into the segment (or into the tag) before the collection is
                        // swapped, so GroupSizeArray already matches the new collection when it is
                        // published.
                        GroupSizeArray = list.ToArray();
                        if (groupSizesItems != null)
                        {
                            // Unsubscribing keeps edits to the old collection from overwriting the
                            // sizes that came from the new one.
                            groupSizesItems.CollectionChanged -= OnGroupSizesCollectionChanged;
                            groupSizesItems = null;
                        }
                        groupSizesItems = value;
                        groupSizesItems.CollectionChanged += OnGroupSizesCollectionChanged;
                        groupSizesReady = true;
                    }
                    // Notifications are raised after the lock is released, so listeners that read
                    // GroupSizes do not run while the lock is held.
                    if (propertyChanged != null)
                    {
                        propertyChanged(this, new PropertyChangedEventArgs(nameof(GroupSizes)));
                    }
                    if (HostEditor != null)
                    {
                        HostEditor.OnTextCommitted(nameof(GroupSizes));
                    }
                }
            }
        }

        private void OnGroupSizesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Rebuilds GroupSizeArray from the whole current collection after any add, remove or
            // replace, using the same zero-dropping rule as the setter.
            lock (syncRoot)
            {
                this.groupSizesReady = false;
                var count = groupSizesItems.Count;
                var list = new List<int>(count);
                for (var i = 0; i < count; i++)
                {
                    var groupSize = (int)groupSizesItems[i];
                    if (groupSize != 0 || i == (count - 1))
                    {
                        list.Add((int)groupSizesItems[i]);
                    }
                }
                GroupSizeArray = list.ToArray();
                this.groupSizesReady = true;
            }
            // Tells the host editor that GroupSizes changed, just as the setter does.
            if (HostEditor != null)
            {
                HostEditor.OnTextCommitted(nameof(GroupSizes));
            }
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add
            {
                this.propertyChanged += value;
            }
            remove
            {
                this.propertyChanged -= value;
            }
        }

        internal int[] GroupSizeArray
        {
            get
            {
                // Without an editor, the getter returns the tagged array or null. With an editor,
                // the segment is the only source and the tag is ignored.
                if (Editor == null)
                {
                    if (groupSizesTag != null)
                    {
                        return (int[])GetTag(groupSizesTag);
                    }
                    return null;
                }
                return NumberSegmentPart.GroupSizes;
            }
            set
            {
                // Null is rejected. The tag key is created even when an editor is attached, so
                // OnTagsRestored can later replay the sizes.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                if (groupSizesTag == null)
                {
                    groupSizesTag = new object();
                }
                if (Editor != null)
                {
                    if (SegmentsExecutor != null)
                    {
                        // When an executor exists, the change runs as a segments operation and the
                        // selection is reset inside it. Otherwise the segment is updated directly.
                        SegmentsExecutor.m_ajx(delegate (OperationTarget segs, OperationContext args)
                        {
                            NumberSegmentPart.GroupSizes = value;
                            ((SegmentedText2)segs).ResetSelection();
                        }, false, true, false);
                    }
                    else
                    {
                        NumberSegmentPart.GroupSizes = value;
                    }
                    // The tag stores what the segment holds after the assignment rather than the
                    // passed array, so a restore replays the sizes the segment accepted.
                    SetTag(groupSizesTag, NumberSegmentPart.GroupSizes);
                }
                else
                {
                    SetTag(groupSizesTag, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the value in this integer part field.
        /// </summary>
        /// <value>The value in this integer part field. The default value is zero.</value>
        [TypeConverter(typeof(DecimalConverter))]
        internal decimal? Value
        {
            get { return (decimal?)GetValue(ValueProperty); } 
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets the minimum number of integer digits.
        /// </summary>
        /// <value>The minimum number of integer digits. The default value is 1.</value>
        [DefaultValue(1)]
        public int MinDigits
        {
            get
            {
                // Without an editor, a stored tag wins; if there is none, the getter returns 0.
                if (Editor == null)
                {
                    if (minDigitsTag != null)
                    {
                        return (int)this.GetTag(minDigitsTag);
                    }
                    else
                    {
                        return 0;
                    }
                }
                return NumberSegmentPart.MinDigits;
            }
            set
            {
                if (minDigitsTag == null)
                {
                    minDigitsTag = new object();
                }
                if (Editor != null)
                {
                    // Validation applies only with an editor attached: the value must lie in
                    // 0..MaxDigits. Without an editor the value is tagged unchecked and is
                    // validated later when OnTagsRestored assigns it again.
                    if ((value < 0) || (value > MaxDigits))
                    {
                        throw new ArgumentException(SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument",
                            "MinDigits", value, 0, MaxDigits), "MinDigits");
                    }
                    // Keeps the current maximum and changes only the minimum. The tag then records
                    // what the segment ended up with.
                    SetDigitRange(value, MaxDigits);
                    this.SetTag(minDigitsTag, NumberSegmentPart.MinDigits);
                    HostEditor.OnTextCommitted(nameof(MinDigits));
                }
                else
                {
                    this.SetTag(minDigitsTag, value);
                }
            }
        }

        // Indicates whether MinDigits differs from its default value.
        private bool IsMinDigitsChanged()
        {
            return (MinDigits != 1);
        }

        /// <summary>
        /// Gets or sets the maximum number of integer digits.
        /// </summary>
        /// <value>The maximum number of integer digits. The default value is 28.</value>
        [DefaultValue(28)]
        public int MaxDigits
        {
            get
            {
                // Without an editor, a stored tag wins; if there is none, the getter returns 28.
                if (Editor == null)
                {
                    if (maxDigitsTag != null)
                    {
                        return (int)this.GetTag(maxDigitsTag);
                    }
                    else
                    {
                        return 28;
                    }
                }
                return NumberSegmentPart.MaxDigits;
            }

            set
            {
                if (maxDigitsTag == null)
                {
                    maxDigitsTag = new object();
                }
                if (Editor != null)
                {
                    // The upper bound is DigitFormatter.MaxAllowedDigits, and MaxDigits may not fall below
                    // MinDigits.
                    if ((value < 0) || (value > DigitFormatter.MaxAllowedDigits))
                    {
                        throw new ArgumentException(SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument",
                            "MaxDigits", value.ToString(), MinDigits, 28), "MaxDigits");
                    }
                    // Checked after the range test. For example, with MinDigits 5, setting 3 fails
                    // here even though 3 is within range.
                    if (value < MinDigits)
                    {
                        throw new ArgumentException(SR.GetString("ArgumentOutOfRangeException.InvalidLowBoundArgument",
                            "MaxDigits", value, MinDigits), "MaxDigits");
                    }
                    // Because SetDigitRange compares the new maximum with the current one, any
                    // actual change here clears isMaxDigitsDefault.
                    SetDigitRange(MinDigits, value);
                    this.SetTag(maxDigitsTag, NumberSegmentPart.MaxDigits);
                    HostEditor.OnTextCommitted(nameof(MaxDigits));
                }
                else
                {
                    this.SetTag(maxDigitsTag, value);
                }
            }
        }

        // Indicates whether MaxDigits differs from its default value.
        private bool IsMaxDigitsChanged()
        {
            return (MaxDigits != 28);
        }
        #endregion
        #region Properties. (Internal)

        internal IntegerSegment NumberSegmentPart
        {
            get
            {
                // Null when no editor is attached (Segment is then null) or the segment is not an
                // IntegerSegment.
                return Segment as IntegerSegment;
            }
        }

        internal bool IsMaxDigitsDefault
        {
            get
            {
                return isMaxDigitsDefault;
            }
        }

        internal bool IsValueSyncing
        {
            // Set only around the write in SyncValueWithEditor. While it is true, OnCoerceValue
            // passes the value through and HandleValueChanged does not push it back into the
            // segments.
            get { return isValueSyncing; }
            set { isValueSyncing = value; }
        }
        internal override bool HasLocalEdits
        {
            get
            {
                // True once Text or Value has been given a value through IsSetValue.
                // RestoreLocalValues uses this to decide whether to reapply a stored value.
                return IsSetValue(NumberField.TextProperty) || IsSetValue(ValueProperty);
            }
        }
        #endregion
        #region Public and internal methods.
        internal void SetDigitRange(int minDigits, int maxDigits)
        {
            // Captured before the segment changes, because MaxDigits reads from the segment and
            // would already show the new bound afterwards.
            bool isMaxdigitsChanged = maxDigits != MaxDigits;
            if (SegmentsExecutor != null)
            {
                // Inside an executor operation the bounds change and the selection is reset
                // together. Without an executor only the bounds change.
                SegmentsExecutor.m_ajx(delegate (OperationTarget segs, OperationContext args)
                {
                    NumberSegmentPart.SetDigitBounds(minDigits, maxDigits);
                    ((SegmentedText2)segs).ResetSelection();
                }, false, true, false);
            }
            else
            {
                NumberSegmentPart.SetDigitBounds(minDigits, maxDigits);
            }
            // To keep the property consistent, the value of isMaxDigitsDefault should be reset
            // when MaxDigits is changed by program or user interaction.
            if (isMaxdigitsChanged)
            {
                isMaxDigitsDefault = false;
            }
        }

        internal void ResetMaxDigits()
        {
            // Goes through the MaxDigits setter, so validation and SetDigitRange run; that may
            // clear isMaxDigitsDefault. Setting the flag afterwards is therefore required for it
            // to end up true.
            MaxDigits = DigitFormatter.MaxAllowedDigits;
            isMaxDigitsDefault = true;
        }

        internal void ResetMaxDigitsToDefault()
        {
            ResetMaxDigits();
        }

        internal void SyncValueWithEditor()
        {
            // Both branches take the value from the segment. The first writes it into Value under
            // IsValueSyncing. The second coerces Value while p_gbr is set, so CoerceValueCore
            // returns the segment's value.
            if (p_dxx && !p_dxy && !p_gbt)
            {
                // Comparing nullable decimals treats two nulls as equal, so no write happens when
                // both are empty.
                if (HostEditor != null && Value != NumberSegmentPart.Value)
                {
                    IsValueSyncing = true;
                    Value = NumberSegmentPart.Value;
                    IsValueSyncing = false;
                }
            }
            else
            {
                p_gbr = true;
                CoerceValue(ValueProperty);
                p_gbr = false;
            }
        }

        internal void ApplyGroupSeparator(char separator)
        {
            try
            {
                // The segment may refuse the separator with an ArgumentException, which is
                // rethrown with a message naming the separator and GroupSeparator.
                NumberSegmentPart.GroupSeparator = separator;
                HostEditor.TypedSegments.ResetSelection();
            }
            catch (ArgumentException)
            {
                throw new ArgumentException(SR.GetString("FormatException.ConvertInvalidPrimitive", separator,
                    "GroupSeparator"));
            }
        }

        internal override void OnTagsRestored()
        {
            // Replays tagged digit bounds and group sizes into the live properties. Missing tags
            // fall back to a minimum of 1 and a maximum of 28.
            base.OnTagsRestored();
            // Digits
            object digits = null;
            if (minDigitsTag != null)
            {
                digits = GetTag(minDigitsTag);
            }
            object maxDigits = null;
            if (maxDigitsTag != null)
            {
                maxDigits = GetTag(maxDigitsTag);
            }
            else
            {
                maxDigits = 28;
            }
            int digitsValue, maxDigitsValue;
            if (digits != null && maxDigits != null)
            {
                digitsValue = (int)digits;
                maxDigitsValue = (int)maxDigits;
            }
            else if (digits != null)
            {
                digitsValue = (int)digits;
                maxDigitsValue = 28;
            }
            else if (maxDigits != null)
            {
                maxDigitsValue = (int)maxDigits;
                digitsValue = 1;
            }
            else
            {
                digitsValue = 1;
                maxDigitsValue = 28;
            }
            // The MinDigits setter requires the minimum not to exceed the current MaxDigits. For
            // example, with a current maximum of 3 and a restored minimum of 5 and maximum of 10,
            // the maximum is first raised to 28, then 5 and 10 are applied.
            if (MaxDigits < digitsValue)
            {//If the maximum digits is less than minimum, then restore the maximum digits to default value.
                MaxDigits = 28;
            }
            // The minimum is applied before the maximum, so the MaxDigits setter checks the
            // restored maximum against the restored minimum.
            MinDigits = digitsValue;
            MaxDigits = maxDigitsValue;
            // Group sizes
            object groupSizes = null;
            if (groupSizesTag != null)
            {
                groupSizes = GetTag(groupSizesTag);
            }
            // Group sizes are replayed only when they were tagged; otherwise the segment keeps the
            // sizes it already has.
            if (groupSizes != null)
            {
                GroupSizeArray = (int[])groupSizes;
            }
        }

        internal override void OnTagsReset()
        {
            // Dropping the keys makes every getter return its default, and the next setter call
            // creates a fresh key.
            base.OnTagsReset();
            // Clear provisional values.
            minDigitsTag = null;
            maxDigitsTag = null;
            groupSizesTag = null;
        }

        internal override bool IsSegmentValid()
        {
            // Without an editor the field is never valid. With one, the segment status must be
            // Full and the checks below must pass.
            if (Editor == null)
            {
                return false;
            }
            bool result = true;
            var integerSegment = Segment as IntegerSegment;
            // When the Value has a value and the MaxDigits is greater than MinDigits, the specific group separator
            // should be filtered in text segments.
            if (Value.HasValue && integerSegment.MaxDigits > integerSegment.MinDigits)
            {
                // Counts occurrences of the group separator by searching from just past each hit.
                // The digit count then excludes separators.
                var sepCount = 0;
                var sepIdx = 0;
                while (sepIdx < Segment.Text.Length)
                {
                    sepIdx = Segment.Text.IndexOf(integerSegment.GroupSeparator, sepIdx);
                    if (sepIdx == -1)
                    {
                        break;
                    }
                    ++sepIdx;
                    ++sepCount;
                }
                // When the value is equal to MinValue or MaxValue, the max digits should be the length of the text
                // without the group separator.
                result = (integerSegment.MaxDigits == (Segment.Text.Length - sepCount));
            }
            else if (!Value.HasValue)
            {
                // A null Value is invalid. When Value is set and MaxDigits does not exceed
                // MinDigits, only the Full status decides.
                result = false;
            }
            if (Segment == null)
            {
                // Segment is read earlier in this method, so this null check applies only after
                // that point.
                return true;
            }
            return ((Segment.Status == SegmentStatus.Full) && result);
        }

        internal override void OnAttached()
        {
            // Captured before base.OnAttached runs, so it reflects whether Value had a non-default
            // source when attaching began.
            var valueSet = !(DependencyPropertyHelper.GetValueSource(this, ValueProperty).BaseValueSource ==
                BaseValueSource.Default);
            base.OnAttached();
            if (valueSet)
            {
                var _segment = Editor.Segments as DigitFormatter;
                decimal? value = Value;
                var _succeed = true;
                if (value.HasValue)
                {
                    // A fractional Value is replaced by zero and a whole one is kept. It is then
                    // added to the fraction segment's value; for example, 12 with a fraction of
                    // 0.75 sets 12.75.
                    value = (value.Value - decimal.Truncate(value.Value) == decimal.Zero) ? value : decimal.Zero;
                    _succeed = _segment.SetNumbers(value.Value + (_segment.FractionPartSegment.Value ?? decimal.Zero), false);
                    if (_succeed)
                    {
                        // On success the sign follows the host editor's Value (zero counts as
                        // positive). On failure the shown sign is cleared.
                        if (HostEditor.Value != null)
                        {
                            if (HostEditor.Value >= decimal.Zero)
                            {
                                _segment.SetSignState(SignState.Positive);
                            }
                            else
                            {
                                _segment.SetSignState(SignState.Negative);
                            }
                        }
                    }
                    else
                    {
                        //将外观中的正负号抹去。
                        _segment.SetSignState(SignState.None);
                    }
                }
                else
                {
                    _succeed = _segment.SetNumbers(null, false);
                }
            }
            // The group separator is applied through the executor so it reaches the newly attached
            // segment.
            if (SegmentsExecutor != null)
            {
                SegmentsExecutor.m_ajx(InitializeGroupSeparator, false, true, false);
            }
            // Brings Text in line with the segment after the value and separator have been
            // applied.
            if (Text != NumberSegmentPart.Text)
            {
                TextInternal = NumberSegmentPart.Text;
            }
        }

        internal override void OnTagsAbsent()
        {
            base.OnTagsAbsent();
            // Initialize the segment.
            if (NumberSegmentPart != null)
            {
                // Without stored tags the segment starts with 1 to 28 digits and the culture's
                // CurrencyGroupSizes (not its NumberGroupSizes), with the selection collapsed at
                // the segment's default position.
                NumberSegmentPart.MinDigits = 1;
                NumberSegmentPart.MaxDigits = 28;
                NumberSegmentPart.GroupSizes = Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyGroupSizes;
                NumberSegmentPart.m_hae(NumberSegmentPart.DefaultSelection, NumberSegmentPart.DefaultSelection);
            }
        }
        internal override void ClearValueBinding()
        {
            Field.ClearBinding(this, ValueProperty);
        }
        internal override int GetSegmentLength()
        {
            // While the field shows active text, the length includes any pending prefix from
            // DisplayText. Otherwise it is the length of Text.
            if ((HostEditor != null) && HostEditor.FieldsActive && IsTextActive)
            {
                return DisplayText.Length;
            }
            return Text.Length;
        }
        #endregion
        #region ISpinable.
        /// <summary>
        /// Gets or sets the amount to increment Value by when the SpinUp or SpinDown command is executed.
        /// </summary>
        /// <value>The amount to increment by. The default value is 1.</value>
        public int SpinIncrement
        {
            get { return (int)GetValue(SpinIncrementProperty); }
            set { SetValue(SpinIncrementProperty, value); }
        }

        /// <summary>
        /// Decrements the value of the <see cref="Value"/> by the value of the property <see cref="SpinIncrement"/>.
        /// </summary>
        public void DoSpinDown()
        {
            DoSpinDown(SpinIncrement);
        }

        /// <summary>
        /// Decrements the value of the <see cref="Value"/> by the specified <paramref name="increment"/>.
        /// </summary>
        /// <param name="increment">The specified increment to decrement the value of the property
        /// <see cref="Value"/>.<para>If the specified <paramref name="increment"/> is zero, then the action will be
        /// ignored.</para></param>
        public void DoSpinDown(int increment)
        {
            // A zero increment or a missing editor is ignored, and nothing happens without a
            // SegmentsExecutor. The spin itself is delegated to the editor with false meaning
            // down.
            if ((Editor == null) || (increment == 0))
            {
                return;
            }
            if (SegmentsExecutor != null)
            {
                SegmentsExecutor.m_ajx(delegate (OperationTarget segs, OperationContext args)
                {
                    Editor.PerformSpinByField(this, increment, false);
                }, false, true, true);
            }
        }

        /// <summary>
        /// Increments the value of the <see cref="Value"/> by the value of the property <see cref="SpinIncrement"/>.
        /// </summary>
        public void DoSpinUp()
        {
            DoSpinUp(SpinIncrement);
        }

        /// <summary>
        /// Increments the value of the <see cref="Value"/> by the specified <paramref name="increment"/>.
        /// </summary>
        /// <param name="increment">The specified increment to increment the value of the property
        /// <see cref="Value"/>.<para>If the specified <paramref name="increment"/> is zero, then the action will be
        /// ignored.</para></param>
        public void DoSpinUp(int increment)
        {
            // The same rules as DoSpinDown apply, with true passed to the editor for an upward
            // spin.
            if ((Editor == null) || (increment == 0))
            {
                return;
            }
            if (SegmentsExecutor != null)
            {
                SegmentsExecutor.m_ajx(delegate (OperationTarget segs, OperationContext args)
                {
                    Editor.PerformSpinByField(this, increment, true);
                }, false, true, true);
            }
        }
        void SpinnableField.m_hdv(int direction, bool isCritical)
        {
            // isCritical becomes the wrapAround flag of ApplySpin, and nothing happens while no
            // editor is attached.
            if (Editor != null)
            {
                ApplySpin(direction, isCritical);
            }
        }

        /// <summary>
        /// direction is both the sign and the step. For example, with a value of 98, a maximum of
        /// 100 and a direction of 5, the value becomes 103, which is clamped to 100.
        /// </summary>
        internal virtual void ApplySpin(int direction, bool wrapAround)
        {
            if (direction == 0)
            {
                return;
            }
            if (NumberSegmentPart.MaxDigits <= 0)
            {
                return;
            }
            // Calculate Value.
            decimal? value = decimal.Zero;
            decimal? baseValue = HostEditor.Value;
            // The allowed range is the editor's effective range intersected with the decimal
            // limits. If that range is empty the value becomes null, which clears the value rather
            // than spinning.
            decimal max = Math.Min(HostEditor.EffectiveMaxValue, NumberFieldsEditor.MaxDecimalLimit);
            decimal min = Math.Max(HostEditor.EffectiveMinValue, NumberFieldsEditor.MinDecimalLimit);
            if (max < min)
            {//not spinable
                value = null;
            }
            else if (baseValue != null)
            {
                value = baseValue;
                if (direction > 0)
                {//spin up
                    // At the maximum, an upward spin either wraps to the minimum or returns
                    // without any change.
                    if (value == max)
                    {
                        if (wrapAround)//jump between min and max
                        {
                            value = min;
                        }
                        else { return; }
                    }
                    else if (value <= max && value >= min)
                    {
                        // An overflow while adding the step saturates at the maximum. The result
                        // is clamped on both sides because a negative step may pass into the other
                        // direction.
                        try
                        {
                            value = AddIncrement(value.Value, direction);
                            if (value > max)
                            {
                                value = max;
                            }
                            else if (value < min)
                            {
                                value = min;
                            }
                        }
                        catch (OverflowException)
                        {
                            value = max;
                        }
                    }
                    else
                    {
                        // A value already outside the range jumps to the minimum on the way up.
                        // For example, 150 in a range of 0 to 100 becomes 0.
                        value = min;
                    }
                }
                else
                {//spin down
                    // At the minimum, a downward spin either wraps to the maximum or returns
                    // without any change.
                    if (value == min)
                    {
                        if (wrapAround)//jump between min and max
                        {
                            value = max;
                        }
                        else { return; }
                    }
                    else if (value <= max && value >= min)
                    {
                        // The same clamping as the upward case applies, and an overflow saturates
                        // at the minimum.
                        try
                        {
                            value = AddIncrement(value.Value, direction);
                            if (value > max)
                            {
                                value = max;
                            }
                            else if (value < min)
                            {
                                value = min;
                            }
                        }
                        catch (OverflowException)
                        {
                            value = min;
                        }
                    }
                    else
                    {
                        // A value outside the range jumps to the maximum on the way down.
                        value = max;
                    }
                }
            }
            else
            {
                // With no current value, spinning up starts from the minimum and spinning down
                // starts from the maximum.
                if (direction >= 0)
                {
                    value = min;
                }
                else
                {
                    value = max;
                }
            }
            // Counts the characters after the selection end so the caret can be placed the same
            // distance from the segment's end. For example, in "1234" with the end at 2 the
            // distance is 2; after the text becomes "12345" the caret goes to 3.
            var length = Segment.Length - Segment.SelectionEnd;
            if (value == null)
            {//not spinable
                HostEditor.TypedSegments.SetValue(value, false);
            }
            else if (value == max || value == min)
            {//jump between max & min
                // A bound is written as a whole value through the typed segments, replacing both
                // the integer and fraction parts.
                HostEditor.TypedSegments.SetValue(value, true);
            }
            else
            {
                // Otherwise the sign is set separately and only the truncated magnitude goes into
                // the integer segment, so the fraction segment keeps its digits. For example,
                // -7.25 sets a negative sign and the text "7".
                if (value >= 0)
                {
                    HostEditor.TypedSegments.SetSignState(SignState.Positive);
                }
                else
                {
                    HostEditor.TypedSegments.SetSignState(SignState.Negative);
                }
                value = Math.Abs(decimal.Truncate(value.Value));
                var temp = value.ToString();
                NumberSegmentPart.SetText(ref temp);
            }
            var selIndex = new CharPosition(1, Math.Max(0, Segment.Length - length));
            HostEditor.TypedSegments.SetSelection(selIndex, selIndex);
        }

        /// <summary>
        /// Moves only the integer part and keeps the magnitude of the fraction. For example, 3.25
        /// with -5 gives -2.25 and -3.25 with 5 gives 2.25. An overflow from the addition
        /// propagates to ApplySpin.
        /// </summary>
        private decimal AddIncrement(decimal value, int increment)
        {
            decimal integerPart = decimal.Truncate(value);
            decimal decVal = value - integerPart;
            integerPart += increment;
            if (integerPart >= 0)
            {
                return Math.Abs(integerPart) + Math.Abs(decVal);
            }
            return decimal.Negate(Math.Abs(integerPart) + Math.Abs(decVal));
        }
        #endregion
        #region Properties.
        internal override bool IsTextActive
        {
            get
            {
                // Active only while the host's fields and UI scope are active and there is display
                // text to show.
                if (HostEditor != null && HostEditor.FieldsActive && HostEditor.UiScope.IsActive)
                {
                    string displayText = DisplayText;
                    if (string.IsNullOrEmpty(displayText))
                        return false;
                    return true;
                }
                return false;
            }
        }

        internal decimal CachedValue
        {
            get
            {
                return cachedValue;
            }
            set
            {
                cachedValue = value;
            }
        }

        internal decimal ParsedValue
        {
            get
            {
                // Strips the group separator and parses with the current culture. For example,
                // "1,234" with ',' gives 1234. If parsing fails, the result is Value, or zero when
                // Value is null.
                var text = DisplayText ?? string.Empty;
                var plainText = text.Replace(GroupSeparator.ToString(), "");
                decimal number;
                if (decimal.TryParse(plainText, out number))
                {
                    return number;
                }
                if (this.Value == null)
                {
                    return decimal.Zero;
                }
                return this.Value.Value;
            }
        }

        internal string DisplayText
        {
            get
            {
                // The pending text supplies a prefix whenever it is longer than Text. For example,
                // a pending "12345" and a Text of "345" display as "12345".
                var provisional = pendingText ?? string.Empty;
                var segtext = this.Text ?? string.Empty;
                if (provisional.Length > segtext.Length)
                {
                    segtext = provisional.Substring(0, provisional.Length - segtext.Length) + segtext;
                    // Trimming applies only when the host has at least four fields and the fourth
                    // is a decimal-part field. Otherwise the combined text is returned as is.
                    if (HostEditor == null || HostEditor.Fields.Count < 4)
                    {
                        return segtext;
                    }
                    var dfield = HostEditor.Fields[3] as NumberDecimalPartField;
                    if (dfield == null)
                    {
                        return segtext;
                    }
                    var tmp = segtext.Replace(GroupSeparator.ToString(), "");
                    // When the integer digits plus the decimal field's editing length exceed
                    // DigitFormatter.MaxAllowedDigits, the excess leading digits are cut off. Separators are
                    // skipped during the count, and leading zeros and separators are then trimmed.
                    if (tmp.Length + dfield.EditingLength > DigitFormatter.MaxAllowedDigits)
                    {
                        //removes first chars, to avoid text overflow
                        var len = tmp.Length + dfield.EditingLength - DigitFormatter.MaxAllowedDigits;
                        // For example, with "12,345" and an excess of 2, the loop passes '1', '2'
                        // and the comma, then stops at '3'. The result is "345" after leading
                        // zeros and separators are skipped.
                        var index = -1;
                        while (len >= 0 && index < segtext.Length)
                        {
                            var ch = segtext[++index];
                            if (ch != GroupSeparator)
                            {
                                len--;
                            }
                        }
                        while (index < segtext.Length)
                        {
                            var ch2 = segtext[index];
                            if (ch2 != GroupSeparator && ch2 != '0')
                            {
                                break;
                            }
                            index++;
                        }
                        return segtext.Substring(index).TrimStart(this.GroupSeparator);
                    }
                }
                return segtext;
            }
            set
            {
                // Only stores the pending text. DisplayText, UpdateTextInternal and the IME
                // members read it later.
                pendingText = value;
            }
        }

        internal int DigitCount
        {
            get
            {
                // Counts characters other than the separator in the display text, pending prefix
                // included.
                return DisplayText.Replace(GroupSeparator.ToString(), string.Empty).Length;
            }
        }

        internal override int ImeLengthOffset
        {
            get
            {
                // The extra length the pending prefix adds to the display text, used only while it
                // is longer than the segment's current content.
                if (IsTextActive && DisplayText != null && DisplayText.Length > Segment.CurrentLength)
                {
                    return DisplayText.Length - Text.Length;
                }
                return base.ImeLengthOffset;
            }
        }

        internal override ISegment Segment
        {
            get
            {
                if (Editor != null)
                {
                    // The integer segment comes from the host container while an editor is
                    // attached; otherwise there is none.
                    return HostContainer.IntegerPartSegment;
                }
                return null;
            }
        }

        internal override bool IsInputable
        {
            get
            {
                return true;
            }
        }

        private static object CoerceGroupSeparator(DependencyObject d, object value)
        {
            return value;
        }
        private static bool IsValidGroupSeparator(object value)
        {
            // Line-break characters are rejected so the separator cannot split the displayed text.
            if (value == null ||
                NewLineFilter.NewLineChars.Contains((char)value))
            {
                return false;
            }
            if (!DigitFormatter.ContainsOnly("0123456789+-", value.ToString()))
            {
                return false;
            }
            return true;
        }
        internal override AdornedTarget CreateAutomationPeer()
        {
            return new NumberIntegerPartPeer(this);
        }
        internal override void UpdateTextInternal()
        {
            string preText = ShownText;

            // During IME composition the base handles the text. Otherwise, while active, the
            // display text with its pending prefix is shown.
            if (Editor!=null && Editor.IsInIMEProcessing)
            {
                base.UpdateTextInternal();
                return;
            }
            else
            {
                if (IsTextActive && HostEditor.UiScope.IsActive)
                {
                    ShownText = DisplayText;
                }
                else
                {
                    base.UpdateTextInternal();
                }
            }
            // ContentVisual.m_vw is called only when the shown text did not change and a content
            // visual exists.
            if ((ShownText == preText) && (ContentVisual != null))
            {
                ContentVisual.m_vw();
            }
        }
        internal override Rect GetCaretBounds()
        {
            var result = base.GetCaretBounds();
            // Adjusts only while active with pending text and no IME composition. The caret x then
            // comes from measuring the display text up to the prefix plus the selection start; for
            // example, "12345" with a current length of 3 and a selection start of 1 measures
            // "123".
            if (!IsTextActive || Editor.IsInIMEProcessing || string.IsNullOrEmpty(pendingText))
                return result;

            var s = DisplayText;
            var diff = s.Length - Segment.CurrentLength;
            double x = result.X;
            if (diff > 0)
            {
                x = TextMeasurer.MeasureText(s.Substring(0, diff + SelectionStart), (Control)this).Width;
            }
            return new Rect(new Point(x, 0), result.Size);
        }

        internal override string ComposeImeText(string text)
        {
            // Without active pending text during IME processing, the base composition is used.
            if (!IsTextActive || string.IsNullOrEmpty(pendingText) || !Editor.IsInIMEProcessing)
            {
                return base.ComposeImeText(text);
            }
            var buffer = new System.Text.StringBuilder();
            var provText = pendingText;
            var segText = text;
            // Builds the composed text as the part of the pending prefix not covered by the
            // segment, then the segment text before the selection, then the IME text if this is
            // the current input field, then the segment text after the selection.
            var count = Math.Min(provText.Length, DisplayText.Length) - Segment.CurrentLength + SelectionLength;
            if (count > 0)
            {
                buffer.Append(provText.Substring(0, count));
            }
            buffer.Append(Segment.Text.Substring(0, SelectionStart));
            if (this == Editor.CurrentInputField)
            {
                buffer.Append(segText);
            }
            buffer.Append(Segment.Text.Substring(SelectionStart + SelectionLength));
            return buffer.ToString();
        }

        internal override int AdjustImeOffset(int offset)
        {
            if (IsTextActive && !string.IsNullOrEmpty(pendingText))
            {
                // Shifts IME offsets by the pending characters beyond the unselected segment
                // content. For example, a pending length of 5, a current length of 3 and no
                // selection gives an offset of +2.
                var value = Segment.CurrentLength - SelectionLength;
                var selIndex = pendingText.Length - value;
                if (selIndex > 0)
                {
                    return offset + selIndex;
                }
            }
            return base.AdjustImeOffset(offset);
        }

        internal override int ImeSelectionStart
        {
            get
            {
                if (IsTextActive)
                {
                    var start = Editor.Segments.SelectionStart < Editor.Segments.SelectionEnd ? Editor.Segments.SelectionStart : Editor.Segments.SelectionEnd;
                    var end = Editor.Segments.SelectionStart > Editor.Segments.SelectionEnd ? Editor.Segments.SelectionStart : Editor.Segments.SelectionEnd;
                    // When a selection begins in an earlier segment and reaches this one, the IME
                    // selection starts at 0. Otherwise the start is moved right by the display
                    // text's extra length.
                    if (start.SegmentIndex < SegmentIndex && end.SegmentIndex >= SegmentIndex)
                    {//if there is a selection that include current field.
                        return 0;
                    }
                    var pretext = DisplayText;
                    if (!string.IsNullOrEmpty(pretext))
                    {
                        return SelectionStart + pretext.Length - Segment.Length;
                    }
                }
                return base.ImeSelectionStart;
            }
        }

        internal override int ImeSelectionLength
        {
            get
            {
                if (IsTextActive && Editor.SelectionLength > 0)
                {
                    var start = Editor.Segments.SelectionStart < Editor.Segments.SelectionEnd ?
                        Editor.Segments.SelectionStart : Editor.Segments.SelectionEnd;
                    var end = Editor.Segments.SelectionStart > Editor.Segments.SelectionEnd ?
                        Editor.Segments.SelectionStart : Editor.Segments.SelectionEnd;
                    if (start.SegmentIndex < SegmentIndex && end.SegmentIndex >= SegmentIndex)
                    {//if there is a selection that include current field.
                        // A selection entering from an earlier segment is lengthened by the
                        // display text's extra characters.
                        return SelectionLength + DisplayText.Length - Segment.Length;
                    }
                }
                return base.ImeSelectionLength;
            }
        }

        internal override void UpdateTextRanges()
        {
            //don't use pre text.
            textRanges.Clear();
            // Rebuilt on every call. No range is added unless active pending text exists.
            if (!IsTextActive || string.IsNullOrEmpty(pendingText))
            {
                return;
            }
            // The range covers the pending prefix from position 0; during IME processing it also
            // spans the selection.
            var value = Math.Min(pendingText.Length, DisplayText.Length) - Segment.CurrentLength;
            if (Editor.IsInIMEProcessing)
            {
                value += SelectionLength;
            }
            if (value > 0)//A segment
            {
                textRanges.Add(new Dimensions(0, value));
            }
        }

        internal override void RestoreLocalValues()
        {
            object value;
            // A stored separator that matches the current one would not trigger a property change,
            // so the change callback is called directly to push it into the segment.
            if (TryGetStoredValue(GroupSeparatorProperty, out value))
            {
                if ((char)value != GroupSeparator)
                {
                    SetValue(GroupSeparatorProperty, value);
                }
                else
                {
                    OnGroupSeparatorChanged(this, new DependencyPropertyChangedEventArgs(GroupSeparatorProperty, GroupSeparator, value));
                }
            }
            // Nothing about Value is restored when the UI scope's cdsqm flag is set. Otherwise it
            // is restored when there are local edits or its p_hhm flag is false.
            if (Editor != null && !(Editor.UiScope as GcNumber).cdsqm)
            {
                if (HasLocalEdits || !(Editor.UiScope as GcNumber).p_hhm)
                {
                    object storedValue;
                    var hasStoredValue = TryGetStoredValue(ValueProperty, out storedValue);
                    if (HasLocalEdits)
                    {
                        (Editor.UiScope as GcNumber).HighlightPending = true;
                        // A differing stored value is set again, and an equal one replays
                        // OnValueChanged so the segment still receives it.
                        if (hasStoredValue)
                        {
                            if (Value != (decimal?)storedValue)
                            {
                                SetValue(ValueProperty, storedValue);
                            }
                            //leaving this branch, Value may not equal to storedValue. 
                            else
                            {
                                OnValueChanged(this, new DependencyPropertyChangedEventArgs(ValueProperty, null, storedValue));
                            }
                        }
                        // Value and Text are set to their current values when they were not
                        // already set, so HasLocalEdits stays true afterwards.
                        if (!IsSetValue(ValueProperty))
                        {
                            SetValue(ValueProperty, Value);
                        }
                        if (!IsSetValue(NumberField.TextProperty))
                        {
                            SetValue(NumberField.TextProperty, Text);
                        }
                    }
                    else if (hasStoredValue)
                    {
                        // Without local edits the stored value is only coerced, so no local value
                        // is created.
                        if (Value != (decimal?)storedValue)
                        {
                            CoerceValue(ValueProperty);
                        }
                        //leaving this branch, Value may not equal to storedValue. 
                        else
                        {
                            OnValueChanged(this, new DependencyPropertyChangedEventArgs(ValueProperty, null, storedValue));
                        }
                    }
                }
            }
        }
        #endregion
        #region Private and protected implementations.

        private static object CoerceSpinIncrement(DependencyObject d, object baseValue)
        {
            var value = d as NumberIntegerPartField;
            // Applies only while p_gbr is set, an editor is attached and no local SpinIncrement
            // exists. In that case the editor's Spin.p_axr replaces the inherited or default
            // increment.
            if (value != null && value.p_gbr && value.Editor != null &&
                value.ReadLocalValue(SpinIncrementProperty) == DependencyProperty.UnsetValue)
            {
                return value.Editor.Spin.p_axr;
            }
            return baseValue;
        }

        private static void OnGroupSeparatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var elem = d as NumberIntegerPartField;
            if (elem != null)
            {
                var separator = (char)e.NewValue;
                // With an executor the separator goes straight into the segment. Otherwise it is
                // stored so RestoreLocalValues can replay it later.
                if (elem.SegmentsExecutor != null)
                {
                    elem.SegmentsExecutor.m_ajx(delegate (OperationTarget segs, OperationContext context)
                    {
                        elem.ApplyGroupSeparator(separator);
                    }, false, true, false);
                }
                else
                {
                    elem.StoreLocalValue(GroupSeparatorProperty, separator);
                }
                if (elem.HostEditor != null)
                {
                    elem.HostEditor.OnTextCommitted(nameof(GroupSeparator));
                }
            }
        }

        internal override void OnPropertyChangedCore(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChangedCore(e);
            // Every property change passes through here, so Value is brought back in line with the
            // segment after each one.
            SyncValueWithEditor();
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var field = d as NumberIntegerPartField;
            if (field != null)
            {
                field.HandleValueChanged(e);
            }
        }

        private void HandleValueChanged(DependencyPropertyChangedEventArgs changeArgs)
        {
            // Before attaching, the new value is only stored; RestoreLocalValues reapplies it
            // later.
            if (Editor == null)
            {
                StoreLocalValue(ValueProperty, changeArgs.NewValue);
                return;
            }
            var vs = DependencyPropertyHelper.GetValueSource(this, changeArgs.Property);
            // A value still at its default and not yet coerced is coerced now so it passes through
            // CoerceValueCore, except while loading.
            if (vs.BaseValueSource == BaseValueSource.Default && !vs.IsCoerced && !IsLoading)
            {
                //DP.CoerceValue.
                CoerceValue(changeArgs.Property);
            }
            // Skipped while the value is being copied from the segment, so a synced value is not
            // pushed back into the segments it came from.
            if (SegmentsExecutor != null && !IsValueSyncing && !p_gbr)
            {
                OperationContext args = null;
                // m_akf and m_akg are paired through try/finally around the operation.
                SegmentsExecutor.m_akf();
                try
                {
                    args = SegmentsExecutor.m_ajx(delegate (OperationTarget segs, OperationContext context)
                    {
                        var seg = segs as DigitFormatter;
                        decimal? value = (decimal?)changeArgs.NewValue;
                        var _succeed = true;
                        // When both the new value and the fraction are empty there is nothing to
                        // write, and Value is only resynced from the segment.
                        if (value == null && seg.FractionPartSegment.Value == null)
                        {
                            SyncValueWithEditor();
                            return;
                        }
                        else
                        {
                            _succeed = true;
                            if (value.HasValue)
                            {
                                // Uses the same merge as OnAttached: a fractional value becomes
                                // zero, a whole one is added to the fraction segment's value, and
                                // the sign follows the host value.
                                value = (value.Value - decimal.Truncate(value.Value) == decimal.Zero) ? value : decimal.Zero;
                                _succeed = seg.SetNumbers(value.Value + (seg.FractionPartSegment.Value ?? decimal.Zero), false);
                                if (_succeed)
                                {
                                    if (HostEditor.Value != null)
                                    {
                                        if (HostEditor.Value >= decimal.Zero)
                                        {
                                            seg.SetSignState(SignState.Positive);
                                        }
                                        else
                                        {
                                            seg.SetSignState(SignState.Negative);
                                        }
                                    }
                                }
                                else
                                {
                                    //将外观中的正负号抹去。
                                    seg.SetSignState(SignState.None);
                                }
                            }
                            else
                            {
                                _succeed = seg.SetNumbers(null, false);
                            }
                        }
                        //Raise validating event of segments.
                        context.OperationResult |= HostEditor.RaiseSegmentsMaxMinValidateEvnet(true);
                        //恢复光标位置。
                        if (_succeed)
                        {
                            // If the text changed, the selection collapses. It collapses to this
                            // field's end when the end was in this field, and to the original end
                            // otherwise.
                            var selStart = context.OriginalSelectionStart;
                            var selEnd = context.OriginalSelectionEnd;
                            if (context.OriginalText != segs.Text)
                            {
                                if (selEnd.SegmentIndex == SegmentIndex)
                                {
                                    selEnd = new CharPosition(selEnd.SegmentIndex, GetSegmentLength());
                                    selStart = selEnd;
                                }
                                else
                                {
                                    selStart = selEnd;
                                }
                            }
                            segs.m_hae(selStart, selEnd, false);
                        }
                    }, true, true);
                }
                finally
                {
                    SegmentsExecutor.m_akg();
                }
                // Text is refreshed and pending editor events are raised only after the executor
                // is released.
                TextInternal = Segment.Text;
                Editor.RaisePendingEvents(args);
            }
        }

        private static object OnCoerceValue(DependencyObject d, object baseValue)
        {
            var integerPartField = d as NumberIntegerPartField;
            // While syncing, the value passes through unchanged because it already came from the
            // segment.
            if (integerPartField != null && !integerPartField.IsValueSyncing)
            {
                return integerPartField.CoerceValueCore(baseValue);
            }
            return baseValue;
        }

        private object CoerceValueCore(object baseValue)
        {
            // In sync mode the segment's value wins over any assigned one, or the assigned value
            // is returned when there is no segment.
            if (p_gbr || IsValueSyncing)
            {
                if (NumberSegmentPart == null)
                {
                    return baseValue;
                }
                return NumberSegmentPart.Value;
            }
            // A null value skips these checks. A value outside the host's digit range, a negative
            // value or a fractional one is refused and the current Value kept; for example, -5 or
            // 2.5 leaves Value as it was.
            if (baseValue is decimal?)
            {
                var value = ((decimal?)baseValue).Value;
                if (HostEditor != null && !HostEditor.IsWithinDigitRange(value))
                {
                    return Value;
                }
                if (value < 0 || value - decimal.Truncate(value) != decimal.Zero)
                {
                    return Value;
                }
            }
            decimal? newValue;
            // In this flag state the value is returned without touching the segments.
            if (!p_dxx && p_dxy)
            {
                newValue = (decimal?)baseValue;
                return newValue;
            }
            newValue = (decimal?)baseValue;
            if (newValue != Value)
            {
                if (SegmentsExecutor != null)
                {
                    // Only a value that differs is written through the segments. The coerced
                    // result becomes what the integer segment ends up holding.
                    var context = SegmentsExecutor.m_akc(true, true, true);
                    try
                    {
                        SegmentsExecutor.m_hal(delegate (OperationTarget segs, OperationContext oc)
                        {
                            var seg = segs as DigitFormatter;
                            bool _succeed = true;
                            if (newValue != null)
                            {
                                newValue = (newValue.Value - decimal.Truncate(newValue.Value) == decimal.Zero) ? newValue : decimal.Zero;
                                _succeed = seg.SetNumbers(newValue.Value + (seg.FractionPartSegment.Value ?? decimal.Zero), false);
                                if (_succeed)
                                {
                                    if (HostEditor.Value != null)
                                    {
                                        if (HostEditor.Value >= decimal.Zero)
                                        {
                                            seg.SetSignState(SignState.Positive);
                                        }
                                        else
                                        {
                                            seg.SetSignState(SignState.Negative);
                                        }
                                    }
                                }
                                else
                                {
                                    //将外观中的正负号抹去。
                                    seg.SetSignState(SignState.None);
                                }
                            }
                            else
                            {
                                _succeed = seg.SetNumbers(newValue, false);
                            }
                            //Raise validating event of segments.
                            oc.OperationResult |= HostEditor.RaiseSegmentsMaxMinValidateEvnet(true);
                            // Reading back from the segment makes Value match what the segment
                            // accepted, which may differ from the value passed in.
                            newValue = seg.IntegerPartSegment.Value;
                        }, context);
                    }
                    catch
                    {
                    }
                    // A failed operation turns the result into null.
                    if ((context.OperationResult & OperationResult.Fail) == OperationResult.Fail)
                    {
                        newValue = null;
                    }
                    // A canceled operation refreshes the input status and keeps the current Value.
                    if (context.Canceled)
                    {
                        if (Editor != null)
                        {
                            Editor.UpdateInputStatus();
                        }
                        else
                        {
                            UpdateStatus();
                        }
                        return Value;
                    }
                    return newValue;
                }
                // Without an executor, a differing value is accepted as given.
                return baseValue;
            }
            return baseValue;
        }
        #endregion

        internal override void WriteXmlContent(System.Xml.XmlWriter writer)
        {
            //Output the user settings of this field.
            writer.WriteStartElement("NumberIntegerPartField");
            //Serialize the data of this class.
            if (IsSetValue(GroupSeparatorProperty))
            {
                // GroupSeparator and SpinIncrement are written only when set locally, group sizes
                // only when the collection is not empty, and MinDigits and MaxDigits always, in
                // the invariant culture.
                writer.WriteAttributeString("GroupSeparator", GroupSeparator.ToString());
            }
            if (GroupSizes.Count != 0)
            {
                writer.WriteAttributeString("GroupSizes",
                    NumberIntegerPartDisplayField.FormatGroupSizes(GroupSizes));
            }
            writer.WriteAttributeString("MinDigits",
                MinDigits.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("MaxDigits",
                MaxDigits.ToString(CultureInfo.InvariantCulture));
            if (IsSetValue(SpinIncrementProperty))
            {
                writer.WriteAttributeString("SpinIncrement", SpinIncrement.ToString(CultureInfo.InvariantCulture));
            }
            writer.WriteEndElement();
        }

        internal override void ReadXmlContent(System.Xml.XmlReader reader)
        {
            // Each attribute goes through its public setter, so the setters' validation applies.
            // With an editor attached, MinDigits is checked against the MaxDigits in effect when
            // that attribute is read; unknown attributes are ignored.
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    switch (reader.Name)
                    {
                        // Only the first character of the attribute is used as the separator.
                        case "GroupSeparator": GroupSeparator = reader.Value[0]; break;
                        case "GroupSizes": NumberIntegerPartDisplayField.ParseGroupSizes(GroupSizes, reader.Value); break;
                        case "MinDigits": MinDigits = int.Parse(reader.Value); break;
                        case "MaxDigits": MaxDigits = int.Parse(reader.Value); break;
                        case "SpinIncrement": SpinIncrement = int.Parse(reader.Value); break;
                    }
                } while (reader.MoveToNextAttribute());
            }
        }

        private void InitializeGroupSeparator(OperationTarget segments, OperationContext context)
        {
            try
            {
                // Without a local value the culture's separator is applied, so it follows the
                // culture at attach time rather than the registered default.
                if (!this.HasLocalValue(GroupSeparatorProperty))
                {
                    NumberSegmentPart.GroupSeparator = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberGroupSeparator[0];
                }
                else
                {
                    NumberSegmentPart.GroupSeparator = GroupSeparator;
                }
            }
            catch (ArgumentException)
            {
                // If the segment refuses the culture's separator before the UI scope is
                // initialized, the property adopts the segment's current separator. Any other
                // refusal is rethrown with a localized message.
                if (!Editor.UiScope.IsInitialized &&
                    !this.HasLocalValue(GroupSeparatorProperty))
                {
                    SetValue(GroupSeparatorProperty, NumberSegmentPart.GroupSeparator);
                }
                else
                {
                    throw new ArgumentException(
                    SR.GetString("FormatException.ConvertInvalidPrimitive", GroupSeparator,
                        "GroupSeparator"));
                }
            }
        }

        public string Text { get; set; }
        /// <summary>
        /// Set around CoerceValue in SyncValueWithEditor. While it is true, CoerceValueCore returns
        /// the segment's value, HandleValueChanged does not write to the segments, and
        /// CoerceSpinIncrement may return the editor's spin setting.
        /// </summary>
        public bool p_gbr { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.SegmentsExecutor SegmentsExecutor { get; set; }
        public void StoreLocalValue(global::System.Windows.DependencyProperty groupSeparatorProperty, char val) { }
        private bool IsSetValue(global::System.Windows.DependencyProperty textProperty) => default!;
        /// <summary>
        /// Read by SyncValueWithEditor and CoerceValueCore to choose between copying from the
        /// segment, coercing, or passing a value through unchanged.
        /// </summary>
        private bool p_dxx;
        private bool p_dxy;
        private bool p_gbt;
        /// <summary>
        /// Positions within this field's segment text, used by the caret and IME members above.
        /// </summary>
        internal int SelectionStart { get; set; }
        internal int SelectionLength { get; set; }
        /// <summary>
        /// Cleared and refilled by UpdateTextRanges with at most one range covering the pending
        /// prefix.
        /// </summary>
        private global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ITextRangeList textRanges;
        private bool TryGetStoredValue(global::System.Windows.DependencyProperty groupSeparatorProperty, out object value) { value = default!; return default!; }
        private bool IsLoading;
        private void UpdateStatus() { }
        public void StoreLocalValue(global::System.Windows.DependencyProperty groupSeparatorProperty, object val) { }
    }
}
