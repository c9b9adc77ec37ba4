/*
 * Provides a drop-down color palette for spreadsheet formatting dialogs, built from three
 * ColorSelector grids (theme row, tinted theme grid, standard colors) plus Automatic, No Fill and
 * More Colors buttons. GenerateColorCollection must run before a Spreadsheet color is assigned to
 * SelectedColor, because that setter and GetSelectColor read the stored spread's workbook and
 * shared objects. Clicks, selector changes and the A, M and N keys all write the shared
 * _selectedColor and then raise the bubbling ItemClicked and SelectedColorChanged routed events
 * for the host. ColorToBrushConverter turns a media Color into a SolidColorBrush and back for
 * bindings.
 */
namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    using GrapeCity.Wpf.SpreadSheet.Dialogs;
    using GrapeCity.Wpf.SpreadSheet.UI;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Globalization;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public partial class ComboxColorControl : UserControl, IComponentConnector
    {
        /// <summary>
        /// Set by GenerateColorCollection and dereferenced when a Spreadsheet color is resolved, so
        /// it is null until that call.
        /// </summary>
        private BelnoRex _spread;
        /// <summary>
        /// Bubbling, so any ancestor element can handle it by adding a handler for this field.
        /// </summary>
        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent("ComboBoxSelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorSelector));
        public static readonly RoutedEvent ItemClickedEvent = EventManager.RegisterRoutedEvent("ItemClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorSelector));
        /// <summary>
        /// Both label overrides start empty; GenerateColorCollection only applies them when they
        /// are non-empty, so the resource-file text stays otherwise.
        /// </summary>
        private string _noFillContent = string.Empty;
        private string _moreColorContent = string.Empty;
        /// <summary>
        /// Defaults to black; the SelectedColor setter compares a resolved color against it to
        /// decide whether the Automatic button shows checked.
        /// </summary>
        public static readonly DependencyProperty AutomaticColorProperty = DependencyProperty.Register("AutomaticColor", typeof(System.Windows.Media.Color), typeof(ComboxColorControl), new UIPropertyMetadata(System.Windows.Media.Colors.Black, new PropertyChangedCallback(OnAutomaticColorChanged)));
        public static readonly RoutedEvent AutomaticColorChangedEvent = EventManager.RegisterRoutedEvent("AutomaticColorChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(System.Windows.Media.Color));

        /// <summary>
        /// When true, More Colors opens on black for an undefined selection; when false, on white.
        /// </summary>
        public bool IsForeColor { get; set; }

        /// <summary>
        /// Write-only; it must be set before GenerateColorCollection runs, because only that method
        /// copies it into the label.
        /// </summary>
        public string NoFillContent
        {
            set
            {
                // Null or empty input is ignored, so an earlier value or the resource text is
                // kept.
                if (!string.IsNullOrEmpty(value))
                {
                    _noFillContent = value;
                }
            }
        }

        /// <summary>
        /// Write-only and, like NoFillContent, applied to the label only by a later
        /// GenerateColorCollection call.
        /// </summary>
        public string MoreColorContent
        {
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _moreColorContent = value;
                }
            }
        }

        public ComboxColorControl()
        {
            // Set before InitializeComponent so that bindings in the markup resolve against this
            // control itself.
            this.DataContext = this;
            this.InitializeComponent();
            // Must follow InitializeComponent, since the named labels it fills exist only after
            // the markup is loaded.
            this.InitResource();

            // C# overload resolution binds these subscriptions to the RoutedEventArgs overload
            // below, which only re-raises SelectedColorChanged without updating _selectedColor.
            this.themedColor.SelectedColorChanged += new RoutedEventHandler(this.colorPicker_OnSelectionChange);
            this.detailThemedColor.SelectedColorChanged += new RoutedEventHandler(this.colorPicker_OnSelectionChange);
            this.standardColor.SelectedColorChanged += new RoutedEventHandler(this.colorPicker_OnSelectionChange);

            // Every focusable child routes its GotFocus into a handler that marks the event
            // handled.
            this.themedColor.GotFocus += this.childrenGotFocus;
            this.detailThemedColor.GotFocus += this.childrenGotFocus;
            this.standardColor.GotFocus += this.childrenGotFocus;

            this.AutomaticButton.GotFocus += this.childrenGotFocus;
            this.NoFillButton.GotFocus += this.childrenGotFocus;
            this.MoreColorButton.GotFocus += this.childrenGotFocus;

        }

        private void childrenGotFocus(object sender, RoutedEventArgs e)
        {
            // Stops the bubbling GotFocus from a child reaching handlers further up the tree that
            // do not ask for handled events.
            e.Handled = true;
        }

        private void InitResource()
        {
            this.lblAutomatic.Content = ResourceManagers.ConditionalFormatting.GetString("CellValueRule_Automatic");
            this.lblStandardColors.Content = ResourceManagers.ConditionalFormatting.GetString("ComboxColorControl.StandardColors");
            this.lblMoreColor.Content = ResourceManagers.ConditionalFormatting.GetString("ComboxColorControl.MoreColor");
            this.lblNoFill.Content = ResourceManagers.ConditionalFormatting.GetString("ComboxColorControl.NoFill");
            this.lblThemeColor.Content = ResourceManagers.ConditionalFormatting.GetString("ComboxColorControl.ThemeColor");
        }

        /// <summary>
        /// The flag is passed as showAutomatic, so a background-color picker shows the Automatic
        /// row and a fore-color picker hides it; No Fill is always hidden and More Colors always
        /// shown.
        /// </summary>
        public ComboxColorControl(BelnoRex spread, bool isBackgroundColor = false) : this()
        {
            this.IsForeColor = !isBackgroundColor;

            this.GenerateColorCollection(spread, isBackgroundColor, false, true);
        }

        /// <summary>
        /// Fixes the width at 191, stores the spread, initializes the three selectors with their
        /// color types and collapses grid rows 0, 3 and 4 for sections that are turned off. Hiding
        /// a section also hides its button, which turns off its keyboard shortcut in
        /// ProcessKeyDown, because that code checks Visibility.
        /// </summary>
        public void GenerateColorCollection(BelnoRex spread, bool showAutomatic = true, bool showNofill = false, bool showMoreColor = true)
        {
            base.Width = 191;
            this._spread = spread;
            GrapeCity.Spreadsheet.IWorkbook workbook = spread.Workbook;
            // Creates tint-free Spreadsheet colors for the first ten ThemeColors enum values.
            GrapeCity.Core.ThemeColors[] colorValues = (GrapeCity.Core.ThemeColors[])Enum.GetValues(typeof(GrapeCity.Core.ThemeColors));
            object[] themeColors = new object[colorValues.Length - 2];
            for (int i = 0; i < 10; i++)
            {
                themeColors[i] = GrapeCity.Spreadsheet.Color.FromThemeColor(colorValues[i], 0.0);
            }
            this.themedColor.Initialize(spread, ColorSelector.ColorType.ThemeColor);
            this.detailThemedColor.Initialize(spread, ColorSelector.ColorType.ThemeColorWithTintEffect);
            this.standardColor.Initialize(spread, ColorSelector.ColorType.StandardColor);

            if (!showAutomatic)
            {
                // With the Automatic row gone, the theme-color label's border is removed, since it
                // is now the top of the panel.
                this.lblThemeColor.BorderThickness = new Thickness(0);
                this.wrapper.RowDefinitions[0].Height = new GridLength(0);
                this.AutomaticButton.Visibility = Visibility.Collapsed;
            }
            if (!showNofill)
            {
                this.wrapper.RowDefinitions[3].Height = new GridLength(0);
                this.sepNofill.Visibility = Visibility.Collapsed;
                this.NoFillButton.Visibility = Visibility.Collapsed;
            }
            if (!showMoreColor)
            {
                this.wrapper.RowDefinitions[4].Height = new GridLength(0);
                this.sepMoreColor.Visibility = Visibility.Collapsed;
                this.MoreColorButton.Visibility = Visibility.Collapsed;

            }
            // Custom captions are applied last so they override the resource text set in the
            // constructor.
            if (!string.IsNullOrEmpty(_noFillContent))
            {
                this.lblNoFill.Content = this._noFillContent;
            }
            if (!string.IsNullOrEmpty(_moreColorContent))
            {
                this.lblMoreColor.Content = this._moreColorContent;
            }
        }

        public void RaiseSelectedColorChanged()
        {
            // The control itself is the source, so handlers read the new value from SelectedColor
            // rather than from the event args.
            base.RaiseEvent(new RoutedEventArgs(SelectedColorChangedEvent, this));
        }

        public event RoutedEventHandler SelectedColorChanged
        {
            add
            {
                base.AddHandler(SelectedColorChangedEvent, value);
            }
            remove
            {
                base.RemoveHandler(SelectedColorChangedEvent, value);
            }
        }

        public void RaiseItemClicked()
        {
            // Raised on every completed pick, even when the color did not change, so a host can
            // use it to close the drop-down.
            base.RaiseEvent(new RoutedEventArgs(ItemClickedEvent, this));
        }

        public event RoutedEventHandler ItemClicked
        {
            add
            {
                base.AddHandler(ItemClickedEvent, value);
            }
            remove
            {
                base.RemoveHandler(ItemClickedEvent, value);
            }
        }

        [Obfuscation(Exclude = true)]
        private void colorPicker_OnSelectionChange(object sender, EventArgs e)
        {
            // Senders that are not ColorSelector instances are ignored.
            ColorSelector picker = sender as ColorSelector;
            if (picker != null)
            {
                object oldValue = this.SelectedColor;
                this.SelectedColor = picker.SelectedColor;
                // Both operands are typed object, so this compares references and not color
                // values.
                if (oldValue != this.SelectedColor)
                {
                    this.RaiseSelectedColorChanged();
                }
            }
        }


        /// <summary>
        /// Holds the current choice as a Spreadsheet Color in normal use; click and key handlers
        /// write it directly, skipping the setter's highlighting logic.
        /// </summary>
        public object _selectedColor;
        public object SelectedColor
        {
            get
            {
                return this._selectedColor;
            }
            // Clears every selector highlight and both toggle buttons, then shows the value in the
            // matching place. A value that is not a Spreadsheet Color, including null, leaves
            // _selectedColor unchanged after everything is cleared.
            set
            {
                this.detailThemedColor.ClearSelection();
                this.standardColor.ClearSelection();
                this.themedColor.ClearSelection();
                this.NoFillButton.IsChecked = false;
                this.AutomaticButton.IsChecked = false;
                if (value is GrapeCity.Spreadsheet.Color)
                {
                    GrapeCity.Spreadsheet.Color c = (GrapeCity.Spreadsheet.Color)value;
                    // Resolves the color against the workbook and checks Automatic when it equals
                    // AutomaticColor, so with the default, a value that resolves to black checks
                    // it.
                    this.AutomaticButton.IsChecked = SpreadsheetHelper.ToPlatformColor(c, (GrapeCity.Spreadsheet.Workbook)this._spread.Workbook).Equals(this.AutomaticColor);
                    switch (c.Type)
                    {
                        case GrapeCity.Spreadsheet.ColorType.Standard:
                            this.standardColor.SelectedColor = c;
                            // Falls back to the passed value when the standard grid has no
                            // selection for it afterwards.
                            this._selectedColor = this.standardColor.SelectedColor == null ? value : this.standardColor.SelectedColor;
                            return;
                        case GrapeCity.Spreadsheet.ColorType.Theme:
                            // The tint picks the grid: a theme color with Tint 0.4 goes to the
                            // tinted grid, while Tint 0.0 highlights the single theme row.
                            if (c.Tint != 0.0)
                            {
                                this.detailThemedColor.SelectedColor = c;
                                this._selectedColor = this.detailThemedColor.SelectedColor;
                            }
                            else
                            {
                                this.themedColor.SelectedColor = c;
                                this._selectedColor = this.themedColor.SelectedColor;
                            }
                            return;
                        default:
                            // For the undefined colors, the toggles show which one it is; this
                            // replaces the Automatic check computed above.
                            if (c.IsNoDefinedColor())
                            {
                                this.NoFillButton.IsChecked = c.IsEmpty();
                                this.AutomaticButton.IsChecked = c.IsAutoColor();
                                this._selectedColor = c;
                            }
                            else
                            {
                                this._selectedColor = value;
                            }
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// Turns SelectedColor into a media color: a Spreadsheet color is resolved through the
        /// spread's shared objects, a media color is passed through, and anything else, null
        /// included, gives black.
        /// </summary>
        private System.Windows.Media.Color GetSelectColor()
        {
            System.Windows.Media.Color currentColor;
            GrapeCity.Spreadsheet.Color spreadColor;
            object power = this.SelectedColor;
            if (power is GrapeCity.Spreadsheet.Color)
            {
                spreadColor = (GrapeCity.Spreadsheet.Color)power;
                currentColor = this._spread.SharedObjects.GetColor(ref spreadColor);
            }
            else
            {
                power = this.SelectedColor;
                if (power is System.Windows.Media.Color)
                {
                    System.Windows.Media.Color color = (System.Windows.Media.Color)power;
                    currentColor = color;
                }
                else
                {
                    currentColor = System.Windows.Media.Colors.Black;
                }
            }
            return currentColor;
        }
        private void MoreColorProcess()
        {
            // Opens the full color dialog seeded with the current color, or with black or white,
            // per IsForeColor, when nothing is defined.
            ColorsDialog colorDialog = new ColorsDialog();

            // A null selection, or No Fill or Automatic, takes the else branch.
            if (this.SelectedColor != null && !((GrapeCity.Spreadsheet.Color)this.SelectedColor).IsNoDefinedColor())
            {
                colorDialog.SelectedColor = colorDialog.CurrentColor = GetSelectColor();
            }
            else
            {
                colorDialog.SelectedColor = colorDialog.CurrentColor = this.IsForeColor ? Colors.Black : Colors.White;
            }

            colorDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // ShowDialog is modal, so the code below runs only after the dialog closes; a cancel
            // or close returns false or null and leaves the selection as it was.
            bool? isOk = colorDialog.ShowDialog();
            if (isOk.HasValue && isOk.Value)
            {
                if (colorDialog.SelectedColor.HasValue)
                {
                    System.Windows.Media.Color color = colorDialog.SelectedColor.Value;
                    // Only R, G and B are passed on, so the dialog color's alpha channel is not
                    // carried into the Spreadsheet color; the setter's default branch stores it
                    // as-is.
                    this.SelectedColor = GrapeCity.Spreadsheet.Color.FromArgb(color.R, color.G, color.B);
                    this.detailThemedColor.ClearSelection();
                    this.standardColor.ClearSelection();
                    this.themedColor.ClearSelection();
                    // ItemClicked fires before SelectedColorChanged, the same order as the button
                    // and key handlers use.
                    this.RaiseItemClicked();
                    this.RaiseSelectedColorChanged();
                }
            }
            // Reset in every case, so the toggle button acts as a push button and never stays
            // checked.
            this.MoreColorButton.IsChecked = false;
        }

        [Obfuscation(Exclude = true)]
        private void MoreColorButton_Click(object sender, RoutedEventArgs e)
        {
            this.MoreColorProcess();
        }

        [Obfuscation(Exclude = true)]
        private void colorPicker_OnSelectionChange(object sender, RoutedEventArgs e)
        {
            // Raises the event only; it does not read the selector's color into _selectedColor.
            this.RaiseSelectedColorChanged();
        }

        /// <summary>
        /// Writes the field directly instead of going through SelectedColor, so selector highlights
        /// are not cleared, and both events fire even if No Fill was already chosen.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void NoFillButton_Click(object sender, RoutedEventArgs e)
        {
            this._selectedColor = GrapeCity.Spreadsheet.Color.Empty;
            // Kept unchecked so the toggle behaves like a plain button.
            this.NoFillButton.IsChecked = false;

            this.RaiseItemClicked();
            this.RaiseSelectedColorChanged();
        }

        [Obfuscation(Exclude = true)]
        private void AutomaticButton_Click(object sender, RoutedEventArgs e)
        {
            this.AutomaticButton.IsChecked = false;
            this._selectedColor = GrapeCity.Spreadsheet.Color.Auto;

            this.RaiseItemClicked();
            this.RaiseSelectedColorChanged();

        }

        /// <summary>
        /// Takes the clicked selector's color and clears the other two grids, so only one highlight
        /// shows at a time. SelectedColorChanged fires only when the stored reference changes,
        /// while ItemClicked fires after any click, even from a sender that is not a ColorSelector.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void ColorButtonClick(object sender, RoutedEventArgs e)
        {
            object prev = this.SelectedColor;
            ColorSelector selector = sender as ColorSelector;
            if (selector != null)
            {
                switch (selector.ColorSelectorType)
                {
                    case ColorSelector.ColorType.ThemeColor:
                        this._selectedColor = selector.SelectedColor;
                        this.detailThemedColor.ClearSelection();
                        this.standardColor.ClearSelection();
                        if (prev != this._selectedColor)
                        {
                            this.RaiseSelectedColorChanged();
                        }
                        break;
                    case ColorSelector.ColorType.ThemeColorWithTintEffect:
                        this._selectedColor = selector.SelectedColor;
                        this.themedColor.ClearSelection();
                        this.standardColor.ClearSelection();
                        if (prev != this._selectedColor)
                        {
                            this.RaiseSelectedColorChanged();
                        }
                        break;
                    case ColorSelector.ColorType.StandardColor:
                        this._selectedColor = selector.SelectedColor;
                        this.detailThemedColor.ClearSelection();
                        this.themedColor.ClearSelection();
                        if (prev != this._selectedColor)
                        {
                            this.RaiseSelectedColorChanged();
                        }
                        break;
                }
            }
            this.RaiseItemClicked();
        }

        /// <summary>
        /// Changing it raises AutomaticColorChanged but does not recheck the Automatic button for
        /// the current selection; that happens only on the next SelectedColor assignment.
        /// </summary>
        public System.Windows.Media.Color AutomaticColor
        {
            get
            {
                return (System.Windows.Media.Color)base.GetValue(AutomaticColorProperty);
            }
            set
            {
                base.SetValue(AutomaticColorProperty, value);
            }
        }

        /// <summary>
        /// Static callback from the property metadata; it re-raises the change as a bubbling routed
        /// event from the control instance.
        /// </summary>
        private static void OnAutomaticColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ComboxColorControl control = d as ComboxColorControl;
            if (AutomaticColorChangedEvent != null)
            {
                control.RaiseEvent(new RoutedEventArgs(AutomaticColorChangedEvent, control));
            }
        }

        public event RoutedEventHandler AutomaticColorChanged
        {
            add
            {
                base.AddHandler(AutomaticColorChangedEvent, value);
            }
            remove
            {
                base.RemoveHandler(AutomaticColorChangedEvent, value);
            }
        }

        /// <summary>
        /// Runs the shortcuts in the tunneling preview phase before the base handler, so a key
        /// pressed while focus is on any child is caught first.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            this.ProcessKeyDown(this, e);
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Plain letter shortcuts, matched on the key alone with no modifier check: A picks
        /// Automatic, M opens More Colors and N picks No Fill. Each acts only when its button is
        /// visible and then marks the key handled; any other key passes through untouched.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public void ProcessKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.A:
                    if (this.AutomaticButton.Visibility == Visibility.Visible)
                    {
                        this.AutomaticButton.IsChecked = false;
                        this._selectedColor = GrapeCity.Spreadsheet.Color.Auto;

                        this.RaiseItemClicked();
                        this.RaiseSelectedColorChanged();
                        e.Handled = true;
                    }
                    break;
                case Key.M:
                    if (this.MoreColorButton.Visibility == Visibility.Visible)
                    {
                        this.MoreColorProcess();
                        e.Handled = true;
                    }
                    break;
                case Key.N:
                    if (this.NoFillButton.Visibility == Visibility.Visible)
                    {
                        this._selectedColor = GrapeCity.Spreadsheet.Color.Empty;
                        this.NoFillButton.IsChecked = false;

                        this.RaiseItemClicked();
                        this.RaiseSelectedColorChanged();
                        e.Handled = true;
                    }

                    break;
            }
        }
    }
    /// <summary>
    /// Lets bindings turn a media Color into a brush and back.
    /// </summary>
    public class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed media Color; the unboxing cast gives a new SolidColorBrush
            // on each call.
            return new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Reads the color back from a SolidColorBrush; the value is expected to be that brush
            // type.
            return (value as System.Windows.Media.SolidColorBrush).Color;
        }
    }
}
