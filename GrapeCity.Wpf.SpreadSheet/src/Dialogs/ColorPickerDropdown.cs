/*
 * Provides a dropdown color picker: a popup grid of ten columns holding six rows of theme colors
 * and one row of standard colors, plus an automatic-color button and a "more colors" dialog.
 * LoadData must run first. It stores the spreadsheet, hands its shared objects to the brush
 * converter and fills every grid button with its color through InitColor. Picking a color assigns
 * SelectedColor, whose setter clears the old highlight and marks the matching button through
 * UpdateSelected. The dependency-property callback then raises the bubbling SelectedColorChanged
 * event. ButtonToColorConverter turns spreadsheet colors into brushes, replacing empty or other
 * automatic colors with its own AutoColor first.
 */
using GrapeCity.Core;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Windows.SpreadSheet.Data;
using GrapeCity.Windows.SpreadSheet.UI;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Color = GrapeCity.Spreadsheet.Color;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal partial class ColorPickerDropdown : UserControl
    {
        /// <summary>
        /// Defaults to Color.Auto. Every value change, including one made through a binding, runs
        /// OnSelectedColorChanged; only assignments through the CLR setter also refresh the button
        /// highlight.
        /// </summary>
        internal static readonly DependencyProperty SelectedColor_Property =
            DependencyProperty.Register(nameof(SelectedColor), typeof(GrapeCity.Spreadsheet.Color), typeof(ColorPickerDropdown),
                    new UIPropertyMetadata(GrapeCity.Spreadsheet.Color.Auto, OnSelectedColorChanged));

        /// <summary>
        /// Bubbling routed event that is raised from OnSelectedColorChanged with this control as
        /// the source.
        /// </summary>
        internal static readonly RoutedEvent SelectedColorChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorPickerDropdown));

        /// <summary>
        /// Null until LoadData runs; SelectedPlatformColor and OnRenderSizeChanged check it, but
        /// btnMoreColor_Click dereferences it without a check.
        /// </summary>
        private BelnoRex _spread;

        /// <summary>
        /// Keyed by column index 0 to 9; each array holds six values, one per theme row from top to
        /// bottom, passed as the second argument of Color.FromThemeColor. Entry 0 is 0.0 for the
        /// top row, and columns 3 to 9 share the same values.
        /// </summary>
        internal static Dictionary<int, double[]> themeAdjustColors
            = new Dictionary<int, double[]>
            {
                { 0, new double[] { 0.0, -0.0499893185216834, -0.14996795556505021, -0.249946592608417, -0.3499862666707358, -0.499984740745262 } },
                { 1, new double[] { 0.0, 0.499984740745262, 0.3499862666707358, 0.249977111117893, 0.1499984740745262, 0.0499893185216834 } },
                { 2, new double[] { 0.0, -0.0999786370433668, -0.249977111117893, -0.499984740745262, -0.749992370372631, -0.8999908444471572 } },
                { 3, new double[] { 0.0, 0.7999816888943144, 0.5999938962981048, 0.3999755851924192, -0.249977111117893, -0.499984740745262 } },
                { 4, new double[] { 0.0, 0.7999816888943144, 0.5999938962981048, 0.3999755851924192, -0.249977111117893, -0.499984740745262 } },
                { 5, new double[] { 0.0, 0.7999816888943144, 0.5999938962981048, 0.3999755851924192, -0.249977111117893, -0.499984740745262 } },
                { 6, new double[] { 0.0, 0.7999816888943144, 0.5999938962981048, 0.3999755851924192, -0.249977111117893, -0.499984740745262 } },
                { 7, new double[] { 0.0, 0.7999816888943144, 0.5999938962981048, 0.3999755851924192, -0.249977111117893, -0.499984740745262 } },
                { 8, new double[] { 0.0, 0.7999816888943144, 0.5999938962981048, 0.3999755851924192, -0.249977111117893, -0.499984740745262 } },
                { 9, new double[] { 0.0, 0.7999816888943144, 0.5999938962981048, 0.3999755851924192, -0.249977111117893, -0.499984740745262 } }
            };

        /// <summary>
        /// Ten colors, one per column of the bottom (standard) row, indexed by the same column
        /// index as the theme rows.
        /// </summary>
        internal static System.Windows.Media.Color[] standarColors = new System.Windows.Media.Color[]
                    {
                        System.Windows.Media.Color.FromRgb(0xC0, 0x00, 0x00),//Dark Red
                        System.Windows.Media.Color.FromRgb(0xFF, 0x00, 0x00),//Red
                        System.Windows.Media.Color.FromRgb(0xFF, 0xC0, 0x00),//Orange
                        System.Windows.Media.Color.FromRgb(0xFF, 0xFF, 0x00),//Yellow
                        System.Windows.Media.Color.FromRgb(0x92, 0xD0, 0x50),//Light Green
                        System.Windows.Media.Color.FromRgb(0x00, 0xB0, 0x50),//Green
                        System.Windows.Media.Color.FromRgb(0x00, 0xB0, 0xF0),//Light Blue
                        System.Windows.Media.Color.FromRgb(0x00, 0x70, 0xC0),//Blue
                        System.Windows.Media.Color.FromRgb(0x00, 0x20, 0x60),//Dark Blue
                        System.Windows.Media.Color.FromRgb(0x70, 0x30, 0xA0),//Purple
                    };

        /// <summary>
        /// Number of columns in every color row; it also bounds the indexes into themeAdjustColors
        /// and standarColors.
        /// </summary>
        internal static int COLOR_COLUMN_COUNT { get { return _COLOR_COLUMN_COUNT; } }
        private const int _COLOR_COLUMN_COUNT = 10;

        /// <summary>
        /// Six theme rows plus one standard row; the loops use rnum - 1 for the theme rows and
        /// index rnum - 1 for the standard row.
        /// </summary>
        internal static int COLOR_ROW_COUNT { get { return 7; } }
        private const int _COLOR_ROW_COUNT = 7;

        /// <summary>
        /// The button highlighted for the current color; it starts as the automatic-color icon,
        /// gets focus when the popup opens and is un-highlighted before a new color is set.
        /// </summary>
        private ColorButtonExtensions oldButtonActived;

        /// <summary>
        /// Assigns each grid button its spreadsheet color (Fill) and a brush resolved against the
        /// workbook, so theme colors follow the workbook's theme. Column i of theme row n gets
        /// theme color i with adjustment adjust[i][n]. For example, i = 2 and n = 3 give
        /// FromThemeColor((ThemeColors)2, -0.499984740745262) on ThemeColorRow3.Children[2].
        /// </summary>
        private void InitColor(GrapeCity.Spreadsheet.Workbook workbook)
        {
            var adjust = themeAdjustColors;
            var colors = standarColors;
            int columnCount = COLOR_COLUMN_COUNT;
            int rnum = COLOR_ROW_COUNT;
            for (int i = 0; i < columnCount; i++)
            {
                var cs = new Spreadsheet.Color[rnum];

                ColorButtonExtensions btn = null;
                // Runs only over the six theme rows; the last slot of cs is filled from
                // standarColors after the loop.
                for (int n = 0; n < rnum - 1; n++)
                {
                    cs[n] = GrapeCity.Spreadsheet.Color.FromThemeColor((ThemeColors)i, adjust[i][n]);
                    // Maps the row index to its XAML panel; each panel must hold at least ten
                    // ColorButtonExtensions children or the cast and index fail.
                    switch (n)
                    {
                        case 0:
                            btn = (ColorButtonExtensions)OriginalThemeColorRow.Children[i];
                            break;
                        case 1:
                            btn = (ColorButtonExtensions)ThemeColorRow1.Children[i];
                            break;
                        case 2:
                            btn = (ColorButtonExtensions)ThemeColorRow2.Children[i];
                            break;
                        case 3:
                            btn = (ColorButtonExtensions)ThemeColorRow3.Children[i];
                            break;
                        case 4:
                            btn = (ColorButtonExtensions)ThemeColorRow4.Children[i];
                            break;
                        case 5:
                            btn = (ColorButtonExtensions)ThemeColorRow5.Children[i];
                            break;
                    }
                    btn.Fill = cs[n];
                    btn.Background = new SolidColorBrush(btn.Fill.ToPlatformColor(workbook));
                }

                // The standard row uses fixed RGB colors, so the workbook theme does not change
                // these buttons.
                cs[rnum - 1] = GrapeCity.Spreadsheet.Color.FromArgb(colors[i].R, colors[i].G, colors[i].B);
                btn = (ColorButtonExtensions)StandardColorRow.Children[i];
                btn.Fill = cs[rnum - 1];
                btn.Background = new SolidColorBrush(btn.Fill.ToPlatformColor(workbook));
            }
        }

        public ColorPickerDropdown()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this control
            // from the start.
            DataContext = this;
            InitializeComponent();
            btnAutoColorIcon.IsActive = true;
            oldButtonActived = btnAutoColorIcon;
            this._dropdownControl.Opened += Popup_Opened;

            // While the popup is open the container holds mouse capture in SubTree mode, so a
            // press outside its content reaches the container itself as the original source and
            // closes the popup; presses on child buttons are left alone.
            this.container.MouseDown += (sender, e) =>
            {
                if (Mouse.Captured == this.container && e.OriginalSource == this.container)
                {
                    _dropdownControl.IsOpen = false;
                }
            };
            this._dropdownControl.Opened += delegate { Mouse.Capture(container, CaptureMode.SubTree); };
            // Releases the capture only if this container still holds it.
            this._dropdownControl.Closed += delegate { if (Mouse.Captured == container) Mouse.Capture(container, CaptureMode.None); };

            this.lblAutoColor.Content = resourceManager.GetString("ColorPickerDropDown.Automatic");
            this.lblThemeColors.Content = resourceManager.GetString("ColorPickerDropDown.ThemeColors");
            this.lblStandardColor.Content = resourceManager.GetString("ColorPickerDropDown.StandardColors");
            this.lblMoreColors.Content = resourceManager.GetString("ColorPickerDropDown.MoreColors");
        }

        /// <summary>
        /// Gives keyboard focus to the highlighted button so the arrow keys start from it. For an
        /// automatic color, focus moves instead to the theme-colors label, which is made focusable
        /// just for this.
        /// </summary>
        private void Popup_Opened(object sender, EventArgs e)
        {
            if (oldButtonActived != null)
                oldButtonActived.Focus();

            if (SelectedColor.IsAutoColor())
            {
                lblThemeColors.Focusable = true;
                lblThemeColors.Focus();
            }
        }

        /// <summary>
        /// When focus lands on the control itself rather than a child, the popup is toggled and the
        /// event is marked handled.
        /// </summary>
        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (e.NewFocus == this)
            {
                _dropdownControl.IsOpen = !_dropdownControl.IsOpen;
                e.Handled = true;
            }

            base.OnPreviewGotKeyboardFocus(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            _dropdownControl.IsOpen = false;
            base.OnLostFocus(e);
        }

        /// <summary>
        /// Escape always closes the popup and Space toggles it only when the control itself is
        /// focused. Otherwise a key whose toggled state is on closes it, except the four arrow
        /// keys, so the grid can still be navigated.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                _dropdownControl.IsOpen = false;
                e.Handled = true;
            }
            else if (e.Key == Key.Space && IsFocused)
            {
                _dropdownControl.IsOpen = !_dropdownControl.IsOpen;
                e.Handled = true;
            }
            else if (e.IsToggled)
            {
                if (e.Key != Key.Left && e.Key != Key.Up && e.Key != Key.Right && e.Key != Key.Down)
                    _dropdownControl.IsOpen = false;
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// A layout change reapplies the grid colors against the current workbook (if LoadData has
        /// run) and refreshes the highlight and popup height.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (_spread != null)
                InitColor((GrapeCity.Spreadsheet.Workbook)_spread.Workbook);
            UpdateSelected(SelectedColor);
        }

        /// <summary>
        /// Must be called before the popup is used: the converter returns null brushes until
        /// SharedObject is set, and the more-colors dialog needs _spread.
        /// </summary>
        internal void LoadData(BelnoRex spread)
        {
            _spread = spread;
            ((ButtonToColorConverter)Resources["ButtonToColorConverter"]).SharedObject
                = spread.SharedObjects;
            InitColor((GrapeCity.Spreadsheet.Workbook)spread.Workbook);
        }

        /// <summary>
        /// Shows or hides the automatic row: the border is 243 high with it and 213 without. It
        /// then updates the swatch text block inside colorButton and sets the IsActive state of the
        /// button whose Fill equals selectedColor. Passing isActive false clears that button's
        /// highlight instead.
        /// </summary>
        private void UpdateSelected(Spreadsheet.Color selectedColor,bool isActive = true)
        {
            if (!IsAutomaticColorButtonVisible)
            {
                AutoColor.Visibility = Visibility.Hidden;
                DropdownControlBorder.Height = 213;
            }
            else
            {
                AutoColor.Visibility = Visibility.Visible;
                DropdownControlBorder.Height = 243;
            }

            TextBlock back = null;
            if (this.colorButton != null)
                back = MyHelper.FindChild<TextBlock>(colorButton, "backgroundButton");

            // Automatic or empty colors mark only the automatic icon; oldButtonActived is left as
            // it was.
            if (IsAutoColor)
            {
                btnAutoColorIcon.IsActive = true;
                if (back != null)
                {
                    back.Text = resourceManager.GetString("ColorPickerDropDown.Automatic");
                    back.Background = new SolidColorBrush(Colors.White);
                    Foreground = new SolidColorBrush(Colors.Black);
                }
            }
            else
            {
                btnAutoColorIcon.IsActive = false;
                if (back != null)
                {
                    back.Text = null;
                    back.Background = SelectedBrush;
                }

                int columnCount = COLOR_COLUMN_COUNT;
                int rnum = COLOR_ROW_COUNT;
                // Scans the theme rows column by column and stops at the first theme button whose
                // Fill matches. The standard row is checked after each column's theme rows and
                // does not stop the scan.
                for (int i = 0; i < columnCount; i++)
                {
                    ColorButtonExtensions btn = null;
                    for (int n = 0; n < rnum - 1; n++)
                    {
                        switch (n)
                        {
                            case 0:
                                btn = (ColorButtonExtensions)OriginalThemeColorRow.Children[i];
                                break;
                            case 1:
                                btn = (ColorButtonExtensions)ThemeColorRow1.Children[i];
                                break;
                            case 2:
                                btn = (ColorButtonExtensions)ThemeColorRow2.Children[i];
                                break;
                            case 3:
                                btn = (ColorButtonExtensions)ThemeColorRow3.Children[i];
                                break;
                            case 4:
                                btn = (ColorButtonExtensions)ThemeColorRow4.Children[i];
                                break;
                            case 5:
                                btn = (ColorButtonExtensions)ThemeColorRow5.Children[i];
                                break;
                        }
                        if (btn.Fill.Equals(selectedColor))
                        {
                            btn.IsActive = isActive;
                            oldButtonActived = btn;
                            return;
                        }
                    }

                    btn = (ColorButtonExtensions)StandardColorRow.Children[i];
                    if (btn.Fill.Equals(SelectedColor))
                    {
                        btn.IsActive = isActive;
                        oldButtonActived = btn;
                    }
                }
            }
        }

        /// <summary>
        /// Setting the value runs three steps in order: clear the old button's highlight, store the
        /// value (raising SelectedColorChanged), then highlight the new match.
        /// </summary>
        public GrapeCity.Spreadsheet.Color SelectedColor
        {
            get { return (GrapeCity.Spreadsheet.Color)GetValue(SelectedColor_Property); }
            set
            {
                if (oldButtonActived != null)
                {
                    UpdateSelected(oldButtonActived.Fill, false);
                }
                SetValue(SelectedColor_Property, value);
                UpdateSelected(value);
            }
        }

        /// <summary>
        /// True for both automatic and empty colors, so both show the "Automatic" label and skip
        /// the grid search.
        /// </summary>
        private bool IsAutoColor
        {
            get
            {
                return SelectedColor.IsAutoColor() || SelectedColor.IsEmpty();
            }
        }

        /// <summary>
        /// Only read by the more-colors dialog: for an automatic color it makes the dialog start at
        /// black instead of its own default.
        /// </summary>
        internal bool IsForeColor { get; set; }

        /// <summary>
        /// Returns white before LoadData; afterwards the color is resolved against the workbook, so
        /// theme colors give their current RGB.
        /// </summary>
        internal System.Windows.Media.Color SelectedPlatformColor
        {
            get
            {
                if (_spread == null)
                    return Colors.White;
                return SelectedColor.ToPlatformColor((GrapeCity.Spreadsheet.Workbook)_spread.Workbook);
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _dropdownControl.IsOpen = false;
            e.Handled = false;
            var button  = sender as ColorButtonExtensions;
            SelectedColor = button.Fill;
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private void dropDownButton_Click(Object sender, MouseButtonEventArgs e)
        {
            _dropdownControl.IsOpen = !_dropdownControl.IsOpen;
        }

        /// <summary>
        /// A new brush is built on every read from SelectedPlatformColor; UpdateSelected uses it
        /// for the swatch background.
        /// </summary>
        public Brush SelectedBrush
        {
            get
            {
                return new SolidColorBrush(SelectedPlatformColor);
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private void btnAutoColor_Click(object sender, RoutedEventArgs e)
        {
            _dropdownControl.IsOpen = false;
            SelectedColor = Spreadsheet.Color.Auto;
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private void btnMoreColor_Click(object sender, RoutedEventArgs e)
        {
            _dropdownControl.IsOpen = false;

            var dialog = new ColorsDialog();
            dialog.Owner = Window.GetWindow(this);

            var current = SelectedColor;
            if (!IsAutoColor)
            {
                dialog.CurrentColor = _spread.SharedObjects.GetColor(ref current);
                dialog.SelectedColor = dialog.CurrentColor;
            }
            else if (IsForeColor)
            {
                current = Spreadsheet.Color.FromKnownColor(KnownColor.Black);
                dialog.CurrentColor = _spread.SharedObjects.GetColor(ref current);
                dialog.SelectedColor = dialog.CurrentColor;
            }

            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // ShowDialog returns a nullable bool; only an explicit true applies the choice, so
            // cancelling or closing leaves SelectedColor unchanged.
            bool? dialogResult = dialog.ShowDialog();
            if (dialogResult == true)
            {
                if (dialog.SelectedColor != null)
                {
                    var col = dialog.SelectedColor.Value;
                    SelectedColor = Spreadsheet.Color.FromArgb(col.R, col.G, col.B);
                }
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private void btnAutoColor_GotFocus(object sender, RoutedEventArgs e)
        {
            btnAutoColor.Background = new SolidColorBrush(Colors.LightGray);
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private void btnAutoColor_LostFocus(object sender, RoutedEventArgs e)
        {
            btnAutoColor.Background = new SolidColorBrush(Colors.White);
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private void btnMoreColor_GotFocus(object sender, RoutedEventArgs e)
        {
            btnMoreColor.Background = new SolidColorBrush(Colors.LightGray);
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private void btnMoreColor_LostFocus(object sender, RoutedEventArgs e)
        {
            btnMoreColor.Background = new SolidColorBrush(Colors.White);
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            this.colorButton.Focus();
        }

        /// <summary>
        /// Source of the localized captions for the labels and the "Automatic" swatch text.
        /// </summary>
        private System.Resources.ResourceManager resourceManager
        {
            get {
                return UI.ResourceManagers.ColorPickerDropdown;
            }
        }

        /// <summary>
        /// Raises SelectedColorChanged for every value change of the dependency property, whether
        /// it was set through the CLR setter or a binding.
        /// </summary>
        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
             var colorDrop = d as ColorPickerDropdown;
            if(SelectedColorChangedEvent != null)
            colorDrop.RaiseEvent(new RoutedEventArgs(SelectedColorChangedEvent, colorDrop));
        }

        public event RoutedEventHandler SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        /// <summary>
        /// Defaults to true. It is only read inside UpdateSelected, so a change shows after the
        /// next SelectedColor assignment or size change.
        /// </summary>
        internal static readonly DependencyProperty IsAutomaticColorButtonVisible_Property =
                    DependencyProperty.Register("IsAutomaticColorButtonVisible", typeof(bool), typeof(ColorPickerDropdown),
                        new UIPropertyMetadata(true));

        public bool IsAutomaticColorButtonVisible
        {
            get { return (bool)GetValue(IsAutomaticColorButtonVisible_Property); }
            set { SetValue(IsAutomaticColorButtonVisible_Property, value); }
        }
    }

    /// <summary>
    /// Converts a spreadsheet color to a brush.
    /// </summary>
    [ValueConversion(typeof(Color), typeof(Brush))]
    class ButtonToColorConverter : IValueConverter
    {
        /// <summary>
        /// Color.Auto is the default; Convert substitutes this value for empty colors and for
        /// automatic colors that differ from it.
        /// </summary>
        public ButtonToColorConverter()
        {
            AutoColor = Color.Auto;
        }

        /// <summary>
        /// Returns null unless the target type is Brush, the value is a spreadsheet Color and
        /// SharedObject has been set by LoadData. Otherwise the (possibly substituted) color goes
        /// to the shared BrushConverter.
        /// </summary>
        public object Convert(object value, Type targetType,
             object parameter, System.Globalization.CultureInfo culture)
        {
            object[] param = parameter as object[];
            if ((targetType != typeof(Brush)) || !(value is Color) || SharedObject == null)
                return null;

            Color color = (Color)value;
            if ((color.IsAutoColor() && !color.Equals(AutoColor)) || color.IsEmpty())
                color = AutoColor;

            return SharedObject.BrushConverter.ConvertCore(ref color);
        }

        /// <summary>
        /// One-way only: converting a brush back to a color always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        internal SharedObjects SharedObject { get; set; }
        internal Color AutoColor;
    }

    /// <summary>
    /// A UserControl subclass that adds nothing beyond an empty constructor.
    /// </summary>
    internal class RangeItems : UserControl
    {
        public RangeItems()
        {
            
        }
    }
}
