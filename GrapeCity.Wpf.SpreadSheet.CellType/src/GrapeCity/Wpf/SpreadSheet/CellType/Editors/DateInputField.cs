/*
 * Holds one editable part of a date/time value, such as a numeric or item-list segment, inside a
 * date editor, and lets the user type into it or spin it. The nullable-int Value dependency
 * property is kept in step with a CalendarHostBase holder. The holder is created in OnAttached and
 * disposed in OnDetach. Coercion and change callbacks push Value into the holder through p_gau
 * operations, and HolderValue reads the result back. The flags p_gbr, p_dxx and p_dxy decide which
 * way a value flows. The rest builds the shown text, the composition text, prompt-character
 * ranges, caret bounds and widths for each edit mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Text;
using GrapeCity.Windows.Text;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>入力可能なICalendarFieldコントロールをメンバを定義します。</summary>
    public abstract class DateInputField : DateField, ISpinable, SpinnableField
    {
        #region Fields (3) 

        /// <summary>
        /// Created by CreateValueHolder in OnAttached, and only when Editor is non-null. Disposed
        /// and set to null in OnDetach. HolderValue and DisplayText check it for null.
        /// </summary>
        private CalendarHostBase m_valueHolder;
        /// <summary>PromptCharプロパティ識別子。</summary>
        public static readonly DependencyProperty PromptCharProperty;

        /// <summary>SpinIncrementプロパティ識別子。</summary>
        public static readonly DependencyProperty SpinIncrementProperty;

        /// <summary>Valueプロパティのの識別子 (依存関係プロパティ) の値。</summary>
        public static readonly DependencyProperty ValueProperty;

        #endregion Fields 

        #region Properties (14) 

        /// <summary>日付時間の値が入力されていない場合に表示する文字を取得または設定します。</summary>
        /// <returns>日付時間の値が入力されていない場合に表示する文字を表す<see cref="char"/>型の値。既定値は '_'。</returns>
        public char PromptChar
        {
            get
            {
                return (char)this.GetValue(DateInputField.PromptCharProperty);
            }
            set
            {
                this.SetValue(DateInputField.PromptCharProperty, value);
            }
        }

        /// <summary>
        /// Null means the field has no value. The holder's two sentinel values map to null through
        /// HolderValue. Writes go through OnCoerceValue (CoerceHolderValue) and then
        /// OnValuePropertyChanged (OnHolderValueChanged), both registered in the static
        /// constructor.
        /// </summary>
        internal Nullable<int> Value
        {
            get { return (Nullable<int>)this.GetValue(DateInputField.ValueProperty); }
            set { this.SetValue(DateInputField.ValueProperty, value); }
        }

        internal override string TextInternal
        {
            get
            {
                return (Segment.Text);
            }
            set
            {
                // The segment is rewritten only when the text actually differs.
                if (Segment.Text != value)
                    SetSegmentText(value);
                // With p_gbr set, CoerceHolderValue takes its first branch. It returns the
                // holder's value, or the value unchanged when there is no holder, so the coercion
                // reads the holder rather than writing to it.
                p_gbr = true;
                // No re-sync is needed when Value already equals the holder's value. With p_dxx
                // set and p_dxy clear, Value is assigned directly. Otherwise it is re-coerced.
                if (this.Value != this.HolderValue)
                    if (!p_dxx || p_dxy)
                        this.CoerceValue(DateInputField.ValueProperty);
                    else
                        this.Value = this.HolderValue;
                p_gbr = false;
                // Refreshes ShownText after the segment and Value have settled.
                UpdateTextSnapshot();
            }
        }
        internal virtual CalendarHostBase ValueHolder
        {
            get { return m_valueHolder; }
        }

        internal string DisplayText
        {
            // When a holder exists, its p_zg is formatted through Formatter, so the display
            // follows the holder rather than the typed text. Without a holder it falls back to
            // Text.
            get { return (ValueHolder != null ? Formatter.FormatValue(ValueHolder.p_zg) : this.Text); }
        }

        internal virtual INumericRange Formatter
        {
            // Null when the segment does not implement INumericRange.
            get { return (this.Segment as INumericRange); }
        }

        internal override bool IsInputable
        {
            get { return true; }
        }

        internal override bool HasActiveEditor
        {
            // True only when a DateEditor is present and its CanSpinFields is true. Many display
            // paths use this to choose between holder-based prompt text and plain PromptChar
            // filler.
            get { return this.DateEditor != null && this.DateEditor.CanSpinFields; }
        }

        internal Nullable<int> HolderValue
        {
            get
            {
                // Null when there is no holder, or when the holder reports either sentinel _wz or
                // _xa. Otherwise it is the holder's Value.
                return this.ValueHolder != null && this.ValueHolder.Value != CalendarHostBase._wz && this.ValueHolder.Value != CalendarHostBase._xa
                    ? new Nullable<int>(this.ValueHolder.Value) : new Nullable<int>();
            }
        }

        internal override bool HasLocalValue
        {
            get { return this.IsSetValue(DateInputField.ValueProperty); }
        }

        /// <summary>スピン操作用ボタンでスピン操作を行った際に現在の値に加算または減算するスピン量を取得または設定します。</summary>
        /// <returns>スピン量を表す<see cref="int"/>型の値。既定値は<c>1</c>。</returns>
        /// <remarks>
        /// <para><see cref="SpinIncrement"/>プロパティに指定可能な値の範囲は以下の通りです。</para>
        /// <para>-32768～32767</para>
        /// </remarks>
        public int SpinIncrement
        {
            // The range given in the remarks is enforced by clamping in CoerceSpinIncrementValue.
            get { return (int)this.GetValue(DateInputField.SpinIncrementProperty); }
            set { this.SetValue(DateInputField.SpinIncrementProperty, value); }
        }

        #endregion Properties 

        #region Methods (17) 

        /// <summary>
        /// Called once per attach from OnAttached, which then sets the result's p_xk to Formatter.
        /// </summary>
        internal abstract CalendarHostBase CreateValueHolder();

        // Public Methods (3) 

        /// <summary>日付時間の値の現在のセグメントをプロパティに設定したスピン量だけ値を減算します。</summary>
        public void DoSpinDown()
        {
            // Uses the coerced SpinIncrement, which lies in -32768..32767.
            this.DoSpinDown(this.SpinIncrement);
        }//M:DoSpinDown

        /// <summary>日付時間の値の現在のセグメントを指定されたスピン量だけ値を減算します。</summary>
        /// <param name="increment">スピン量</param>
        public void DoSpinDown(int increment)
        {
            // Does nothing when the field is detached from an editor or the increment is zero. The
            // direction comes from the bool passed to PerformSpin, not from the sign of the
            // increment.
            if ((this.Editor == null) || increment == 0)
                return;
            this.PerformSpin(increment, false);
        }//M:DoSpinDown(Int32)

        /// <summary>日付時間の値の現在のセグメントをプロパティに設定したスピン量だけ値を加算します。</summary>
        public void DoSpinUp()
        {
            this.DoSpinUp(this.SpinIncrement);
        }//M:DoSpinUp

        /// <summary>日付時間の値の現在のセグメントを指定されたスピン量だけ値を加算します。</summary>
        /// <param name="increment">スピン量</param>
        public void DoSpinUp(int increment)
        {
            if ((this.Editor == null) || increment == 0)
                return;
            this.PerformSpin(increment, true);
        }//M:DoSpinUp(Int32)

        /// <summary>
        /// Unlike DoSpinUp and DoSpinDown, this spins the holder directly through ApplySpin rather
        /// than through the editor's operation in PerformSpin.
        /// </summary>
        void SpinnableField.m_hdv(int increment, bool up)
        {
            if (this.Editor != null)
            {
                if (increment == 0)
                    return;
                this.ApplySpin(increment, up);
            }
        }

        // Internal Static Methods (16) 

        private void PerformSpin(int increment, bool up)
        {
            // Wraps the editor's PerformSpinByField in an operation callback so that it runs
            // inside p_gau.m_ajx. When p_gau is null, no spin happens.
            global::OperationCallback spinStep = delegate (global::OperationTarget target, OperationContext context)
            {
                this.Editor.PerformSpinByField(this, increment, up);
            };
            if (this.p_gau != null)
                this.p_gau.m_ajx(spinStep, false, true, true);
        }

        /// <summary>
        /// Runs only when both Segment and Editor are present.
        /// </summary>
        internal override void RefreshText()
        {
            if (this.Segment != null && this.Editor != null)
            {
                // p_gbr makes CoerceTextProperty and CoerceHolderValue return the segment text and
                // the holder value while TextInternal is re-applied.
                p_gbr = true;
                this.TextInternal = this.Segment.Text;
                p_gbr = false;
            }
        }

        /// <summary>
        /// Fills the segment's width with PromptChar: MaximumLength characters for a numeric
        /// segment, MinimumLength for others. It then passes the result to FormatSegmentText with
        /// input length 0. For a numeric segment, that replaces every position with the holder's
        /// digits whenever the lengths match.
        /// </summary>
        internal string GetPromptText() //ドラグ入力のガイド文字列を取得
        {
            if (this.Segment == null)
                return (string.Empty);
            return this.FormatSegmentText(new String(this.PromptChar, (this.Segment is NumericSegment) ? this.Segment.MaximumLength : this.Segment.MinimumLength), 0);
        }

        /// <summary>
        /// Overlays the holder's current value onto text. In a numeric segment, the value is
        /// zero-padded to MaximumLength: value 7 with MaximumLength 2 gives "07". If p_ads is
        /// false, the first inputLength characters of text are kept: "5_" with inputLength 1
        /// becomes "57". If p_ads is true, the last inputLength characters are kept: "_5" becomes
        /// "05".
        /// </summary>
        internal virtual string FormatSegmentText(string text, int inputLength)
        {
            var i = (this.Segment as NumericSegment);
            var j = (this.Segment as ItemListSegment);
            if (i != null)
            {
                var sb = new StringBuilder(text);
                StringBuilder w;
                var value = ValueHolder.p_zg;
                // The "D" format zero-pads to the given digit count. A negative value gains a
                // minus sign, so its length no longer matches and Text is returned instead.
                w = new StringBuilder((value).ToString("D" + (i.MaximumLength).ToString()));
                if (sb.Length != w.Length)
                    return this.Text;
                if (i.p_ads)
                {
                    for (var x = 0; x < sb.Length - inputLength; x++)
                        sb[x] = w[x];
                }
                else
                {
                    for (var x = inputLength; x < sb.Length; x++)
                        sb[x] = w[x];
                }
                return sb.ToString();
            }
            else if (j != null)
            {
                // In an item list, the typed text stands once its length reaches MinimumLength.
                // Otherwise the item matching the holder's value supplies the text, and an empty
                // string is returned when no item matches.
                if (inputLength >= j.MinimumLength)
                    return text;

                var m = j.FindItem(this.ValueHolder.p_zg);
                if (m != null)
                    return m.Text;
            }
            return string.Empty;
        }

        static DateInputField()
        {
            DateField.InitializeDateFieldType();

            #region DependencyProperty

            var type = typeof(DateInputField);

            // PromptChar shares the FieldsEditor property through AddOwner, with '_' as the
            // default. A change affects measure and arrange, so the field is laid out again.
            DateInputField.PromptCharProperty = GrapeCity.Windows.Views.FieldsEditor.PromptCharProperty.AddOwner(type,
                new FrameworkPropertyMetadata('_',
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange,
                    new PropertyChangedCallback(DateInputField.OnPromptCharChanged),
                    new CoerceValueCallback(DateInputField.CoercePromptChar)));


            // The default increment is 1, and the value inherits down the element tree. Coercion
            // clamps it to the 16-bit signed range.
            DateInputField.SpinIncrementProperty = FieldsEditorControl.SpinIncrementProperty.AddOwner(type,
                new FrameworkPropertyMetadata(1,
                    FrameworkPropertyMetadataOptions.Inherits,
                    new PropertyChangedCallback(DateInputField.OnSpinIncrementChanged),
                    new CoerceValueCallback(DateInputField.CoerceSpinIncrement)));

            // Value binds two-way by default, is journaled, allows animation, and updates a
            // binding source on LostFocus.
            DateInputField.ValueProperty = DependencyProperty.Register(nameof(Value), typeof(Nullable<int>), type,
                new FrameworkPropertyMetadata((Nullable<int>)null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                    new PropertyChangedCallback(DateInputField.OnValuePropertyChanged),
                    new CoerceValueCallback(DateInputField.OnCoerceValue),
                    false,
                    System.Windows.Data.UpdateSourceTrigger.LostFocus));

            #endregion

            // Binds the Up key, without modifiers, to SpinUp. Down is bound the same way below.
            CommandBindingHelper.RegisterCommandHandler(type, FieldsEditingCommands.SpinUp,
                new ExecutedRoutedEventHandler(OnSpinUpExecuted),
                new CanExecuteRoutedEventHandler(OnSpinUpCanExecute),
                new InputGesture[] { new KeyGesture(Key.Up, ModifierKeys.None) });

            CommandBindingHelper.RegisterCommandHandler(type, FieldsEditingCommands.SpinDown,
                new ExecutedRoutedEventHandler(OnSpinDownExecuted),
                new CanExecuteRoutedEventHandler(OnSpinDownCanExecute),
                new InputGesture[] { new KeyGesture(Key.Down, ModifierKeys.None) });

            // Makes the field look up its default style by its own type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(type,
                new FrameworkPropertyMetadata(type));
        }//M:#cctor

        /// <summary>コントロールが初期化された時に行う後処理を定義します。</summary>
        public override void EndInit()
        {
            // After initialization, the PromptChar change handler is replayed with equal old and
            // new values when the char came from a style, a style trigger or a local value, so
            // that the segment takes it up. Default or inherited values are not replayed.
            base.EndInit();

            var propSource = DependencyPropertyHelper.GetValueSource(this, DateInputField.PromptCharProperty);
            switch (propSource.BaseValueSource)
            {
                case BaseValueSource.Style:
                case BaseValueSource.StyleTrigger:
                case BaseValueSource.Local:
                    DateInputField.OnPromptCharChanged(this, new DependencyPropertyChangedEventArgs(
                        DateInputField.PromptCharProperty, this.PromptChar, this.PromptChar));
                    break;
            }
        }//M:EndInit

        private static bool IsValidSpinIncrement(int value)
        {
            // Accepts exactly the 16-bit signed range. CanExecute uses it to disable spinning for
            // larger command parameters.
            return (value >= -32768 && value <= 32767);
        }

        /// <summary>
        /// During internal coercions (p_gbr set) with an editor present, an increment still at its
        /// default is replaced by the editor's Spin.p_axr. The result is then clamped, so 40000
        /// becomes 32767 and -40000 becomes -32768.
        /// </summary>
        private object CoerceSpinIncrementValue(object value)
        {
            int increment = (int)value;
            if (this.p_gbr && this.Editor != null)
            {
                var propSource = DependencyPropertyHelper.GetValueSource(this, DateInputField.SpinIncrementProperty);
                if (propSource.BaseValueSource == BaseValueSource.Default)
                    increment = this.Editor.Spin.p_axr;
            }
            if (increment < -32768)
                return (-32768);
            else if (increment > 32767)
                return (32767);
            else
                return (increment);
        }

        internal static void InitializeDateFieldType()
        {
        }

        /// <summary>
        /// In an item-list field with nothing typed, a selection reaching the segment end is
        /// stretched to the end of DisplayText, since the item name shown may differ in length from
        /// the segment. For example, with SelectionStart 0 and DisplayText "January", the result is
        /// 7.
        /// </summary>
        internal override int SelectionDisplayLength
        {
            get
            {
                if (this.HasActiveEditor && SelectionLength > 0 && Segment.CurrentLength == 0 && Segment is ItemListSegment)
                {
                    var y = SelectionStart + SelectionLength;
                    if (y == Segment.Length)
                    {
                        return this.DisplayText.Length - SelectionStart;
                    }
                }
                return base.SelectionDisplayLength;
            }
        }
        /// <summary>
        /// In a numeric segment in RightSide mode, the index moves right by the selection length,
        /// capped at Segment.Length: index 1 with selection 1 and length 2 gives 2. A non-numeric
        /// segment that is empty or has a selection is capped at the DisplayText length when an
        /// editor is active. All other cases go to base.
        /// </summary>
        internal override int ClampCaretIndex(int index)
        {
            if (Segment is NumericSegment)
            {
                if (DateEditor.EditMode == FieldsEditMode.RightSide)
                {
                    var y = SelectionLength;
                    return Math.Min(Segment.Length, index + y);
                }

            }
            else if (Segment.CurrentLength == 0 || SelectionLength > 0)
            {
                if (HasActiveEditor)
                {
                    return Math.Min(index, DisplayText.Length);
                }
                return index;
            }
            return base.ClampCaretIndex(index);
        }
        /// <summary>
        /// Only in Unfixed mode. The measured leading text is prompt padding for untyped positions,
        /// then the segment text before the caret, then the pending composition. Item lists pad up
        /// to MinimumLengthLimit; other segments pad up to MaximumLength. For example,
        /// MaximumLength 2, CurrentLength 1 and no selection give one prompt char.
        /// </summary>
        internal override double GetLeadingWidth()
        {
            if (Editor != null && DateEditor.EditMode == FieldsEditMode.Unfixed)
            {

                var leadingText = string.Empty;
                var start = SelectionStart;
                var end = start + SelectionLength;

                var minSeg = Segment as ItemListSegment;

                var crtLen = Segment.CurrentLength - SelectionLength;
                if (minSeg != null && crtLen < minSeg.MinimumLengthLimit)
                {
                    leadingText = new String(Segment.PromptChar, minSeg.MinimumLengthLimit - crtLen);
                }
                else if (crtLen < Segment.MaximumLength)
                {
                    leadingText = new String(Segment.PromptChar, Segment.MaximumLength - crtLen);
                }
                leadingText += Segment.Text.Substring(0, SelectionStart);
                leadingText += Editor.PendingCompositionText;
                return TextMeasurer.MeasureText(leadingText, this).Width;
            }
            return base.GetLeadingWidth();
        }

        /// <summary>
        /// Base handles Unfixed mode, hidden prompts on a segment shorter than its minimum, and any
        /// time the editor is not in IME processing. Otherwise the segment text is rebuilt with the
        /// composition inserted. Untyped positions are filled from GetPromptText when an editor is
        /// active, or with PromptChar otherwise.
        /// </summary>
        internal override string ComposeDisplayText(string composition) //ドラグ入力テキスト取得
        {
            if (DateEditor.EditMode == FieldsEditMode.Unfixed || (!Segment.ShowPromptChar && Segment.Length < Segment.MinimumLength) || !(Editor.IsInIMEProcessing))
            {
                return base.ComposeDisplayText(composition);
            }

            var gcCal = Editor as DateTimeFieldsEditor;
            var str = new StringBuilder();

            // Only the field currently receiving input gets the composition inserted at its
            // selection. The other fields are rebuilt as if their selected characters were
            // removed.
            if (this == gcCal.CurrentInputField)
            {
                var SelStart = SelectionStart;
                var SelEnd = SelectionLength > 0 ? SelectionStart + SelectionLength : SelStart;
                var crt = Segment.CurrentLength;
                var ins = composition;
                var promptText = GetPromptText();
                var part1 = string.Empty;
                var part2 = string.Empty;
                if (Segment is NumericSegment)
                {
                    if (gcCal.EditMode == FieldsEditMode.LeftSide)
                    {
                        // In LeftSide mode, part1 holds the typed chars before the caret and part2
                        // the typed chars after the selection. crt then drops by the number of
                        // typed chars the selection covers. For example, with Text "1_", crt 1,
                        // caret 1 and composition "5", the result is "1", "5" and one prompt char:
                        // "15_".
                        part1 = Segment.Text.Substring(0, Math.Min(SelStart, crt));
                        if (SelEnd < crt)
                        {
                            part2 = Segment.Text.Substring(SelEnd, crt - SelEnd);
                        }
                        if (SelectionLength > 0 && SelStart < crt)
                        {
                            crt -= SelEnd > crt ? crt - SelStart : SelectionLength;
                        }
                        str.Append(part1);
                        if (HasActiveEditor)
                            str.Append(promptText.Substring(part1.Length, SelectionStart - part1.Length));
                        else
                            str.Append(Segment.PromptChar, SelectionStart - part1.Length);
                        str.Append(ins);
                        str.Append(part2);
                        if (crt < Segment.Length)
                        {
                            if (HasActiveEditor)
                                str.Append(promptText.Substring(Math.Max(crt, SelStart)));
                            else
                                str.Append(Segment.PromptChar, Segment.Length - Math.Max(crt, SelStart));
                        }
                    }
                    else if (gcCal.EditMode == FieldsEditMode.RightSide)
                    {
                        // In RightSide mode, len is the count of untyped positions on the left.
                        // part1 holds typed chars between len and the caret, and part2 holds chars
                        // from the later of SelEnd and len. Prompt filler goes before the
                        // composition and between the selection end and len.
                        var len = Segment.Text.Length - crt;
                        if (SelStart > len)
                        {
                            part1 = Segment.Text.Substring(len, SelStart - len);
                        }
                        part2 = Segment.Text.Substring(Math.Max(SelEnd, len));
                        if (SelectionLength > 0 && SelEnd > len)
                        {
                            crt -= SelEnd - (SelStart < len ? len : SelStart);
                        }
                        len = Segment.Text.Length - crt;
                        if (crt < Segment.Length)
                        {
                            var PromptLen = Math.Min(SelStart, len);
                            if (HasActiveEditor)
                                str.Append(promptText.Substring(0, PromptLen));
                            else
                                str.Append(Segment.PromptChar, PromptLen);
                        }
                        if (part1.Length > 0)
                        {
                            if (len > SelStart && SelectionLength > 0)
                            {
                                if (HasActiveEditor)
                                    str.Append(promptText.Substring(SelStart, len - SelStart));
                                else
                                    str.Append(Segment.PromptChar, len - SelStart);
                            }
                            str.Append(part1);
                        }
                        else
                        {
                            if (HasActiveEditor)
                                str.Append(promptText.Substring(SelStart, SelectionLength));
                            else
                                str.Append(Segment.PromptChar, SelectionLength);
                        }
                        str.Append(ins);
                        if (SelEnd < len)
                        {
                            if (HasActiveEditor)
                                str.Append(promptText.Substring(SelEnd, len - SelEnd));
                            else
                                str.Append(Segment.PromptChar, len - SelEnd);
                        }
                        str.Append(part2);
                    }
                }
                else if (SelectionLength != 0 || Segment.CurrentLength == 0)
                {
                    // An item list that is empty or has a selection places the composition at the
                    // clamped caret inside the prompt text.
                    var ss = ClampCaretIndex(SelectionStart);
                    if (HasActiveEditor)
                    {
                        if (ss > 0)
                        {
                            str.Append(promptText.Substring(0, ss));
                        }
                        str.Append(ins);
                        if (ss < promptText.Length)
                        {
                            str.Append(promptText.Substring(ss));
                        }
                    }
                    else
                    {
                        str.Append(Segment.PromptChar, ss);
                        str.Append(ins);
                        str.Append(Segment.PromptChar, Segment.Length - ss);
                    }
                }
                else
                {
                    // With no selection and typed content, the composition is inserted into the
                    // segment text at the caret.
                    str.Append(Segment.Text.Substring(0, SelStart));
                    str.Append(ins);
                    str.Append(Segment.Text.Substring(SelStart));
                }
            }
            else
            {
                // For a field not receiving input: in LeftSide mode, the typed chars after the
                // first SelectionLength characters are moved to the front and then padded with
                // prompt filler. In RightSide mode, the leading max(SelectionLength, untyped
                // count) positions become prompt filler.
                var promptText = GetPromptText();
                if (Segment is NumericSegment)
                {
                    if (gcCal.EditMode == FieldsEditMode.LeftSide)
                    {
                        if (Segment.CurrentLength > SelectionLength)
                        {
                            str.Append(Segment.Text.Substring(SelectionLength, Segment.CurrentLength - SelectionLength));
                        }
                        if (HasActiveEditor)
                            str.Append(promptText.Substring(str.Length));
                        else
                            str.Append(Segment.PromptChar, Segment.Length - str.Length);
                    }
                    else
                    {
                        var len = Math.Max(SelectionLength, Segment.Text.Length - Segment.CurrentLength);
                        if (HasActiveEditor)
                            str.Append(promptText.Substring(0, len));
                        else
                            str.Append(Segment.PromptChar, len);
                        str.Append(Segment.Text.Substring(len));
                    }
                }
                else if (SelectionLength != 0 || Segment.CurrentLength == 0)
                {
                    if (HasActiveEditor)
                        str.Append(promptText);
                    else
                        str.Append(Segment.PromptChar, Segment.Length);
                }
                else
                {
                    str.Append(Segment.Text);
                }
            }

            return (str.ToString());
        }

        internal override void UpdateCompositionRanges() //ドラグ入力のガイド色レイアウトを生成
        {
            // compositionRanges holds (start, length) ranges of ShownText that show prompt or guide characters
            // rather than typed ones. It is rebuilt from scratch on every call.
            compositionRanges.Clear();
            // Nothing is recorded when the shown text is empty or no editor is active.
            var lay_str = ShownText;
            var gcCal = this.DateEditor;
            if (string.IsNullOrEmpty(lay_str) || !(HasActiveEditor))
            {
                return;
            }

            var crt = Segment.CurrentLength;
            var part1 = 0;
            var part3 = 0;
            var part4 = 0;
            var start = SelectionStart;
            var end = start + SelectionLength;

            var compostionFtShow = 0;
            // During IME composition, but not plain text input, the composition occupies
            // FullComposition.Length characters in the current field. Ranges after it are
            // therefore offset by that length, matching what ComposeDisplayText inserted.
            if (gcCal.IsIMEProcessing && !gcCal.IsTextInputProcessing)
            {
                compostionFtShow = gcCal.FullComposition.Length;
                if (Segment is NumericSegment)
                {
                    if (gcCal.EditMode == FieldsEditMode.LeftSide)
                    {
                        // In LeftSide mode, the range from typed text to caret is prompt. After
                        // the caret, the composition and the remaining typed chars (part3) are
                        // skipped, and the rest of ShownText is prompt.
                        part1 = Math.Min(start, crt);
                        if (start < crt)
                        {
                            crt -= end > crt ? crt - start : SelectionLength;
                            part3 = (crt - start);
                        }
                        if (SelectionStart > part1)
                        {
                            compositionRanges.Add(new Dimensions(part1, SelectionStart - part1));
                            part1 = start;
                        }
                        if (this == gcCal.CurrentInputField)
                            part1 += compostionFtShow;

                        part1 += part3;
                        if (part1 < ShownText.Length)
                        {
                            compositionRanges.Add(new Dimensions(part1, ShownText.Length - part1));
                        }
                    }
                    else
                    {
                        // In RightSide mode, len is the untyped count on the left, and part4
                        // counts typed chars before the caret. The left prompt run and the run
                        // between the selection end and len are recorded, shifted past the
                        // composition when this is the current field.
                        var len = Segment.Text.Length - crt;
                        if (start > len)
                        {
                            part4 = start - len;
                        }
                        if (SelectionLength > 0)
                        {
                            if (end > len)
                                crt -= end - (start < len ? len : start);
                        }
                        part3 = crt - part4;
                        len = Segment.Text.Length - crt;
                        if (part4 > 0)
                        {
                            compositionRanges.Add(new Dimensions(0, len));
                        }
                        else
                        {
                            if (end > 0)
                            {
                                compositionRanges.Add(new Dimensions(0, end));
                                part1 = end;
                            }
                            if (this == gcCal.CurrentInputField)
                                part1 += compostionFtShow;
                            if (end < len)
                            {
                                compositionRanges.Add(new Dimensions(part1, len - end));
                            }
                        }
                    }
                }
                else
                {
                    // Item list: the prompt before the clamped caret, and the prompt remainder
                    // after the composition, are recorded.
                    if (SelectionLength > 0 || crt == 0)
                    {
                        var ss = ClampCaretIndex(SelectionStart);
                        var compositionLen = 0;
                        if (ss > 0)
                        {
                            compositionRanges.Add(new Dimensions(0, ss));
                        }
                        compositionLen = GetPromptText().Length - ss;
                        if (compositionLen > 0)
                        {
                            if (this == Editor.CurrentInputField)
                            {
                                ss += compostionFtShow;
                            }
                            compositionRanges.Add(new Dimensions(ss, compositionLen));
                        }
                    }
                }
            }
            else
            {
                // Outside composition, numeric untyped positions are prompt: to the right of the
                // typed chars in LeftSide mode, to the left in RightSide mode. For example,
                // LeftSide, crt 1 and ShownText "1_" give range (1, 1). An empty item list marks
                // its whole text.
                if (Segment is NumericSegment)
                {
                    if (crt < ShownText.Length)
                    {
                        if (gcCal.EditMode == FieldsEditMode.LeftSide)
                        {
                            compositionRanges.Add(new Dimensions(crt, ShownText.Length - crt));
                        }
                        else
                        {
                            compositionRanges.Add(new Dimensions(0, ShownText.Length - crt));
                        }
                    }
                }
                else if (crt == 0)
                {
                    compositionRanges.Add(new Dimensions(0, ShownText.Length));
                }
            }
        }

        /// <summary>
        /// A zero increment or a missing holder leaves the value unchanged.
        /// </summary>
        internal virtual void ApplySpin(int increment, bool up)
        {
            if (increment == 0)
                return;

            if (ValueHolder != null)
                ValueHolder.ApplySpin(increment, up);
        }

        /// <summary>
        /// Three cases. Under p_gbr, the holder's value is returned. With p_dxx set and p_dxy
        /// clear, an incoming value that differs is written to the holder inside a p_gau operation,
        /// and what the holder ends with is returned. Otherwise the value passes through unchanged.
        /// </summary>
        internal virtual object CoerceHolderValue(object value)
        {

            if (this.p_gbr)
            {
                if (ValueHolder == null)
                {
                    return value;
                }
                else
                {
                    // A null HolderValue fails the >= 0 comparison, so null is returned. A
                    // negative holder value also gives null.
                    return (HolderValue >= 0 ? HolderValue : new Nullable<int>());
                }
            }
            Nullable<int> newValue = (Nullable<int>)value;
            if (this.p_dxx && !this.p_dxy)
            {
                if (newValue != this.HolderValue && p_gau != null)
                {
                    // One operation context is shared by the write and by any follow-up reset, so
                    // results accumulate in op.
                    var op = p_gau.m_akc(true, true, true);
                    if (newValue.HasValue)
                    {
                        // A value outside the holder's MinValue..MaxValue range is treated as
                        // null.
                        if (newValue.Value < ValueHolder.MinValue || newValue.Value > ValueHolder.MaxValue)
                            newValue = new Nullable<int>();
                    }

                    global::OperationCallback ccp = delegate (global::OperationTarget target, OperationContext context)
                    {
                        // Null while the holder already shows _xa resets it to _wz. Any other
                        // write that leaves the holder at _xa marks the operation failed.
                        if (!newValue.HasValue && this.ValueHolder.Value == CalendarHostBase._xa)
                        {
                            this.ValueHolder.m_xg(CalendarHostBase._wz);
                        }
                        else
                        {
                            this.ValueHolder.m_xg(newValue.HasValue ? newValue.Value : CalendarHostBase._wz);
                            if (this.ValueHolder.Value == CalendarHostBase._xa)
                            {
                                context.OperationResult |= GrapeCity.Windows.Text.OperationResult.Fail;
                            }
                        }
                        context.OperationResult |= DateEditor.RaiseSegmentsMaxMinValidateEvnet(true);
                        // The coerced result becomes whatever the holder reports after the write
                        // and validation.
                        newValue = this.HolderValue;
                    };
                    // Exceptions from the operation are discarded. The result flags in op are
                    // still checked below.
                    try
                    {
                        p_gau.m_hal(ccp, op);
                    }
                    catch
                    {

                    }

                    // On failure, a second operation resets the holder to _wz and marks Success,
                    // and the coerced value becomes null.
                    if ((op.OperationResult & GrapeCity.Windows.Text.OperationResult.Fail) == GrapeCity.Windows.Text.OperationResult.Fail)
                    {
                        global::OperationCallback ccp1 = delegate (global::OperationTarget target, OperationContext context)
                        {
                            context.OperationResult = OperationResult.Success;
                            this.ValueHolder.m_xg(CalendarHostBase._wz);
                        };
                        p_gau.m_hal(ccp1, op);
                        newValue = new Nullable<int>();
                    }

                    // A canceled operation refreshes the input status and falls through to return
                    // the holder's current value. The new value is returned only when the
                    // operation was not canceled.
                    if (op.Canceled)
                    {
                        if (this.Editor != null)
                            this.Editor.UpdateInputStatus();
                        else
                            this.UpdateStatus();
                    }
                    else
                    {
                        return newValue;
                    }

                }
                return (this.HolderValue);
            }
            return newValue;
        }

        internal virtual void OnHolderValueChanged(DependencyPropertyChangedEventArgs e)
        {
            // When p_dxy is set and p_dxx is not, the holder is left alone. The value is only
            // handed to StoreLocalValue, and even that is skipped while p_gbr is set.
            if (!this.p_dxx && this.p_dxy)
            {
                if (!this.p_gbr)
                {
                    this.StoreLocalValue(e.Property, e.NewValue);
                }
                return;
            }

            // When Value still comes from its default and is uncoerced outside loading, it is
            // re-coerced so the holder value replaces the default.
            var es = DependencyPropertyHelper.GetValueSource(this, e.Property);
            if (es.BaseValueSource == BaseValueSource.Default && !es.IsCoerced && !this.IsLoading)
            {
                this.CoerceValue(e.Property);
            }

            Nullable<int> newValue = (Nullable<int>)e.NewValue;
            // Runs only when the new value differs from the holder and p_gau is available.
            // Out-of-range values are turned into null, as in CoerceHolderValue.
            if (newValue != this.HolderValue && p_gau != null)
            {
                OperationContext op = null;
                if (newValue.HasValue)
                {
                    if (newValue.Value < ValueHolder.MinValue || newValue.Value > ValueHolder.MaxValue)
                        newValue = new Nullable<int>();
                }

                global::OperationCallback ccp = delegate (global::OperationTarget target, OperationContext context)
                {
                    if (!newValue.HasValue && this.ValueHolder.Value == CalendarHostBase._xa)
                    {
                        this.ValueHolder.m_xg(CalendarHostBase._wz);
                    }
                    else
                    {
                        this.ValueHolder.m_xg(newValue.HasValue ? newValue.Value : CalendarHostBase._wz);
                        if (this.ValueHolder.Value == CalendarHostBase._xa)
                        {
                            context.OperationResult |= GrapeCity.Windows.Text.OperationResult.Fail;
                        }
                    }
                    // Validation is raised with !p_gbr. Any result other than Success resets the
                    // holder to _wz.
                    context.OperationResult |= DateEditor.RaiseSegmentsMaxMinValidateEvnet(!p_gbr);
                    if (context.OperationResult != OperationResult.Success)
                    {
                        this.ValueHolder.m_xg(CalendarHostBase._wz);
                    }

                    // If the operation changed the text, the selection collapses: to the end of
                    // this field's editable length when the original selection ended in this
                    // field, otherwise to the original end.
                    CharPosition start = context.OriginalSelectionStart;
                    CharPosition end = context.OriginalSelectionEnd;

                    if (context.OriginalText != target.Text)
                    {
                        if (end.SegmentIndex == this.SegmentIndex)
                        {
                            end = new CharPosition(end.SegmentIndex, this.GetEditableLength());
                            start = end;
                        }
                        else
                        {
                            start = end;
                        }
                    }
                    target.m_hae(start, end, false);
                };

                // m_akf and m_akg bracket the operation, and the finally ensures m_akg runs even
                // if m_ajx throws.
                p_gau.m_akf();
                try
                {
                    op = p_gau.m_ajx(ccp, true, true);
                }
                finally
                {
                    p_gau.m_akg();
                }
                // The field text is refreshed from the segment after the holder write, then the
                // editor raises events pending on op.
                this.TextInternal = this.Segment.Text;
                this.Editor.RaisePendingEvents(op);
            }

        }
        internal override void OnAttached()
        {
            // The holder is created and given the Formatter before SyncValueToEditor, which writes
            // into it. The editor then re-reads its value from the fields.
            if (this.Editor != null)
            {
                m_valueHolder = this.CreateValueHolder();
                m_valueHolder.p_xk = this.Formatter;

                SyncValueToEditor();

                this.DateEditor.RefreshValueFromField();
            }
            // With p_gbr set, PromptChar and SpinIncrement values still at their defaults are
            // coerced to the editor's own settings.
            this.p_gbr = true;

            this.CoerceValue(DateInputField.PromptCharProperty);
            this.CoerceValue(DateInputField.SpinIncrementProperty);

            this.p_gbr = false;

            base.OnAttached();
        }
        internal virtual void SyncValueToEditor()
        {
            // Runs only when the UiScope has p_dxx set and p_dxy clear.
            if (this.Editor.UiScope.p_dxx
                            && !this.Editor.UiScope.p_dxy)
            {
                // Records whether the editor had a value before this field's value was written.
                bool clearedValue = this.DateEditor.Value.HasValue;

                var es = DependencyPropertyHelper.GetValueSource(this, ValueProperty);
                // Only a Value set from a non-default source is copied into the holder.
                // Out-of-range values become the _wz sentinel.
                if (es.BaseValueSource != BaseValueSource.Default)
                {
                    Nullable<int> currentValue = this.Value;
                    if (currentValue.HasValue)
                    {
                        if (currentValue.Value < this.ValueHolder.MinValue || currentValue.Value > this.ValueHolder.MaxValue)
                            currentValue = new Nullable<int>();
                    }
                    this.ValueHolder.m_xg(currentValue.HasValue ? currentValue.Value : CalendarHostBase._wz);
                }

                // If the editor's value went from present to absent or the reverse, its holder is
                // re-assigned and the field texts are updated.
                if (clearedValue ^ this.DateEditor.Value.HasValue)
                {
                    this.DateEditor.ValueHolder.Value = this.DateEditor.Value;
                    this.Editor.UpdateFieldText();
                }
            }
        }

        internal override void OnDetach()
        {
            // The holder is disposed and cleared before the editor re-reads its value, so the
            // refresh no longer sees this field's holder.
            if (m_valueHolder != null)
            {
                m_valueHolder.Dispose();
                m_valueHolder = null;
            }

            if (this.DateEditor != null)
                this.DateEditor.RefreshValueFromField();

            base.OnDetach();
        }

        internal override int GetEditableLength()
        {
            if (DateEditor != null)
            {
                // Unfixed and RightSide modes treat the full segment length as editable. LeftSide
                // mode, or a missing DateEditor, defers to base.
                if (DateEditor.EditMode == FieldsEditMode.Unfixed || DateEditor.EditMode == FieldsEditMode.RightSide)
                {
                    return Segment.Length;
                }
            }

            return base.GetEditableLength();
        }
        internal override void UpdateTextSnapshot()
        {
            // During IME processing, base decides the snapshot.
            if (Editor != null && Editor.IsInIMEProcessing)
            {
                base.UpdateTextSnapshot();
                return;
            }
            if (HasActiveEditor)
            {
                ShownText = DisplayText;
            }
            else //ドラグ入力
            {
                // Without an active editor, ShownText is reset to the segment text when it differs
                // from Text. When it matches and is empty, layout is re-measured.
                if (ShownText != Text)
                {
                    ShownText = Segment.Text;
                }
                else
                {
                    if (ShownText.Length == 0 && p_gav != null)
                    {
                        p_gav.InvalidateMeasure();
                    }
                }
            }
        }
        internal override void OnPropertyChangedCore(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChangedCore(e);

            // Skipped when p_dxx is clear and either p_dxy is set or the field is not yet
            // initialized.
            if (!p_dxx && (p_dxy || !this.IsInitialized))
            {
                return;
            }

            // With p_gbt, Value is re-coerced under p_gbr so that it takes the holder value
            // through coercion. Otherwise the holder value is assigned directly.
            if (p_gbt)
            {
                p_gbr = true;
                this.CoerceValue(DateInputField.ValueProperty);
                p_gbr = false;
            }
            else
            {
                this.Value = this.HolderValue;
            }

            UpdateTextSnapshot();
            if (p_gav != null)
                p_gav.m_vw();
        }

        internal override void SynchronizeValueProperty()
        {
            if (Editor != null)
            {
                // With HasLocalValue, a Value that differs from the stored value is reapplied,
                // and an equal one only replays the change notification. Without a local value, a
                // differing stored value re-coerces Value instead.
                if (!((Editor.UiScope as GcDateTime).cdsqm))
                {
                    // Returns without a local value when the scope's p_hhm is set. Does nothing at
                    // all when cdsqm is set.
                    if (!(HasLocalValue) && ((Editor.UiScope as GcDateTime).p_hhm))
                    {
                        return;
                    }
                    object storedValue;
                    bool hasStoredValue = TryGetStoredValue(DateInputField.ValueProperty, out storedValue);

                    if (HasLocalValue)
                    {
                        (Editor.UiScope as GcDateTime).HighlightPending = true;
                        if (hasStoredValue && IsSetValue(DateInputField.ValueProperty))
                        {
                            if (Value != ((Nullable<int>)storedValue))
                                base.SetValue(DateInputField.ValueProperty, storedValue);
                            else
                                OnValuePropertyChanged(this, new System.Windows.DependencyPropertyChangedEventArgs(DateInputField.ValueProperty, null, storedValue));
                        }

                        // If Value is not marked as set after the steps above, its current value
                        // is written back through base.SetValue.
                        if (!(IsSetValue(DateInputField.ValueProperty)))
                        {
                            base.SetValue(DateInputField.ValueProperty, this.Value);
                        }

                    }
                    else if (hasStoredValue)
                    {

                        if (((Nullable<int>)storedValue) != Value)
                            base.CoerceValue(DateInputField.ValueProperty);
                        else
                            OnValuePropertyChanged(this, new System.Windows.DependencyPropertyChangedEventArgs(DateInputField.ValueProperty, null, storedValue));
                    }
                }
            }
        }
        internal override void RegisterValueField()
        {
            // Clears any binding on Value for this field.
            Field.ClearBinding(this, DateInputField.ValueProperty);
        }

        internal override AdornedTarget CreateAutomationPeer()
        {
            return (new FieldPeer(this));
        }

        internal override Rect GetCaretBounds()
        {
            var rc = base.GetCaretBounds();
            // Only Unfixed mode adjusts the caret. It is shifted right by the width of prompt
            // padding for untyped positions, using the same padding rule as GetLeadingWidth, and
            // returned as a zero-width rect at y 0 with the base height.
            if (DateEditor.EditMode != FieldsEditMode.Unfixed)
            {
                return rc;
            }
            var padding = string.Empty;
            var Left = rc.Left;
            var Height = rc.Height;

            var minSeg = Segment as ItemListSegment;

            var crtLen = Segment.CurrentLength - SelectionLength;
            if (minSeg != null && crtLen < minSeg.MinimumLengthLimit)
            {
                padding = new String(Segment.PromptChar, minSeg.MinimumLengthLimit - crtLen);
            }
            else if (crtLen < Segment.MaximumLength)
            {
                padding = new String(Segment.PromptChar, Segment.MaximumLength - crtLen);
            }
            Left += TextMeasurer.MeasureText(padding, this).Width;
            return new Rect(new Point(Left, 0), new Size(0, Height));
        }

        #endregion Methods 

        #region Event Handlers (11) 

        /// <summary>
        /// InheritPromptChar is turned on while the char is written, then set according to whether
        /// the value source is inherited. The write runs inside a p_gau operation when one exists,
        /// otherwise directly, and is followed by a re-measure.
        /// </summary>
        private static void OnPromptCharChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) //変更通知
        {
            var source = DependencyPropertyHelper.GetValueSource(d, e.Property).BaseValueSource;
            var calendar = d as DateInputField;
            if (calendar != null)
            {
                if (calendar.p_gau != null)
                {
                    global::OperationCallback applyPromptChar = delegate (global::OperationTarget target, OperationContext context)
                    {
                        calendar.Segment.InheritPromptChar = true;
                        calendar.Segment.PromptChar = (char)e.NewValue;
                        calendar.Segment.InheritPromptChar = Field.IsInheritedValueSource(source);
                    };
                    calendar.p_gau.m_ajx(applyPromptChar, false, true, false);
                }
                else
                {
                    calendar.Segment.InheritPromptChar = true;
                    calendar.Segment.PromptChar = (char)e.NewValue;
                    calendar.Segment.InheritPromptChar = Field.IsInheritedValueSource(source);
                }
                if (calendar.p_gav != null)
                {
                    calendar.p_gav.InvalidateMeasure();
                }
            }
        }
        /// <summary>
        /// During internal coercion with an editor present, a default-sourced PromptChar takes the
        /// editor segments' PromptChar. Null, '\0' or a newline character becomes a space.
        /// </summary>
        private static object CoercePromptChar(DependencyObject d, object value)
        {
            var calendar = d as DateInputField;
            if (calendar != null)
            {
                if (calendar.p_gbr && calendar.Editor != null)
                {
                    var source = DependencyPropertyHelper.GetValueSource(d, DateInputField.PromptCharProperty);
                    if (source.BaseValueSource == BaseValueSource.Default)
                    {
                        return calendar.Editor.Segments.PromptChar;
                    }
                }
            }
            if (value == null || Object.Equals(value, '\0') || NewLineFilter.NewLineChars.Contains((char)value))
            {
                return (' ');
            }
            return value;
        }

        private static void OnSpinIncrementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        private static object CoerceSpinIncrement(DependencyObject d, object value)
        {
            var calendar = d as DateInputField;
            if (calendar != null)
            {
                return calendar.CoerceSpinIncrementValue(value);
            }
            return value;
        }

        internal static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as DateInputField;
            if (calendar != null)
            {
                calendar.OnHolderValueChanged(e);
                return;
            }

        }
        private static object OnCoerceValue(DependencyObject d, object value)
        {
            var calendar = d as DateInputField;
            if (calendar != null)
            {
                return calendar.CoerceHolderValue(value);
            }
            return value;
        }

        internal static void HandleBasePropertyChanged(DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as DateInputField;
            if (calendar != null)
            {
                calendar.OnPropertyChangedCore(e);
            }
        }
        /// <summary>
        /// Under p_gbr the incoming text is ignored and the segment text is kept. Otherwise
        /// CoerceTextValue decides.
        /// </summary>
        internal static object CoerceTextProperty(DependencyObject d, object value)
        {
            var calendar = d as DateInputField;
            if (calendar != null)
            {
                if (calendar.p_gbr)
                {
                    return calendar.Segment.Text;
                }
                return calendar.CoerceTextValue(value);
            }

            return value;
        }
        /// <summary>
        /// Spinning requires an editor that is enabled, not read-only and has Spin.p_axq set. A
        /// command parameter, cast to int, overrides SpinIncrement.
        /// </summary>
        private static void OnSpinUpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DateInputField f = (sender as DateInputField);
            if (f != null && f.Editor != null && !f.Editor.ReadOnly && f.Editor.Enabled && f.Editor.Spin.p_axq)
            {
                var x = e.Parameter == null ? f.SpinIncrement : (int)e.Parameter;
                f.PerformSpin(x, true);
            }
        }
        /// <summary>
        /// When the guard fails, the event is left unhandled so routing continues. Otherwise it is
        /// handled, and it can execute only for an increment within the 16-bit range that the
        /// editor agrees to spin.
        /// </summary>
        private static void OnSpinUpCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            DateInputField f = (sender as DateInputField);
            if (f != null && f.Editor != null && !f.Editor.ReadOnly && f.Editor.Enabled && f.Editor.Spin.p_axq)
            {
                e.Handled = true;
                var x = e.Parameter == null ? f.SpinIncrement : (int)e.Parameter;
                if (IsValidSpinIncrement(x) && f.DateEditor.CanSpinField(f, x, true))
                {
                    e.CanExecute = true;
                }
                else
                {
                    e.CanExecute = false;
                }
            }
        }
        /// <summary>
        /// Same guard and parameter handling as spin up, spinning downward.
        /// </summary>
        private static void OnSpinDownExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DateInputField f = (sender as DateInputField);
            if (f != null && f.Editor != null && !f.Editor.ReadOnly && f.Editor.Enabled && f.Editor.Spin.p_axq)
            {
                var x = e.Parameter == null ? f.SpinIncrement : (int)e.Parameter;
                f.PerformSpin(x, false);
            }
        }
        /// <summary>
        /// Same checks as spin up's CanExecute, asking the editor about a downward spin.
        /// </summary>
        private static void OnSpinDownCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            DateInputField f = (sender as DateInputField);
            if (f != null && f.Editor != null && !f.Editor.ReadOnly && f.Editor.Enabled && f.Editor.Spin.p_axq)
            {
                e.Handled = true;
                var x = e.Parameter == null ? f.SpinIncrement : (int)e.Parameter;
                if (IsValidSpinIncrement(x) && f.DateEditor.CanSpinField(f, x, false))
                {
                    e.CanExecute = true;
                }
                else
                {
                    e.CanExecute = false;
                }
            }
        }

        #endregion Event Handlers 

        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.SegmentsExecutor SegmentsExecutor { get; set; }
        public bool HasPropertyValue(global::System.Windows.DependencyProperty twoDigitYearMaxProperty) => default!;
        public bool IsSetValue(global::System.Windows.DependencyProperty valueProperty) => default!;
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IP_gau p_gau { get; set; }
        /// <summary>
        /// Set true around internal re-coercions in TextInternal, RefreshText, OnAttached and
        /// OnPropertyChangedCore. The coercion callbacks then return segment, holder or editor
        /// values instead of the incoming one.
        /// </summary>
        public bool p_gbr { get; set; }
        internal virtual void OnEditEnter() { }
        internal virtual void OnEditLeave() { }
        /// <summary>
        /// Checked together with p_dxy throughout. Set p_dxx with clear p_dxy makes coercion write
        /// into the holder. Clear p_dxx with set p_dxy makes OnHolderValueChanged only store the
        /// local value.
        /// </summary>
        public bool p_dxx { get; set; }
        public bool p_dxy { get; set; }
        public void UpdateStatus() { }
        public void StoreLocalValue(global::System.Windows.DependencyProperty @property, object newValue) { }
        public bool IsLoading { get; set; }
        public object CoerceTextValue(object value) => default!;
        private void SetSegmentText(string value) { }
        internal int SelectionLength { get; set; }
        internal int SelectionStart { get; set; }
        private global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ITextRangeList compositionRanges;
        /// <summary>
        /// Chooses, in OnPropertyChangedCore, between re-coercing Value and assigning the holder
        /// value to it.
        /// </summary>
        private bool p_gbt;
        private bool TryGetStoredValue(global::System.Windows.DependencyProperty valueProperty, out object o) { o = default!; return default!; }
    }
}
