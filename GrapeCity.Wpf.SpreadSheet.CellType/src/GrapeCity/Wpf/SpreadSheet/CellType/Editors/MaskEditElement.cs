/*
 * Masked-input cell editor built on GcMask that plugs into the spreadsheet's editing interfaces.
 * The grid hands it pending mouse or touch arguments, which ArrangeOverride turns into a caret
 * position after layout, and navigation-key settings that also rebind the spin keys. Text changes
 * raise DirtyStateChanged, GetValue returns either the text or the typed value depending on the
 * cell settings, and Select can widen a selection to the whole active field.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GrapeCity.Common;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    internal partial class MaskEditElement : GcMask, ITextEditor,
        IEditElement, IAllowSpinElement, IEditElementInternal
    {
        // Fields
        private HighlightText _highlightMode;

        private MouseEventArgs _mouseEventArgs;
        private TouchEventArgs _touchEventArgs;
        private ProcessNavigationKeys _processNavigationKeys;
        private bool _isDirty;
        private MaskCellType _cellSettings;

        /* IEditElement */
        private FrameworkElement _element;
        /// <summary>
        /// When set to HighlightText.Field, ITextEditor.Select replaces the requested selection
        /// with the full text of the active field.
        /// </summary>
        internal HighlightText HighlightMode
        {
            get { return this._highlightMode; }
            set { this._highlightMode = value; }
        }

        // Methods
        public MaskEditElement() : base(null)
        {
            global::GrapeCity.Common.SpreadLicenseProvider.ValidateLicense(this, base.GetType());
            // Registered with handledEventsToo set to true, so HandleTextChanged runs even when
            // another handler has already marked the text change handled.
            base.AddHandler(TextBoxBase.TextChangedEvent, new RoutedEventHandler(this.HandleTextChanged), true);
            base.DefaultStyleKey = typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.MaskEditElement);
            // F2 is bound to ApplicationCommands.NotACommand, a command that does nothing, so this
            // instance binding takes the gesture ahead of any class-level binding.
            base.InputBindings.Add(new InputBinding(ApplicationCommands.NotACommand, new KeyGesture(Key.F2)));
        }

        internal override sealed void InitializeEditor()
        {
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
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
                // Spin-key bindings are rebuilt from the new value on every assignment, keeping
                // navigation and spin keys in step.
                FieldsEditorBaseCellType.BindSpinKeys(this, value);
            }
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Size result = base.ArrangeOverride(arrangeBounds);
            // Mouse arguments win when both are set and are cleared after use, so a press places
            // the caret only once; touch arguments are not cleared here.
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
            // Runs after the base template is applied so the template parts are in place before
            // focus moves to InputContainer.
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

        void ITextEditor.Select(int selectionStart, int selectionLength)
        {
            // The requested range is applied first and stands unless field highlighting finds the
            // active field.
            this.Select(selectionStart, selectionLength);
            if (HighlightMode == HighlightText.Field)
            {
                selectionStart= 0;
                if (ActiveField != null)
                {
                    // Start is the summed text length of the fields before the active one; fields
                    // "12", "-", "345" with the third active give start 3 and length 3, selecting
                    // "345".
                    for (int i = 0; i < FieldSet.Fields.Count; i++)
                    {
                        MaskField f = FieldSet.Fields[i];
                        if (f == ActiveField)
                        {
                            this.Select(selectionStart,
                                f.Text.Length);
                        }
                        else selectionStart += f.Text.Length;
                    }
                }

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

        internal MaskCellType CellSettings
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

        object IEditElement.GetValue()
        {
            // CellSettings must be assigned before this is called; with UseTextAsValue the
            // displayed text is returned instead of the typed value.
            if (CellSettings.UseTextAsValue)
                return Text;
            return Value;
        }



        void IEditElementInternal.ForceUpdateBinding(bool force)
        {
            if (InputContainer != null)
                InputContainer.CompleteTextInput();
        }

        void IAllowSpinElement.SpinUp()
        {
            // Spinning is routed through FieldsEditingCommands with this element as target rather
            // than changing the value directly.
            FieldsEditingCommands.SpinUp.Execute(null, this);
        }

        void IAllowSpinElement.SpinDown()
        {
            FieldsEditingCommands.SpinDown.Execute(null, this);
        }

        public FrameworkElement Element
        {
            get { return this._element; }
            set { this._element = value; }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Only notifies; IsDirty is not changed here or in HandleTextChanged.
            this.RaiseDirtyStateChanged(EventArgs.Empty);

        }

        void HandleTextChanged(object sender, RoutedEventArgs e)
        {
            this.RaiseDirtyStateChanged(EventArgs.Empty);
        }


        TextWrapping ITextEditor.TextWrappingForMeasure
        {
            get { return TextWrapping.NoWrap; }
        }
        
        FlowDirection ITextEditor.FlowDirection
        {
            get { return base.FlowDirection; }
        }
    }
}
