/*
 * Stores the settings for one editor button (visibility, enabled state, content and display
 * position) as dependency properties, and applies them to whichever UI element is attached through
 * ButtonReference. Settings may be set before any element is attached: the ButtonReference setter
 * copies the current values onto a newly attached element, and the change callbacks apply later
 * changes directly. Clicks on an attached ButtonBase and changes of DisplayPosition are reported
 * to the owning InputBaseControl, if there is one. Detaching a ButtonBase clears its content and
 * unhooks the click handler, so the old element keeps no link back to these settings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;

namespace DevComponents.WpfEditors
{
    /// <summary>
    /// ExpandableObjectConverter lets a property grid show these settings as an expandable node of
    /// the owning control.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class InputButtonSettings : DependencyObject
    {
        #region Internal Implementation
        /// <summary>
        /// Owner that receives click and position-change notices; it stays null after the
        /// parameterless constructor, and those notices are then skipped.
        /// </summary>
        private InputBaseControl _Parent = null;
        /// <summary>
        /// Element the settings are pushed to; while it is null, changes are only stored and are
        /// applied later by the ButtonReference setter.
        /// </summary>
        private UIElement _ButtonReference = null;

        #region Visible
        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }
        /// <summary>
        /// The default is false, so an attached button starts collapsed until Visible is set to
        /// true.
        /// </summary>
        public static readonly DependencyProperty VisibleProperty =
            DependencyProperty.Register("Visible", typeof(bool), typeof(InputButtonSettings), new UIPropertyMetadata(false, OnVisibleChanged));

        /// <summary>
        /// The static callback only routes the change to the virtual instance method, so subclasses
        /// can override the reaction.
        /// </summary>
        private static void OnVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            InputButtonSettings button = o as InputButtonSettings;
            if (button == null)
                return;

            button.OnVisibleChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Collapsed rather than Hidden, so a hidden button also gives up its layout space.
        /// </summary>
        protected virtual void OnVisibleChanged(bool oldValue, bool newValue)
        {
            if (_ButtonReference == null)
                return;
            _ButtonReference.Visibility = newValue ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region DisplayPosition
        public int DisplayPosition
        {
            get { return (int)GetValue(DisplayPositionProperty); }
            set { SetValue(DisplayPositionProperty, value); }
        }
        /// <summary>
        /// The value is never applied to the button here; a change is only reported to the parent,
        /// which receives this settings object.
        /// </summary>
        public static readonly DependencyProperty DisplayPositionProperty =
            DependencyProperty.Register("DisplayPosition", typeof(int), typeof(InputButtonSettings), new UIPropertyMetadata(0, OnDisplayPositionChanged));

        private static void OnDisplayPositionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            InputButtonSettings button = o as InputButtonSettings;
            if (button == null)
                return;

            button.OnDisplayPositionChanged((int)e.OldValue, (int)e.NewValue);
        }

        protected virtual void OnDisplayPositionChanged(int oldValue, int newValue)
        {
            if (_Parent == null)
                return;
            _Parent.InputButtonPositionChanged(this);
        }
        #endregion

        #region IsEnabled
        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }
        /// <summary>
        /// The default is true, so an attached button starts enabled.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(InputButtonSettings), new UIPropertyMetadata(true, OnIsEnabledChanged));

        private static void OnIsEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            InputButtonSettings button = o as InputButtonSettings;
            if (button == null)
                return;

            button.OnIsEnabledChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        protected virtual void OnIsEnabledChanged(bool oldValue, bool newValue)
        {
            if (_ButtonReference == null)
                return;
            _ButtonReference.IsEnabled = newValue;
        }
        #endregion

        #region Content
        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }
        /// <summary>
        /// Content may be any object, but it reaches only elements that derive from ButtonBase;
        /// other UIElements ignore it.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(InputButtonSettings), new UIPropertyMetadata(null, OnContentChanged));

        private static void OnContentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            InputButtonSettings button = o as InputButtonSettings;
            if (button == null)
                return;

            button.OnContentChanged(e.OldValue, e.NewValue);
        }

        /// <summary>
        /// A non-ButtonBase element has no Content to set, so the change is dropped for it and is
        /// not applied later either.
        /// </summary>
        protected virtual void OnContentChanged(object oldValue, object newValue) 
        {
            if (_ButtonReference == null || !(_ButtonReference is ButtonBase))
                return;
            ((ButtonBase)_ButtonReference).Content = newValue; 
        }
        #endregion
        #endregion

        #region Constructor
        public InputButtonSettings(InputBaseControl parent)
        {
            _Parent = parent;
        }

        public InputButtonSettings()
        {
        }
        #endregion

        #region Internal properties
        internal UIElement ButtonReference
        {
            get
            {
                return _ButtonReference;
            }
            set
            {
                // Reassigning the same element returns early, which also keeps the click handler
                // from being attached twice.
                if (_ButtonReference == value)
                    return;
                // The outgoing button is detached first: its content is cleared and its Click no
                // longer reaches this object.
                if (_ButtonReference is ButtonBase)
                {
                    ((ButtonBase)_ButtonReference).Content = null;
                    ((ButtonBase)_ButtonReference).Click -= new RoutedEventHandler(InternalButtonClick);
                }
                _ButtonReference = value;
                if (_ButtonReference != null)
                {
                    // The stored values are copied onto the new element, because the change
                    // callbacks only fire on later changes.
                    _ButtonReference.IsEnabled = this.IsEnabled;
                    _ButtonReference.Visibility = this.Visible ? Visibility.Visible : Visibility.Collapsed;
                    if (_ButtonReference is ButtonBase)
                    {
                        ((ButtonBase)_ButtonReference).Content = this.Content;
                        ((ButtonBase)_ButtonReference).Click += new RoutedEventHandler(InternalButtonClick);
                    }
                }
            }
        }

        private void InternalButtonClick(object sender, RoutedEventArgs e)
        {
            // Clicks are marked handled even without a parent, so the Click event stops bubbling
            // here in either case.
            if (_Parent != null)
                _Parent.InputButtonClicked(this);
            e.Handled = true;
        }

        /// <summary>
        /// Setting the same parent again is a no-op; no notice is sent when the parent changes.
        /// </summary>
        internal InputBaseControl Parent
        {
            get {return _Parent;}
            set
            {
                if (_Parent == value)
                    return;
                _Parent = value;
            }
        }
        #endregion
    }
}
