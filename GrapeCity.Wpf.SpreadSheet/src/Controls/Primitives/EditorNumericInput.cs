/*
 * Numeric text input for the spreadsheet editor, built on an input base class, with value
 * stepping, sign handling and its own drawing. Up/Down keys and the mouse wheel call IncreaseValue
 * and DecreaseValue, and each of these calls TextInputComplete before resetting stacks. The minus
 * key calls NegateValue, which subclasses override. AcceptKeyPress filters typed characters,
 * SetInputStack trims a leading zero, and a lone "-" is cleared when focus leaves. Measuring and
 * rendering both build FormattedText from the current font settings, and value changes raise a
 * tunnelling preview event before a bubbling one.
 */
namespace GrapeCity.Wpf.SpreadSheet.Controls.Primitives
{
#pragma warning disable SA1600
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    [DesignTimeVisible(false)]
    internal partial class EditorNumericInput : EditorInputBase
    {
        /// <summary>
        /// Both stepping switches default to true, so wheel and arrow-key stepping are on unless a
        /// caller turns them off.
        /// </summary>
        public static readonly DependencyProperty MouseWheelValueChangeEnabledProperty = DependencyProperty.Register(nameof(MouseWheelValueChangeEnabled), typeof(bool), typeof(EditorNumericInput), new UIPropertyMetadata(true));
        public static readonly DependencyProperty NavigationKeyValueChangeProperty = DependencyProperty.Register(nameof(NavigationKeyValueChange), typeof(bool), typeof(EditorNumericInput), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// ValueChanged bubbles up the tree while PreviewValueChanged tunnels down it, so ancestors
        /// see the preview before the element that raised it.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EditorNumericInput));
        public static readonly RoutedEvent PreviewValueChangedEvent = EventManager.RegisterRoutedEvent(nameof(PreviewValueChanged), RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(EditorNumericInput));

        public static readonly DependencyProperty AllowsNegativeValueProperty = DependencyProperty.Register(nameof(AllowsNegativeValue), typeof(bool), typeof(EditorNumericInput), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// The change callback forwards the old and new values to the overridable
        /// OnAllowEmptyStateChanged.
        /// </summary>
        public static readonly DependencyProperty AllowEmptyStateProperty = DependencyProperty.Register(nameof(AllowEmptyState), typeof(bool), typeof(EditorNumericInput), new FrameworkPropertyMetadata(true, AllowEmptyStateChanged));

        /// <summary>
        /// Passed as the argument to TextInputComplete by both IncreaseValue and DecreaseValue, and
        /// defaults to true.
        /// </summary>
        internal bool SendInputCompleteNotification = true;

        [DefaultValue(true)]
        [Category("Behavior")]
        [Description("Indicates whether mouse wheel increases or decreases the input value when used.")]
        public bool MouseWheelValueChangeEnabled
        {
            get => (bool)this.GetValue(MouseWheelValueChangeEnabledProperty);
            set => this.SetValue(MouseWheelValueChangeEnabledProperty, value);
        }

        public bool NavigationKeyValueChange
        {
            get => (bool)this.GetValue(NavigationKeyValueChangeProperty);
            set => this.SetValue(NavigationKeyValueChangeProperty, value);
        }

        public event RoutedEventHandler ValueChanged
        {
            add => this.AddHandler(ValueChangedEvent, value);

            remove => this.RemoveHandler(ValueChangedEvent, value);
        }

        public event RoutedEventHandler PreviewValueChanged
        {
            add => this.AddHandler(PreviewValueChangedEvent, value);

            remove => this.RemoveHandler(PreviewValueChangedEvent, value);
        }

        /// <summary>
        /// Raises PreviewValueChanged first, with its own args object; if any handler marks it
        /// handled, ValueChanged is not raised at all.
        /// </summary>
        protected virtual void OnValueChanged()
        {
            RoutedEventArgs args = new RoutedEventArgs(PreviewValueChangedEvent);
            this.RaiseEvent(args);

            if (args.Handled)
            {
                return;
            }

            RoutedEventArgs eventArgs = new RoutedEventArgs(ValueChangedEvent);
            this.RaiseEvent(eventArgs);
        }

        [DefaultValue(true)]
        [Category("Behavior")]
        public bool AllowsNegativeValue
        {
            get => (bool)this.GetValue(AllowsNegativeValueProperty);
            set => this.SetValue(AllowsNegativeValueProperty, value);
        }

        private static void AllowEmptyStateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            EditorNumericInput editor = (EditorNumericInput)o;
            editor.OnAllowEmptyStateChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to react when AllowEmptyState flips.
        /// </summary>
        protected virtual void OnAllowEmptyStateChanged(bool oldValue, bool newValue)
        {
        }

        [DefaultValue(true)]
        [Category("Behavior")]
        public bool AllowEmptyState
        {
            get => (bool)this.GetValue(AllowEmptyStateProperty);
            set => this.SetValue(AllowEmptyStateProperty, value);
        }

        /// <summary>
        /// Keys are only interpreted while the input is editable. The minus key negates only when
        /// negatives are allowed and the input is not empty, and Handled takes NegateValue's
        /// result, so the default false leaves the key unhandled. Up and Down step only when
        /// NavigationKeyValueChange is set, and they are always marked handled. base.OnKeyDown runs
        /// in every case.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (!this.IsReadOnly)
            {
                if (e.Key == Key.Subtract || e.Key == Key.OemMinus)
                {
                    if (this.AllowsNegativeValue)
                    {
                        if (!this.IsEmpty)
                        {
                            e.Handled = this.NegateValue();
                        }
                    }
                }
                else if (this.NavigationKeyValueChange && e.Key == Key.Up)
                {
                    this.IncreaseValue();
                    e.Handled = true;
                }
                else if (this.NavigationKeyValueChange && e.Key == Key.Down)
                {
                    this.DecreaseValue();
                    e.Handled = true;
                }
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Each wheel event gives exactly one step whatever its magnitude, so a delta of 240 still
        /// moves one step. A positive delta steps up; zero or a negative delta steps down.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (this.MouseWheelValueChangeEnabled && !this.IsReadOnly)
            {
                if (e.Delta > 0)
                {
                    this.IncreaseValue();
                }
                else
                {
                    this.DecreaseValue();
                }

                e.Handled = true;
            }

            base.OnMouseWheel(e);
        }

        public virtual void DecreaseValue()
        {
            this.TextInputComplete(this.SendInputCompleteNotification);

            // This ensures that after the decrease command is complete
            // with the ups/down button the command can be undone.
            // Without the reset the undo command would just reset to
            // the originalValue used when the control was in edit mode.
            this.ResetUndoStack();
        }

        public virtual void IncreaseValue()
        {
            this.TextInputComplete(this.SendInputCompleteNotification);
            // Unlike DecreaseValue, this also clears the input stack between completing the input
            // and resetting the undo stack.
            this.ResetInputStack();
            this.ResetUndoStack();
        }

        /// <summary>
        /// The default returns false, which leaves the minus key unhandled; subclasses that apply
        /// the sign return true.
        /// </summary>
        protected virtual bool NegateValue()
            => false;

        /// <summary>
        /// Accepts any string IsNumeric approves, or "-" when negatives are allowed and either the
        /// input is empty or its input stack is the empty string. Accepted text is marked handled;
        /// rejected text returns false and leaves Handled untouched.
        /// </summary>
        protected override bool AcceptKeyPress(TextCompositionEventArgs e)
        {
            string text = e.Text;
            if (this.IsNumeric(text) || ((this.AllowsNegativeValue && text == "-")
                && (this.IsEmpty || (!this.IsEmpty && this.InputStack == string.Empty))))
            {
                e.Handled = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The desired size is the measured text rounded up, whatever space is offered; for
        /// example, text measuring 37.2 by 15.6 gives a size of 38 by 16.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            string str = this.GetMeasureString();

            FormattedText formattedText = new FormattedText(
                str,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch),
                this.FontSize,
                this.Foreground);

            availableSize.Width = Math.Ceiling(formattedText.Width);
            availableSize.Height = Math.Ceiling(formattedText.Height);

            return availableSize;
        }

        /// <summary>
        /// Arranges to the size measured from the text and ignores any extra space the parent
        /// offers.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
            => this.DesiredSize;

        protected override void OnRender(DrawingContext drawingContext)
        {
            string str = this.GetRenderString();

            Brush foregroundBrush = this.Foreground;
            // A null Background becomes Transparent, so the rectangle below is still filled over
            // the whole render area.
            Brush backgroundBrush = this.Background == null ? Brushes.Transparent : this.Background;

            // When disabled, ForegroundDisabled is used. Focus colours apply only while enabled,
            // and each falls back to the default highlight brush when it is not set.
            if (!this.IsEnabled)
            {
                foregroundBrush = this.ForegroundDisabled;
            }

            if (this.IsKeyboardFocused && this.IsEnabled)
            {
                backgroundBrush = this.FocusedBackground != null ? this.FocusedBackground : EditorNumericInput.DefaultHighlightBrush;
                foregroundBrush = this.FocusedForeground != null ? this.FocusedForeground : EditorNumericInput.DefaultHighlightTextBrush;
            }

            // Unlike MeasureOverride, this uses the chosen foreground brush, so the focus and
            // disabled colours appear in the drawn text.
            FormattedText formattedText = new FormattedText(
                str,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch),
                this.FontSize,
                foregroundBrush);

            if (backgroundBrush != null)
            {
                drawingContext.DrawRectangle(backgroundBrush, null, new Rect(this.RenderSize));
            }

            // If the chosen foreground brush is null, no text is drawn, though the background may
            // be.
            if (foregroundBrush != null)
            {
                MatrixTransform matrixTransform = null;
                // In right-to-left flow the matrix maps x to width minus x, mirroring the text
                // about its own width; for text 50 wide, a point at x=10 lands at 40. The
                // transform is pushed and popped in pairs around DrawText.
                if (this.FlowDirection == FlowDirection.RightToLeft)
                {
                    matrixTransform = new MatrixTransform(-1, 0, 0, 1, formattedText.Width, 0.0);
                }

                if (matrixTransform != null)
                {
                    drawingContext.PushTransform(matrixTransform);
                }

                drawingContext.DrawText(formattedText, new Point(0, 0));

                if (matrixTransform != null)
                {
                    drawingContext.Pop();
                }
            }

            base.OnRender(drawingContext);
        }

        protected override bool SetInputStack(string s)
        {
            // When the stack is exactly "0" and the new text starts with a zero but is not "0",
            // the leading zero is dropped and InputPosition moves back one. For example, "05" is
            // stored as "5".
            if (this.InputStack == "0" && s != "0" && s.StartsWith("0"))
            {
                s = s.Substring(1);
                this.SetInputPosition(this.InputPosition - 1);
            }

            return base.SetInputStack(s);
        }

        protected override void OnInputLostFocus()
        {
            // A lone minus sign has no number behind it, so it is cleared through OnClear before
            // the base focus-loss handling runs.
            if (this.InputStack == "-")
            {
                this.OnClear();
            }

            base.OnInputLostFocus();
        }
    }
}
