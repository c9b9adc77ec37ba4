/*
 * Plain-text cell editor built on GcTextBox for the spreadsheet's editing contract. The
 * constructor validates the license, hooks key and text-change handlers that also see handled
 * events, and binds Enter, Shift+Enter and F2 to a command that does nothing. Alt+Enter inserts a
 * line break in multi-line cells that accept returns, pending pointer input places the caret after
 * layout, and GetValue always returns Text.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using GrapeCity.Common;
using GrapeCity.Wpf.SpreadSheet.CellType.Utility;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    [LicenseProvider(typeof(SpreadLicenseProvider))]
    internal partial class TextEditElement : GcTextBox, ITextEditor, IEditElement, IEditElementInternal
    {
        private global::GrapeCity.Wpf.SpreadSheet.CellType.TextCellType _cellSettings;
        private MouseEventArgs _mouseEventArgs;
        private TouchEventArgs _touchEventArgs;
        private ProcessNavigationKeys _processNavigationKeys;
        private bool _isDirty;

        /* IEditElement */
        private FrameworkElement _element;

        public TextEditElement() : base(null)
        {
            global::GrapeCity.Common.SpreadLicenseProvider.ValidateLicense(this, base.GetType());
            base.DefaultStyleKey = typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.TextEditElement);
            // Both handlers use handledEventsToo, so they still run after the text box itself
            // marks the key or text change handled.
            base.AddHandler(KeyDownEvent, new KeyEventHandler(this.HandleKeyDown), true);
            base.AddHandler(TextBoxBase.TextChangedEvent, new RoutedEventHandler(this.HandleTextChanged), true);
            // Binding these gestures to NotACommand, a command that does nothing, takes them ahead
            // of class-level bindings on this element.
            base.InputBindings.Add(new InputBinding(ApplicationCommands.NotACommand, new KeyGesture(Key.Enter, ModifierKeys.Shift)));
            base.InputBindings.Add(new InputBinding(ApplicationCommands.NotACommand, new KeyGesture(Key.Enter)));
            base.InputBindings.Add(new InputBinding(ApplicationCommands.NotACommand, new KeyGesture(Key.F2)));
        }

        internal override sealed void InitializeEditor()
        {
        }

        internal TextCellType CellSettings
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

        void HandleKeyDown(object sender, KeyEventArgs e)
        {
            // Alt+Enter reaches KeyDown as Key.System with the real key in SystemKey; CellSettings
            // must be set before keys arrive.
            if (CellSettings.AcceptsReturn && !IsReadOnly && Multiline
                && Keyboard.Modifiers == ModifierKeys.Alt && e.Key == Key.System &&
                e.SystemKey == Key.Enter)
            {
                // Assigning SelectedText puts Environment.NewLine in place of the current
                // selection.
                SelectedText = Environment.NewLine;
            }
        }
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

        /// <summary>
        /// Unlike the numeric and mask editors, setting this only stores the value; no spin keys
        /// are bound.
        /// </summary>
        public ProcessNavigationKeys ProcessNavigationKeys
        {
            get { return this._processNavigationKeys; }
            set { this._processNavigationKeys = value; }
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Size result = base.ArrangeOverride(arrangeBounds);
            // Mouse arguments take priority and are cleared after use, so a press positions the
            // caret once; touch arguments stay set.
            if (((ITextEditor)this).MouseEventArgs != null)
            {
                global::CaretPlacement.StartMouseCaretPlacement(this, this._mouseEventArgs);
                this._mouseEventArgs = null;
            }
            else if (((ITextEditor)this).TouchEventArgs != null)
            {
                global::CaretPlacement.StartTouchCaretPlacement(this, ((ITextEditor)this).TouchEventArgs);
            }
            return result;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Runs after base.OnApplyTemplate so the template parts exist when focus moves to
            // InputContainer.
            VisualTreeFinder.TransferFocus(this, this.InputContainer);
        }

        /// <summary>
        /// Reports that character positions can be found from a point, which the single-line mask
        /// and number editors do not.
        /// </summary>
        bool ITextEditor.CanGetCharacterIndexFromPoint
        {
            get
            {
                return true;
            }
        }

        bool ITextEditor.CanGetLineIndexFromCharacterIndex
        {
            get
            {
                return true;
            }
        }

        System.Windows.DependencyProperty ITextEditor.CaretBrushDependenceProperty
        {
            get { return EditBase.CaretBrushProperty; }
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
            // Always the text as a string, regardless of cell settings.
            return this.Text;
        }
        void IEditElementInternal.ForceUpdateBinding(bool force)
        {
            // Completes pending input in InputContainer, when one exists, so Text is current.
            if (this.InputContainer != null)
                this.InputContainer.CompleteTextInput();
        }

        public FrameworkElement Element
        {
            get { return this._element; }
            set { this._element = value; }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Only notifies listeners; neither this override nor HandleTextChanged changes
            // IsDirty.
            this.RaiseDirtyStateChanged(EventArgs.Empty);
        }

        void HandleTextChanged(object sender, RoutedEventArgs e)
        {
            this.RaiseDirtyStateChanged(EventArgs.Empty);
        }

        TextWrapping ITextEditor.TextWrappingForMeasure
        {
            get
            {
                // Single-line editing never wraps; multi-line follows the cell's TextWrapping,
                // falling back to this control's own when no cell settings are set.
                if (Multiline)
                {
                    if (CellSettings != null)
                        return CellSettings.TextWrapping;
                    return TextWrapping;
                }
                else return TextWrapping.NoWrap;
            }
        }
        FlowDirection ITextEditor.FlowDirection
        {
            get { return base.FlowDirection; }
        }

        public string WatermarkNull { get; set; }
        internal bool Multiline { get; set; }
    }
}
