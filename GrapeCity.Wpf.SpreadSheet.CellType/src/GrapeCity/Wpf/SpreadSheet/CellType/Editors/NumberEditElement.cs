/*
 * Numeric cell editor built on GcNumber that adds an optional drop-down to the spreadsheet editing
 * contract. The template's PART_Popup is captured in OnApplyTemplate, and each arrange pass then
 * schedules UpdatePopupPlacement so the popup lines up with the host Element. Pointer arguments
 * supplied by the grid become a caret position after layout, text changes raise DirtyStateChanged,
 * and GetValue clamps the typed value into the MinValue to MaxValue range.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GrapeCity.Common;
using GrapeCity.Wpf.SpreadSheet.CellType.Utility;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    internal partial class NumberEditElement : GcNumber, ITextEditor,
        IAllowDropDownElement, IAllowSpinElement, IEditElement, IEditElementInternal
    {
        /// <summary>
        /// When true, the Loaded handler opens the drop-down, so it must be set before the element
        /// is loaded to have any effect.
        /// </summary>
        private bool _openDropDownOnLoad;
        private NumberCellType _cellSettings;
        private MouseEventArgs _mouseEventArgs;
        private TouchEventArgs _touchEventArgs;
        /// <summary>
        /// Popup from the template; null until OnApplyTemplate runs or when the template has no
        /// DropDownWindow named PART_Popup.
        /// </summary>
        private DropDownWindow _popup;
        private ProcessNavigationKeys _processNavigationKeys;
        private bool _isDirty;

        /* IEditElement */
        private FrameworkElement _element;

        static NumberEditElement()
        {
        }

        internal bool OpenDropDownOnLoad
        {
            get
            {
                return this._openDropDownOnLoad;
            }
            set
            {
                this._openDropDownOnLoad = value;
            }
        }

        public NumberEditElement() : base(null)
        {
            global::GrapeCity.Common.SpreadLicenseProvider.ValidateLicense(this, base.GetType());
            base.DefaultStyleKey = typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberEditElement);
            // Starts with AllowDropDownOpen false; opening on load is driven separately by
            // OpenDropDownOnLoad in HandleLoaded.
            this.AllowDropDownOpen = false;
            base.Loaded += new RoutedEventHandler(this.HandleLoaded);
            base.AddHandler(TextBoxBase.TextChangedEvent, new RoutedEventHandler(this.HandleTextChanged), true);
            // F2 maps to the do-nothing NotACommand, taking the gesture ahead of class-level
            // bindings.
            base.InputBindings.Add(new InputBinding(ApplicationCommands.NotACommand, new KeyGesture(Key.F2)));
        }

        internal NumberCellType CellSettings
        {
            get
            {
                return this._cellSettings;
            }
            set
            {
                this._cellSettings = value;
            }
        }

        void HandleLoaded(object sender, RoutedEventArgs e)
        {
            if (this.OpenDropDownOnLoad)
            {
                this.IsDropDownOpen = true;
            }
        }

        // Properties
        MouseEventArgs ITextEditor.MouseEventArgs
        {
            get { return this._mouseEventArgs; }
            set { this._mouseEventArgs = value; }
        }

        TouchEventArgs ITextEditor.TouchEventArgs
        {
            get { return this._touchEventArgs; }
            set { this._touchEventArgs = value; }
        }

        ProcessNavigationKeys ITextEditor.ProcessNavigationKeys
        {
            get { return this._processNavigationKeys; }
            set
            {
                this._processNavigationKeys = value;
                // Reassigning also rebinds the spin keys to match the new setting.
                FieldsEditorBaseCellType.BindSpinKeys(this, value);
            }
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Size result = base.ArrangeOverride(arrangeBounds);
            if (((ITextEditor)this).MouseEventArgs != null)
            {
                global::CaretPlacement.StartMouseCaretPlacement(this, this._mouseEventArgs);
                // Cleared after use so a mouse press places the caret once; mouse arguments take
                // priority over touch.
                this._mouseEventArgs = null;
            }
            else if (((ITextEditor)this).TouchEventArgs != null)
            {
                global::CaretPlacement.StartTouchCaretPlacement(this, ((ITextEditor)this).TouchEventArgs);
            }

            if (this._popup != null)
            {
                // Placement is queued at Send priority instead of running inside arrange, so it
                // reads the host Element's size after this arrange returns.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(this.UpdatePopupPlacement));
            }

            return result;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The as cast yields null for a missing or differently typed part, which turns off
            // popup placement in ArrangeOverride.
            this._popup = (GetTemplateChild("PART_Popup") as DropDownWindow);
            VisualTreeFinder.TransferFocus(this, this.InputContainer);
        }

        bool ITextEditor.CanGetCharacterIndexFromPoint
        {
            get
            {
                return false;
            }
        }

        bool ITextEditor.CanGetLineIndexFromCharacterIndex
        {
            get
            {
                return true;
            }
        }

        int ITextEditor.LineCount
        {
            get { return 1; }
        }

        int ITextEditor.GetLineIndexFromCharacterIndex(int characterIndex)
        {
            return 0;
        }

        System.Windows.DependencyProperty ITextEditor.CaretBrushDependenceProperty
        {
            get { return EditBase.CaretBrushProperty; }
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            // Open and close both forward to OnDropDownStateChanged after the base handler,
            // passing the same event args.
            OnDropDownStateChanged(this, e);

        }

        protected override void OnDropDownOpened(EventArgs e)
        {
            base.OnDropDownOpened(e);
            OnDropDownStateChanged(this, e);
        }

        void IAllowDropDownElement.ShowDropDown()
        {
            OpenDropDown();
        }

        bool IAllowDropDownElement.IsDropDownOpened
        {
            get { return IsDropDownOpen; }
        }

        void IAllowSpinElement.SpinUp()
        {
            FieldsEditingCommands.SpinUp.Execute(null, this);
        }

        void IAllowSpinElement.SpinDown()
        {
            FieldsEditingCommands.SpinDown.Execute(null, this);
        }

        public bool IsDirty
        {
            get { return this._isDirty; }
            set { this._isDirty = value; }
        }

        public event EventHandler DirtyStateChanged;

        protected virtual void RaiseDirtyStateChanged(EventArgs e)
        {
            if (this.DirtyStateChanged != null)
            {
                this.DirtyStateChanged(this, e);
            }
        }

        object IEditElement.GetValue()
        {
            // Clamps a non-null value, upper bound first and then lower: with MinValue 0 and
            // MaxValue 100, 150 returns 100, -5 returns 0 and null stays null; if MinValue exceeds
            // MaxValue the lower bound wins.
            decimal? value = base.Value;
            if (value.HasValue)
            {
                decimal? nullable = value;
                decimal maxValue = MaxValue;
                if (nullable.GetValueOrDefault() > maxValue && nullable.HasValue)
                {
                    value = MaxValue;
                }
                nullable = value;
                maxValue = MinValue;
                if (nullable.GetValueOrDefault() < maxValue && nullable.HasValue)
                {
                    value = MinValue;
                }
            }
            return value;
        }

        void IEditElementInternal.ForceUpdateBinding(bool force)
        {
            // Completes pending input in InputContainer, when present, before the value is read.
            if (this.InputContainer != null)
                this.InputContainer.CompleteTextInput();
        }

        public FrameworkElement Element
        {
            get { return this._element; }
            set { this._element = value; }
        }

        internal override void ApplyLayoutState(CellEditContext e)
        {
            base.ApplyLayoutState(e);
        }
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Only notifies listeners; IsDirty is left unchanged.
            this.RaiseDirtyStateChanged(EventArgs.Empty);

        }

        void HandleTextChanged(object sender, RoutedEventArgs e)
        {
            this.RaiseDirtyStateChanged(EventArgs.Empty);
        }

        TextWrapping ITextEditor.TextWrappingForMeasure
        {
            // Measured as one unwrapped line.
            get { return TextWrapping.NoWrap; }
        }

        void ITextEditor.Select(int selectionStart, int selectionLength)
        {
            this.Select(selectionStart, selectionLength);
            this.ScrollToCaret();
        }

        FlowDirection ITextEditor.FlowDirection
        {
            get { return base.FlowDirection; }
        }

        private void UpdatePopupPlacement()
        {
            // Any exception, such as Element being null or sharing no visual ancestor with this
            // control, leaves PlacementRectangle unchanged.
            try
            {
                // Only placed while the control still has a visual parent; the rectangle is
                // Element's bounds in this control's coordinates, so the popup aligns with the
                // host element.
                if (VisualTreeHelper.GetParent(this) != null)
                {
                    var rect = new Rect(Element.RenderSize);
                    this._popup.PlacementRectangle = Element.TransformToVisual(this).TransformBounds(rect);
                }
            }
            catch { }
        }


        public string WatermarkZero { get; set; }
        public bool AllowDropDownOpen { get; set; }
        public void ScrollToCaret() { }
        internal void OnDropDownStateChanged(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberEditElement arg0, global::System.EventArgs e) { }
        internal void OpenDropDown() { }
    }
}
