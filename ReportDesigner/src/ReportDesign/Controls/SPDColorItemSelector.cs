/*
 * Extends a DevComponents color picker with a no-color button, an automatic button, localized
 * labels, and a way to pick the swatch that is already selected. OnApplyTemplate fetches the
 * template parts and wires their clicks to set SelectedColor to null. OnSelectedColorChanged then
 * mirrors that null onto the no-color toggle before passing the notification to the base class. A
 * preview mouse handler and the isValueChangedBylabel flag work together so that clicking the
 * current swatch still ends in a full color-change notification.
 */
using DevComponents.WpfEditors;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ReportDesign.Properties;

namespace ReportDesign.Controls
{
    [DesignTimeVisible(false)]
    internal class SPDColorItemSelector : ColorItemSelector
    {
        /// <summary>
        /// Registers the four dependency properties once per type: both extra buttons start
        /// collapsed, and both content properties default to localized resource strings. Overriding
        /// DefaultStyleKey makes WPF look up the theme style keyed by this subclass instead of the
        /// base picker's. The Style default is reset to null.
        /// </summary>
        static SPDColorItemSelector()
        {
            NoColorButtonVisibilityProperty =
                DependencyProperty.Register("NoColorButtonVisibility",
                typeof(Visibility), typeof(SPDColorItemSelector), new UIPropertyMetadata(Visibility.Collapsed));

            AutomaticButtonVisibilityProperty =
                DependencyProperty.Register("AutomaticButtonVisibility",
                typeof(Visibility), typeof(SPDColorItemSelector), new UIPropertyMetadata(Visibility.Collapsed));

            NoColorButtonContentProperty = DependencyProperty.Register("NoColorButtonContent", typeof(object), typeof(SPDColorItemSelector), new UIPropertyMetadata(Properties.Resources.Ribbon_Home_Font_ColorSelector_NoFill));
            MoreColorsButtonContentProperty = DependencyProperty.Register("MoreColorsButtonContent", typeof(object), typeof(SPDColorItemSelector), new UIPropertyMetadata(Properties.Resources.Ribbon_Home_Font_ColorSelector_MoreColors));

            Type type = typeof(SPDColorItemSelector);
            DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
            StyleProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(null));
        }

        public SPDColorItemSelector()
        {
            // Uses the tunneling preview event, so this runs on the picker before the clicked
            // swatch handles the press.
            this.PreviewMouseLeftButtonDown += SPDColorItemSelector_MouseLeftButtonDown;
        }

        #region Properties

        public Visibility NoColorButtonVisibility
        {
            get
            {
                return (Visibility)this.GetValue(NoColorButtonVisibilityProperty);
            }
            set
            {
                this.SetValue(NoColorButtonVisibilityProperty, value);
            }
        }

        public Visibility AutomaticButtonVisibility
        {
            get
            {
                return (Visibility)this.GetValue(AutomaticButtonVisibilityProperty);
            }
            set
            {
                this.SetValue(AutomaticButtonVisibilityProperty, value);
            }
        }

        public object NoColorButtonContent
        {
            get
            {
                return GetValue(NoColorButtonContentProperty);
            }
            set
            {
                SetValue(NoColorButtonContentProperty, value);
            }
        }

        public object MoreColorsButtonContent
        {
            get
            {
                return GetValue(MoreColorsButtonContentProperty);
            }
            set
            {
                SetValue(MoreColorsButtonContentProperty, value);
            }
        }
        #endregion

        #region Functions

        /// <summary>
        /// Acts only when the press lands inside the ColorItem that is already selected; a click on
        /// any other item is left to the base picker. It first sets SelectedColor to a default
        /// Color while isValueChangedBylabel is raised, so OnSelectedColorChanged returns early. It
        /// then lowers the flag and restores the item's color. The last assignment therefore
        /// changes the value from something else, and OnSelectedColorChanged runs in full even
        /// though the choice is the same.
        /// </summary>
        private void SPDColorItemSelector_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var clickedObj = e.OriginalSource as DependencyObject;
            if (clickedObj == null)
            {
                return;
            }

