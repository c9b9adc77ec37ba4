/*
 * A WPF control for picking a text rotation angle, with a toggle for vertical text. The angle
 * editor's value is copied into the nullable integer Value property, and clicking the orientation
 * text toggles IsVIndent, which forces the angle to 0 and inverts the text colours. Each of the
 * three dependency properties (IsVIndent, Value, IsHideHand) has a change callback that raises a
 * matching bubbling routed event, so a parent dialog can listen through the CLR event wrappers.
 * Setting a nonzero Value clears both IsVIndent and IsHideHand.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// TextRotationControl.xaml 的交互逻辑
    /// </summary>
    internal partial class TextRotationControl : UserControl
    {
        public TextRotationControl()
        {
            InitializeComponent();
            // Subscribing before the labels load means any later edit in the angle editor is
            // mirrored into Value.
            angle.ValueChanged += Angle_ValueChanged;
            this.grpOrientation.Text = resourceManager.GetString("Alignment.TextRotationControl.Orientation");
            this.orientationText.Text = resourceManager.GetString("Alignment.TextRotationControl.OrientationText");

            // The localized orientation string sets the width: exactly "Text" gets 9, and any
            // other string gets 12.
            if (this.orientationText.Text == "Text")
            {
                this.orientationText.Width = 9;
            }
            else
            {
                this.orientationText.Width = 12;
            }
            this.lblDegrees.Content = resourceManager.GetString("Alignment.TextRotationControl.lblDegree");

            this.IsEnabledChanged += TextRotationControl_IsEnabledChanged;
        }

        private void TextRotationControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The rotary element is redrawn on every enable or disable, so its drawing can follow
            // IsEnabled.
            this.rotary.InvalidateVisual();
            if (this.IsEnabled)
            {
                // The chained assignment gives both elements the same brush instance.
                this.grpOrientation.Foreground = this.orientationText.Foreground = new SolidColorBrush(Colors.Black);
            }
            else
            {
                this.grpOrientation.Foreground = this.orientationText.Foreground = new SolidColorBrush(Colors.Gray);
            }
        }
        /// <summary>
        /// Each access returns the shared alignment-view resource manager, which supplies all three
        /// label strings.
        /// </summary>
        private System.Resources.ResourceManager resourceManager
        {
            get { return UI.ResourceManagers.AlignmentView; }
        }

        internal string Title
        {
            get
            {
                return this.grpOrientation.Text;
            }

            set
            {
                this.grpOrientation.Text = value;
            }
        }

        internal string DegreeText
        {
            get
            {
                // Reads back whatever the label holds, whether set by the constructor or through
                // this setter.
                return (string)this.lblDegrees.Content;
            }

            set
            {
                this.lblDegrees.Content = value;
            }
        }

        private void Angle_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            // The cast truncates toward zero, so an editor value of 45.7 becomes 45, and null
            // stays null.
            this.Value = (int?)this.angle.Value;
            TextRotationControl self = this;
            if (ValueChangedEvent != null)
            {
                // When the cast changes Value, OnValueChanged has already raised ValueChanged, so
                // listeners get it a second time here. This line also raises it when Value stays
                // the same.
                self.RaiseEvent(new RoutedEventArgs(ValueChangedEvent, self));
            }
        }

        public static readonly DependencyProperty IsVIndentProperty = DependencyProperty.Register("IsVIndent",
            typeof(bool),
            typeof(TextRotationControl),
            new UIPropertyMetadata(false, OnIsVIndentChanged));

        public static readonly RoutedEvent IsVIndentChangedEvent = EventManager.RegisterRoutedEvent("IsVIndentChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(TextRotationControl));

        private bool _isVIndent;
        /// <summary>
        /// XAML bindings and styles call SetValue directly and skip this setter, so only code that
        /// assigns the property gets the colour swap and the reset of the angle.
        /// </summary>
        public bool IsVIndent
        {
            get
            {
                return (bool)GetValue(IsVIndentProperty);
            }

            set
            {
                this.SetValue(IsVIndentProperty, value);
                // The field mirrors the last value set through this setter, and the mouse handler
                // toggles from this field.
                this._isVIndent = value;
                if (this._isVIndent)
                {
                    // Zeroing the editor goes back through Angle_ValueChanged into Value. Because
                    // the value is 0, the check in the Value setter leaves IsVIndent on.
                    this.angle.Value = 0;
                    this.orientationText.Foreground = new SolidColorBrush(Colors.White);
                    this.orientationText.Background = new SolidColorBrush(Colors.Black);
                    this.orientationTextBound.Background = new SolidColorBrush(Colors.Black);
                }
                else
                {
                    this.orientationText.Foreground = new SolidColorBrush(Colors.Black);
                    this.orientationText.Background = new SolidColorBrush(Colors.White);
                    this.orientationTextBound.Background = new SolidColorBrush(Colors.White);
                }
            }

        }

        private static void OnIsVIndentChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // The callback only forwards the change as a routed event, with the control itself as
            // the source.
            TextRotationControl control = dependencyObject as TextRotationControl;

            if (IsVIndentChangedEvent != null)
            {
                control.RaiseEvent(new RoutedEventArgs(IsVIndentChangedEvent, dependencyObject));
            }
        }

        public event RoutedEventHandler IsVIndentChanged
        {
            add { AddHandler(IsVIndentChangedEvent, value); }
            remove { RemoveHandler(IsVIndentChangedEvent, value); }
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
            typeof(int?),
            typeof(TextRotationControl),
            new UIPropertyMetadata(null, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged",
           RoutingStrategy.Bubble,
           typeof(RoutedEventHandler),
           typeof(TextRotationControl));

        internal int? Value
        {
            get
            {
                return (int?)GetValue(ValueProperty);
            }

            set
            {
                SetValue(ValueProperty, value);

                // Only a nonzero angle leaves vertical mode. For example, 45 clears IsVIndent and
                // IsHideHand, while 0 or null keeps both as they are.
                if (value.HasValue && value.Value != 0)
                {
                    this.IsVIndent = false;
                    this.IsHideHand = false;
                }

                // Pushes the value back into the editor so it agrees when Value is set from code.
                this.angle.Value = value;
            }
        }
        private static void OnValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            TextRotationControl control = dependencyObject as TextRotationControl;

            if (ValueChangedEvent != null)
            {
                control.RaiseEvent(new RoutedEventArgs(ValueChangedEvent, dependencyObject));
            }
        }

        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }
        public static readonly DependencyProperty IsHideHandProperty = DependencyProperty.Register("IsHideHand",
            typeof(bool),
            typeof(TextRotationControl),
            new UIPropertyMetadata(false, OnIsHideHandChanged));

        public static readonly RoutedEvent IsHideHandChangedEvent = EventManager.RegisterRoutedEvent("IsHideHandChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(TextRotationControl));

        private bool _isHideHand;
        internal bool IsHideHand
        {
            get
            {
                return (bool)GetValue(IsHideHandProperty);
            }

            set
            {
                // The field copy is kept alongside the dependency property, and only this setter
                // updates it.
                this.SetValue(IsHideHandProperty, value);
                this._isHideHand = value;
            }
        }
        private static void OnIsHideHandChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            TextRotationControl control = dependencyObject as TextRotationControl;

            if (IsHideHandChangedEvent != null)
            {
                // Listeners of IsHideHandChanged are notified whenever the dependency property
                // changes, including when it is cleared from the Value setter.
                control.RaiseEvent(new RoutedEventArgs(IsHideHandChangedEvent, dependencyObject));
            }
        }

        public event RoutedEventHandler IsHideHandChanged
        {
            add { AddHandler(IsHideHandChangedEvent, value); }
            remove { RemoveHandler(IsHideHandChangedEvent, value); }
        }

        private void orientationText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The toggle runs before Value is set to 0. Zero never clears vertical mode, so
            // turning it on sticks, and turning it off still leaves the angle at 0.
            this.IsVIndent = !this._isVIndent;
            this.Value = 0;
        }
    }
}
