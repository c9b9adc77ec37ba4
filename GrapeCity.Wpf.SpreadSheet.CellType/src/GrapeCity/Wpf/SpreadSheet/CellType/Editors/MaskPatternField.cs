/*
 * Implements an input field for the mask editor whose characters are limited by a pattern-based
 * character filter and whose length is bounded, backed by a MaskedSegment. Change callbacks for
 * AutoConvert, MaxLength, MinLength, Pattern and PromptChar write into that segment, either
 * through SegmentsExecutor.PerformAction when one is set or directly. When a mask text
 * (PatternValue) is active, MaskedText overlays mask characters onto blank positions and records
 * their indexes in FilledPositions. EditedCharCount, ComposeImeText and RebuildRanges then read
 * that list. The isInitialized flag is raised around coercions in the constructor and OnAttached,
 * which lets coerce callbacks take the editor's settings and makes CoerceText return the segment's
 * text. Dirty properties are saved as XML attributes and read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Windows.Text;
using GrapeCity.Windows.Text.Filters;
using System.Runtime.CompilerServices;
using GrapeCity.Windows.Controls;
using System.Globalization;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    [System.ComponentModel.DesignTimeVisible(false)]
	/// <summary>
	/// Represents a field in <see cref="MaskEditor"/> that handle input data according to the pattern.
	/// </summary>
    public sealed class MaskPatternField : MaskField
    {
        #region Fields

        /// <summary>
        /// Created in each constructor with the length bounds and the pattern's character filter;
        /// every property callback writes into this segment.
        /// </summary>
        private MaskedSegment _segment;
        /// <summary>
        /// Backing field for PatternValue, the mask characters overlaid onto unfilled positions.
        /// </summary>
        private string _maskText;
        /// <summary>
        /// Created on first use by FilledPositions.
        /// </summary>
        private List<int> _maskCharIndexes = null;
        #endregion

        #region Dependency Properties

        #region AutoConvert
        /// <summary>
        /// Identify the <see cref="AutoConvert"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AutoConvertProperty;
        /// <summary>
        /// The value source is captured before any deferred action runs, so the lock state reflects
        /// where the value came from at the time of the change.
        /// </summary>
        private static void OnAutoConvertChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var valueSource = DependencyPropertyHelper.GetValueSource(sender, e.Property).BaseValueSource;
            var source = sender as MaskPatternField;
            if (source != null)
            {
                if (source.SegmentsExecutor != null)
                {
                    source.SegmentsExecutor.PerformAction((target, context) =>
                    {
                        // The lock is raised while the new value is written, then left set
                        // according to IsBaseValueSource for the captured source.
                        source._segment.AutoConvertLocked = true;
                        source._segment.AutoConvert = (bool)e.NewValue;
                        source._segment.AutoConvertLocked = IsBaseValueSource(valueSource);
                    }, false, true, false);
                }
                else
                {
                    source._segment.AutoConvertLocked = true;
                    source._segment.AutoConvert = (bool)e.NewValue;
                    source._segment.AutoConvertLocked = IsBaseValueSource(valueSource);
                }
            }
        }

        private static object OnCoerceAutoConvert(DependencyObject d, object value)
        {
            var source = d as MaskPatternField;
            // During an isInitialized phase with an editor attached, and when no local value is
            // set, the editor's Segments.AutoConvert setting is used instead of the given value.
            if (source != null && source.isInitialized && source.Editor != null)
            {
                if (source.ReadLocalValue(AutoConvertProperty) == DependencyProperty.UnsetValue)
                {
                    return source.Editor.Segments.AutoConvert;
                }
            }

            if (value == null)
            {
                // A null value falls back to the segment's current AutoConvert.
                return source.Segment.AutoConvert;
            }
            return value;
        }
        #endregion

        #region MaxLength
        /// <summary>
        /// Identify the <see cref="MaxLength"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty;
        private static void OnMaxLengthChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var source = sender as MaskPatternField;
            if (source != null)
            {
                if (source.SegmentsExecutor != null)
                {
                    source.SegmentsExecutor.PerformAction((target, context) =>
                    {
                        // Changing the upper bound may leave the current selection out of range,
                        // so the selection of the executor's target is reset.
                        source._segment.MaximumBound = (int)e.NewValue;
                        ((SegmentedText2)target).ResetSelection();
                    }, false, true, false);
                }
                else
                {
                    source._segment.MaximumBound = (int)e.NewValue;
                }
            }
        }

        /// <summary>
        /// Validation callback for MaxLength; it throws for values outside 0 to 65535.
        /// </summary>
        private static bool IsValidInt(object arg)
        {
            return IsValidNumber("MaxLength", arg);
        }

        private static object OnCoerceMaxLength(DependencyObject d, object value)
        {
            MaskPatternField element = d as MaskPatternField;
            if (element != null)
            {
                // MaxLength is raised to the larger of MinLength and the segment's MinimumLength.
                // For example, with MinLength 5, a segment minimum of 3 and a value of 2, the
                // result is 5.
                int minLength = Math.Max(element.MinLength, element.Segment.MinimumLength);
                if ((int)value < minLength)
                {
                    return minLength;
                }
            }
            return value;
        }
        #endregion

        #region MinLength
        /// <summary>
        /// Identify the <see cref="MinLength"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinLengthProperty;
        private static void OnMinLengthChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var source = sender as MaskPatternField;
            if (source != null)
            {
                // MaxLength is coerced before and after the segment's minimum is updated, so both
                // the new property value and the updated segment minimum are considered.
                source.CoerceValue(MaskPatternField.MaxLengthProperty);
                if (source.SegmentsExecutor != null)
                {
                    source.SegmentsExecutor.PerformAction((target, context) =>
                    {
                        source._segment.MinimumBound = (int)e.NewValue;
                        ((SegmentedText2)target).ResetSelection();
                    }, false, true, false);
                }
                else
                {
                    source._segment.MinimumBound = (int)e.NewValue;
                }
                source.CoerceValue(MaskPatternField.MaxLengthProperty);
            }
        }

        /// <summary>
        /// Validation callback for MinLength; it applies the same 0 to 65535 range as MaxLength.
        /// </summary>
        private static bool IsValiInt(object arg)
        {
            return IsValidNumber("MinLength", arg);
        }
        #endregion

        /// <summary>
        /// Null returns false, so WPF rejects the value. Numbers outside 0 to 65535 throw with the
        /// property name: 70000 throws, while 65535 is accepted.
        /// </summary>
        private static bool IsValidNumber(string name, object value)
        {
            if (value == null)
            {
                return false;
            }
            int number = (int)value;
            if (number < 0 || number > 65535)
            {
                throw new ArgumentOutOfRangeException(name, SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument", new object[] { name, value.ToString(), 0, (ushort)65535 }));
            }
            return true;
        }

        #region Pattern
        /// <summary>
        /// Identify the <see cref="Pattern"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PatternProperty;
        private static void OnPatternChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var source = sender as MaskPatternField;
            if (source != null)
            {
                // The filter is built once from the new pattern, before any deferred action, and
                // is then installed as the segment's CharacterFilter.
                var filter = source.CreateValidationFilter((string)e.NewValue);
                if (source.SegmentsExecutor != null)
                {
                    source.SegmentsExecutor.PerformAction((target, context) =>
                    {
                        source._segment.CharacterFilter = filter;
                        ((SegmentedText2)target).ResetSelection();
                    }, false, true, false);
                }
                else
                {
                    source._segment.CharacterFilter = filter;
                }
            }
        }

        /// <summary>
        /// A pattern is valid only when the factory can build a non-null filter from it.
        /// </summary>
        private static bool _IsValidPattern(object value)
        {
            if (value == null)
            {
                return false;
            }

            var textFilter = CharSubsetFilterFactory.CreateCharSubsetFilter((string)value);
            if (textFilter == null)
            {
                return false;
            }

            return true;
        }

        private static object OnPatternCoerceValue(DependencyObject d, object baseValue)
        {
            // A null pattern is stored as an empty string.
            if (baseValue == null)
            {
                return string.Empty;
            }

            return baseValue;
        }
        #endregion

        #region PromptChar
        /// <summary>
        /// Identify the <see cref="PromptChar"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PromptCharProperty;

        private static void OnPromptCharChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var source = sender as MaskPatternField;
            if (source != null)
            {
                // As with AutoConvert, the value source is read before any deferred action runs
                // and decides whether the segment keeps inheriting the prompt character.
                var valueSource = DependencyPropertyHelper.GetValueSource(source, PromptCharProperty).BaseValueSource;
                if (source.SegmentsExecutor != null)
                {
                    source.SegmentsExecutor.PerformAction((target, context) =>
                    {
                        ((AbstractSegment)source.Segment).InheritPromptChar = true;
                        source.Segment.PromptChar = (char)e.NewValue;
                        ((AbstractSegment)source.Segment).InheritPromptChar = IsBaseValueSource(valueSource);
                    }, false, true, false);
                }
                else
                {
                    ((AbstractSegment)source.Segment).InheritPromptChar = true;
                    source.Segment.PromptChar = (char)e.NewValue;
                    ((AbstractSegment)source.Segment).InheritPromptChar = IsBaseValueSource(valueSource);
                }

                if (source.ContentVisual != null)
                {
                    // The content visual is re-rendered so that the placeholders show the new
                    // prompt character.
                    source.ContentVisual.UpdateRender();
                }
            }
        }

        #endregion

        private static object OnCoercePromptChar(DependencyObject d, object value)
        {
            var source = d as MaskPatternField;
            if (source != null
                && source.isInitialized
                && source.Editor != null)
            {
                // During an isInitialized phase with an editor attached, a default-sourced prompt
                // character takes the editor's Segments.PromptChar.
                if (DependencyPropertyHelper.GetValueSource(d, PromptCharProperty).BaseValueSource == BaseValueSource.Default)
                {
                    return source.Editor.Segments.PromptChar;
                }
            }
            // Null, '\0' or any newline character is coerced to a space; for example, '\n' becomes
            // ' '.
            if (value == null
                || Equals(value, '\0')
                || NewLineFilter.NewLineChars.Contains((char)value))
            {
                return ' ';
            }
            return value;
        }
        #endregion

        #region Constructor

        static MaskPatternField()
        {
            MaskField.DoNothing();
            var ownerType = typeof(MaskPatternField);
            // AutoConvert and PromptChar are shared with GcMask through AddOwner and are
            // inheritable, with defaults true and '_'. PromptChar also affects measure and
            // arrange.
            AutoConvertProperty = GcMask.AutoConvertProperty.AddOwner(ownerType, new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits, OnAutoConvertChanged, OnCoerceAutoConvert));
            // MaxLength defaults to 65535 and MinLength to 1, matching the bounds of the segment
            // built in the parameterless constructor; both are range-checked by IsValidNumber.
            MaxLengthProperty = DependencyProperty.Register("MaxLength",
                                               typeof(int), ownerType,
                                               new PropertyMetadata(65535, OnMaxLengthChanged, OnCoerceMaxLength),
                                               IsValidInt);
            MinLengthProperty = DependencyProperty.Register("MinLength",
                                               typeof(int), ownerType,
                                               new PropertyMetadata(1, OnMinLengthChanged),
                                               IsValiInt);
            PatternProperty = DependencyProperty.Register("Pattern",
                                               typeof(string), ownerType, new PropertyMetadata(string.Empty, OnPatternChanged, OnPatternCoerceValue),
                                               (i) => (_IsValidPattern(i)));
            PromptCharProperty = GcMask.PromptCharProperty.AddOwner(ownerType, new FrameworkPropertyMetadata('_', FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.Inherits, OnPromptCharChanged, OnCoercePromptChar));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(ownerType, new FrameworkPropertyMetadata(ownerType));
        }

        /// <summary>
        /// Initializes a new instance of <see cref="MaskPatternField"/>.
        /// </summary>
        public MaskPatternField()
        {
            // An empty pattern must still produce a filter; otherwise construction fails.
            var validationFilter = CreateValidationFilter(string.Empty);
            if (validationFilter == null)
            {
                throw new ArgumentException("Can not create pattern");
            }
            _segment = new MaskedSegment(1, 65535, validationFilter);
            _segment.AutoConvert = AutoConvert;
            // Each property is coerced with isInitialized raised, so the coerce callbacks that
            // test the flag take their editor-aware branches. The flag is lowered afterwards.
            isInitialized = true;
            CoerceValue(PatternProperty);
            CoerceValue(PromptCharProperty);
            CoerceValue(MaxLengthProperty);
            CoerceValue(MinLengthProperty);
            isInitialized = false;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="MaskPatternField"/>.
        /// </summary>
        /// <param name="pattern">A pattern for the <see cref="MaskEditor"/>.</param>
        /// <param name="minLength">Minimum length input.</param>
        /// <param name="maxLength">Maximum length input.</param>
        /// <exception cref="ArgumentNullException"><paramref name="pattern"/> is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="minLength"/> is less than 0.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="maxLength"/> is less than 0.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="maxLength"/> is greater than 65535.</exception>
        /// <exception cref="ArgumentException"><paramref name="minLength"/> must be less than or equal to <paramref name="maxLength"/>.</exception>
        public MaskPatternField(string pattern, int minLength, int maxLength)
        {
            // Checks run in this order: null pattern, negative minLength, negative maxLength,
            // minLength greater than maxLength, then maxLength above 65535. For example, (pattern,
            // 3, 2) throws ArgumentException.
            if (pattern == null)
            {
                throw new ArgumentNullException("pattern");
            }
            if (minLength < 0)
            {
                throw new ArgumentOutOfRangeException("minLength", SR.GetString("ArgumentOutOfRangeException.InvalidLowBoundArgument", new object[] { "minLength", minLength.ToString(), 0 }));
            }
            if (maxLength < 0)
            {
                throw new ArgumentOutOfRangeException("maxLength", SR.GetString("ArgumentOutOfRangeException.InvalidLowBoundArgument", new object[] { "maxLength", maxLength.ToString(), 0 }));
            }
            if (minLength > maxLength)
            {
                throw new ArgumentException(SR.GetString("MaskPatternField.MaskPatternField"));
            }
            if (maxLength > ushort.MaxValue)
            {
                throw new ArgumentOutOfRangeException("maxLength", SR.GetString("ArgumentOutOfRangeException.InvalidHighBoundArgument", new object[] { "maxLength", maxLength.ToString(), (ushort)65535 }));
            }

            var validationFilter = CreateValidationFilter(pattern);
            if (validationFilter == null)
            {
                throw new ArgumentException("Can not create pattern");
            }
            _segment = new MaskedSegment(minLength, maxLength, validationFilter);
            _segment.AutoConvert = AutoConvert;
            // MaxLength is set before MinLength. MaxLength is first coerced against the default
            // minimum, then coerced again when MinLength changes.
            Pattern = pattern;
            MaxLength = maxLength;
            MinLength = minLength;
        }
        #endregion

        #region Override Methods
        public override void EndInit()
        {
            base.EndInit();

            // When AutoConvert comes from a local value, a style or a style trigger, its change
            // handler is replayed with equal old and new values. This pushes the final value and
            // lock state into the segment once initialization ends.
            switch (DependencyPropertyHelper.GetValueSource(this, AutoConvertProperty).BaseValueSource)
            {
                case BaseValueSource.Local:
                case BaseValueSource.Style:
                case BaseValueSource.StyleTrigger:
                    OnAutoConvertChanged(this, new DependencyPropertyChangedEventArgs(AutoConvertProperty, AutoConvert, AutoConvert));
                    break;
            }

            // PromptChar is replayed the same way, so the segment's InheritPromptChar matches the
            // final value source.
            switch (DependencyPropertyHelper.GetValueSource(this, PromptCharProperty).BaseValueSource)
            {
                case BaseValueSource.Local:
                case BaseValueSource.Style:
                case BaseValueSource.StyleTrigger:
                    OnPromptCharChanged(this, new DependencyPropertyChangedEventArgs(PromptCharProperty, PromptChar, PromptChar));
                    break;
            }
        }

        /// <summary>
        /// When implemented in a derived class, gets a value indicating whether control can get focus.
        /// </summary>
        internal override bool IsInputable
        {
            get { return true; }
        }
        internal override GrapeCity.Windows.Text.ISegment Segment
        {
            get { return _segment; }
        }

        internal override void OnAttached()
        {
            // AutoConvert is coerced with isInitialized raised so that, without a local value, it
            // can take the editor's setting. The finally block lowers the flag even if coercion
            // throws.
            isInitialized = true;
            try
            {
                CoerceValue(AutoConvertProperty);
            }
            finally
            {
                isInitialized = false;
            }
            if (Editor.UiScope.IsLoaded
                && !Editor.UiScope.IsUnloading)
            {
                // When the editor's UI scope is loaded and not unloading, any non-default Text is
                // pushed into the segment. The segment is cleared if it rejects the text.
                if (DependencyPropertyHelper.GetValueSource(this, MaskField.TextProperty).BaseValueSource != BaseValueSource.Default)
                {
                    var text = Text;
                    var result = Segment.SetText(ref text);
                    if (result != OperationResult.Success)
                    {
                        this.Segment.Clear();
                    }
                }
            }
            base.OnAttached();
        }

        internal override AdornedTarget CreateAccessor()
        {
            return new PatternFieldAccessor(this);
        }

        internal override void UpdateDisplay()
        {
            // During IME composition the base display is used; otherwise, with a mask active, the
            // masked text is shown.
            if (this.Editor != null
                    && this.Editor.IsInIMEProcessing)
            {
                base.UpdateDisplay();
            }
            else if (this.IsPatternActive
                    && this.MaskEditor.UseMask)
            {
                // Reading MaskedText also refreshes FilledPositions before the content visual
                // redraws segments and mask.
                valueBackField = this.MaskedText;
                if (ContentVisual != null)
                {
                    ContentVisual.RefreshSegments();
                    ContentVisual.UpdateMask();
                    ((UIElement)ContentVisual).InvalidateMeasure();
                    ((UIElement)ContentVisual).InvalidateVisual();
                }
            }
            else
            {
                base.UpdateDisplay();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Activate this field. Activated field is ready for input.
        /// </summary>
        /// <returns></returns>
        public bool Activate()
        {
            // Returns the result of TryFocus.
            return this.TryFocus();
        }
        #endregion

        #region Property

        /// <summary>
        /// Gets or sets minimum length of text string.
        /// </summary>
        /// <value>An integer value greater than or equal to zero; 1 by default.</value>
        /// <exception cref="ArgumentOutOfRangeException">The value specified is less than zero.</exception>
        public int MinLength
        {
            get { return (int)GetValue(MinLengthProperty); }
            set { SetValue(MinLengthProperty, value); }
        }

        /// <summary>
        /// Gets or sets maximum length of text string.
        /// </summary>
        /// <value>An integer value greater than or equal to one and less than or equal to 65535; 65535 by default.</value>
        /// <exception cref="ArgumentOutOfRangeException">The value must be greater than zero or less than infinity.</exception>
        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether allow auto conversion of text.
        /// </summary>
        public bool AutoConvert
        {
            get { return (bool)GetValue(AutoConvertProperty); }
            set { SetValue(AutoConvertProperty, value); }
        }

        /// <summary>
        /// Gets or sets the pattern which 
        /// indicates the format of the information that the user is required to enter.
        /// </summary>
        ///  <remarks>This is a dependency property.</remarks>
        public string Pattern
        {
            get { return (string)GetValue(PatternProperty); }
            set { SetValue(PatternProperty, value); }
        }

        /// <summary>
        /// Gets or sets a character that is used as a placeholder in masked segments.
        /// </summary>
        /// <remarks>This is a dependency property.</remarks>
        public char PromptChar
        {
            get { return (char)GetValue(PromptCharProperty); }
            set { SetValue(PromptCharProperty, value); }
        }

        /// <summary>
        /// Gets or sets mask text.
        /// </summary>
        internal string PatternValue
        {
            get { return _maskText; }
            set
            {
                // Only the backing field changes; no refresh is triggered here.
                if (this._maskText != value)
                {
                    _maskText = value;
                }
            }
        }
        /// <summary>
        /// Gets a value indicating whether can use mask text.
        /// </summary>
        internal override bool IsPatternActive
        {
            get
            {
                // Requires a MaskEditor, a segment that is not active, a non-empty editor
                // MaskText, a non-empty PatternValue, and UseMask set.
                if (MaskEditor != null)
                {
                    if (_segment.IsActive())
                    {
                        return false;
                    }

                    if (string.IsNullOrEmpty(this.MaskEditor.MaskText))
                    {
                        return false;
                    }

                    if (string.IsNullOrEmpty(this.PatternValue))
                    {
                        return false;
                    }
                    return MaskEditor.UseMask;
                }
                return false;
            }
        }

        private bool IsText(int index)
        {
            // An index outside the buffer counts as no text; otherwise a position holds text when
            // it is not MaskedSegment.BlankChar.
            var sb = _segment.Buffer;
            if (index < 0 || index >= sb.Length)
            {
                return false;
            }
            return sb[index] != MaskedSegment.BlankChar;
        }

        /// <summary>
        /// Gets the text for mask.
        /// </summary>
        internal string MaskedText
        {
            get
            {
                // A null or empty PatternValue is returned as is, leaving FilledPositions
                // untouched.
                string maskText = PatternValue;
                if (string.IsNullOrEmpty(maskText))
                {
                    return maskText;
                }
                // Mask characters beyond the segment's minimum length are dropped.
                if (maskText.Length > _segment.MinimumLength)
                {
                    maskText = maskText.Substring(0, (int)_segment.MinimumLength);
                }

                var sbText = new StringBuilder(Segment.Text);
                int length = Math.Min(Math.Min(maskText.Length, _segment.MinimumLength), sbText.Length);
                // FilledPositions is rebuilt on each read, so every read of this property has a
                // side effect. For example, with PatternValue "abc", MinimumLength 3, a
                // Segment.Text of length 3 and text in buffer index 0 only, indexes 1 and 2 take
                // 'b' and 'c' and FilledPositions becomes [1, 2].
                FilledPositions.Clear();
                for (int i = 0; i < length; i++)
                {
                    // A position is filled from the mask only when the buffer has no text there
                    // and the mask character itself is not blank.
                    if (!IsText(i) && maskText[i] != MaskedSegment.BlankChar)
                    {
                        sbText[i] = maskText[i];
                        FilledPositions.Add(i);
                    }
                }
                return sbText.ToString();
            }
        }

        internal List<int> FilledPositions
        {
            get
            {
                // The list is created on first access and shared by MaskedText, RebuildRanges and
                // ComposeImeText.
                if (_maskCharIndexes == null)
                {
                    _maskCharIndexes = new List<int>();
                }
                return _maskCharIndexes;
            }
        }

        internal OperationResult ApplyPattern()
        {
            if (IsPatternActive)
            {
                // The mask is padded with BlankChar up to the minimum length; for example, mask
                // "ab" with minimum length 4 becomes "ab" followed by two BlankChar.
                string maskText = PatternValue.PadRight((int)_segment.MinimumLength, MaskedSegment.BlankChar);

                var sbText = new StringBuilder(this.valueBackField);
                for (int i = 0, length = Math.Min(maskText.Length, sbText.Length); i < length; i++)
                {
                    if (!IsText(i))
                    {
                        sbText[i] = maskText[i];
                    }
                }
                // The buffer is replaced with the merged text after trailing BlankChar are
                // trimmed. The method returns Success whether or not the pattern was active.
                _segment.Buffer.Length = 0;
                _segment.Buffer.Insert(0, sbText.ToString().TrimEnd(MaskedSegment.BlankChar));
            }
            return OperationResult.Success;
        }

        internal override int EditedCharCount
        {
            get
            {
                // MaskedText is evaluated before FilledPositions.Count, so the count reflects a
                // freshly rebuilt list.
                if ((IsPatternActive) && MaskedText != null && FilledPositions.Count > 0)
                {
                    return FilledPositions.Count;
                }
                return base.EditedCharCount;
            }
        }

        private GrapeCity.Windows.Text.Filters.CharacterFilter CreateValidationFilter(string pattern)
        {
            // The factory may return null; callers treat null as an unusable pattern.
            return CharSubsetFilterFactory.CreateCharSubsetFilter(pattern);
        }

        internal override object CoerceText(object value)
        {
            // While isInitialized is raised, the incoming value is ignored and the segment's text
            // is kept.
            if (isInitialized)
            {
                return Segment.Text;
            }
            return base.CoerceText(value);
        }

        internal override string ComposeImeText(string newText)
        {
            if (IsPatternActive
                && this.MaskEditor.IsInIMEProcessing)
            {
                // Reading MaskedText rebuilds FilledPositions, which the loop below uses.
                string text = MaskedText ?? string.Empty;
                bool isCurrentField = MaskEditor.CurrentInputField == this;

                int selectionStart = this.SelectionStart;
                if (this.SelectionLength > 0
                    && !string.IsNullOrEmpty(PatternValue))
                {
                    StringBuilder sb = new StringBuilder(text);
                    // Selected positions that the mask did not fill, and that lie within
                    // PatternValue, are shown with the mask character.
                    for (int i = selectionStart; i < selectionStart + this.SelectionLength; i++)
                    {
                        if (i >= PatternValue.Length)
                        {
                            break;
                        }
                        if (!FilledPositions.Contains(i))
                        {
                            sb.Replace(sb[i], PatternValue[i], i, 1);
                        }
                    }
                    text = sb.ToString();
                }
                if (isCurrentField)
                {
                    // Only the field that currently takes input receives the composition text,
                    // inserted at SelectionStart clamped to the text length.
                    text = text.Insert(Math.Min(text.Length, SelectionStart), newText);
                }
                return text;
            }
            return base.ComposeImeText(newText);
        }

        internal override void RebuildRanges()
        {
            // Caret positions are cleared first, so an inactive pattern leaves none.
            CaretPositionService.Clear();
            if (IsPatternActive)
            {
                // Reading MaskedText rebuilds FilledPositions before the IME adjustments below.
                string maskText = MaskedText ?? string.Empty;
                int start = 0;
                if (MaskEditor.IsInIMEProcessing)
                {
                    if (MaskEditor.CurrentInputField == this)
                    {
                        // The offset is the length the composition adds beyond the masked text.
                        // For example, a displayed length of 7 against a masked length of 5 gives
                        // 2.
                        start = this.valueBackField.Length - maskText.Length;
                    }
                    if (this.SelectionLength > 0
                                        && !string.IsNullOrEmpty(PatternValue))
                    {
                        bool t = false;
                        for (int i = SelectionStart; i < SelectionStart + this.SelectionLength; i++)
                        {
                            if (i >= PatternValue.Length)
                            {
                                break;
                            }
                            if (!FilledPositions.Contains(i))
                            {
                                t = true;
                                // Selected positions within the mask are treated as filled; the
                                // list is re-sorted only if something was added.
                                FilledPositions.Add(i);
                            }
                        }
                        if (t)
                        {
                            FilledPositions.Sort();
                        }
                    }
                }
                for (var index = 0; index < FilledPositions.Count; index++)
                {
                    var filledPosition = FilledPositions[index];
                    // Positions at or after the selection start are shifted by the composition
                    // offset. With an offset of 2 and SelectionStart 3, position 4 gives
                    // Dimensions(6, 1) and position 1 gives Dimensions(1, 1).
                    if (filledPosition >= SelectionStart)
                    {
                        CaretPositionService.Add(new Dimensions(filledPosition + start, 1));
                    }
                    else
                    {
                        CaretPositionService.Add(new Dimensions(filledPosition, 1));
                    }
                }
            }
        }
        #endregion

        internal override void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("MaskPatternField");
            // Only dirty properties are written. AutoConvert is written as "1" or "0", and numbers
            // and the prompt character use the invariant culture.
            if (IsDirtyProperty(TextProperty))
            {
                writer.WriteAttributeString("Text", this.Text);
            }
            if (IsDirtyProperty(AutoConvertProperty))
            {
                writer.WriteAttributeString("AutoConvert", this.AutoConvert ? "1" : "0");
            }
            if (IsDirtyProperty(MaxLengthProperty))
            {
                writer.WriteAttributeString("MaxLength", this.MaxLength.ToString(CultureInfo.InvariantCulture));
            }
            if (IsDirtyProperty(MinLengthProperty))
            {
                writer.WriteAttributeString("MinLength", this.MinLength.ToString(CultureInfo.InvariantCulture));
            }
            if (IsDirtyProperty(PatternProperty))
            {
                writer.WriteAttributeString("Pattern", this.Pattern);
            }
            if (IsDirtyProperty(PromptCharProperty))
            {
                writer.WriteAttributeString("PromptChar", this.PromptChar.ToString(CultureInfo.InvariantCulture));
            }
            writer.WriteEndElement();
        }

        internal override void ReadXml(System.Xml.XmlReader reader)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    // Attributes are applied in document order through the property setters, so
                    // validation and coercion run as each one is read. Unknown names are ignored.
                    switch (reader.Name)
                    {
                        case "AutoConvert":
                            {
                                this.AutoConvert = GrapeCity.Spreadsheet.IO.OpenXml.OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            }
                            break;
                        case "Pattern":
                            {
                                this.Pattern = reader.Value;
                            }
                            break;
                        case "PromptChar":
                            {
                                // Only the first character of the attribute value is used.
                                this.PromptChar = reader.Value[0];
                            }
                            break;
                        case "MaxLength":
                            {
                                this.MaxLength = int.Parse(reader.Value);
                            }
                            break;
                        case "MinLength":
                            {
                                this.MinLength = int.Parse(reader.Value);
                            }
                            break;
                        case "Text":
                            {
                                this.Text = reader.Value;
                            }
                            break;
                    }
                } while (reader.MoveToNextAttribute());
            }
        }

        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.SegmentsExecutor SegmentsExecutor { get; set; }
        public bool isInitialized { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IContentVisual ContentVisual { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IMaskEditor MaskEditor { get; set; }
        public bool TryFocus() => default!;
        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }
        internal static bool IsBaseValueSource(global::System.Windows.BaseValueSource valueSource) => default!;
    }
}
