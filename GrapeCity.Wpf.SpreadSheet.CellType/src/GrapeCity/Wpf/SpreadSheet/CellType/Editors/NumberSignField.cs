/*
 * Implements a field of a segmented numeric editor that shows a sign through two text patterns,
 * one for positive and one for negative values. Both patterns are WPF dependency properties. Their
 * coerce callbacks return the sign segment's literals while the segment is locked. Their change
 * callbacks copy the new text into the SignedLiteralSegment, going through the input host's
 * BeginInput when a host container exists. The sign comes from the segment when it reports one and
 * from a cached state otherwise, and SignedText picks the matching text, from which display text,
 * edit text, extra length and protected background ranges are derived while the pattern is active.
 */
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    using System;
    using System.Xml;
    using System.Threading;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using GrapeCity.Windows.Text;

    /// <summary>
    /// Defines abstract number field which support showing sign.
    /// </summary>
    public abstract class NumberSignField : NumberField
    {
        #region Static Constructor

        /// <summary>
        /// Initialize static members of the <see cref="NumberSignField"/> class.
        /// </summary>
        static NumberSignField()
        {
            // Calling a static member of NumberField runs its static initialization first, so the
            // base type's properties, such as Field.AffectsRefresh, exist before they are
            // overridden at the end of this constructor.
            NumberField.EnsureTypeInitialized();
            Type type = typeof(NumberSignField);

            #region Dependency Properties

            // The default is an empty string, and AffectsMeasure with AffectsRender means a new
            // pattern causes layout and redraw; the validate callback rejects null and line
            // breaks, and the coerce callback keeps the segment's literal while it is locked.
            PositivePatternProperty = DependencyProperty.Register(
                "PositivePattern", typeof(string), type,
                new FrameworkPropertyMetadata(string.Empty, 
                FrameworkPropertyMetadataOptions.AffectsMeasure
                | FrameworkPropertyMetadataOptions.AffectsRender,
                PositivePatternPropertyChanged,
                PositivePatternPropertyCoerceValue),
                PositivePatternValidateValue);

            NegativePatternProperty = DependencyProperty.Register(
                "NegativePattern", typeof(string), type,
                new FrameworkPropertyMetadata(string.Empty,
                FrameworkPropertyMetadataOptions.AffectsMeasure
                | FrameworkPropertyMetadataOptions.AffectsRender,
                NegativePatternChanged,
                CoerceNegativePattern),
                NegativePatternValidateValue);

            #endregion

            // These overrides change the metadata defaults only for this type and types derived
            // from it: two flags default to true and AffectsSegmentScope to false.
            Field.AffectsRefresh.OverrideMetadata(type, new PropertyMetadata(true));
            Field.AffectsCurrentState.OverrideMetadata(type, new PropertyMetadata(true));
            Field.AffectsSegmentScope.OverrideMetadata(type, new PropertyMetadata(false));
        }

        #endregion

        public static readonly DependencyProperty PositivePatternProperty;

        public static readonly DependencyProperty NegativePatternProperty;

        /// <summary>
        /// Backs CurrentSignState and is used as the sign whenever the segment reports None;
        /// GetEditText reads it directly instead of through EffectiveSignState.
        /// </summary>
        private SignState m_signState;

        #region Public Properties

        /// <summary>
        /// Gets or sets negative sign of field.
        /// </summary>
        public string NegativePattern
        {
            get
            {
                return (string)this.GetValue(NegativePatternProperty);
            }

            set
            {
                this.SetValue(NegativePatternProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets  positive sign of field.
        /// </summary>
        public string PositivePattern
        {
            get
            {
                return (string)this.GetValue(PositivePatternProperty);
            }

            set
            {
                this.SetValue(PositivePatternProperty, value);
            }
        }

        /// <summary>
        /// Gets current sign state.
        /// </summary>
        public SignState SignState
        {
            get
            {
                // Segment is cast with "as", so a segment that is not a SignedLiteralSegment makes
                // SignSegment null and SignState None.
                if (this.SignSegment != null)
                {
                    return this.SignSegment.Sign;
                }
                return SignState.None;
            }
        }
        #endregion //Public Properties

        #region Internal Properties

        /// <summary>
        /// Gets the sign segment of field.
        /// </summary>
        internal SignedLiteralSegment SignSegment
        {
            get
            {
                return this.Segment as SignedLiteralSegment;
            }
        }

        /// <summary>
        /// The check compares SignedText with the segment's current length, but the result
        /// subtracts Text's length; e.g. with no segment sign, a cached Negative state,
        /// NegativePattern "neg" and an empty segment and Text, the extra length is 3 - 0 = 3.
        /// </summary>
        internal override int ExtraLength
        {
            get
            {
                if (this.IsPatternActive && this.SignedText != null && this.SignedText.Length > this.Segment.CurrentLength)
                {
                    return this.SignedText.Length - this.Text.Length;
                }
                return base.ExtraLength;
            }
        }
        #endregion

        #region [Internal Property]

        /// <summary>
        /// Gets a value indicating whether field can input or not. 
        /// </summary>
        internal override bool IsInputable
        {
            get
            {
                // Always false, so this field never accepts typed characters.
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Goes through the property setter, so validation, coercion and the change callback all
        /// run; under the invariant culture this sets "-".
        /// </summary>
        internal virtual void ResetNegativePattern()
        {
            this.NegativePattern = Thread.CurrentThread.CurrentCulture.NumberFormat.NegativeSign;
        }

        internal SignState CurrentSignState
        {
            get
            {
                return this.m_signState;
            }

            // Only assigns on a real change, and no notification is raised in either case, so
            // callers must refresh the display themselves.
            set
            {
                if (this.m_signState != value)
                {
                    this.m_signState = value;
                }
            }
        }

        internal override bool IsPatternActive
        {
            get
            {
                // Requires a host editor with an active UI scope and a non-empty SignedText before
                // deferring to the host's own flag, so an empty pattern for the cached sign turns
                // pattern display off.
                if (this.HostEditor != null && this.HostEditor.UiScope.IsActive)
                {
                    if (string.IsNullOrEmpty(this.SignedText))
                    {
                        return false;
                    }
                    return this.HostEditor.IsPatternActive;
                }
                return false;
            }
        }

        /// <summary>
        /// When the segment reports a sign, the field's own Text is returned; otherwise the cached
        /// sign chooses the pattern, e.g. cached Positive with PositivePattern "+" gives "+", and
        /// cached None gives an empty string.
        /// </summary>
        internal string SignedText
        {
            get
            {
                if (this.SignState == SignState.None)
                {
                    if (this.CurrentSignState == SignState.Negative)
                    {
                        return this.NegativePattern;
                    }
                    if (this.CurrentSignState == SignState.Positive)
                    {
                        return this.PositivePattern;
                    }
                    return string.Empty;
                }
                return this.Text;
            }
        }

        /// <summary>
        /// Uses the same precedence as SignedText: the segment's sign wins, and the cached state is
        /// used only when the segment reports None.
        /// </summary>
        internal SignState EffectiveSignState
        {
            get
            {
                if (this.SignState == SignState.None)
                {
                    return this.CurrentSignState;
                }
                return this.SignState;
            }
        }

        #region Private Static Methods

        /// <summary>
        /// While the segment is locked, any assigned value is replaced by the segment's current
        /// PositiveLiteral, so the property cannot drift from what the segment shows.
        /// </summary>
        private static object PositivePatternPropertyCoerceValue(DependencyObject d, object baseValue)
        {
            NumberSignField field = d as NumberSignField;
            if (field != null && field.IsSegmentLocked)
            {
                return field.SignSegment.PositiveLiteral;
            }
            return baseValue;
        }

        private static void PositivePatternPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumberSignField field = d as NumberSignField;
            if (field != null)
            {
                field.OnPositivePatternChanged(e);
            }
        }

        /// <summary>
        /// With an input host, the literal is updated only when it differs; with a host container,
        /// the update runs as a BeginInput operation that also resets the container's selection.
        /// Without an input host, the change is forwarded to OnPropertyChanged.
        /// </summary>
        internal virtual void OnPositivePatternChanged(DependencyPropertyChangedEventArgs e)
        {
            if (this.InputHost != null)
            {
                string newPattern = (string)e.NewValue;
                if (this.SignSegment.PositiveLiteral != newPattern)
                {
                    if (this.HostContainer != null)
                    {
                        // The callback casts its container argument to SegmentedText2, so the host
                        // must pass that type here.
                        this.InputHost.BeginInput(
                            new OperationCallback(
                                (container, context) =>
                                    {
                                        this.SignSegment.PositiveLiteral = newPattern;
                                        ((SegmentedText2)container).ResetSelection();
                                    }),
                            false, true, false);
                    }
                    else
                    {
                        this.SignSegment.PositiveLiteral = newPattern;
                    }
                }
            }
            else
            {
                this.OnPropertyChanged(e.Property, e.NewValue);
            }
        }

        /// <summary>
        /// Returning false makes WPF reject the value with an ArgumentException; a carriage return
        /// or line feed anywhere in the string is refused, keeping the pattern on one line.
        /// </summary>
        private static bool PositivePatternValidateValue(object value)
        {
            if (value == null || (value as string).IndexOfAny(new char[] { '\r', '\n' }) != -1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Mirrors the positive coercion: while the segment is locked, the segment's
        /// NegativeLiteral replaces any assigned value.
        /// </summary>
        internal static object CoerceNegativePattern(DependencyObject d, object baseValue)
        {
            NumberSignField field = d as NumberSignField;
            if (field != null && field.IsSegmentLocked)
            {
                return field.SignSegment.NegativeLiteral;
            }
            return baseValue;
        }

        private static bool NegativePatternValidateValue(object value)
        {
            if (value == null || (value as string).IndexOfAny(new char[] { '\r', '\n' }) != -1)
            {
                return false;
            }

            return true;
        }

        internal static void NegativePatternChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumberSignField field = d as NumberSignField;
            if (field != null)
            {
                field.OnNegativePatternChanged(e);
            }
        }

        /// <summary>
        /// Mirrors OnPositivePatternChanged for the negative literal, including the skip when the
        /// segment already holds the new text.
        /// </summary>
        internal virtual void OnNegativePatternChanged(DependencyPropertyChangedEventArgs e)
        {
            if (this.InputHost != null)
            {
                string newPattern = (string)e.NewValue;
                if (this.SignSegment.NegativeLiteral != newPattern)
                {
                    if (this.HostContainer != null)
                    {
                        this.InputHost.BeginInput(
                            new OperationCallback(
                                (container, context) =>
                                    {
                                        this.SignSegment.NegativeLiteral = newPattern;
                                        ((SegmentedText2)container).ResetSelection();
                                    }),
                            false, true, false);
                    }
                    else
                    {
                        this.SignSegment.NegativeLiteral = newPattern;
                    }
                }
            }
            else
            {
                this.OnPropertyChanged(e.Property, e.NewValue);
            }
        }

        #endregion

        #region [Override Methods]

        /// <summary>
        /// Supplies the sign behavior bound to this field for the base type.
        /// </summary>
        internal override AdornedTarget CreateSignBehavior()
        {
            return new SignBehavior(this);
        }

        internal override void UpdateDisplayText()
        {
            // The previous text is kept so that a change can be detected after either branch has
            // run.
            string bakText = this.VisualText;
            if (this.IsPatternActive && this.HostEditor.UiScope.IsActive)
            {
                this.VisualText = this.SignedText;
            }
            else
            {
                base.UpdateDisplayText();
            }
            // When the visual text changed, the container's extra character widths no longer fit it
            // and are reset here.
            if (this.VisualText != bakText && this.m_container != null)
            {
                this.m_container.ResetExtraCharWidthArray();
            }
        }

        /// <summary>
        /// True only during IME processing with a non-empty composition whose range covers this
        /// field's segment; e.g. offset 4 and length 2 give end 6, and if those offsets map to
        /// segments 0 and 2, a field at segment index 1 is inputting.
        /// </summary>
        private bool IsInputting
        {
            get
            {
                if (this.Editor != null && this.Editor.IsInIMEProcessing && this.Editor.InputContainer != null && this.Editor.InputContainer.LastStartComposition != null)
                {
                    int start = this.Editor.InputContainer.LastStartCompositionOffset;
                    int end = start + this.Editor.InputContainer.LastStartCompositionLength;
                    if (start == end)
                    {
                       return false;
                    }
                    // Both offsets are mapped to segment positions with the editor's boundary
                    // policy, so a composition ending exactly on a segment boundary maps
                    // consistently with the rest of the editor.
                    CharPosition startPosition = CharPosition.FromOffset(start, this.Editor.Segments, SegmentedText2.BoundaryPolicy);
                    CharPosition endPosition = CharPosition.FromOffset(end, this.Editor.Segments, SegmentedText2.BoundaryPolicy);
                    if (startPosition.SegmentIndex <= this.m_segmentIndex && endPosition.SegmentIndex >= this.m_segmentIndex)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        internal override string GetEditText(string text)
        {
            if (this.IsPatternActive)
            {
                // Since && binds tighter than ||, Text is returned when there is no IME
                // processing, no cached sign, or no selection and no composition over this field.
                if (!this.Editor.IsInIMEProcessing || this.m_signState == SignState.None || this.SelectionLength <= 0 && !this.IsInputting)
                {
                    return this.Text;
                }
                else if (this.m_signState != SignState.Positive)
                {
                    return this.NegativePattern;
                }
                return this.PositivePattern;
            }
            return base.GetEditText(text);
        }

        /// <summary>
        /// The list is cleared first so stale ranges never survive a call; ranges are added only
        /// while the pattern is active.
        /// </summary>
        internal override void UpdateProtectedRanges()
        {
            this.m_backgroundLines.Clear();
            if (this.IsPatternActive)
            {
                // One range spanning the whole visual text is added when the editor has no value,
                // or when IME processing is under way with a selection or composition on this
                // field.
                if (!this.HostEditor.Value.HasValue || (this.Editor.IsInIMEProcessing && (this.SelectionLength > 0 || this.IsInputting)))
                {
                    this.m_backgroundLines.Add(new Dimensions(0, this.VisualText.Length));
                }
            }
        }

        #endregion

        #region [Methods]

        /// <summary>
        /// For each pattern, a differing initial value is set through SetValue, which raises the
        /// change callback. An equal value would raise nothing, so the handler is called directly
        /// to bring the segment's literal back in line with the property.
        /// </summary>
        internal override void RefreshPatternProperties()
        {
            object initialPattern;
            if (this.QueryInitValue(NumberSignField.PositivePatternProperty, out initialPattern))
            {
                if ((string)initialPattern != this.PositivePattern)
                {
                    this.SetValue(NumberSignField.PositivePatternProperty, initialPattern);
                }
                else
                {
                    NumberSignField.PositivePatternPropertyChanged(this, new DependencyPropertyChangedEventArgs(NumberSignField.PositivePatternProperty, this.PositivePattern, initialPattern));
                }
            }
            else
            {
                // With no initial value the handler is still run, with an old value of empty and a
                // new value of the current pattern.
                NumberSignField.PositivePatternPropertyChanged(this, new DependencyPropertyChangedEventArgs(NumberSignField.PositivePatternProperty, string.Empty, this.PositivePattern));
            }

            // The negative pattern follows the same three cases as the positive one above.
            if (this.QueryInitValue(NumberSignField.NegativePatternProperty, out initialPattern))
            {
                if ((string)initialPattern != this.NegativePattern)
                {
                    this.SetValue(NumberSignField.NegativePatternProperty, initialPattern);
                }
                else
                {
                    NumberSignField.NegativePatternChanged(this, new DependencyPropertyChangedEventArgs(NumberSignField.NegativePatternProperty, this.NegativePattern, initialPattern));
                }
            }
            else
            {
                NumberSignField.NegativePatternChanged(this, new DependencyPropertyChangedEventArgs(NumberSignField.NegativePatternProperty, string.Empty, this.NegativePattern));
            }
        }

        /// <summary>
        /// The body is empty on purpose: calling it triggers this class's static constructor, which
        /// registers the dependency properties, before they are first used.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "To avoid unnecessary static initialization.")]
        internal static void EnsureTypeInitialized()
        {
        }

        /// <summary>
        /// Writes both patterns as attributes on the element currently open in the writer, negative
        /// first.
        /// </summary>
        internal void WritePatternAttributes(XmlWriter xmlWriter)
        {
            xmlWriter.WriteAttributeString("NegativePattern", this.NegativePattern);
            xmlWriter.WriteAttributeString("PositivePattern", this.PositivePattern);
        }

        /// <summary>
        /// Expects the reader to be positioned on an attribute; other names are ignored, and
        /// assigning through the setters applies validation and coercion, so a locked segment keeps
        /// its literal.
        /// </summary>
        internal void ReadPatternAttribute(XmlReader xmlReader)
        {
            switch (xmlReader.Name)
            {
                case "NegativePattern":
                    this.NegativePattern = xmlReader.Value;
                    break;
                case "PositivePattern":
                    this.PositivePattern = xmlReader.Value;
                    break;
            }
        }
        #endregion

        public object DisplayText { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.SegmentsExecutor SegmentsExecutor { get; set; }
        public bool IsSetValue(global::System.Windows.DependencyProperty positivePatternProperty) => default!;
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.SignState CachedSignState { get; set; }
        public string Text { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IInputHost InputHost { get; set; }
        /// <summary>
        /// Holds the shown text, which UpdateDisplayText replaces with SignedText while the pattern
        /// is active and whose length UpdateProtectedRanges uses.
        /// </summary>
        public string VisualText { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IM_container m_container { get; set; }
        /// <summary>
        /// Index of this field's segment, compared against the composition's segment indices in
        /// IsInputting.
        /// </summary>
        public int m_segmentIndex { get; set; }
        public int SelectionLength { get; set; }
        /// <summary>
        /// Collects the background ranges that UpdateProtectedRanges rebuilds on each call.
        /// </summary>
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IM_backgroundLines m_backgroundLines { get; set; }
        public bool QueryInitValue(global::System.Windows.DependencyProperty positivePatternProperty, out object v) { v = default!; return default!; }
    }
}
