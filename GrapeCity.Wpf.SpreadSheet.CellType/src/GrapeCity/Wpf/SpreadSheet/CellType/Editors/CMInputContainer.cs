/*
 * Connects a text-input box to a character-mask editor. Keyboard, text composition, focus and
 * mouse events are forwarded to the mask's EditBoxContraller, and any typed text is cleared after
 * it is forwarded, so the box never keeps text of its own. When the template is applied, the
 * template's scroll viewer is moved into a CMPresenter, which then places it over the char box
 * being edited. The IsTextInputCompleted flag follows IME composition state: it is false while
 * composition text is pending and true otherwise. Each time it is set, the presenter's font and
 * caret visibility are synced again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    internal class CMInputContainer : InputContainer
    {
        #region


        /// <summary>
        /// Owning mask control. Its EditBoxContraller receives every forwarded event and also holds
        /// the input-completed state.
        /// </summary>
        private GcCharMask _charMask;
        private CMPresenter _layoutPanel;

        /// <summary>
        /// The "HostPanel" grid from the template. It stays null until OnApplyTemplate finds it,
        /// and DetachLayoutPanel checks for that.
        /// </summary>
        private Grid _hostControl;
        /// <summary>
        /// Set to true on every assignment of IsTextInputCompleted. CMPresenter.ArrangeOverride
        /// reads it to size the scroll viewer to the composition text and then resets it to false.
        /// </summary>
        private bool _updateTextBox;
        private ScrollViewer _scrollViewer;
        #endregion
        /// <summary>
        /// Runs once for the type and registers clipboard command bindings shared by every
        /// instance.
        /// </summary>
        static CMInputContainer()
        {
            Type thisType = typeof(CMInputContainer);
            MaskedTextEditor.RegisterClipboardBindings(thisType);
        }
        public CMInputContainer(GcCharMask charMask)
            : base(charMask.EditBoxContraller)
        {
            this._charMask = charMask;
        }
        internal override string FullCompositionText
        {
            get { return string.Empty; }
        }
        internal ScrollViewer ScrollViewer
        {
            get { return _scrollViewer; }
        }
        /// <summary>
        /// Reacts only to IsReadOnly changes, and only while the read-only caret is hidden and the
        /// template has supplied a scroll viewer. When editing becomes possible again, SynCaretFace
        /// runs afterwards and may collapse the scroll viewer again.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == TextBoxBase.IsReadOnlyProperty)
            {
                if (this.IsReadOnlyCaretVisible == false && this.ScrollViewer!=null)
                {
                    if (this.IsReadOnly)
                    {
                        this.ScrollViewer.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.ScrollViewer.Visibility = Visibility.Visible;
                        this._layoutPanel.SynCaretFace();
                    }
                }
            }
        }
        /// <summary>
        /// Created on first access. The presenter keeps a back reference to this container and
        /// reads its ScrollViewer and IsTextInputCompleted during layout.
        /// </summary>
        public CMPresenter LayoutPanel
        {
            get
            {
                if (_layoutPanel == null)
                {
                    _layoutPanel = new CMPresenter(this._charMask, this);
                }
                return _layoutPanel;
            }
        }
        /// <summary>
        /// Stored in the controller's IsInputEnabled rather than in a field. The setter also flags
        /// UpdateTextBox so the next arrange resizes the composition area, re-copies the current
        /// box's font, and updates caret visibility.
        /// </summary>
        public bool IsTextInputCompleted
        {
            get { return this._charMask.EditBoxContraller.IsInputEnabled; }
            set
            {
                this._charMask.EditBoxContraller.IsInputEnabled = value;
                this.UpdateTextBox = true;
                this.LayoutPanel.SyncCharBoxFont(value);
                this.LayoutPanel.SynCaretFace();
            }
        }
        internal bool UpdateTextBox
        {
            get
            {
                return _updateTextBox;
            }
            set
            {
                _updateTextBox = value;
            }
        }
        /// <summary>
        /// Empties both the host grid and the presenter, so that re-applying a template can
        /// re-parent the scroll viewer and the presenter; a WPF element can have only one parent.
        /// </summary>
        private void DetachLayoutPanel()
        {
            
            if (_hostControl != null)
            {
                _hostControl.Children.Clear();
            }
            this.LayoutPanel.Children.Clear();
        }
        /// <summary>
        /// Detaching must come before base.OnApplyTemplate, because the old scroll viewer may still
        /// sit inside the presenter from an earlier template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            DetachLayoutPanel();
            base.OnApplyTemplate();
            _scrollViewer = this.GetTemplateChild("PART_ContentHost") as ScrollViewer;
            _scrollViewer.SnapsToDevicePixels = true;
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                _scrollViewer.Visibility = Visibility.Collapsed;
            }
            _hostControl = this.GetTemplateChild("HostPanel") as Grid;
            if (_hostControl != null)
            {
                // The scroll viewer is taken out of the grid and nested in the presenter, and the
                // presenter then takes its place in the grid.
                this._hostControl.Children.Remove(this.ScrollViewer);
                this.LayoutPanel.Children.Add(this.ScrollViewer);
                this._hostControl.Children.Add(this.LayoutPanel);
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
            base.OnPreviewKeyDown(e);
            // The event goes to the controller only when base handling left it unhandled.
            if (!e.Handled)
			{
                this._charMask.EditBoxContraller.OnKeyDown(e, Keyboard.Modifiers);
            }
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            // Marking the event handled keeps the base TextBox from inserting the committed text
            // itself.
            e.Handled = true;
            IsTextInputCompleted = true;
            // With no text accumulated in the box, the raw composition event is forwarded.
            // Otherwise the accumulated text is inserted, and then the box is emptied again.
            if (string.IsNullOrEmpty(this.Text))
            {
                _charMask.EditBoxContraller.OnTextComposition(e, Keyboard.Modifiers);
            }
            else
            {
                _charMask.EditBoxContraller.InsertText(Text, Keyboard.Modifiers);
            }
            SetText(string.Empty);
        }

        protected override void OnTextInputStart(TextCompositionEventArgs e)
        {
            // In read-only mode composition is swallowed; otherwise the flag marks a composition
            // as in progress before base handling.
            if (_charMask.IsReadOnly == true)
            {
                e.Handled = true;
                return;
            }
            IsTextInputCompleted = false;
            base.OnTextInputStart(e);
        }

        protected override void OnTextInputUpdate(TextCompositionEventArgs e)
        {
            if (_charMask.IsReadOnly == true)
            {
                e.Handled = true;
                return;
            }
            base.OnTextInputUpdate(e);
            // The flag returns to true when the composition text becomes empty, for example when
            // every composed character is deleted.
            if (e.TextComposition != null && (!string.IsNullOrEmpty(e.TextComposition.CompositionText)))
            {
                IsTextInputCompleted = false;
            }
            else
            {
                IsTextInputCompleted = true;
            }
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            _charMask.EditBoxContraller.OnLostFocus(e, Keyboard.Modifiers);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            _charMask.EditBoxContraller.OnFocusVisualUpdate(e, Keyboard.Modifiers);
        }

        internal override void EnsureScrollViewer(out ScrollViewer scrollViewer)
        {
            scrollViewer = this.ScrollViewer;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            _charMask.EditBoxContraller.OnMouseDown(e, Keyboard.Modifiers);
            base.OnMouseDown(e);
        }
        /// <summary>
        /// In overwrite mode with no composition pending, text that reaches the box is pushed to
        /// the controller at once and cleared.
        /// </summary>
        protected override void OnTextChangedCore(TextChangedEventArgs e)
		{
            base.OnTextChangedCore(e);
            if (this._charMask.EditBoxContraller.InsertMode == false && this.IsTextInputCompleted)
            {
                _charMask.EditBoxContraller.InsertText(Text, Keyboard.Modifiers);
                this.SetText(string.Empty);
            }
        }
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            _charMask.EditBoxContraller.OnHostMouseUp(e, Keyboard.Modifiers);
            // The mouse-up is marked handled after both base handling and the controller have seen
            // it.
            e.Handled = true;
        }
    }
}
