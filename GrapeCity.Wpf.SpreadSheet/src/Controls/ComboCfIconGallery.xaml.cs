/*
 * Provides a WPF drop-down in which the user picks a conditional-formatting icon from a picker
 * gallery hosted inside a combo box. The choice is held in a dependency property. Setting
 * SelectedItem copies the value into the combo box, stores it and raises PropertyChanged, while
 * the property-changed callback raises the bubbling SelectedItemChanged routed event. AttachOwner
 * should run before the gallery loads, because GalleryFillColor_Loaded hands that owner to the
 * picker's Initialize and the icon converter reads its SharedObjects. When the picker reports a
 * new choice, it is copied back through SelectedItem and the drop-down closes.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using GrapeCity.Wpf.SpreadSheet.UI;
using static GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Color = System.Windows.Media.Color;
using ConditionalFormatting = GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.ConditionalFormatting;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    internal partial class ComboCfIconGallery : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The default value is Colors.Black, and every change of value goes through
        /// OnSelectedItemChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedColor", typeof(object), typeof(ComboCfIconGallery),
                new UIPropertyMetadata(System.Windows.Media.Colors.Black, OnSelectedItemChanged));

        private static string KEY_SHAREOBJECT = "SharedObjects";
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ComboCfIconGallery));

        public static readonly DependencyProperty IsAutomaticColorButtonVisibleProperty =
            DependencyProperty.Register("IsAutomaticColorButtonVisible", typeof(bool), typeof(ComboCfIconGallery),
                new UIPropertyMetadata(true));

        public static readonly DependencyProperty AutomaticColorProperty =
            DependencyProperty.Register("AutomaticColor", typeof(Color?), typeof(ComboCfIconGallery),
                new UIPropertyMetadata(SystemColors.WindowTextColor));

        public static readonly DependencyProperty IsMoreColorsButtonVisibleProperty =
            DependencyProperty.Register("IsMoreColorsButtonVisible", typeof(bool), typeof(ComboCfIconGallery),
                new UIPropertyMetadata(true));

        public static readonly DependencyProperty IsNoColorButtonVisibleProperty =
            DependencyProperty.Register("IsNoColorButtonVisible", typeof(bool), typeof(ComboCfIconGallery),
                new UIPropertyMetadata(true));

        public static readonly RoutedEvent SelectedItemChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedItemChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ComboCfIconGallery));

        /// <summary>
        /// Set by AttachOwner on its first call only; GetSelectedColor dereferences it when the
        /// selection is a spreadsheet-library Color.
        /// </summary>
        private BelnoRex _spread = null;
        /// <summary>
        /// Becomes true after the first Loaded event, so the picker's Initialize runs once while
        /// later loads only resync the selection.
        /// </summary>
        private bool attach = false;

        public ComboCfIconGallery()
        {
            InitializeComponent();
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            // The combo box selection is set first, then the dependency property, which fires
            // SelectedItemChanged only when the value really differs, then PropertyChanged, which
            // fires on every assignment.
            set
            {
                ((System.Windows.Controls.Primitives.Selector)this.comboColor).SelectedItem = value;
                SetValue(SelectedItemProperty, value);
                NotifyChange();
            }
        }

        public void AttachOwner(BelnoRex spread)
        {
            // Only the first owner is kept; later calls, even with another owner, change nothing,
            // including the converter's SharedObject.
            if (_spread == null)
            {
                _spread = spread;
                ((CFIconConverter)this.Resources["RFF_CFIconConverter"]).SharedObject = _spread.SharedObjects;
            }
        }

        public void NotifyChange()
        {
            // The delegate is copied to a local so a handler removed between the null check and
            // the call cannot cause a null invocation.
            var notifiProperty = this.PropertyChanged;
            if (notifiProperty != null)
            {
                // A null property name tells bindings that every property may have changed, so
                // derived values such as IsNoCellIcon are read again.
                notifiProperty(this, new System.ComponentModel.PropertyChangedEventArgs(null));
            }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsAutomaticColorButtonVisible
        {
            get { return (bool)GetValue(IsAutomaticColorButtonVisibleProperty); }
            set { SetValue(IsAutomaticColorButtonVisibleProperty, value); }
        }

        public Color? AutomaticColor
        {
            get { return (Color?)GetValue(AutomaticColorProperty); }
            set { SetValue(AutomaticColorProperty, value); }
        }

        public bool IsMoreColorsButtonVisible
        {
            get { return (bool)GetValue(IsMoreColorsButtonVisibleProperty); }
            set { SetValue(IsMoreColorsButtonVisibleProperty, value); }
        }

        public bool IsNoColorButtonVisible
        {
            get { return (bool)GetValue(IsNoColorButtonVisibleProperty); }
            set { SetValue(IsNoColorButtonVisibleProperty, value); }
        }

        public bool IsIntegrated { get; internal set; }

        public Color GetSelectedColor()
        {
            // A WPF Color selection is returned unchanged, and a spreadsheet-library Color is
            // resolved through the owner's SharedObjects. Anything else, such as an icon item or
            // null, falls back to the system window-text color.
            Color color = SystemColors.WindowTextColor;
            if (SelectedItem is Color)
            {
                color = (Color)SelectedItem;
            }
            else
            {
                if (SelectedItem is GrapeCity.Spreadsheet.Color)
                {
                    GrapeCity.Spreadsheet.Color gcColor = (GrapeCity.Spreadsheet.Color)SelectedItem;
                    color = _spread.SharedObjects.GetColor(ref gcColor);
                }
            }

            return color;
        }

        public GrapeCity.Spreadsheet.Color GetGCSelectedColor()
        {
            // Only a WPF Color selection is used; any other selection yields the window-text
            // color.
            Color color = SystemColors.WindowTextColor;
            if (SelectedItem is Color)
            {
                color = (Color)SelectedItem;
            }

            // Alpha is dropped: a selected color with A=128, R=255, G=0, B=0 comes back as
            // FromArgb(255, 0, 0).
            return GrapeCity.Spreadsheet.Color.FromArgb(color.R, color.G, color.B);
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ComboCfIconGallery;

            if (SelectedItemChangedEvent != null)
            {
                // The event is raised with this control as its source and bubbles, so ancestors
                // can handle it through SelectedItemChanged.
                control.RaiseEvent(new RoutedEventArgs(SelectedItemChangedEvent, control));
            }
        }

        /// <summary>
        /// The localized text is looked up on each read; it is the same resource key the picker
        /// uses as its no-icon button label.
        /// </summary>
        public static string NO_CELL_ICON => ConditionalFormatting.GetString("ComboCfIconGallery.NoCellIcon");

        public event RoutedEventHandler SelectedItemChanged
        {
            add { AddHandler(SelectedItemChangedEvent, value); }
            remove { RemoveHandler(SelectedItemChangedEvent, value); }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private void galleryFillColor_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The mouse-up is marked handled, so it stops at the gallery and does not route on to
            // ancestors.
            e.Handled = true;
        }

        /// <summary>
        /// This is false when nothing is selected or the selection is not a CfIcon.
        /// </summary>
        public bool IsNoCellIcon => SelectedItem is CfIcon ? ((CfIcon)SelectedItem).IsNoIcon(): false;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [System.Reflection.Obfuscation(Exclude = true)]
        internal void GalleryFillColor_Loaded(object sender, RoutedEventArgs e)
        {
            ColorPickerControl galleryFillColor = sender as ColorPickerControl;

            if (!attach)
            {
                // The picker's items are the built-in icon set keys, shown eight per row as
                // 24-pixel buttons with 4-pixel spacing. The no-color button is relabelled as the
                // no-icon entry, and CFIconToolTipConverter is passed as customItemSource.
                galleryFillColor.Initialize(_spread,
                    BuiltInIconSetManager.Instance.BuiltIconSets.Keys.Cast<object>().ToArray(), standardColorsVisibility: false,
                    colorsPerRow: 8, buttonWidth: 24, buttonHeight: 24, columnSpacing: 4, rowSpacing: 4,
                    noColorButtonText: ConditionalFormatting.GetString("ComboCfIconGallery.NoCellIcon"),
                    noColorButtonHeight: 24, hasWebColors: false, hasHSLButton: false,
                    isStandardPalette: false, customItemSource: new CFIconToolTipConverter());
                attach = true;
            }           

            // Runs on every load, so the picker shows the current selection even when it was
            // changed from code while the picker was not loaded.
            galleryFillColor.SelectedColorSource = SelectedItem;
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private void galleryFillColor_SelectedColorChanged(object sender, EventArgs e)
        {
            ColorPickerControl galleryFillColor = sender as ColorPickerControl;

            // Routing through the SelectedItem setter keeps the combo box, the dependency property
            // and PropertyChanged listeners in step before the drop-down closes.
            SelectedItem = galleryFillColor.SelectedColorSource;
            if (comboColor.IsDropDownOpen)
            {
                comboColor.IsDropDownOpen = false;
            }
        }

        private void UserControl_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When focus lands on the user control itself, it is moved to the inner combo box and
            // the original focus change is marked handled.
            if (e.NewFocus == this)
            {
                this.comboColor.Focus();
                e.Handled = true;
            }
        }
    }
}
