/*
 * A WPF content control that shows a value and lets it be edited in place or in a dialog window.
 * It commits the edited value back to whatever Content is bound to. ContentString is a text copy
 * of Content, made by a two-way binding with an Explicit trigger onto the control's own Content,
 * using the converter and validation from EditorSettings. Changes to ContentString are held behind
 * a dirty flag until Enter, loss of focus or a commit. CommitPendingChanges then pushes the string
 * into Content, pushes Content into its own binding source and raises ChangeCommitted with old and
 * new values taken from one reused args object. Escape or a cancelled dialog re-reads both
 * bindings from their sources, and the _Updating flag stops these pushes from re-entering the
 * commit path.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    [DesignTimeVisibleAttribute(false)]
    public partial class EditingContentControl : ContentControl
    {
        public delegate void ChangeCommittedEventHandler(object sender, ChangeCommittedEventArgs e);

        /// <summary>
        /// Carries the values that CommitPendingChanges compares and reports. One instance is kept
        /// and reused while editing goes on, so its OldValue is moved forward after each commit
        /// instead of a new object being built.
        /// </summary>
        public class ChangeCommittedEventArgs : RoutedEventArgs
        {
            public ChangeCommittedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
            /// <summary>
            /// Fixes the routed event to ChangeCommittedEvent, so EnsureChangeCommittedEventArgs
            /// only has to pass the source.
            /// </summary>
            public ChangeCommittedEventArgs(object source) : this(ChangeCommittedEvent, source) { }

            public object OldValue { get; set; }
            public object NewValue { get; set; }
            /// <summary>
            /// OnKeyDown sets this to true only for the length of an Enter-key commit and then
            /// resets it, so handlers can tell an Enter commit from one caused by focus loss or a
            /// dialog.
            /// </summary>
            public bool CommittTriggeredByEnterKey { get; set; }
        }

        /// <summary>
        /// Each key pairs this type with a name so a theme dictionary can supply the resource. No
        /// key is looked up in this file; the dialog style is found by a plain string instead.
        /// </summary>
        public static readonly ComponentResourceKey DefaultEditingTemplateKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultEditingTemplateKey");

        public static readonly ComponentResourceKey DefaultEnumEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultEnumEditorStyleKey");
        public static readonly ComponentResourceKey DefaultBooleanEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultBooleanEditorStyleKey");
        public static readonly ComponentResourceKey DefaultNumericEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultNumericEditorStyleKey");
        public static readonly ComponentResourceKey DefaultDateEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultDateEditorStyleKey");
        public static readonly ComponentResourceKey DefaultTimeOfDayEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultTimeEditorStyleKey");
        public static readonly ComponentResourceKey DefaultDialogWindowEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultDialogWindowEditorStyleKey");
        public static readonly ComponentResourceKey DefaultDataFormEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultDataFormEditorStyleKey");
        public static readonly ComponentResourceKey DefaultSelectorEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultSelectorEditorStyleKey");

        public static readonly ComponentResourceKey TextBoxStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "TextBoxStyleKey");
        public static readonly ComponentResourceKey DropDownBorderStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DropDownBorderStyleKey");

        public static readonly ComponentResourceKey EditingTextBoxSelectionBrushKey = new ComponentResourceKey(typeof(EditingContentControl), "EditingTextBoxSelectionBrushKey");
        public static readonly ComponentResourceKey EditingBorderBrushKey = new ComponentResourceKey(typeof(EditingContentControl), "EditingBorderBrushKey");
        public static readonly ComponentResourceKey EditingBackgroundKey = new ComponentResourceKey(typeof(EditingContentControl), "EditingBackgroundKey");
        public static readonly ComponentResourceKey EditingBorderThicknessKey = new ComponentResourceKey(typeof(EditingContentControl), "EditingBorderThicknessKey");
        public static readonly ComponentResourceKey EditingForegroundKey = new ComponentResourceKey(typeof(EditingContentControl), "EditingForegroundKey");

        public static readonly ComponentResourceKey ToggleButtonGlyphBrushKey = new ComponentResourceKey(typeof(EditingContentControl), "ToggleButtonGlyphBrushKey");
        public static readonly ComponentResourceKey ToggleButtonStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "ToggleButtonStyleKey");
        public static readonly ComponentResourceKey ButtonStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "ButtonStyleKey");
        public static readonly ComponentResourceKey CheckBoxStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "CheckBoxStyleKey");

        /// <summary>
        /// Bubbles, so an ancestor can handle commits from any editor inside it.
        /// </summary>
        public static readonly RoutedEvent ChangeCommittedEvent = EventManager.RegisterRoutedEvent("ChangeCommitted", RoutingStrategy.Bubble,
            typeof(ChangeCommittedEventHandler), typeof(EditingContentControl));

        /// <summary>
        /// Raised from the coerce callback of IsEditingProperty. A handler that sets Handled vetoes
        /// the change to IsEditing.
        /// </summary>
        public static readonly RoutedEvent IsEditingChangingEvent = EventManager.RegisterRoutedEvent("IsEditingChanging", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(EditingContentControl));

        public static readonly RoutedEvent IsEditingChangedEvent = EventManager.RegisterRoutedEvent("IsEditingChanged", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(EditingContentControl));

        static EditingContentControl()
        {
            // Makes the implicit theme style for this type apply instead of the one for
            // ContentControl.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EditingContentControl), new FrameworkPropertyMetadata(typeof(EditingContentControl)));
        }

        public event ChangeCommittedEventHandler ChangeCommitted
        {
            add { AddHandler(ChangeCommittedEvent, value); }
            remove { RemoveHandler(ChangeCommittedEvent, value); }
        }

        /// <summary>
        /// Occurs when the IsEditing property changes or is about to change. This event is RoutedEventHandler event args.
        /// This is a two part event since it can be Cancelled. Performing the check inside the action for coerced value prevents the double 
        /// invocation.
        /// </summary>
        public event RoutedEventHandler IsEditingChanging
        {
            add { AddHandler(IsEditingChangingEvent, value); }
            remove { RemoveHandler(IsEditingChangingEvent, value); }
        }

        /// <summary>
        /// Occurs when the IsEditing property value has changed. This event is RoutedEventHandler event args.
        /// </summary>
        public event RoutedEventHandler IsEditingChanged
        {
            add { AddHandler(IsEditingChangedEvent, value); }
            remove { RemoveHandler(IsEditingChangedEvent, value); }
        }

        /// <summary>
        /// EnsureInheritedEditorSettingsProperties clears this and, when DependencyExtensions
        /// reports it unset, binds it to the property of the same name on EditorSettings.
        /// </summary>
        public static readonly DependencyProperty AlwaysShowTextBoxProperty = DependencyProperty.Register("AlwaysShowTextBox", typeof(bool), typeof(EditingContentControl),
                                                                                                           new UIPropertyMetadata(false));

        /// <summary>
        /// Always show the editing area as a TextBox. This is useful for editing cells.
        /// </summary>
        public bool AlwaysShowTextBox
        {
            get { return (bool)GetValue(AlwaysShowTextBoxProperty); }
            // The wrappers use SetCurrentValue, so setting them from code keeps any binding or
            // style that supplies the value.
            set { SetCurrentValue(AlwaysShowTextBoxProperty, value); }
        }

        /// <summary>
        /// Read only in OnContentChanged. When true, a Content change that passes the loaded, type
        /// and equality checks is committed at once.
        /// </summary>
        public static readonly DependencyProperty CommitOnContentChangedProperty = DependencyProperty.Register("CommitOnContentChanged", typeof(bool), typeof(EditingContentControl), 
                                                                                                                new UIPropertyMetadata(false));
        /// <summary>
        /// Perform a commit when the control content is changed and doesn't trigger ContentString property change. 
        /// For example the user make a selection in the drop-down.
        /// </summary>
        public bool CommitOnContentChanged
        {
            get { return (bool)GetValue(CommitOnContentChangedProperty); }
            set { SetCurrentValue(CommitOnContentChangedProperty, value); }
        }

        #region ContentString

        /// <summary>
        /// The property is typed object, but the callback casts with 'as string', so any non-string
        /// value reaches the handler as null. If both old and new values are non-strings, they
        /// compare equal there and are ignored.
        /// </summary>
        public static readonly DependencyProperty ContentStringProperty = DependencyProperty.Register("ContentString", typeof(object), typeof(EditingContentControl),
                     new UIPropertyMetadata(null, (s, e) =>
                     {
                         ((EditingContentControl)s).HandleContentStringChanged(e.OldValue as string, e.NewValue as string);
                     }));

        public object ContentString
        {
            // Holds the text form of Content, written by the binding from
            // SetupContentStringBinding. Writes to it reach Content only when
            // UpdateContentStringSource updates that binding explicitly.
            get { return GetValue(ContentStringProperty); }
            set { SetCurrentValue(ContentStringProperty, value); }
        }


        #endregion ContentString

        #region DialogWindow

        /// <summary>
        /// Gets or sets the dialog window used to display editing UI. It is expected that this value is defined by the recipe object
        /// and encapsulated in EditorSettings object.
        /// </summary>
        public static readonly DependencyProperty DialogWindowTypeProperty = DependencyProperty.Register("DialogWindowType", typeof(Type), typeof(EditingContentControl),
                                                                                                   new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the dialog window used to display editing UI. It is expected that this value is defined by the recipe object
        /// and encapsulated in EditorSettings object.
        /// </summary>
        public Type DialogWindowType
        {
            // OpenDialogWindow builds this type through its parameterless constructor. A null
            // type, or one without that constructor, opens no dialog.
            get { return (Type)GetValue(DialogWindowTypeProperty); }
            // Unlike the other wrappers, this uses SetValue, so setting it replaces any binding on
            // the property.
            set { SetValue(DialogWindowTypeProperty, value); }
        }
        #endregion DialogWindow

        public static readonly DependencyProperty DropDownTemplateProperty =
            DependencyProperty.Register("DropDownTemplate", typeof(ControlTemplate), typeof(EditingContentControl), new UIPropertyMetadata(null));

        public ControlTemplate DropDownTemplate
        {
            get { return (ControlTemplate)GetValue(DropDownTemplateProperty); }
            set { SetCurrentValue(DropDownTemplateProperty, value); }
        }

        public static readonly DependencyProperty DropDownClosesOnClickProperty =
            DependencyProperty.Register("DropDownClosesOnClick", typeof(bool), typeof(EditingContentControl), new PropertyMetadata(true));

        public bool DropDownClosesOnClick
        {
            get { return (bool)GetValue(DropDownClosesOnClickProperty); }
            set { SetCurrentValue(DropDownClosesOnClickProperty, value); }
        }


        public static readonly DependencyProperty EditingTemplateProperty = DependencyProperty.Register("EditingTemplate", typeof(ControlTemplate), typeof(EditingContentControl),
                     new UIPropertyMetadata(null));

        public ControlTemplate EditingTemplate
        {
            get { return (ControlTemplate)GetValue(EditingTemplateProperty); }
            set { SetCurrentValue(EditingTemplateProperty, value); }
        }

        public static readonly DependencyProperty EditingBackgroundProperty = DependencyProperty.Register("EditingBackground", typeof(Brush), typeof(EditingContentControl),
                     new UIPropertyMetadata(null));

        public Brush EditingBackground
        {
            get { return (Brush)GetValue(EditingBackgroundProperty); }
            set { SetCurrentValue(EditingBackgroundProperty, value); }
        }

        public static readonly DependencyProperty EditingBorderBrushProperty = DependencyProperty.Register("EditingBorderBrush", typeof(Brush), typeof(EditingContentControl),
                     new UIPropertyMetadata(null));

        public Brush EditingBorderBrush
        {
            get { return (Brush)GetValue(EditingBorderBrushProperty); }
            set { SetCurrentValue(EditingBorderBrushProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so the default is an all-zero Thickness.
        /// </summary>
        public static readonly DependencyProperty EditingBorderThicknessProperty = DependencyProperty.Register("EditingBorderThickness", typeof(Thickness), typeof(EditingContentControl));
        public Thickness EditingBorderThickness
        {
            get { return (Thickness)GetValue(EditingBorderThicknessProperty); }
            set { SetCurrentValue(EditingBorderThicknessProperty, value); }
        }


        #region EditorSettings
        /// <summary>
        /// Registered as attached so it can be set on other objects. OpenDialogWindow sets it on
        /// the dialog window, where the callback just returns because the target is not an
        /// EditingContentControl.
        /// </summary>
        public static readonly DependencyProperty EditorSettingsProperty = DependencyProperty.RegisterAttached(
                            "EditorSettings", typeof(EditorSettings), typeof(EditingContentControl),
                            new UIPropertyMetadata(null, (s, e) =>
                            {
                                var control = s as EditingContentControl;
                                if (control == null)
                                    return;
                                // Runs on every new value set on this control, which rebuilds the
                                // inherited bindings and the ContentString binding.
                                control.HandleSettingsChanged(e.OldValue as EditorSettings, e.NewValue as EditorSettings);
                            }));
        public static EditorSettings GetEditorSettings(DependencyObject obj)
        {
            return (EditorSettings)obj.GetValue(EditorSettingsProperty);
        }

        public static void SetEditorSettings(DependencyObject obj, EditorSettings value)
        {
            obj.SetValue(EditorSettingsProperty, value);
        }

        public EditorSettings EditorSettings
        {
            get { return (EditorSettings)GetValue(EditorSettingsProperty); }
            set { SetCurrentValue(EditorSettingsProperty, value); }
        }
        #endregion EditorSettings

        #region InitialText

        internal static readonly DependencyProperty InitialTextProperty = DependencyProperty.Register("InitialText", typeof(string), typeof(EditingContentControl),
                     new UIPropertyMetadata(null));

        internal string InitialText
        {
            get { return (string)GetValue(InitialTextProperty); }
            set { SetCurrentValue(InitialTextProperty, value); }
        }

        #endregion InitialText

        public static readonly DependencyProperty IsButtonHighlightedOnMouseOverProperty = DependencyProperty.Register("IsButtonHighlightedOnMouseOver", typeof(bool), typeof(EditingContentControl),
                                                                                                                        new UIPropertyMetadata(true));
        public bool IsButtonHighlightedOnMouseOver
        {
            get { return (bool)GetValue(IsButtonHighlightedOnMouseOverProperty); }
            set { SetCurrentValue(IsButtonHighlightedOnMouseOverProperty, value); }
        }

        #region IsDialogWindowOpen

        /// <summary>
        /// Gets or sets whether dialog window for editing value is opened.
        /// </summary>
        public bool IsDialogWindowOpen
        {
            // While true, focus loss neither commits nor ends editing, and ContentString changes
            // are ignored. OpenDialogWindow sets it back to false after the dialog closes.
            get { return (bool)GetValue(IsDialogWindowOpenProperty); }
            set { SetCurrentValue(IsDialogWindowOpenProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="IsDialogWindowOpen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDialogWindowOpenProperty =
            DependencyProperty.Register("IsDialogWindowOpen", typeof(bool), typeof(EditingContentControl),
                                        new UIPropertyMetadata(false, (s, e) =>
                                        {
                                            ((EditingContentControl)s).HandleIsDialogWindowOpenChanged((bool)e.NewValue);
                                        }));

        #endregion IsDialogWindowOpen
 
        #region IsEditing

        /// <summary>
        /// Gets or sets whether control is in edit mode.
        /// </summary>
        public bool IsEditing
        {
            // Each coercion raises IsEditingChanging. If a handler marks it Handled, the coerce
            // callback returns the negation of the requested value. For example, a request for
            // true that is vetoed is coerced to false, so editing does not start.
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetCurrentValue(IsEditingProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="IsEditing"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsEditingProperty =
            DependencyProperty.Register("IsEditing", typeof(bool), typeof(EditingContentControl),
            new UIPropertyMetadata(false, (s, e) =>
                                                                                    {
                                                                                        ((EditingContentControl)s).HandleIsEditingChanged((bool)e.NewValue);
                                                                                    },
                            (s, v) => ((EditingContentControl)s).RaiseIsEditingChanging() ? !(bool)v : v));

        #endregion IsEditing

        /// <summary>
        /// When false, HandleContentStringChanged ignores every ContentString change, so no edit is
        /// marked pending through that path.
        /// </summary>
        public static readonly DependencyProperty IsInCellEditingEnabledProperty =
     DependencyProperty.Register("IsInCellEditingEnabled", typeof(bool), typeof(EditingContentControl), new PropertyMetadata(true));

        /// <summary>
        /// Gets or sets whether cell editing is enabled.
        /// </summary>
        public bool IsInCellEditingEnabled
        {
            get { return (bool)GetValue(IsInCellEditingEnabledProperty); }
            set { SetCurrentValue(IsInCellEditingEnabledProperty, value); }
        }

        #region Template

        /// <summary>
        /// When EditorSettings is set, its change callback has already built the ContentString
        /// binding with the settings' converter and validation. Without settings, a plain binding
        /// with no converter is built here.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (this.EditorSettings != null)
                return;

            SetupContentStringBinding();
        }

        #endregion Template

        #region ContentProperty

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            // Uses the first non-null content to fill in a missing PropertyType, so later
            // conversion and validation target that type.
            var settings = EditorSettings;

            if (settings != null && settings.PropertyType == null && newContent != null)
                settings.PropertyType = newContent.GetType();

            // Changes before Loaded, such as the first binding transfer, are not treated as edits.
            // If EnsureContentType assigned a converted value, that assignment re-enters this
            // method, and only the nested call goes on to record the change.
            if (!IsLoaded || !EnsureContentType(newContent))
                return;

            // Parsed as (non-null and Equals) or (both null), so an equal value is not a change.
            if (newContent != null && newContent.Equals(oldContent) ||
                newContent == null && oldContent == null)
                return;

            // Content changed directly, so a pending string edit is dropped; otherwise a later
            // commit would push the stale string over the new value.
            if (_ContentStringDirty)
            {
                _ContentStringDirty = false;
            }

            // Marks the ContentString update that follows as an echo of Content, so
            // HandleContentStringChanged does not mark it as a pending edit.
            _ContentChangedFlag = true;
            // Records oldContent as the baseline only when no args are pending. An existing args
            // object keeps its earlier baseline.
            EnsureChangeCommittedEventArgs(oldContent);

            if (!CommitOnContentChanged)
                return;

            // If a string push is in progress, _Updating makes this call return at once, and the
            // outer commit reports the change instead.
            CommitPendingChanges(true);
        }

        /// <summary>
        /// Returns true when processing should go on. It returns false only after it has replaced
        /// Content with a converted value. For example, with PropertyType int, the string "42" is
        /// IConvertible and becomes 42, Content is set to 42 and the method returns false. For
        /// "abc" the conversion throws, the error is swallowed and the raw content stays.
        /// </summary>
        private bool EnsureContentType(object proposedContent)
        {
            if (proposedContent == null)
                return true;

            var convertType = EditorSettings != null ? EditorSettings.PropertyType : null;
            if (convertType == null)
                return true;

            var runtimeType = proposedContent.GetType();
            if (convertType.IsAssignableFrom(runtimeType))
                return true;

            var convertible = proposedContent as IConvertible;
            if (convertible != null)
            {
                try
                {
                    Content = Convert.ChangeType(convertible, convertType);
                    return false;
                }
                catch
                {

                }
            }
            return true;
        }

        #endregion ContentProperty

        #region Input

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Only Enter and Escape are handled, and only while editing. In other cases the key is
            // left unhandled and keeps routing.
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                if (!IsEditing)
                    return;

                Focus();
                // If no args are pending, the baseline becomes the current Content. Pushing a
                // dirty string then changes Content, and the commit reports that change.
                EnsureChangeCommittedEventArgs(Content).CommittTriggeredByEnterKey = true;
                CommitPendingChanges(false);
                // CommitPendingChanges keeps the args object because IsEditing is still true at
                // that point, so the Enter flag must be reset before the object is reused.
                if (_ChangeCommittedEventArgs != null)
                    _ChangeCommittedEventArgs.CommittTriggeredByEnterKey = false;
                IsEditing = false;
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                if (!IsEditing)
                    return;

                // Discards edits by reloading values from the binding sources before editing ends.
                ClearPendingChanges();
                this.Focus();
                IsEditing = false;
                e.Handled = true;
            }
        }


        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            // Skips the commit when focus went to the dialog, when focus only moved between parts
            // inside this control, or when no edit is active.
            if (IsDialogWindowOpen || IsKeyboardFocusWithin || !IsEditing)
                return;

            CommitPendingChanges(false);
            IsEditing = false;
        }

        #endregion Input

        #region Editing Commit

        /// <summary>
        /// Public entry point. It behaves the same as a commit caused by focus loss.
        /// </summary>
        public void CommitPendingChanges()
        {
            CommitPendingChanges(false);
        }

        public void ClearPendingChanges()
        {
            // Content is reloaded first, so that reloading ContentString then reads the restored
            // Content. Bindings that are missing are skipped through the null-conditional call.
            GetBindingExpression(ContentProperty)?.UpdateTarget();
            GetBindingExpression(ContentStringProperty)?.UpdateTarget();
        }

        #endregion Editing Commit

        #region Events

        /// <summary>
        /// Virtual, so subclasses can observe or suppress the routed events before they are raised.
        /// </summary>
        protected virtual void OnChangesCommitted(ChangeCommittedEventArgs args)
        {
            RaiseEvent(args);
        }

        protected virtual void OnIsEditingChanging(RoutedEventArgs args)
        {
            RaiseEvent(args);
        }

        protected virtual void OnIsEditingChanged()
        {
            RaiseEvent(new RoutedEventArgs(IsEditingChangedEvent, this));
        }

        /// <summary>
        /// Returns Handled, which the IsEditing coerce callback treats as a veto.
        /// </summary>
        private bool RaiseIsEditingChanging()
        {
            var args = new RoutedEventArgs(IsEditingChangingEvent, this);
            OnIsEditingChanging(args);

            return args.Handled;
        }
        #endregion Events

        #region Private Implementation

        /// <summary>
        /// True when ContentString holds a change that has not yet been pushed into Content.
        /// </summary>
        private bool _ContentStringDirty;
        /// <summary>
        /// Set in OnContentChanged and cleared by the next ContentString change, marking that
        /// change as an echo.
        /// </summary>
        private bool _ContentChangedFlag;
        /// <summary>
        /// Set while this control pushes values into binding sources, so callbacks fired by those
        /// pushes do not start another commit or mark edits.
        /// </summary>
        private bool _Updating;
        /// <summary>
        /// Pending commit data. It is created lazily with a baseline OldValue and is null when
        /// nothing is pending.
        /// </summary>
        private ChangeCommittedEventArgs _ChangeCommittedEventArgs;
        /// <summary>
        /// Only the first call's oldValue is kept. Later calls return the existing object unchanged
        /// until a commit outside edit mode sets the field back to null.
        /// </summary>
        private ChangeCommittedEventArgs EnsureChangeCommittedEventArgs(object oldValue = null)
        {
            if (_ChangeCommittedEventArgs == null)
            {
                _ChangeCommittedEventArgs = new ChangeCommittedEventArgs(this) { OldValue = oldValue };
            }
            return _ChangeCommittedEventArgs;
        }

        private void CommitPendingChanges(bool contentChanging)
        {
            // Stops re-entry, for example when pushing the string changes Content and
            // OnContentChanged asks for a commit.
            if (_Updating)
                return;

            if (_ContentStringDirty)
            {
                UpdateContentStringSource();
            }

            // With no baseline there is nothing to compare with, so nothing is reported.
            if (_ChangeCommittedEventArgs == null)
                return;

            var content = Content;
            // An unchanged value ends the commit but leaves the args pending. For example, with a
            // baseline of 5 and Content of 5, nothing is raised.
            if (content == null ? _ChangeCommittedEventArgs.OldValue == null : content.Equals(_ChangeCommittedEventArgs.OldValue))
                return;

            _ChangeCommittedEventArgs.NewValue = content;
            var be = GetBindingExpression(ContentProperty);
            // Pushes and raises only when Content has an active binding. Otherwise NewValue is set
            // but no event is raised and the args stay pending.
            if (be != null && be.Status == BindingStatus.Active)
            {
                _Updating = true;
                be.UpdateSource();
                _Updating = false;
                OnChangesCommitted(_ChangeCommittedEventArgs);
                // While editing, the baseline moves forward. For example, 5 changed to 6 and
                // committed makes OldValue 6, so a later change to 7 reports 6 to 7. Outside
                // editing the args are dropped, so the next session starts fresh.
                if (IsEditing)
                    _ChangeCommittedEventArgs.OldValue = _ChangeCommittedEventArgs.NewValue;
                else
                    _ChangeCommittedEventArgs = null;
            }
            _Updating = false;
        }

        private void HandleSettingsChanged(EditorSettings oldSettings, EditorSettings newSettings)
        {
            if (newSettings == null)
                return;

            // Settings without a type take it from the current content, just as OnContentChanged
            // does for later content.
            if (newSettings.PropertyType == null && Content != null)
                newSettings.PropertyType = Content.GetType();

            EnsureInheritedEditorSettingsProperties(newSettings);
        }

        /// <summary>
        /// Each property's local value is cleared first. It is then bound to the matching property
        /// on the settings only if DependencyExtensions reports it unset. ContentStringFormat is
        /// bound only when the settings have a StringFormat at this moment.
        /// </summary>
        private void EnsureInheritedEditorSettingsProperties(EditorSettings newSettings)
        {
            ClearValue(ContentStringFormatProperty);
            if (ContentStringFormat == null && newSettings.StringFormat != null)
                SetBinding(ContentStringFormatProperty, new Binding("StringFormat") { Source = newSettings });
            ClearValue(IsInCellEditingEnabledProperty);
            if (DependencyExtensions.IsUnsetValue(IsInCellEditingEnabledProperty, this, true))
                SetBinding(IsInCellEditingEnabledProperty, new Binding("IsInCellEditingEnabled") { Source = newSettings });

            ClearValue(IsButtonHighlightedOnMouseOverProperty);
            if (DependencyExtensions.IsUnsetValue(IsButtonHighlightedOnMouseOverProperty, this, true))
                SetBinding(IsButtonHighlightedOnMouseOverProperty, new Binding("IsButtonHighlightedOnMouseOver") { Source = newSettings });
            ClearValue(AlwaysShowTextBoxProperty);
            if (DependencyExtensions.IsUnsetValue(AlwaysShowTextBoxProperty, this, true))
                SetBinding(AlwaysShowTextBoxProperty, new Binding("AlwaysShowTextBox") { Source = newSettings });

            // Rebuilt last, so the converter and validation rule follow the new settings.
            SetupContentStringBinding();
        }

        private void SetupContentStringBinding()
        {
            var settings = EditorSettings;
            // Two-way binding from ContentString to this control's own Content. Content changes
            // flow to ContentString at once, but the reverse direction runs only when
            // UpdateContentStringSource calls UpdateSource. The settings are passed as the
            // converter parameter, and validation errors are reported on this control, where
            // HandleContentStringChanged reads them.
            var bindition = new Binding("Content")
            {
                Source = this,
                UpdateSourceTrigger = UpdateSourceTrigger.Explicit,
                Converter = settings == null ? null : settings.ToStringValueConverter,
                ConverterParameter = settings,
                ValidatesOnExceptions = true,
                ValidatesOnDataErrors = true,
                NotifyOnValidationError = true,
                Mode = BindingMode.TwoWay,
            };
            // A mask and type validation rule is added only when settings exist. A new rule is
            // built on each call, bound to the settings current at that time.
            if (settings != null)
                bindition.ValidationRules.Add(new ContentStringValidationRule(this.EditorSettings));
            ClearValue(ContentStringProperty);
            SetBinding(ContentStringProperty, bindition);
        }

        private void HandleContentStringChanged(string oldContentString, string newContentString)
        {
            // Ignores echoes caused by its own pushes, changes before Loaded, changes while the
            // dialog is open, changes while in-cell editing is off, and changes where the string
            // is the same.
            if (_Updating || !IsLoaded || IsDialogWindowOpen || !IsInCellEditingEnabled || oldContentString == newContentString)
                return;

            if (Validation.GetHasError(this))
            {
                // Update the content due to validation error which is cause is UpdateSourceTrigger = Explicit but need to update source to 
                // continue.
                UpdateContentStringSource();
            }
            else if (!_ContentChangedFlag)
            {
                // Defer until focus lost or commit triggered by Enter
                _ContentStringDirty = true;
            }
            // Cleared after each handled change, so only the first change after a Content change
            // is treated as its echo.
            _ContentChangedFlag = false;
        }

        /// <summary>
        /// Pushes ContentString back through the converter into Content. Validation rules run
        /// first, and a failure leaves Content as it is. The dirty flag is cleared even when the
        /// binding is not active.
        /// </summary>
        private void UpdateContentStringSource()
        {
            _Updating = true;
            _ContentStringDirty = false;
            var be = GetBindingExpression(ContentStringProperty);
            if (be != null && be.Status == BindingStatus.Active)
                be.UpdateSource();
            _Updating = false;
        }

        private void OpenDialogWindow()
        {
            var windowType = DialogWindowType;
            if (windowType == null)
                return;

            // The window type is built through its parameterless constructor by reflection.
            // Without that constructor, the method returns and no window is shown.
            var ctor = windowType.GetConstructor(Type.EmptyTypes);
            if (ctor == null)
                return;

            var window = ctor.Invoke(null) as Window;
            // A style found by the resource name is used first. A DialogWindowStyle on the
            // settings replaces it further down.
            var style = TryFindResource("DialogWindowStyle") as Style;
            if (style != null)
                window.Style = style;

            // Passes the same settings to the window, where the attached property's callback
            // stores them without further action.
            EditingContentControl.SetEditorSettings(window, this.EditorSettings);
            var settings = EditorSettings as DialogWindowEditorSettings;
            var content = Content;
            if (settings != null)
            {
                // Builds a new value for an empty property when the settings allow it. _Updating
                // makes any commit from OnContentChanged return early. The args recorded there
                // keep null as the baseline, so a later commit reports null to the new object.
                if (content == null && settings.CreateNewIfNull && settings.PropertyType != null)
                {
                    var contentCtor = settings.PropertyType.GetConstructor(Type.EmptyTypes);
                    if (contentCtor != null)
                    {
                        _Updating = true;
                        Content = content = contentCtor.Invoke(null);
                        _Updating = false;
                    }
                }
                if (!String.IsNullOrWhiteSpace(settings.DialogWindowTitle))
                    window.Title = settings.DialogWindowTitle;
                if (settings.DialogWindowContentTemplate != null)
                    window.ContentTemplate = settings.DialogWindowContentTemplate;
                if (settings.DialogWindowStyle != null)
                    window.Style = settings.DialogWindowStyle;
            }

            // The window's DataContext becomes the edited object, so the dialog's bindings resolve
            // against it.
            if (content != null)
                window.DataContext = content;

            // Binds the window's Content to this control's Content unless DependencyExtensions
            // reports the window's Content as already set. The Explicit trigger means values move
            // back from the window only when that binding is updated explicitly.
            if (DependencyExtensions.IsUnsetValue(ContentProperty, window, true))
                window.SetBinding(ContentProperty, new Binding("Content") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.Explicit });
            window.Owner = Window.GetWindow(this);
            if (window != null)
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowActivated = true;
            // ShowDialog blocks until the window closes. A true result commits, and any other
            // result reloads the values from the sources.
            if (window.ShowDialog() == true)
                CommitPendingChanges();
            else
                ClearPendingChanges();
            IsDialogWindowOpen = false;
        }

        #endregion Private Implementation

        /// <summary>
        /// Checks the mask first and runs the conversion check only when the mask passes. Values
        /// that are not strings, or a rule built without settings, always pass.
        /// </summary>
        class ContentStringValidationRule : ValidationRule
        {
            public ContentStringValidationRule(EditorSettings settings)
            {
                _Settings = settings;
            }

            public override ValidationResult Validate(object value, CultureInfo cultureInfo)
            {
                if (_Settings == null || !(value is string inputText))
                    return ValidationResult.ValidResult;

                var result = ValidateMask(inputText, cultureInfo);
                if (result.IsValid)
                    result = ValidateConversion(inputText, cultureInfo);
                return result;
            }

            /// <summary>
            /// Runs the settings' ConvertBack converter, and any exception becomes the error text.
            /// A null result fails only for value types that are not Nullable, so null is accepted
            /// for int? but rejected for int. A non-null result must be assignable to PropertyType.
            /// </summary>
            private ValidationResult ValidateConversion(string value, CultureInfo cultureInfo)
            {
                if (_Settings.PropertyType == null)
                    return ValidationResult.ValidResult;

                object converted;
                try
                {
                    converted = _Settings.ToStringValueConverter.ConvertBack(value, _Settings.PropertyType, _Settings, cultureInfo);
                }
                catch (Exception ex)
                {
                    return new ValidationResult(false, ex.Message);
                }

                if (converted == null
                    ? _Settings.PropertyType.IsValueType && Nullable.GetUnderlyingType(_Settings.PropertyType) == null
                    : !_Settings.PropertyType.IsAssignableFrom(converted.GetType()))
                    return new ValidationResult(false, value + " is not a valid value;");

                return ValidationResult.ValidResult;
            }

            /// <summary>
            /// MaskedTextProvider places the text into the mask, and MaskCompleted is true once
            /// every required position is filled. For example, the mask "000" with input "12"
            /// leaves one required digit empty, so the value is reported as incomplete.
            /// </summary>
            private ValidationResult ValidateMask(string value, CultureInfo cultureInfo)
            {
                if (String.IsNullOrEmpty(_Settings.Mask))
                    return ValidationResult.ValidResult;

                var x = new MaskedTextProvider(_Settings.Mask);
                x.Set(value);

                return x.MaskCompleted ? ValidationResult.ValidResult : new ValidationResult(false, "Value is not complete");
            }

            /// <summary>
            /// Captured when the rule is built. New settings lead to a new rule because
            /// SetupContentStringBinding runs again.
            /// </summary>
            private EditorSettings _Settings;
        }

    }
}
