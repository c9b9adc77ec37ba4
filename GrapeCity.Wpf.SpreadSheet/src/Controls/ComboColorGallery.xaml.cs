/*
 * Hosts a color gallery inside a drop-down combo box and keeps one selected color, which can be a
 * spreadsheet Color or a WPF Media Color. AttachSpread must supply the BelnoRex instance first,
 * because its SharedObjects turn spreadsheet colors into Media colors for the swatch and for
 * GetSelectedColor. When the gallery reports a new selection, the value is copied into
 * SelectedColor, which repaints the swatch, raises the bubbling SelectedColorChanged event and
 * closes the drop-down. Keyboard focus entering the control is passed on to the combo box and key
 * presses go to the gallery, while CustomComboBox keeps arrow keys away from ComboBox's own
 * handling.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace GrapeCity.Wpf.SpreadSheet.Controls;

/// <summary>
/// Interaction logic for ComboColorGallery.xaml
/// </summary>
internal partial class ComboColorGallery : UserControl, IComponentConnector
{
    /// <summary>
    /// Closing the drop-down after a gallery selection happens only while this flag is false.
    /// </summary>
    private bool _isGalleryInitialize;

    public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(object), typeof(ComboColorGallery), new UIPropertyMetadata(Colors.Black, new PropertyChangedCallback(OnSelectedColorChanged)));
    public object SelectedColor
    {
        get
        {
            return GetValue(SelectedColorProperty);
        }
        set
        {
            // The swatch brush is updated only when the value is assigned through this CLR setter;
            // a binding or a direct SetValue writes the property without repainting colorItem.
            if (value != null)
            {
                Color color;
                if (value is GrapeCity.Spreadsheet.Color)
                {
                    GrapeCity.Spreadsheet.Color spreadColor = (GrapeCity.Spreadsheet.Color)value;
                    // SameAsAutoColor ignores the passed color and shows the resolved Auto color
                    // with the "Automatic" caption, although the passed value is still stored
                    // below. Both spreadsheet branches need _spread to be attached.
                    if (this.SameAsAutoColor)
                    {
                        GrapeCity.Spreadsheet.Color autoColor = GrapeCity.Spreadsheet.Color.Auto;
                        color = this._spread.SharedObjects.GetColor(ref autoColor);
                        this.colorItem.Text = ResourceManagers.ConditionalFormatting.GetString("CellValueRule_Automatic");
                    }
                    else
                    {
                        color = this._spread.SharedObjects.GetColor(ref spreadColor);
                        // A defined spreadsheet color clears colorItem.Text, so text set through
                        // the Text property is overwritten here.
                        this.colorItem.Text = spreadColor.IsNoDefinedColor() ? ResourceManagers.ConditionalFormatting.GetString("CellValueRule_Automatic") : null;
                    }
                }
                else if (value is Color)
                {
                    Color mediaColor = (Color)value;
                    color = mediaColor;
                }
                else
                {
                    // Any other non-null type is drawn as black but is still stored unchanged.
                    color = Colors.Black;
                }
                this.colorItem.Background = new SolidColorBrush(color);
            }
            else
            {
                this.colorItem.Background = null;
            }
            // Storing the value last means the change callback raises SelectedColorChanged after
            // the swatch has already been repainted.
            SetValue(SelectedColorProperty, value);
        }
    }

    /// <summary>
    /// Must run before a spreadsheet color is assigned and before the gallery first loads, since
    /// both read _spread.
    /// </summary>
    public void AttachSpread(BelnoRex spread, bool isForeColor = false)
    {
        this._spread = spread;
        this.IsForeColor = isForeColor;
    }

    public string Text
    {
        get { return (string)GetValue(TextProperty); }
        set 
        { 
            SetValue(TextProperty, value);
            // Like SelectedColor, colorItem.Text follows only when the value is set through this
            // setter.
            this.colorItem.Text = value;
        }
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

    internal bool IsForeColor
    {
        get;set;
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

    public ComboColorGallery()
    {
        InitializeComponent();
    }


    /// <summary>
    /// Read when SelectedColor is assigned, so it has to be set before that assignment to take
    /// effect.
    /// </summary>
    public bool SameAsAutoColor;
    private BelnoRex _spread;
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ComboColorGallery));
    public static readonly DependencyProperty IsAutomaticColorButtonVisibleProperty = DependencyProperty.Register("IsAutomaticColorButtonVisible", typeof(bool), typeof(ComboColorGallery), new UIPropertyMetadata(false));
    public static readonly DependencyProperty AutomaticColorProperty = DependencyProperty.Register("AutomaticColor", typeof(Color?), typeof(ComboColorGallery), new UIPropertyMetadata(SystemColors.WindowTextColor));
    public static readonly DependencyProperty IsMoreColorsButtonVisibleProperty = DependencyProperty.Register("IsMoreColorsButtonVisible", typeof(bool), typeof(ComboColorGallery), new UIPropertyMetadata(true));
    public static readonly DependencyProperty IsNoColorButtonVisibleProperty = DependencyProperty.Register("IsNoColorButtonVisible", typeof(bool), typeof(ComboColorGallery), new UIPropertyMetadata(true));


    public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent("SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ComboColorGallery));
    /// <summary>
    /// Captured when the gallery loads; it stays null until then, which is why key forwarding
    /// checks it.
    /// </summary>
    private ComboxColorControl colorGallery;
    /// <summary>
    /// Makes sure the gallery's color collection is generated only on the first Loaded event.
    /// </summary>
    private bool attach;

    static ComboColorGallery()
    {
        // Local tab navigation keeps Tab cycling among this control's own children instead of
        // leaving through them once.
        KeyboardNavigation.TabNavigationProperty.OverrideMetadata(typeof(ComboColorGallery), new FrameworkPropertyMetadata(KeyboardNavigationMode.Local));
    }
    public bool IsIntegrated
    {
        get;internal set;
    }
    /// <summary>
    /// Falls back to SystemColors.WindowTextColor when the value is null or of another type, and
    /// spreadsheet colors are resolved through _spread.
    /// </summary>
    public Color GetSelectedColor()
    {
        Color _windowTextColor = SystemColors.WindowTextColor;
        if (this.SelectedColor is Color)
        {
            _windowTextColor = (Color)this.SelectedColor;
        }
        else
        {
            object selectedColor = this.SelectedColor;
            if (selectedColor is GrapeCity.Spreadsheet.Color)
            {
                GrapeCity.Spreadsheet.Color spreadColor = (GrapeCity.Spreadsheet.Color)selectedColor;
                _windowTextColor = _spread.SharedObjects.GetColor(ref spreadColor);
            }
        }
        return _windowTextColor;
    }
    /// <summary>
    /// A Media color is rebuilt from R, G and B only, so alpha is lost: (A=128, R=10, G=20, B=30)
    /// becomes FromArgb(10, 20, 30). A null value yields the RGB of WindowTextColor.
    /// </summary>
    public GrapeCity.Spreadsheet.Color GetGCSelectedColor()
    {
        Color _windowTextColor = SystemColors.WindowTextColor;
        object selectedColor = this.SelectedColor;
        if (selectedColor is GrapeCity.Spreadsheet.Color)
        {
            GrapeCity.Spreadsheet.Color color = (GrapeCity.Spreadsheet.Color)selectedColor;
            return color;
        }
        if (this.SelectedColor is Color)
        {
            _windowTextColor = (Color)this.SelectedColor;
        }
        return GrapeCity.Spreadsheet.Color.FromArgb(_windowTextColor.R, _windowTextColor.G, _windowTextColor.B);
    }

    public event RoutedEventHandler SelectedColorChanged
    {
        // Manage the list of delegates in the list.
        add { AddHandler(SelectedColorChangedEvent, value); }
        remove { RemoveHandler(SelectedColorChangedEvent, value); }
    }

    /// <summary>
    /// Called by WPF only when the stored value changes, so assigning an equal value raises no
    /// event.
    /// </summary>
    private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ComboColorGallery comboPopupControl = d as ComboColorGallery;
        if (SelectedColorChangedEvent != null)
        {
            comboPopupControl.RaiseEvent(new RoutedEventArgs(SelectedColorChangedEvent, comboPopupControl));
        }
    }

    /// <summary>
    /// Handled mouse left button up arguments on and prevented the button to close the popup
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    [Obfuscation(Exclude = true)]
    internal void galleryFillColor_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // Marking the release as handled keeps it from closing the popup.
        e.Handled = true;
    }

    /// <summary>
    /// Closes the drop down on click
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    [Obfuscation(Exclude = true)]
    internal void galleryFillColor_SelectedColorChanged(object sender, RoutedEventArgs e)
    {
        ComboxColorControl gallery = sender as ComboxColorControl;
        // Going through the CLR setter repaints the swatch and raises SelectedColorChanged before
        // the drop-down closes.
        this.SelectedColor = gallery.SelectedColor;

        if (this.comboColor.IsDropDownOpen && !_isGalleryInitialize)
        {
            this.comboColor.IsDropDownOpen = false;
        }
    }

    /// <summary>
    /// Loaded can fire more than once; the color collection is built once, using
    /// IsAutomaticColorButtonVisible as it is on that first load, while the selection is synced on
    /// every load.
    /// </summary>
    [Obfuscation(Exclude = true)]
    private void GalleryFillColor_Loaded(object sender, RoutedEventArgs e)
    {
        colorGallery = sender as ComboxColorControl;
        if (!attach)
        {
            colorGallery.IsForeColor = IsForeColor;
            colorGallery.GenerateColorCollection(_spread, IsAutomaticColorButtonVisible, false, true);
            attach = true;
        }
        // The selection is passed as a spreadsheet Color, so a Media color reaches the gallery
        // without its alpha.
        colorGallery.SelectedColor = GetGCSelectedColor();
    }

    private void UserControl_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        // Only focus landing on the UserControl itself is redirected; focus moving to a child
        // passes through untouched.
        if ((e.NewFocus == this))
        {
            this.comboColor.Focus();
            this.comboColor.IsDropDownOpen = true;
            // Handling the event stops focus from settling on the outer control.
            e.Handled = true;
        }
    }

    /// <summary>
    /// Keys reach the gallery here, before the combo box's own OnKeyDown runs.
    /// </summary>
    private void comboColor_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (colorGallery != null)
            colorGallery.ProcessKeyDown(sender, e);
    }
}
internal class CustomComboBox : ComboBox
{
    public CustomComboBox() : base()
    {
    }
    
    /// <summary>
    /// Arrow keys skip ComboBox's base handling, so they cannot change the combo box's own state;
    /// other keys are processed normally.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        Key key = e.Key;        
        if (key != Key.Left && key != Key.Up && key != Key.Right && key != Key.Down)
        {
            base.OnKeyDown(e);
        }
    }
}
