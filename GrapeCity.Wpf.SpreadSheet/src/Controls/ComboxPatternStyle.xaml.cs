/*
 * Shows a drop-down for picking a cell fill pattern, with a preview swatch that paints the chosen
 * pattern in the current fill colour. The drop-down hosts a ColorPickerControl, which is set up
 * the first time it loads using the attached BelnoRex and the Items array. Picks from that
 * gallery, or from the arrow, Enter and Space keys, flow back into SelectedItem. SelectedItem then
 * re-syncs the gallery, redraws the swatch and raises both SelectedItemChanged and
 * PropertyChanged. AttachSpread must run before the gallery loads and before the swatch can be
 * drawn.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;


namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    using GrapeCity.Spreadsheet;
    using GrapeCity.Wpf.SpreadSheet.BorderStyle;
    using GrapeCity.Wpf.SpreadSheet.Dialogs;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for ComboxPatternStyle.xaml
    /// </summary>
    internal partial class ComboxPatternStyle : UserControl
    {
        private Color _fillColor;
        private BelnoRex _spread;
        private bool attach;
        private ColorPickerControl _colorPickerControl;

        /// <summary>
        /// The default value is PatternType.Solid, so a fresh control reports Solid rather than
        /// null.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(Object), typeof(ComboxPatternStyle), new UIPropertyMetadata(PatternType.Solid, OnSelectedColorChanged));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ComboxPatternStyle));

        public static readonly RoutedEvent SelectedItemChangedEvent = EventManager.RegisterRoutedEvent(
             "SelectedItemChanged",
             RoutingStrategy.Bubble,
             typeof(RoutedEventHandler),
             typeof(ComboxPatternStyle));

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            // Only assignments through this wrapper notify PropertyChanged, sync the gallery and
            // redraw the swatch. SetValue from elsewhere, bindings included, runs only
            // OnSelectedColorChanged.
            set
            {

                SetValue(SelectedItemProperty, value);
                NotifyChange();
                if (_colorPickerControl != null)
                    _colorPickerControl.SelectedColorSource = value;
                UpdateSelectedItemBackground();
            }

        }

        public void AttachSpread(BelnoRex spread)
        {
            _spread = spread;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ComboxPatternStyle()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Setting the colour redraws the swatch at once, so the preview follows the fill colour
        /// without any reselecting.
        /// </summary>
        public Color FillColor { get { return _fillColor; } set { _fillColor = value; UpdateSelectedItemBackground(); } }


        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Redraws the swatch after every size change, so the brush is rebuilt at the new size.
            UpdateSelectedItemBackground();
        }

        void UpdateSelectedItemBackground()
        {
            // Without an attached spread no brush can be built, so the swatch stays as it is until
            // AttachSpread is followed by a redraw.
            if (_spread == null)
                return;
            Color fillColor = _fillColor;
            PatternType patternType;
            if (SelectedItem == null)
            {
                patternType = PatternType.Automatic;
                
            }
            else
            {
                patternType = (PatternType)SelectedItem;
            }
            // Automatic and Solid ignore FillColor and show white. For example, Solid with a red
            // FillColor still previews white.
            if (patternType == PatternType.Automatic || patternType == PatternType.Solid)
            {
                fillColor = GrapeCity.Spreadsheet.Color.FromKnownColor(GrapeCity.Core.KnownColor.White, 0);
            }
            GrapeCity.Spreadsheet.Fill fill = new GrapeCity.Spreadsheet.Fill(patternType, fillColor, Color.FromKnownColor(GrapeCity.Core.KnownColor.White, 0));
            // The brush comes from the spread's shared objects, built from the pattern and both
            // colours.
            this.colorItem.Fill = _spread.SharedObjects.GetBrush(ref fill);
        }

        /// <summary>
        /// WPF calls this only when the stored value really changes, so setting the same pattern
        /// twice raises SelectedItemChanged once.
        /// </summary>
        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ComboxPatternStyle combo = d as ComboxPatternStyle;
            if (SelectedItemChangedEvent != null)
            {
                combo.RaiseEvent(new RoutedEventArgs(SelectedItemChangedEvent, combo));
            }
        }

        public event RoutedEventHandler SelectedItemChanged
        {
            add { AddHandler(SelectedItemChangedEvent, value); }
            remove { RemoveHandler(SelectedItemChangedEvent, value); }
        }

        [Obfuscation(Exclude = true)]
        internal void galleryFillColor_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marking the mouse-up handled keeps the click inside the gallery from bubbling up to
            // its ancestors.
            e.Handled = true;
        }

        public PatternType[] Items { get; set; }

        [Obfuscation(Exclude = true)]
        internal void GalleryFillColor_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again each time the element re-enters the visual tree. The attach
            // flag keeps the converter set-up and Initialize to the first load only.
            if (!attach)
            {
                PatternConverter converter = new PatternConverter(_spread);
                this._colorPickerControl = sender as ColorPickerControl;
                this._colorPickerControl.CustomConverter = converter;
                this._colorPickerControl.Initialize<PatternType>(_spread, Items, false, 6, 28d, 28d, 4d, 4d, 0d, 0d, -1, 0d, 0d, "", -1, false, false, false, false, new PatternToolTipConverter());
                attach = true;
                // A selection made before the gallery existed is pushed into it here, and the
                // swatch is redrawn to match.
                this._colorPickerControl.SelectedColorSource = SelectedItem;
                UpdateSelectedItemBackground();
            }
        }

        protected override void OnPreviewGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Focus that lands on the control itself is passed to the inner combo box, which opens
            // its drop-down. Marking the event handled stops the control from keeping the focus.
            if (e.NewFocus == this)
            {
                comboColor.Focus();
                comboColor.IsDropDownOpen = true;
                e.Handled = true;
            }
            base.OnPreviewGotKeyboardFocus(e);
        }

        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (_colorPickerControl != null)
            {
                if (e.Key == Key.Right || e.Key == Key.Down)
                {
                    // Moves one item forward from the gallery's highlighted index. From index 2
                    // this highlights Items[3]; at the last item nothing moves, but the key is
                    // still consumed.
                    int i = _colorPickerControl.SelectedIndex + 1;
                    if (i < Items.Length)
                    {
                        var selectedItem = _colorPickerControl.ListItem.SelectedItem;
                        _colorPickerControl.SelectedColorSource = Items[i];
                    }
                    e.Handled = true;
                }
                else if (e.Key == Key.Left || e.Key == Key.Up)
                {
                    int i = _colorPickerControl.SelectedIndex - 1;
                    // At index 0 nothing moves, so there is no wrap-around to the end.
                    if (i >= 0)
                    {
                        _colorPickerControl.SelectedColorSource = Items[i];
                    }
                    e.Handled = true;
                }
                else if (e.Key == Key.Enter || e.Key == Key.Space)
                {
                    // Enter and Space toggle the drop-down. Closing it commits the highlighted
                    // item, and a negative index, meaning nothing is highlighted, keeps the old
                    // selection.
                    if (!comboColor.IsDropDownOpen)
                    {
                        comboColor.IsDropDownOpen = true;
                    }
                    else
                    {
                        comboColor.IsDropDownOpen = false;
                        //尽量确保外观颜色被正确提交
                        int index = _colorPickerControl.SelectedIndex;
                        if (index >= 0)
                        {
                            this.SelectedItem = Items[index];
                        }

                        // Focus goes back to the combo box and then to the gallery, so the arrow
                        // keys keep reaching this handler.
                        comboColor.Focus();
                        _colorPickerControl.Focus();
                    }
                    e.Handled = true;
                }
            }
            base.OnPreviewKeyDown(e);
        }

        [Obfuscation(Exclude = true)]
        private void galleryFillColor_SelectedColorChanged(object sender, EventArgs e)
        {
            ColorPickerControl colorPickerControl = sender as ColorPickerControl;
            // The gallery's pick becomes SelectedItem through the wrapper, then the open drop-down
            // closes.
            this.SelectedItem = colorPickerControl.SelectedColorSource;

            if (comboColor.IsDropDownOpen)
            {
                comboColor.IsDropDownOpen = false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyChange()
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // A null property name tells listeners that every property may have changed.
                handler(this, new PropertyChangedEventArgs(null));
            }
        }
    }
}
