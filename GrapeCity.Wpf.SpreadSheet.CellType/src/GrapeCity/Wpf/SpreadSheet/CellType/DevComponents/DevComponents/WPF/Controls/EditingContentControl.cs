using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;
using System.Globalization;

namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    // Summary:
    //     Provides content controls that support flexible, intelligent editing behavior.
    [DesignTimeVisible(false)]
    public partial class EditingContentControl : ContentControl
    {
        // Summary:
        //     A static resource key to use for a default editing template.
        public static readonly ComponentResourceKey DefaultEditingTemplateKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultEditingTemplateKey");
        //
        // Summary:
        //     The resource key for an enumerator editor.
        public static readonly ComponentResourceKey DefaultEnumEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultEnumEditorStyleKey");
        //
        // Summary:
        //     The resource key for a boolean editor.
        public static readonly ComponentResourceKey DefaultBooleanEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultBooleanEditorStyleKey");
        //
        // Summary:
        //     The resource key for a numeric editor.
        public static readonly ComponentResourceKey DefaultNumericEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultNumericEditorStyleKey");
        //
        // Summary:
        //     The resource key for a date editor.
        public static readonly ComponentResourceKey DefaultDateEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultDateEditorStyleKey");
        //
        // Summary:
        //     The resource key for a time-of-day editor.
        public static readonly ComponentResourceKey DefaultTimeOfDayEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultTimeEditorStyleKey");
        //
        // Summary:
        //     The resource key for a _DialogWindowEditor style.
        public static readonly ComponentResourceKey DefaultDialogWindowEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultDialogWindowEditorStyleKey");
        //
        // Summary:
        //     The resource key for a DataForm _Editor style.
        public static readonly ComponentResourceKey DefaultDataFormEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultDataFormEditorStyleKey");
        //
        // Summary:
        //     The resource key for the _SelectorEditor resource style.
        public static readonly ComponentResourceKey DefaultSelectorEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultSelectorEditorStyleKey");
        //
        // Summary:
        //     The resource key for the default text box style.
        public static readonly ComponentResourceKey TextBoxStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "TextBoxStyleKey");

        // Summary:
        //     The resource key for the border Style used when a ContentControl hosts
        //     a drop-down control.
        public static readonly ComponentResourceKey DropDownBorderStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DropDownBorderStyleKey");
        //
        // Summary:
        //     The resource key for a Brush that will be used by editing text boxes as
        //     the selection highlight brush.
        public static readonly ComponentResourceKey EditingTextBoxSelectionBrushKey = new ComponentResourceKey(typeof(EditingContentControl), "EditingTextBoxSelectionBrushKey");
        //
        // Summary:
        //     The resource key for the Brush that will be used as the border brush when
        //     hosting a drop-down.
        public static readonly ComponentResourceKey EditingBorderBrushKey = new ComponentResourceKey(typeof(EditingContentControl), "EditingBorderBrushKey");
        //
        // Summary:
        //     The resource key for the Brush that will be used as the background brush
        //     when hosting a drop-down.
        public static readonly ComponentResourceKey EditingBackgroundKey = new ComponentResourceKey(typeof(EditingContentControl), "EditingBackgroundKey");
        //
        // Summary:
        //     The resource key for the Editing border thickness value.
        public static readonly ComponentResourceKey EditingBorderThicknessKey = new ComponentResourceKey(typeof(EditingContentControl), "EditingBorderThicknessKey");
        //
        // Summary:
        //     The resource key for the Editing Foreground color brush.
        public static readonly ComponentResourceKey EditingForegroundKey = new ComponentResourceKey(typeof(EditingContentControl), "EditingForegroundKey");

        // Summary:
        //     Gets the key for the ToggleButton glyph brush.
        public static readonly ComponentResourceKey ToggleButtonGlyphBrushKey = new ComponentResourceKey(typeof(EditingContentControl), "ToggleButtonGlyphBrushKey");
        //
        // Summary:
        //     Gets the resource Style key for the ToggleButton.
        public static readonly ComponentResourceKey ToggleButtonStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "ToggleButtonStyleKey");

        // Summary:
        //     Gets the resource Style key for the Button.
        public static readonly ComponentResourceKey ButtonStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "ButtonStyleKey");
        //
        // Summary:
        //     Gets the resource Style key for the CheckBox.
        public static readonly ComponentResourceKey CheckBoxStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "CheckBoxStyleKey");

        // Summary:
        //     Identifies the ChangeCommitted routed event.
        public static readonly RoutedEvent ChangeCommittedEvent = EventManager.RegisterRoutedEvent("ChangeCommitted", RoutingStrategy.Bubble, typeof(ChangeCommittedEventHandler), typeof(EditingContentControl));
        //
        // Summary:
        //     Identifies the IsEditingChanging routed event.
        public static readonly RoutedEvent IsEditingChangingEvent = EventManager.RegisterRoutedEvent("IsEditingChanging", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EditingContentControl));
        //
        // Summary:
        //     Identifies the IsEditingChanged routed event.
        public static readonly RoutedEvent IsEditingChangedEvent = EventManager.RegisterRoutedEvent("IsEditingChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EditingContentControl));

        //
        // Summary:
        //     Occurs when the Content (or ContentString, if setup in the control template)
        //     property has changed.
        public event ChangeCommittedEventHandler ChangeCommitted
        {
            add
            {
                base.AddHandler(ChangeCommittedEvent, value);
            }
            remove
            {
                base.RemoveHandler(ChangeCommittedEvent, value);
            }
        }
        //
        // Summary:
        //     Occurs before the IsEditing property is changed and provides a convenient
        //     way to communicate to the end user that exit from edit mode may not be available.
        public event RoutedEventHandler IsEditingChanging
        {
            add
            {
                base.AddHandler(IsEditingChangingEvent, value);
            }
            remove
            {
                base.RemoveHandler(IsEditingChangingEvent, value);
            }
        }
        //
        // Summary:
        //     Occurs when the IsEditing property has changed.
        public event RoutedEventHandler IsEditingChanged
        {
            add
            {
                base.AddHandler(IsEditingChangedEvent, value);
            }
            remove
            {
                base.RemoveHandler(IsEditingChangedEvent, value);
            }
        }

        //
        // Summary:
        //     Gets or sets whether the attached text box is always visible in the Editing
        //     visual state.
        //
        // Returns:
        //     true if a text box is always visible in the Editing visual state, false
        //     otherwise. The default value is false.
        public bool AlwaysShowTextBox
        {
            get
            {
                return (bool)GetValue(AlwaysShowTextBoxProperty);
            }
            set
            {
                this.SetCurrentValue(AlwaysShowTextBoxProperty, value);
            }
        }
        //
        // Summary:
        //     Gets or sets a value indicating whether the ContentControl will attempt to
        //     commit any pending value whenever the Content property changes.
        //
        // Returns:
        //     True if ContentControl will behave as a free-form value editor; otherwise,
        //     it will maintain the display progression only when there are no pending
        //     values. This is a dependency property.
        public bool CommitOnContentChanged
        {
            get
            {
                return (bool)GetValue(CommitOnContentChangedProperty);
            }
            set
            {
                this.SetCurrentValue(CommitOnContentChangedProperty, value);
            }
        }
        //
        // Summary:
        //     Gets or sets the ContentString of the control.
        //
        // Returns:
        //     The ContentString value. This is MVVM friendly binding target.
        public object ContentString
        {
            get
            {
                return GetValue(ContentStringProperty);
            }
            set
            {
                base.SetCurrentValue(ContentStringProperty, value);
            }
        }
        //
        // Summary:
        //     Gets or sets the Type of Window that should be displayed when IsDialogWindowOpen
        //     is true.
        //
        //
        // Returns:
        //     The Type of Window to open or null if no editing Window should be displayed.
        public Type DialogWindowType
        {
            get
            {
                return (Type)GetValue(DialogWindowTypeProperty);
            }
            set
            {
                base.SetValue(DialogWindowTypeProperty, value);
            }
        }
        //
        // Summary:
        //     Gets or sets a ControlTemplate to use for the drop-down portion of the ContentControl.
        //
        // Returns:
        //     The ControlTemplate instance that contains the drop-down visual elements.
        //     This is a dependency property.
        public ControlTemplate DropDownTemplate
        {
            get
            {
                return (ControlTemplate)GetValue(DropDownTemplateProperty);
            }
            set
            {
                base.SetCurrentValue(DropDownTemplateProperty, value);
            }
        }
        //
        // Summary:
        //     Gets or sets a value indicating whether the DropDown portion of the control
        //     should close when any part of its child is clicked.
        //
        //
        // Returns:
        //     True if the DropDown should close when a click occurs after a successful
        //     Committed event; otherwise, false.
        public bool DropDownClosesOnClick
        {
            get
            {
                return (bool)GetValue(DropDownClosesOnClickProperty);
            }
            set
            {
                base.SetCurrentValue(DropDownClosesOnClickProperty, value);
            }
        }
        //
        // Summary:
        //     Gets or sets a ControlTemplate to apply when in the IsEditing visual state.
        //
        // Returns:
        //     The ControlTemplate instance that contains the Editing visual elements. This
        //     is a dependency property.
        public ControlTemplate EditingTemplate
        {
            get
            {
                return (ControlTemplate)GetValue(EditingTemplateProperty);
            }
            set
            {
                base.SetCurrentValue(EditingTemplateProperty, value);
            }
        }
        //
        // Summary:
        //     Gets or sets the background Brush associated with the control in the Editing
        //     visual state.
        //
        // Returns:
        //     The Brush instance that contains the Editing background visual elements.
        //     This is a dependency property.
        public Brush EditingBackground
        {
            get
            {
                return (Brush)GetValue(EditingBackgroundProperty);
            }
            set
            {
                base.SetCurrentValue(EditingBackgroundProperty, value);
            }
        }
        //
        // Summary:
        //     Gets or sets the border Brush associated with the control in the Editing
        //     visual state.
        //
        // Returns:
        //     The Brush instance that contains the Editing border visual elements. This
        //     is a dependency property.
        public Brush EditingBorderBrush
        {
            get
            {
                return (Brush)GetValue(EditingBorderBrushProperty);
            }
            set
            {
                base.SetCurrentValue(EditingBorderBrushProperty, value);
            }
        }
        //
        // Summary:
        //     Gets or sets the border Thickness associated with the control in the Editing
        //     visual state.
        //
        // Returns:
        //     The Thickness instance that contains the Editing border visual elements.
        //     This is a dependency property.
        public Thickness EditingBorderThickness
        {
            get
            {
                return (Thickness)GetValue(EditingBorderThicknessProperty);
            }
            set
            {
                base.SetCurrentValue(EditingBorderThicknessProperty, value);
            }
        }

        //
        // Summary:
        //     Retrieves the editor information associated with the specified dependency
        //     object.
        //
        //
        // Parameters:
        //   obj:
        //     Dependency object from which the property value is read.
        //
        // Returns:
        //     EditorSettings value for the indicated dependency object.
        public static EditorSettings GetEditorSettings(DependencyObject obj)
        {
            return (EditorSettings)obj.GetValue(EditorSettingsProperty);
        }
        //
        // Summary:
        //     Sets the associated editor information for the indicated dependency object.
        //
        // Parameters:
        //   obj:
        //     Dependency object on which to set the attached property.
        //
        //   value:
        //     The updated value of the attached property.
        public static void SetEditorSettings(DependencyObject obj, EditorSettings value)
        {
            obj.SetValue(EditorSettingsProperty, value);
        }
        //
        // Summary:
        //     Gets or sets the EditorSettings instance that defines how the content will
        //     be edited.
        //
        // Returns:
        //     EditorSettings This is a dependency property.
        public EditorSettings EditorSettings
        {
            get
            {
                return (EditorSettings)GetValue(EditorSettingsProperty);
            }
            set
            {
                base.SetCurrentValue(EditorSettingsProperty, value);
            }
        }
        //
        // Summary:
        //     Gets or sets the InitialText to use when beginning an edit.
        internal string InitialText
        {
            get
            {
                return (string)GetValue(InitialTextProperty);
            }
            set
            {
                base.SetCurrentValue(InitialTextProperty, value);
            }
        }
        //
        // Summary:
        //     Gets or sets a value indicating whether the button within a dual-control
        //     layout is highlighted when the mouse is over the control.
        //
        // Returns:
        //     True if the button is highlighted, False otherwise.
        public bool IsButtonHighlightedOnMouseOver
        {
            get
            {
                return (bool)GetValue(IsButtonHighlightedOnMouseOverProperty);
            }
            set
            {
                base.SetCurrentValue(IsButtonHighlightedOnMouseOverProperty, value);
            }
        }
        //
        // Summary:
        //     Gets or sets whether the edit Window is opened for editing.
        public bool IsDialogWindowOpen
        {
            get
            {
                return (bool)GetValue(IsDialogWindowOpenProperty);
            }
            set
            {
                base.SetCurrentValue(IsDialogWindowOpenProperty, value);
            }
        }
        //
        // Summary:
        //     Gets or sets a value indicating whether the control is in edit mode.
        //
        // Returns:
        //     True if the control is in Editing mode, false otherwise.
        //     The default is false.
        public bool IsEditing
        {
            get
            {
                return (bool)GetValue(IsEditingProperty);
            }
            set
            {
                base.SetCurrentValue(IsEditingProperty, value);
            }
        }
        //
        // Summary:
        //     Gets or sets a value indicating whether the control allows in-cell editing
        //     and is set by the parent control.
        //
        //
        // Returns:
        //     True if editing is allowed; otherwise, false.
        public bool IsInCellEditingEnabled
        {
            get
            {
                return (bool)GetValue(IsInCellEditingEnabledProperty);
            }
            set
            {
                base.SetCurrentValue(IsInCellEditingEnabledProperty, value);
            }
        }

        //
        // Summary:
        //     Invoked whenever application code or internal processes (such as a rebuilding
        //     layout pass) call ApplyTemplate. In simplest terms, this means the method
        //     is called just before a UI element displays in an application.
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // if we have no editor settings we will use the default editor settings which
            // will setup support for string editing.
            if (this.EditorSettings == null)
                this.SetupContentStringBinding();
        }
        //
        // Summary:
        //     Changes to the state of the control.
        //
        // Parameters:
        //   oldContent:
        //     The previous content of the control.
        //
        //   newContent:
        //     The new content of the control.
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            // if we do not have a PropertyType yet, we will want to use the initial value
            // type which comes from the Content. This will force any subsequent editor
            // values to conform to this PropertyType, which will ensure values
            // are handled properly. Developers can, of course, override this behavior.
            var editorSettings = this.EditorSettings;
            // The first non-null Content fixes PropertyType when none is set. Later Content values
            // are then converted toward that type by EnsureContentType. Null content leaves the
            // type open.
            if (editorSettings != null && editorSettings.PropertyType == null && newContent != null)
                editorSettings.PropertyType = newContent.GetType();

            // if this occurs before we are fully loaded we want to make sure we are not
            // going to trample on data we may have obtained.
            if (!this.IsLoaded)
                return;

            // When this returns false, the content was replaced with a converted value and the
            // nested OnContentChanged has already handled it, so this outer pass must not also set
            // flags or commit.
            if (!EnsureContentType(newContent))
            {
                // in this case the new content was not the type we expected and was converted automatically.
                return;
            }

            // in this case the new value does not require a conversion and we just want to
            // handle processing normally.
            // both are the same just do nothing
            if ((newContent != null && newContent.Equals(oldContent)) ||
                (newContent == null && oldContent == null))
                return;

            // if we were dirty, we are not now because of the value changing.
            if (_ContentStringDirty)
                _ContentStringDirty = false;

            // we always set our flag if we get here.
            _ContentChangedFlag = true;

            // update our event reference
            EnsureChangeCommittedEventArgs(oldContent);

            // Only when CommitOnContentChanged is set does a Content change push straight to the
            // source. Otherwise it waits for Enter, focus loss or an explicit commit.
            if (this.CommitOnContentChanged)
                CommitPendingChanges(true);
        }
        #region Content Coercion

        private bool EnsureContentType(object proposedContent)
        {
            // Null content, or no PropertyType to check against, is always accepted.
            if (proposedContent == null)
                return true;

            var type = (this.EditorSettings != null) ? this.EditorSettings.PropertyType : null;
            if (type == null)
                return true;

            var proposedType = proposedContent.GetType();
            // A subtype of PropertyType, or PropertyType itself, is accepted without conversion.
            if (type.IsAssignableFrom(proposedType))
                return true;

            var convertible = proposedContent as IConvertible;
            if (convertible != null)
            {
                try
                {
                    // Content that is not of PropertyType but is IConvertible is converted and
                    // assigned again. That assignment re-enters OnContentChanged with the
                    // converted value, and false tells the caller to stop, since the nested call
                    // has already done the work.
                    var converted = Convert.ChangeType(convertible, type);
                    this.Content = converted;

                    return false;
                }
                catch
                {

                }
            }

            return true;
        }

        #endregion

        //
        // Summary:
        //     Called before the KeyDown event occurs.
        //
        // Parameters:
        //   e:
        //     Event data for the event.
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Enter)
            {
                if (this.IsEditing)
                {
                    // Focus moves from the inner editor to this control so that a focused text box
                    // releases its text before the commit reads it.
                    var focused = this.Focus();

                    // The flag is set on the pending args, creating them if needed, before the
                    // commit, so listeners can tell an Enter commit from a focus-loss commit.
                    EnsureChangeCommittedEventArgs(this.Content).CommittTriggeredByEnterKey = true;

                    this.CommitPendingChanges(false);
                    if (_ChangeCommittedEventArgs != null)
                        _ChangeCommittedEventArgs.CommittTriggeredByEnterKey = false;

                    // be sure to clear edit mode, a click outside the control doesn't mean anything.
                    this.IsEditing = false;

                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Escape)
            {
                if (this.IsEditing)
                {
                    // Restoring from the sources comes before moving focus, so the focus change
                    // cannot commit the discarded text.
                    ClearPendingChanges();

                    // Focus for lost focus triggering
                    var focused = this.Focus();

                    this.IsEditing = false;

                    e.Handled = true;
                }
            }
        }
        //
        // Summary:
        //     Called before the LostKeyboardFocus event occurs.
        //
        // Parameters:
        //   e:
        //     Event data for the event.
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);

            // be sure to clear edit mode, a lost keyboard focus doesn't mean anything, we will assume the
            // intention was to act as though the user had pressed ENTER.
            if (!this.IsDialogWindowOpen && !this.IsKeyboardFocusWithin && this.IsEditing)
            {
                this.CommitPendingChanges(false);
                this.IsEditing = false;
            }
        }

        //
        // Summary:
        //     Attempts to commit any pending changes now. Can be connected to, for example,
        //     the click of a MenuItem in a ContextMenu assigned as the ContextMenu of the
        //     ContentControl.
        public void CommitPendingChanges()
        {
            CommitPendingChanges(false);
        }
        //
        // Summary:
        //     Clears any pending changes and updates the UI to the current binding source.
        //     Can be used to implement CTRL+Z support, or for clients to ensure they are
        //     showing the latest value after the user has made a change in edit mode programmatically.
        //     This method will call the BindingExpressionBase.UpdateTarget() method for
        //     both Content and ContentString.
        public void ClearPendingChanges()
        {
            // ensure we do not push source updates
            var contentBindingExpression = this.GetBindingExpression(ContentProperty);
            // UpdateTarget re-reads each source without writing to it, which throws away text and
            // Content that were not committed.
            if (contentBindingExpression != null)
                contentBindingExpression.UpdateTarget();
            var stringContentBindingExpression = this.GetBindingExpression(ContentStringProperty);
            if (stringContentBindingExpression != null)
                stringContentBindingExpression.UpdateTarget();
        }
        //
        // Summary:
        //     Called when the Content or ContentString property is committed by a value
        //     transition.
        //
        // Parameters:
        //   args:
        //     An instance of ChangeCommittedEventArgs detailing the change.
        protected virtual void OnChangesCommitted(ChangeCommittedEventArgs args)
        {
            // The same args instance is raised each time, so handlers see OldValue and NewValue as
            // they stand at the moment of raising.
            RaiseEvent(args);
        }
        //
        // Summary:
        //     Called when IsEditing changing is raised.
        //
        // Parameters:
        //   args:
        //     An instance of RoutedEventArgs detailing the changing state.
        protected virtual void OnIsEditingChanging(RoutedEventArgs args)
        {
            RaiseEvent(args);
        }
        //
        // Summary:
        //     Called when IsEditing is changed.
        protected virtual void OnIsEditingChanged()
        {
            var args = new RoutedEventArgs(IsEditingChangedEvent, this);
            RaiseEvent(args);
        }
        private bool RaiseIsEditingChanging()
        {
            var args = new RoutedEventArgs(IsEditingChangingEvent, this);
            OnIsEditingChanging(args);
            // Handled set by any listener becomes the veto used in the IsEditing coerce callback.
            return args.Handled;
        }
        //
        // Summary:
        //     Returns the pending ChangeCommittedEventArgs, creating it with the given
        //     old value when none is pending.
        private ChangeCommittedEventArgs EnsureChangeCommittedEventArgs(object oldValue = null)
        {
            // The args are created once and reused until a commit finishes outside edit mode.
            // Later calls keep the first OldValue, so the default null argument does not overwrite
            // the baseline.
            if (_ChangeCommittedEventArgs == null)
                _ChangeCommittedEventArgs = new ChangeCommittedEventArgs(this) { OldValue = oldValue };

            return _ChangeCommittedEventArgs;
        }
        //
        // Summary:
        //     Pushes the pending Content value to its binding source and raises
        //     ChangeCommitted when the value differs from the last committed one.
        //
        // Parameters:
        //   contentChanging:
        //     True if the commit is triggered by a Content change.
        private void CommitPendingChanges(bool contentChanging)
        {
            // A commit asked for while a source update is running is ignored, which breaks the
            // loop of Content change, commit, source update, Content change.
            if (_Updating)
                return;

            // A dirty ContentString is pushed into Content first, through the converter and
            // validation, so the comparison below sees the typed value rather than the old one.
            if (_ContentStringDirty)
                UpdateContentStringSource();

            // With no pending args, nothing has changed since the last commit, so there is nothing
            // to report.
            if (_ChangeCommittedEventArgs == null)
                return;

            var content = this.Content;
            // A commit only counts when the current Content differs from the baseline held in the
            // pending args. Two nulls count as unchanged, and Equals decides for non-null content,
            // so an edit that returns to the original value raises nothing.
            var unchanged = content != null ? content.Equals(_ChangeCommittedEventArgs.OldValue) : _ChangeCommittedEventArgs.OldValue == null;
            if (unchanged)
                return;

            _ChangeCommittedEventArgs.NewValue = content;

            var contentBindingExpression = this.GetBindingExpression(ContentProperty);
            // The source is pushed and ChangeCommitted raised only when Content has an active
            // binding. Without one, the pending args stay in place with NewValue set and are
            // retried on the next commit.
            if (contentBindingExpression != null && contentBindingExpression.Status == BindingStatus.Active)
            {
                // _Updating blocks re-entry while the source updates. A source write that feeds
                // back into Content or ContentString would otherwise call CommitPendingChanges or
                // HandleContentStringChanged again partway through.
                _Updating = true;
                contentBindingExpression.UpdateSource();
                _Updating = false;

                OnChangesCommitted(_ChangeCommittedEventArgs);

                // while still editing, the committed value becomes the new baseline.
                if (this.IsEditing)
                    _ChangeCommittedEventArgs.OldValue = _ChangeCommittedEventArgs.NewValue;
                else
                    _ChangeCommittedEventArgs = null;
            }

            // This resets the flag on every path that gets past the first check, including the one
            // with no active binding.
            _Updating = false;
        }

        // Summary:
        //     Gets or sets a value indicating whether the attached text box is always
        //     visible in the Editing visual state.
        //
        // Returns:
        //     true if a text box is always visible in the Editing visual state, false
        //     otherwise. The default value is false.
        public static readonly DependencyProperty AlwaysShowTextBoxProperty = DependencyProperty.Register("AlwaysShowTextBox", typeof(bool), typeof(EditingContentControl), new UIPropertyMetadata(false, null));
        //
        // Summary:
        //     Identifies the CommitOnContentChanged dependency property.
        //
        // Returns:
        //     The identifier for the CommitOnContentChanged dependency property.
        public static readonly DependencyProperty CommitOnContentChangedProperty = DependencyProperty.Register("CommitOnContentChanged", typeof(bool), typeof(EditingContentControl), new UIPropertyMetadata(false, null));
        // Summary:
        //     Identifies the ContentString dependency property.
        //
        // Returns:
        //     The identifier for the ContentString dependency property.
        public static readonly DependencyProperty ContentStringProperty = DependencyProperty.Register("ContentString", typeof(object), typeof(EditingContentControl), new UIPropertyMetadata(null,
                (s, e) =>
                {
                    ((EditingContentControl)s).HandleContentStringChanged(e.OldValue as string, e.NewValue as string);
                }));
        //
        // Summary:
        //     Identifies the DialogWindowType dependency property.
        //
        // Returns:
        //     The identifier for the DialogWindowType dependency property.
        public static readonly DependencyProperty DialogWindowTypeProperty = DependencyProperty.Register("DialogWindowType", typeof(Type), typeof(EditingContentControl), new PropertyMetadata((PropertyChangedCallback)null));

        // Summary:
        //     Identifies the DropDownTemplate dependency property.
        //
        // Returns:
        //     The identifier for the DropDownTemplate dependency property.
        public static readonly DependencyProperty DropDownTemplateProperty = DependencyProperty.Register("DropDownTemplate", typeof(ControlTemplate), typeof(EditingContentControl), new UIPropertyMetadata(null));
        //
        // Summary:
        //     Identifies the DropDownClosesOnClick dependency property.
        //
        // Returns:
        //     The identifier for the DropDownClosesOnClick dependency property.
        public static readonly DependencyProperty DropDownClosesOnClickProperty = DependencyProperty.Register("DropDownClosesOnClick", typeof(bool), typeof(EditingContentControl), new PropertyMetadata(true));
        //
        // Summary:
        //     Identifies the EditingTemplate dependency property.
        //
        // Returns:
        //     The identifier for the EditingTemplate dependency property.
        public static readonly DependencyProperty EditingTemplateProperty = DependencyProperty.Register("EditingTemplate", typeof(ControlTemplate), typeof(EditingContentControl), new UIPropertyMetadata(null));
        //
        // Summary:
        //     Identifies the EditingBackground dependency property.
        //
        // Returns:
        //     The identifier for the EditingBackground dependency property.
        public static readonly DependencyProperty EditingBackgroundProperty = DependencyProperty.Register("EditingBackground", typeof(Brush), typeof(EditingContentControl), new UIPropertyMetadata(null));
        //
        // Summary:
        //     Identifies the EditingBorderBrush dependency property.
        //
        // Returns:
        //     The identifier for the EditingBorderBrush dependency property.
        public static readonly DependencyProperty EditingBorderBrushProperty = DependencyProperty.Register("EditingBorderBrush", typeof(Brush), typeof(EditingContentControl), new UIPropertyMetadata(null));
        //
        // Summary:
        //     Identifies the EditingBorderThickness dependency property.
        //
        // Returns:
        //     The identifier for the EditingBorderThickness dependency property.
        public static readonly DependencyProperty EditingBorderThicknessProperty = DependencyProperty.Register("EditingBorderThickness", typeof(Thickness), typeof(EditingContentControl));

        // Summary:
        //     Identifies the EditorSettings dependency property.
        //
        // Returns:
        //     The identifier for the EditorSettings dependency property.
        public static readonly DependencyProperty EditorSettingsProperty = DependencyProperty.RegisterAttached("EditorSettings", typeof(EditorSettings), typeof(EditingContentControl), new UIPropertyMetadata(null,
            (s, e) =>
            {
                var _this = s as EditingContentControl;
                if (_this != null)
                    _this.HandleSettingsChanged(e.OldValue as EditorSettings, e.NewValue as EditorSettings);
            }));
        //
        // Summary:
        //     Identifies the InitialText dependency property.
        //
        // Returns:
        //     The identifier for the InitialText dependency property.
        internal static readonly DependencyProperty InitialTextProperty = DependencyProperty.Register("InitialText", typeof(string), typeof(EditingContentControl), new UIPropertyMetadata(null));
        //
        // Summary:
        //     Identifies the IsButtonHighlightedOnMouseOver dependency property.
        //
        // Returns:
        //     The identifier for the IsButtonHighlightedOnMouseOver dependency property.
        public static readonly DependencyProperty IsButtonHighlightedOnMouseOverProperty = DependencyProperty.Register("IsButtonHighlightedOnMouseOver", typeof(bool), typeof(EditingContentControl), new UIPropertyMetadata(true));
        // Summary:
        //     Identifies the IsDialogWindowOpen dependency property.
        //
        // Returns:
        //     The identifier for the IsDialogWindowOpen dependency property.
        public static readonly DependencyProperty IsDialogWindowOpenProperty = DependencyProperty.Register("IsDialogWindowOpen", typeof(bool), typeof(EditingContentControl), new UIPropertyMetadata(false,
                (s, e) =>
                {
                    ((EditingContentControl)s).HandleIsDialogWindowOpenChanged((bool)e.NewValue);
                }));
        //
        // Summary:
        //     Identifies the IsEditing dependency property.
        //
        // Returns:
        //     The identifier for the IsEditing dependency property.
        public static readonly DependencyProperty IsEditingProperty = DependencyProperty.Register("IsEditing", typeof(bool), typeof(EditingContentControl), new UIPropertyMetadata(false,
                (s, e) =>
                {
                    ((EditingContentControl)s).HandleIsEditingChanged((bool)e.NewValue);
                }, (s, v) =>
                {
                    // Raising the changing event inside the coerce callback lets listeners veto
                    // any change to IsEditing, whether it comes from code, a key press or focus
                    // loss.
                    var raiseIsEditingChangingHandled = ((EditingContentControl)s).RaiseIsEditingChanging();
                    if (raiseIsEditingChangingHandled)
                        return !((bool)v);

                    return v;
                }));
        //
        // Summary:
        //     Identifies the IsInCellEditingEnabled dependency property.
        //
        // Returns:
        //     The identifier for the IsInCellEditingEnabled dependency property.
        public static readonly DependencyProperty IsInCellEditingEnabledProperty = DependencyProperty.Register("IsInCellEditingEnabled", typeof(bool), typeof(EditingContentControl), new PropertyMetadata(true));

        static EditingContentControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EditingContentControl),
                new FrameworkPropertyMetadata(typeof(EditingContentControl)));
        }

        // Summary:
        //     Represents the method that handles the ChangeCommitted routed event.
        public delegate void ChangeCommittedEventHandler(object sender, ChangeCommittedEventArgs e);

        // Summary:
        //     Graduated value change event that notifies that a value change has been
        //     committed.
        public class ChangeCommittedEventArgs : RoutedEventArgs
        {
            // Summary:
            //     Initializes a new instance of the ChangeCommittedEventArgs class.
            //
            // Parameters:
            //   source:
            //     The source object.
            public ChangeCommittedEventArgs(object source) : this(ChangeCommittedEvent, source) { }
            //
            // Summary:
            //     Initializes a new instance of the ChangeCommittedEventArgs class.
            //
            // Parameters:
            //   routedEvent:
            //     The current RoutedEvent instance identifier.
            //
            //   source:
            //     The source object.
            public ChangeCommittedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }

            // Summary:
            //     Gets or sets the pre-change state of the value.
            public object OldValue { get; set; }
            //
            // Summary:
            //     Gets or sets the post-change state of the value.
            public object NewValue { get; set; }

            //
            // Summary:
            //     Gets or sets a value indicating whether the committment was triggered by
            //     pressing the ENTER key.
            public bool CommittTriggeredByEnterKey { get; set; }
        }
        //
        // Summary:
        //     A validation rule used by the control to perform automatic validation
        //     of the ContentString.
        class ContentStringValidationRule : ValidationRule
        {
            // the editor settings instance
            EditorSettings _Settings;

            // Summary:
            //     Initializes a new ContentStringValidationRule.
            //
            // Parameters:
            //   settings:
            //     The editor settings.
            public ContentStringValidationRule(EditorSettings settings)
            {
                _Settings = settings;
            }

            // Summary:
            //     Performs validation checks on a value.
            //
            // Parameters:
            //   value:
            //     The value from the binding target to check.
            //
            //   cultureInfo:
            //     The culture to use in this rule.
            //
            // Returns:
            //     A ValidationResult object.
            public override ValidationResult Validate(object value, CultureInfo cultureInfo)
            {
                // no settings typically means a data template is supposedly handling this at the
                // main control level, so we obviously don't want to block editing by validation
                // here.
                if (_Settings == null)
                    return ValidationResult.ValidResult;

                // use a local variable to avoid performing cast later on (as would have to happen)
                string str = value as string;
                if (str == null)
                    return ValidationResult.ValidResult;

                // check mask validation first
                var result = ValidateMask(str, cultureInfo);
                // The conversion check runs only once the mask is satisfied, so an incomplete
                // masked entry reports the mask message rather than a parse error.
                if (result.IsValid)
                    result = ValidateConversion(str, cultureInfo);

                return result;
            }
            //
            // Summary:
            //     Validates the conversion back from the target to the source type.
            //
            // Parameters:
            //   value:
            //     The value to convert back.
            //
            //   cultureInfo:
            //     The globalization and culture information to use for the validation.
            //
            // Returns:
            //     The ValidationResult indicating whether the value conversion was successful.
            private ValidationResult ValidateConversion(string value, CultureInfo cultureInfo)
            {
                // this is typically only happens if a data template is being used and we do not
                // know the actual type we expect back from the control at this point.
                if (_Settings.PropertyType == null)
                    return ValidationResult.ValidResult;

                // perform the conversion back to the EditedType
                object conversionResult;
                try
                {
                    conversionResult = _Settings.ToStringValueConverter.ConvertBack(value, _Settings.PropertyType, _Settings, cultureInfo);
                }
                catch (Exception ex)
                {
                    // the conversion failed...
                    return new ValidationResult(false, ex.Message);
                }

                // if the value isn't assignable from the property type we have a problem
                if (conversionResult == null
                    ? (!_Settings.PropertyType.IsValueType || Nullable.GetUnderlyingType(_Settings.PropertyType) != null)
                    : _Settings.PropertyType.IsAssignableFrom(conversionResult.GetType()))
                    return ValidationResult.ValidResult;

                var message = string.Format("{0} is not a valid value;", value);
                return new ValidationResult(false, message);
            }
            //
            // Summary:
            //     Validates if a string value matches the MaskedTextProvider provided mask,
            //     if any.
            //
            // Parameters:
            //   value:
            //     The string to validate.
            //
            //   cultureInfo:
            //     The culture info to use for the validation.
            //
            // Returns:
            //     A ValidationResult indicating the result of the mask validation.
            private ValidationResult ValidateMask(string value, CultureInfo cultureInfo)
            {
                // if there is no mask then skip this step
                if (string.IsNullOrEmpty(_Settings.Mask))
                    return ValidationResult.ValidResult;

                // A new provider is built for each check. Set loads the text into the mask, and
                // MaskCompleted is true only when every required position is filled.
                var provider = new System.ComponentModel.MaskedTextProvider(_Settings.Mask);
                provider.Set(value);
                // if we didn't get the whole mask, the binding input value is incomplete, so unless
                // we are allowing incomplete values, we fail validation here.
                if (!provider.MaskCompleted)
                    return new ValidationResult(false, "Value is not complete");

                return ValidationResult.ValidResult;
            }
        }
        #region InternalState

        // instance of the ChangeCommittedEventArgs used when reporting committed changes.
        ChangeCommittedEventArgs _ChangeCommittedEventArgs = null;

        // internal flag to fix mask input value provider issue
        bool _ContentStringDirty = false;

        // fix for MVVM scenarios where we get a property change of the ContentString that is
        // actually represents a result of an Content change that may have a different OldValue.
        bool _ContentChangedFlag = false;

        // re-entry flag
        bool _Updating = false;

        #endregion

        #region Handler Methods

        // wire all property changes up to a common handler to trigger a state evaluation
        void HandleSettingsChanged(EditorSettings oldSettings, EditorSettings newSettings)
        {
            if (newSettings != null)
            {
                // process property inheritence for named templates
                // if we don't know the type the incoming data will be, set the settings
                // property type if we have content.
                if (newSettings.PropertyType == null && this.Content != null)
                    newSettings.PropertyType = this.Content.GetType();

                EnsureInheritedEditorSettingsProperties(newSettings);
            }
        }
        //
        // Summary:
        //     Ensure that inherited properties are overriden with public settings from
        //     associated EditorSettings instance.
        //
        // Parameters:
        //   newSettings:
        //     The new _Editor instance being associated.
        void EnsureInheritedEditorSettingsProperties(EditorSettings newSettings)
        {
            // set using bindings so that changes to the settings programmatically will
            // be reflected in real time, also, do not overwrite unless they are unset on
            // our instance.
            this.ClearValue(ContentStringFormatProperty);
            // StringFormat is bound only when nothing else supplies a ContentStringFormat and the
            // settings define one. Bindings keep these properties in step with later changes made
            // to the settings object.
            if (this.ContentStringFormat == null && newSettings.StringFormat != null)
            {
                this.SetBinding(ContentStringFormatProperty,
                    new Binding("StringFormat") { Source = newSettings });
            }

            this.ClearValue(IsInCellEditingEnabledProperty);
            if (IsInCellEditingEnabledProperty.IsUnsetValue(this, true))
            {
                this.SetBinding(IsInCellEditingEnabledProperty,
                    new Binding("IsInCellEditingEnabled") { Source = newSettings });
            }

            this.ClearValue(IsButtonHighlightedOnMouseOverProperty);
            if (IsButtonHighlightedOnMouseOverProperty.IsUnsetValue(this, true))
            {
                this.SetBinding(IsButtonHighlightedOnMouseOverProperty,
                    new Binding("IsButtonHighlightedOnMouseOver") { Source = newSettings });
            }

            this.ClearValue(AlwaysShowTextBoxProperty);
            if (AlwaysShowTextBoxProperty.IsUnsetValue(this, true))
            {
                this.SetBinding(AlwaysShowTextBoxProperty,
                    new Binding("AlwaysShowTextBox") { Source = newSettings });
            }

            // The string binding is rebuilt after the settings change, since its converter and
            // validation come from the settings.
            SetupContentStringBinding();
        }

        private void SetupContentStringBinding()
        {
            var editorSettings = this.EditorSettings;
            // ContentString is a two-way string view of this control's own Content. Converter and
            // ConverterParameter come from the current settings. An explicit trigger means typed
            // text reaches Content only through UpdateContentStringSource.
            var contentBinding = new Binding("Content")
            {
                Source = this,
                UpdateSourceTrigger = UpdateSourceTrigger.Explicit,
                Converter = editorSettings != null ? editorSettings.ToStringValueConverter : null,
                ConverterParameter = editorSettings,
                ValidatesOnExceptions = true,
                ValidatesOnDataErrors = true,
                NotifyOnValidationError = true,
                Mode = BindingMode.TwoWay
            };

            // With no settings, the binding has no converter and no validation rule, so any text
            // is accepted as the string Content.
            if (editorSettings != null)
                contentBinding.ValidationRules.Add(new ContentStringValidationRule(this.EditorSettings));

            // we need to reset our binding here to ensure that the data bindings
            // established previously are cleared, otherwise the new binding will
            // not get set up.
            this.ClearValue(ContentStringProperty);
            // The binding is rebuilt whenever the settings change, so the converter and validation
            // rule always match the current settings.
            this.SetBinding(ContentStringProperty, contentBinding);
        }

        // Summary:
        //     Respond to possible changes in the bound value.
        //
        // Parameters:
        //   oldContentString:
        //     The old ContentString value.
        //
        //   newContentString:
        //     The current ContentString value.
        void HandleContentStringChanged(string oldContentString, string newContentString)
        {
            // we may be updating or still loading, if so, bail out
            // we also don't want to do anything if we aren't fully loaded because we assume
            // that is the first transition (or, may be temporary)
            // we also want to bail out quickly if we don't have the editing state either, nothing
            // should be doing anything until we are promoted to Editing mode.
            if (_Updating || !IsLoaded || IsDialogWindowOpen || !IsInCellEditingEnabled || oldContentString == newContentString)
                return;

            // When the text currently fails validation, an update is forced through the binding.
            // The validation rule then rejects it rather than letting the invalid text stay
            // pending and be treated as a valid edit.
            if (Validation.GetHasError(this))
            {
                // we have errors in the validation for the text box
                // this means that we have a value that doesn't convert to our source type, so we need
                // to fix the value before allowing any more changes, lest a mis-typed value get converted into
                // numeric or DateTime data when it isn't.
                UpdateContentStringSource();
            }
            else if (!_ContentChangedFlag)
            {
                // we don't consider this to count as a change unless it comes from a user edit of the ContentString.
                _ContentStringDirty = true;
            }

            // each note is acted upon once
            _ContentChangedFlag = false;
        }
        //
        // Summary:
        //     Force an update to the ContentString bound value.
        void UpdateContentStringSource()
        {
            // This is guarded so that the Content change caused by UpdateSource does not loop back
            // through OnContentChanged into another commit.
            _Updating = true;
            // The dirty flag is cleared before the push, so a failed or inactive binding still
            // drops the pending text.
            _ContentStringDirty = false;

            var bex = this.GetBindingExpression(ContentStringProperty);
            if (bex != null && bex.Status == BindingStatus.Active)
            {
                bex.UpdateSource();
            }

            _Updating = false;
        }
        //
        // Summary:
        //     Opens and binds the dialog window for editing.
        void OpenDialogWindow()
        {
            var type = this.DialogWindowType;
            if (type == null)
                return;

            // Only window types with a public parameterless constructor can be opened. Any other
            // type means the dialog request does nothing.
            var ctor = type.GetConstructor(Type.EmptyTypes);
            if (ctor == null)
                return;

            var window = ctor.Invoke(null) as Window;

            // find the default dialog window style to allow this control to specify the Window style.
            // we do this because the last thing a Designer wants to worry about is windows when doing an
            // empty window editor
            var ds = this.TryFindResource("DialogWindowStyle") as Style;
            if (ds != null)
                window.Style = ds;

            // setting the value into the window, followed by IsUnsetValue on this instance will
            // allow our dialog window style to make use of settings, letting them do more creative
            // things.
            SetEditorSettings(window, this.EditorSettings);

            DialogWindowEditorSettings settings = this.EditorSettings as DialogWindowEditorSettings;
            object content = this.Content;
            if (settings != null)
            {
                // client code want to create a new instance if the content is null, we use this when
                // doing mouse intercepting and don't already have a value in the cell.
                if (content == null && settings.CreateNewIfNull && settings.PropertyType != null)
                {
                    ctor = settings.PropertyType.GetConstructor(Type.EmptyTypes);
                    if (ctor != null)
                    {
                        _Updating = true;
                        Content = content = ctor.Invoke(null);
                        _Updating = false;
                    }
                }

                if (!string.IsNullOrWhiteSpace(settings.DialogWindowTitle))
                    window.Title = settings.DialogWindowTitle;

                if (settings.DialogWindowContentTemplate != null)
                    window.ContentTemplate = settings.DialogWindowContentTemplate;

                // A style from the settings is applied last, so it replaces the style found in
                // resources.
                if (settings.DialogWindowStyle != null)
                    window.Style = settings.DialogWindowStyle;
            }

            if (content != null)
            {
                window.DataContext = content;
            }
            // The window's Content is bound two-way to this control's Content only when nothing
            // else set it, such as a style or template. Edits in the window then flow back on
            // focus loss.
            var isUnsetContent = ContentProperty.IsUnsetValue(window, true);
            if (isUnsetContent)
            {
                window.SetBinding(ContentProperty, new Binding("Content")
                {
                    Source = this,
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
                });
            }

            window.Owner = Window.GetWindow(this);
            if (window != null)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            window.ShowActivated = true;
            // ShowDialog blocks until the window closes. True commits the value the window wrote
            // back. False or null restores Content and ContentString from their binding sources.
            if (window.ShowDialog().GetValueOrDefault())
            {
                // accept
                CommitPendingChanges();
            }
            else
            {
                // escape
                ClearPendingChanges();
            }
            // The flag is cleared after the dialog closes, whatever the result, so the next open
            // request raises a change.
            IsDialogWindowOpen = false;
        }
        #endregion

        public void HandleIsDialogWindowOpenChanged(bool newValue) { }
        public void HandleIsEditingChanged(bool newValue) { }
    }
}
