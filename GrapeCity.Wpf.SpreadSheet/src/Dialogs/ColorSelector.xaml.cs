/*
 * Wraps a ColorPickerControl as one of three palettes: plain theme colors, theme colors in tinted
 * and shaded rows, or a fixed set of standard colors. Initialize fills the picker for the chosen
 * ColorType. Clicks in the picker raise two bubbling routed events, ColorButtonClicked every time
 * and SelectedColorChanged when the stored selection differs. SelectedColor reads from the picker
 * and, when set, maps ARGB colors onto a matching entry of the standard palette when one exists.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using GrapeCity.Core;
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal partial class ColorSelector : UserControl
    {
        /// <summary>
        /// Bubbles up from this control whenever a click leaves a different selection than before.
        /// </summary>
        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorSelector));

        /// <summary>
        /// Bubbles up on every item click in the picker, whether or not the selection changed.
        /// </summary>
        public static readonly RoutedEvent ColorButtonClickEvent = EventManager.RegisterRoutedEvent("ColorButtonClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorSelector));

        /// <summary>
        /// Created and filled only in StandardColor mode and stays null otherwise, which is why the
        /// SelectedColor setter checks it for null. Keys are the values ToArgb returns for the
        /// colors.
        /// </summary>
        private Dictionary<int, Color> STANDARDCOLORS;

        public ColorType ColorSelectorType;

        /// <summary>
        /// Holds the previous selection so that the click handler can tell whether it changed.
        /// </summary>
        private object _selectedColor;


        public ColorSelector()
        {
            InitializeComponent();
            this.colorPicker.OnItemClick += colorPicker_OnSelectionChange;
        }

        public void RaiseSelectedColorChanged()
        {
            this.RaiseEvent(new RoutedEventArgs(ColorSelector.SelectedColorChangedEvent, this));
        }

        public event RoutedEventHandler SelectedColorChanged
        {
            add { AddHandler(ColorSelector.SelectedColorChangedEvent, value); }
            remove { RemoveHandler(ColorSelector.SelectedColorChangedEvent, value); }
        }

        public void RaiseColorButtonClick()
        {
            this.RaiseEvent(new RoutedEventArgs(ColorSelector.ColorButtonClickEvent, this));
        }
        public event RoutedEventHandler ColorButtonClick
        {
            add { AddHandler(ColorSelector.ColorButtonClickEvent, value); }
            remove { RemoveHandler(ColorSelector.ColorButtonClickEvent, value); }
        }
        public ICommand Command
        {
            get;
            set;
        }

        public object Value
        {
            get;
            set;
        }

        /// <summary>
        /// Selects which palette Initialize builds.
        /// </summary>
        public enum ColorType
        {
            ThemeColor,ThemeColorWithTintEffect,StandardColor
        }

        public void Initialize(BelnoRex spread, ColorType type)
        {
            InitializeComponent();
            this.ColorSelectorType = type;
            var workbook = spread.Workbook;
            ThemeColors[] colors = ((ThemeColors[])Enum.GetValues(typeof(ThemeColors)));
            // The palette is as wide as the ThemeColors enum has values, minus two.
            int columnCount = colors.Length - 2;
            switch (type)
            {
                case ColorType.ThemeColor:
                    {
                        object[] objs = new object[columnCount];
                        // Only the first ten theme colors are added, each with a tint of 0.
                        for (int i = 0; i < 10; i++)//每行10个
                            objs[i] = Color.FromThemeColor(colors[i], 0);
                        this.colorPicker.Initialize(spread, objs, false, 10, 13, 13, 0, 0, 5, 0, -1, 0d, 0d, "", -1, true, true,false);
                    }
                    break;
                case ColorType.ThemeColorWithTintEffect:
                    {
                        double[] tintAndShadePercent1 = { -4.99893185216834e-02, -1.4996795556505021e-01, -2.49946592608417e-01, -3.499862666707358e-01, -4.99984740745262e-01 };
                        double[] tintAndShadePercent2 = { 4.99984740745262e-01, 3.499862666707358e-01, 2.49977111117893e-01, 1.499984740745262e-01, 4.99893185216834e-02 };
                        double[] tintAndShadePercent3 = { -9.99786370433668e-02, -2.49977111117893e-01, -4.99984740745262e-01, -7.49992370372631e-01, -8.999908444471572e-01};
                        double[] tintAndShadePercent4 = { 7.999816888943144e-01, 5.999938962981048e-01, 3.999755851924192e-01, -2.49977111117893e-01, -4.99984740745262e-01};
                        // Cells are stored row by row at index i * columnCount + j. There is one
                        // row per entry of the tint arrays, so five rows in all.
                        object[] objs = new object[tintAndShadePercent4.Length * columnCount];
                        for(int i = 0;i<tintAndShadePercent4.Length;i++)
                        {
                            for(int j = 0;j<columnCount;j++)
                            {
                                // Column 0 uses the first tint list, column 1 the second and
                                // column 2 the third, and every later column uses the fourth. For
                                // example, row 2, column 3 goes to index 2 * columnCount + 3 with
                                // tintAndShadePercent4[2].
                                if (j == 0)
                                    objs[i * columnCount + j] = Color.FromThemeColor(colors[j], tintAndShadePercent1[i]);
                                else if (j == 1)
                                    objs[i * columnCount + j] = Color.FromThemeColor(colors[j], tintAndShadePercent2[i]);
                                else if (j == 2)
                                    objs[i * columnCount + j] = Color.FromThemeColor(colors[j], tintAndShadePercent3[i]);
                                else
                                    objs[i * columnCount + j] = Color.FromThemeColor(colors[j], tintAndShadePercent4[i]);
                            }
                        }
                        this.colorPicker.Initialize(spread, objs, false, 10, 13, 13, 0, 0, 5, 0, -1,0d,0d, "", -1, true, true,true);
                    }
                    break;
                case ColorType.StandardColor:
                    // The entries are keyed by their ARGB integer so that the SelectedColor setter
                    // can swap an equal ARGB color for the palette's own Color value.
                    STANDARDCOLORS = new Dictionary<int, Color>();
                    STANDARDCOLORS.Add(-7667712, Color.FromArgb(192, 0, 0));
                    STANDARDCOLORS.Add(-65536, Color.FromArgb(255, 0, 0));
                    STANDARDCOLORS.Add(-23296, Color.FromArgb(255, 192, 0));
                    STANDARDCOLORS.Add(-256, Color.FromArgb(255, 255, 0));
                    STANDARDCOLORS.Add(-7278960, Color.FromArgb(146, 208, 80));
                    STANDARDCOLORS.Add(-16744448, Color.FromArgb(0, 176, 80));
                    STANDARDCOLORS.Add(-5383962, Color.FromArgb(0, 176, 240));
                    STANDARDCOLORS.Add(-16776961, Color.FromArgb(0, 112, 192));
                    STANDARDCOLORS.Add(-16777077, Color.FromArgb(0, 32, 96));
                    STANDARDCOLORS.Add(-8388480, Color.FromArgb(112, 48, 160));
                    this.colorPicker.Initialize(spread, STANDARDCOLORS.Values.ToArray(), false, 10, 13, 13, 0, 0, 5, 0, -1, 0d, 0d, "", -1, true, true,false);
                    break;
            }
        }

        /// <summary>
        /// ColorButtonClick is raised before the change check, so listeners see it on every click.
        /// SelectedColorChanged follows only when the old and new stored values are not equal by
        /// object !=.
        /// </summary>
        private void colorPicker_OnSelectionChange(object sender,EventArgs e)
        {
            var colorPicker = sender as ColorPickerControl;
            if (colorPicker != null)
            {
                var value = _selectedColor;
                _selectedColor = colorPicker.SelectedColorSource;
                this.RaiseColorButtonClick();
                if (value != _selectedColor)
                {
                    this.RaiseSelectedColorChanged();
                }
            }
        }

        public object SelectedColor
        {
            // Reads straight from the picker rather than from _selectedColor, so a value set
            // through the setter is seen here even though no event is raised.
            get{ 
                return this.colorPicker.SelectedColorSource;
            }
            set
            {
                // Only ARGB colors go through the mapping below. Theme colors and values that are
                // not Color fall through to the last line unchanged.
                if(value is Color)
                {
                    Color colorValue = (Color)value;
                    if(colorValue.Type == Spreadsheet.ColorType.Argb)
                    {
                        //如果设置的是已知颜色，就直接使用，不切换为标准颜色
                        if (colorValue.IsKnownColor())
                        {
                            this.colorPicker.SelectedColorSource = colorValue;
                        }
                        else
                        {
                            Color color;
                            // A color that matches a standard-palette key is replaced by the
                            // palette's entry, so the picker can match it against its own items.
                            if (STANDARDCOLORS != null && STANDARDCOLORS.TryGetValue(colorValue.ToArgb(), out color))
                            {
                                this.colorPicker.SelectedColorSource = color;
                            }
                            else
                            {
                                this.colorPicker.SelectedColorSource = value;
                            }
                        }
                        return;
                    }
                }
                this.colorPicker.SelectedColorSource = value;
            }
        }

        /// <summary>
        /// Delegates to the picker's ResetSelection. The stored _selectedColor is left as it is.
        /// </summary>
        public void ClearSelection()
        {
            colorPicker.ResetSelection();
        }
    }
}