            // Walks up from the element actually hit to the enclosing ColorItem, giving null when
            // the press was outside any swatch.
            ColorItem colorItem = ElementTreeHelper.GetParentOrSelf<ColorItem>(clickedObj);
            if (colorItem == null || this.SelectedColorItem != colorItem)
            {
                return;
            }
            isValueChangedBylabel = true;
            this.SelectedColor = new Color();
            isValueChangedBylabel = false;
            this.SelectedColor = colorItem.Color;
        }

        /// <summary>
        /// While the flag is set, both the toggle update and the base notification are skipped, so
        /// listeners never see the temporary default color.
        /// </summary>
        protected override void OnSelectedColorChanged()
        {
            if (isValueChangedBylabel)
                return;
            UpdateNoColorCheckStatus();
            base.OnSelectedColorChanged();
        }

        /// <summary>
        /// Each part is optional; a template without one of these parts leaves the field null, and
        /// that text is simply not set.
        /// </summary>
        private void InitializeResource()
        {
            if (this.automaticButton != null)
            {
                this.automaticButton.Content = Properties.Resources.Ribbon_Home_Font_ColorSelector_Automatic;
            }
            if (this.themeColorsLabel != null)
            {
                this.themeColorsLabel.Content = Properties.Resources.Ribbon_Home_Font_ColorSelector_ThemeColors;
            }
            if (this.standardColorsLabel != null)
            {
                this.standardColorsLabel.Content = Properties.Resources.Ribbon_Home_Font_ColorSelector_StandardColors;
            }
        }

        /// <summary>
        /// Unhooks Click from the previous template's buttons before fetching the parts again, so
        /// reapplying a template does not leave old buttons wired or attach handlers twice. A
        /// missing part, or a part of another type, comes back null from the as cast. Labels are
        /// localized after the fetch and before base.OnApplyTemplate runs.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (this.noColorButton != null)
            {
                this.noColorButton.Click -= new RoutedEventHandler(NoColorButtonClick);
            }

            if (this.automaticButton != null)
            {
                this.automaticButton.Click -= new RoutedEventHandler(AutomaticButtonClick);
            }

            this.noColorButton = GetTemplateChild("PART_NoColorButton") as ButtonBase;
            this.automaticButton = GetTemplateChild("PART_AutomaticButton") as ButtonBase;
            this.themeColorsLabel = GetTemplateChild("PART_ThemeColorsLabel") as Label;
            this.standardColorsLabel = GetTemplateChild("PART_StandardColorsLabel") as Label;
            this.noColorSelectBorder = GetTemplateChild("PART_NoColorSelect") as Border;
            this.automaticSelectBorder = GetTemplateChild("PART_AutomaticSelect") as Border;
            InitializeResource();
            if (this.noColorButton != null)
            {
                this.noColorButton.Click += new RoutedEventHandler(NoColorButtonClick);
            }

            if (this.automaticButton != null)
            {
                this.automaticButton.Click += new RoutedEventHandler(AutomaticButtonClick);
            }
            base.OnApplyTemplate();
        }

        private void NoColorButtonClick(object sender, RoutedEventArgs e)
        {
            UpdateNoColorSelectedColor();
        }

        private void AutomaticButtonClick(object sender, RoutedEventArgs e)
        {
            UpdateAutomaticSelectedColor();
        }

        /// <summary>
        /// Checks the no-color toggle exactly when SelectedColor has no value; a no-color part that
        /// is not a ToggleButton is left alone.
        /// </summary>
        private void UpdateNoColorCheckStatus()
        {
            if (noColorButton is ToggleButton)
            {
                (noColorButton as ToggleButton).IsChecked = !this.SelectedColor.HasValue;
            }
        }

        /// <summary>
        /// Assigning null when the value is already null would not change the property. The else
        /// branch therefore calls OnSelectedColorChanged directly, so the toggle and the base
        /// notification still update. The method is virtual so a subclass can choose a different
        /// value.
        /// </summary>
        protected virtual void UpdateNoColorSelectedColor()
        {
            if (SelectedColor != null)
            {
                SelectedColor = null;
            }
            else
            {
                OnSelectedColorChanged();
            }
        }

        /// <summary>
        /// Here the automatic path does the same as the no-color path and clears SelectedColor to
        /// null; a subclass may override it to tell them apart.
        /// </summary>
        protected virtual void UpdateAutomaticSelectedColor()
        {
            if (SelectedColor != null)
            {
                SelectedColor = null;
            }
            else
            {
                OnSelectedColorChanged();
            }
        }
        #endregion

        #region Fileds

        private ButtonBase noColorButton;
        private ButtonBase automaticButton;
        private Label standardColorsLabel;
        private Label themeColorsLabel;
        private Border noColorSelectBorder;
        private Border automaticSelectBorder;

        public static readonly DependencyProperty NoColorButtonVisibilityProperty;
        public static readonly DependencyProperty AutomaticButtonVisibilityProperty;
        public static readonly DependencyProperty NoColorButtonContentProperty;
        public static readonly DependencyProperty MoreColorsButtonContentProperty;
        /// <summary>
        /// True only during the temporary default-color assignment in the mouse handler.
        /// </summary>
        private bool isValueChangedBylabel;
        #endregion
    }
}
