/*
 * Implements a drop-down picker menu that wraps a ComboxColorControl. Below the colors it adds
 * either a picture-fill item or submenus for line weight, dash style and arrow. Mouse clicks, the
 * inner color control's events and key presses all end in PickItem, which stores the picked value
 * in the object-typed SelectedObject property and raises ItemClicked; the property callback then
 * raises SelectedObjectChanged. Layout is settled once, the first time the inner color control
 * loads, from the flags given to the constructor or AttachSpread, so those must be set before the
 * menu is first shown. Keyboard navigation is a hand-written state machine keyed on
 * _activedControl, which records which section or submenu holds the highlight.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using GrapeCity.Wpf.SpreadSheet.UI;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    /// <summary>
    /// Interaction logic for FillControl.xaml
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public partial class FillControl : Menu
    {
        #region private fields

        /// <summary>
        /// Spreadsheet passed to the inner color control's GenerateColorCollection when that
        /// control first loads. It is set by the three-argument constructor or by AttachSpread.
        /// </summary>
        BelnoRex _spread;
        /// <summary>
        /// Chooses the layout in ComboxColorControl_Loaded. False shows the picture item; true
        /// shows the weight and dash submenus instead. It is also copied into the color control's
        /// IsForeColor.
        /// </summary>
        bool _isForeColor;
        /// <summary>
        /// Matters only when _isForeColor is true: it hides the arrow submenu and selects the
        /// shorter height.
        /// </summary>
        bool _isText;

        /// <summary>
        /// Last line settings chosen. They are kept across openings so ComboxColorControl_Loaded
        /// can re-check the matching item. Null means nothing is checked.
        /// </summary>
        private GrapeCity.Drawing.DashStyle? _dashType = null;
        private double? _lineW = null;
        /// <summary>
        /// Arrow choice as stored by SetSelected: 0, or 4 through 10. Values 1 to 3, and any
        /// others, match no item and leave every arrow unchecked.
        /// </summary>
        private int? _arrowIndex = null;

        /// <summary>
        /// Backing store of SelectedColor. It is filled from SelectedObject when a
        /// Spreadsheet.Color is picked, and pushed into the color control whenever that control
        /// loads.
        /// </summary>
        private GrapeCity.Spreadsheet.Color? _selectedColor = null;

        /// <summary>
        /// Guards the one-time setup in ComboxColorControl_Loaded, which would otherwise repeat on
        /// every load of the inner control.
        /// </summary>
        private bool _isAttached = false;

        /// <summary>
        /// The inner color control, recorded at the end of its Loaded handler. Until then the label
        /// setters only store their text, and the A, M and N cases in ProcessKeyDown need it to
        /// have loaded.
        /// </summary>
        private ComboxColorControl _colorControl = null;

        /// <summary>
        /// Keyboard-navigation cursor: the color section, button, picture item or outline submenu
        /// header that holds the highlight. Null means nothing is highlighted, so the next Down
        /// starts at the automatic button and the next Up at the last visible item.
        /// </summary>
        private IInputElement _activedControl = null;

        /// <summary>
        /// Shorthand for this control's localized strings; LoadResource, the Loaded handler and the
        /// file dialog all read from it.
        /// </summary>
        System.Resources.ResourceManager resourceManager => UI.ResourceManagers.FillControl;

        #endregion

        #region public attributes

        /// <summary>
        /// Write-only label for the no-fill button. Null or empty values are ignored, so a blank
        /// assignment cannot wipe the loaded text. The value is forwarded at once if the color
        /// control exists; otherwise ComboxColorControl_Loaded applies the stored text.
        /// </summary>
        public string NoFillContent
        {
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _noFillContent = value;
                    if (_colorControl != null)
                    {
                        _colorControl.NoFillContent = value;
                    }
                }
            }
        }

        /// <summary>
        /// Works like NoFillContent, for the label of the more-colors button.
        /// </summary>
        public string MoreColorContent
        {
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _moreColorContent = value;
                    if (_colorControl != null)
                    {
                        _colorControl.MoreColorContent = value;
                    }
                }
            }
        }

        private string _noFillContent = string.Empty;

        private string _moreColorContent = string.Empty;

        #endregion

        #region Constructor

        /// <summary>
        /// Used by XAML. The spreadsheet and mode flags must then come from AttachSpread before the
        /// inner control first loads.
        /// </summary>
        public FillControl()
        {
            // Must run before LoadResource, which writes headers and tooltips onto the named menu
            // items that InitializeComponent creates.
            this.InitializeComponent();

            // Sets the default labels through the public setters, so a later non-empty assignment
            // overrides them.
            LoadResource();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so components and texts exist before the
        /// spreadsheet and flags are stored.
        /// </summary>
        public FillControl(BelnoRex spread, bool isForeColor = false, bool isText = false)
            : this()
        {
            _spread = spread;
            _isForeColor = isForeColor;
            _isText = isText;
        }

        /// <summary>
        /// Fills headers and tooltips from resources. Items are addressed by position, so the item
        /// order in the markup must match the order of the resource keys used here.
        /// </summary>
        private void LoadResource()
        {
            NoFillContent = UI.ResourceManagers.FillControl.GetString("NoFill");
            MoreColorContent = UI.ResourceManagers.FillControl.GetString("MoreFillColor");

            btnPicture.Header = resourceManager.GetString("Picture");

            btnFormat_SsOutlineWeigth.Header = resourceManager.GetString("btnFormat_SsOutlineWeight.Text");
            // The nine weight labels are indexed by position. The weight submenu must hold at most
            // nine items, or weightContents[i] throws, and every item must be a MenuItem, or the
            // cast gives null.
            var weightContents = new string[] { resourceManager.GetString("Weight0_25.Text"),
            resourceManager.GetString("Weight0_5.Text"),
            resourceManager.GetString("Weight0_75.Text"),
            resourceManager.GetString("Weight1.Text"),
            resourceManager.GetString("Weight1_5.Text"),
            resourceManager.GetString("Weight2_25.Text"),
            resourceManager.GetString("Weight3.Text"),
            resourceManager.GetString("Weight4_5.Text"),
            resourceManager.GetString("Weight6.Text")};
            for (int i = 0, end = btnFormat_SsOutlineWeigth.Items.Count; i < end; i++)
            {
                var menuItem = btnFormat_SsOutlineWeigth.Items[i] as MenuItem;
                // Each weight item shows the same localized text as both its header and its
                // tooltip.
                menuItem.ToolTip = new EnhancedToolTip() { Content = weightContents[i] };
                menuItem.Header = weightContents[i];
            }

            btnFormat_SsOutlineDashes.Header = resourceManager.GetString("btnFormat_SsOutlineDashes.Text");
            // Dash tooltip keys are one-based: item 0 reads btnFormat_SsOutlineDashes1.ToolTip and
            // item 7 reads btnFormat_SsOutlineDashes8.ToolTip.
            for (int i = 0, end = btnFormat_SsOutlineDashes.Items.Count; i < end; i++)
            {
                (btnFormat_SsOutlineDashes.Items[i] as MenuItem).ToolTip = new EnhancedToolTip() { Content = resourceManager.GetString($"btnFormat_SsOutlineDashes{(i + 1)}.ToolTip") };
            }

            btnFormat_SsOutlineArrows.Header = resourceManager.GetString("btnFormat_SsOutlineArrows.Text");
            (btnFormat_SsOutlineArrows.Items[0] as MenuItem).ToolTip = new EnhancedToolTip() { Content = resourceManager.GetString($"btnFormat_SsOutlineArrows{(1)}.ToolTip") };
            // Arrow key numbering skips 2 to 4. Item 0 uses key 1. tempIndex starts at 4 and is
            // bumped before use, so item 1 reads key 5 and item 2 reads key 6. This matches the
            // btnArrow1 and btnArrow5 onward item names and the indices 0, 4, 5 and so on set in
            // SetSelected.
            var tempIndex = 4;
            for (int i = 1, end = btnFormat_SsOutlineArrows.Items.Count; i < end; i++)
            {
                tempIndex += 1;
                (btnFormat_SsOutlineArrows.Items[i] as MenuItem).ToolTip = new EnhancedToolTip() { Content = resourceManager.GetString($"btnFormat_SsOutlineArrows{tempIndex}.ToolTip") };
            }

        }

        #endregion

        #region attributes

        /// <summary>
        /// The last value picked: a Spreadsheet.Color, a file path string, a double weight, a
        /// DashStyle, an int arrow index, or null. Consumers tell them apart by runtime type.
        /// </summary>
        public object SelectedObject
        {
            get { return this.GetValue(SelectedObjectProperty); }
            set
            {
                // SelectedColor follows only through this wrapper. A direct SetValue call or a
                // binding changes the stored value without touching SelectedColor.
                this.SetValue(SelectedObjectProperty, value);
                // Any non-color pick, such as a weight or a path, clears SelectedColor. After
                // choosing a weight, SelectedColor is null even if a color was chosen earlier.
                if (value is Spreadsheet.Color)
                {
                    var c = (Spreadsheet.Color)value;
                    SelectedColor = c;
                }
                else
                {
                    SelectedColor = null;
                }
                // Every pick ends keyboard navigation, so the next arrow key starts again from the
                // top or the bottom of the cycle.
                _activedControl = null;
            }
        }

        /// <summary>
        /// Common end point of every selection path. It stores the value, which raises
        /// SelectedObjectChanged through the property callback only if the value differs from the
        /// old one, and then always raises ItemClicked.
        /// </summary>
        private void PickItem(object item)
        {
            SelectedObject = item;
            RaiseItemClicked();
        }


        #endregion

        #region public attributes

        /// <summary>
        /// These four properties are plain CLR properties. Setting them raises no event and changes
        /// no check mark until the inner color control loads again.
        /// </summary>
        public GrapeCity.Drawing.DashStyle? DashType
        {
            get { return _dashType; }
            set { _dashType = value; }
        }

        public double? LineWeight
        {
            get { return _lineW; }
            set { _lineW = value; }
        }

        public int? ArrowIndex
        {
            get { return _arrowIndex; }
            set { _arrowIndex = value; }
        }

        public GrapeCity.Spreadsheet.Color? SelectedColor
        {
            get { return _selectedColor; }
            set { _selectedColor = value; }
        }

        #endregion

        #region public functions

        /// <summary>
        /// Makes the same assignments as the three-argument constructor, for instances created from
        /// XAML. It affects layout only if called before the inner color control first loads,
        /// because that setup runs once.
        /// </summary>
        public void AttachSpread(BelnoRex spread, bool isForeColor = false, bool isText = false)
        {
            _spread = spread;
            _isForeColor = isForeColor;
            _isText = isText;
        }

        #endregion

        /// <summary>
        /// Raises SelectedObjectChanged without any change of value. Callers use it after PickItem
        /// so listeners hear of a pick even when the value equals the previous one and the property
        /// callback stayed silent.
        /// </summary>
        public void RaiseSelectedColorChanged()
        {
            this.RaiseEvent(new RoutedEventArgs(SelectedObjectChangedEvent, this));
        }

        /// <summary>
        /// Property-changed callback, which WPF calls only when the effective value changes. The
        /// event is raised on the control whose property changed.
        /// </summary>
        private static void OnSelectedObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FillControl c = d as FillControl;
            if (SelectedObjectChangedEvent != null)
            {
                c.RaiseEvent(new RoutedEventArgs(SelectedObjectChangedEvent, c));
            }
        }

        /// <summary>
        /// Bubbling event shared by the property callback and RaiseSelectedColorChanged, so one
        /// pick can raise it twice.
        /// </summary>
        public event RoutedEventHandler SelectedObjectChanged
        {
            add { this.AddHandler(SelectedObjectChangedEvent, value); }
            remove { this.RemoveHandler(SelectedObjectChangedEvent, value); }
        }

        #region Event

        /// <summary>
        /// Raised after every pick and on Escape. It bubbles to ancestors.
        /// </summary>
        public void RaiseItemClicked()
        {
            this.RaiseEvent(new RoutedEventArgs(ItemClickedEvent, this));
        }

        public event RoutedEventHandler ItemClicked
        {
            add { this.AddHandler(ItemClickedEvent, value); }
            remove { this.RemoveHandler(ItemClickedEvent, value); }
        }

        #endregion

        /// <summary>
        /// Registered under the name "SelectedColor" with type object. The default is a
        /// System.Windows.Media.Color rather than a Spreadsheet color, so before any pick
        /// SelectedObject returns that black value while SelectedColor stays null.
        /// </summary>
        public static readonly DependencyProperty SelectedObjectProperty =
            DependencyProperty.Register("SelectedColor", typeof(object), typeof(FillControl), new UIPropertyMetadata(Colors.Black, OnSelectedObjectChanged));

        public static readonly RoutedEvent SelectedObjectChangedEvent = EventManager.RegisterRoutedEvent("SelectedObjectChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FillControl));

        public static readonly RoutedEvent ItemClickedEvent = EventManager.RegisterRoutedEvent("ItemClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FillControl));

        /// <summary>
        /// Color shown on the automatic button. It is copied into the inner color control every
        /// time that control loads.
        /// </summary>
        public static readonly DependencyProperty AutomaticColorProperty =
            DependencyProperty.Register("AutomaticColor", typeof(System.Windows.Media.Color), typeof(FillControl), new UIPropertyMetadata(Colors.Black));

        public System.Windows.Media.Color AutomaticColor
        {
            get { return (System.Windows.Media.Color)GetValue(AutomaticColorProperty); }
            set { SetValue(AutomaticColorProperty, value); }
        }

        /// <summary>
        /// Marks the mouse-up as handled, so routing stops here and ancestor handlers that ignore
        /// handled events never see it.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void ComboxColorControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// A swatch click in the inner control records the color and raises ItemClicked. It sets
        /// only SelectedColor, not SelectedObject, so SelectedObjectChanged comes from
        /// comboxColorControl_SelectedColorChanged instead.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void ComboxColorControl_ItemClicked(object sender, RoutedEventArgs e)
        {
            var control = sender as ComboxColorControl;
            SelectedColor = (Spreadsheet.Color)control.SelectedColor;
            _activedControl = null;
            this.RaiseEvent(new RoutedEventArgs(ItemClickedEvent, this));
        }

        /// <summary>
        /// Runs each time the inner color control loads. The first run configures labels, palettes
        /// and layout. Every run resets the color selection and re-checks the items that match the
        /// stored weight, dash, arrow and color.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void ComboxColorControl_Loaded(object sender, RoutedEventArgs e)
        {
            var control = sender as ComboxColorControl;

            (control.lblAutomatic as ContentControl).Content = resourceManager.GetString("btnAutomatic");
            // Cleared first, so a highlight from the previous opening does not linger when
            // SelectedColor has no value.
            control.SelectedColor = null;
            control.AutomaticColor = AutomaticColor;

            // One-time setup, skipped on later loads. Changing the flags after the first load
            // therefore does not change the layout.
            if (!_isAttached)
            {
                control.AutomaticColor = AutomaticColor;
                control.IsForeColor = _isForeColor;
                if (!string.IsNullOrEmpty(_noFillContent))
                {
                    control.NoFillContent = _noFillContent;
                }
                if (!string.IsNullOrEmpty(_moreColorContent))
                {
                    control.MoreColorContent = _moreColorContent;
                }
                // Builds the palettes. It needs _spread to have been set by the constructor or
                // AttachSpread before this first load.
                control.GenerateColorCollection(_spread, true, true, true);
                // Fill mode shows only the picture item below the colors and uses the shortest
                // height, 315.
                if (!_isForeColor)
                {
                    btnFormat_SsOutlineWeigth.Visibility = Visibility.Collapsed;
                    btnFormat_SsOutlineDashes.Visibility = Visibility.Collapsed;
                    btnFormat_SsOutlineArrows.Visibility = Visibility.Collapsed;
                    btnPicture.Visibility = Visibility.Visible;
                    this.Height = 315;
                }
                else
                {
                    btnFormat_SsOutlineWeigth.Visibility = Visibility.Visible;
                    btnFormat_SsOutlineDashes.Visibility = Visibility.Visible;
                    btnPicture.Visibility = Visibility.Collapsed;
                    // Outline mode grows with the submenus shown: 344 for text, which has weight
                    // and dashes only, and 380 when arrows are shown too.
                    if (_isText)
                    {
                        this.Height = 344;
                        btnFormat_SsOutlineArrows.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        btnFormat_SsOutlineArrows.Visibility = Visibility.Visible;
                        this.Height = 380;
                    }

                }
                _isAttached = true;
            }

            // Unchecks every outline item, so only the current values end up checked below.
            ClearChecked();
            if (SelectedColor.HasValue)
            {
                // Pushes the stored color back so the inner control highlights it on reopening.
                control.SelectedColor = SelectedColor.Value;
            }
            // Uses exact double comparison. The weight must be one of the nine values SetSelected
            // produces; any other value, such as 2.0, leaves no weight checked.
            if (LineWeight.HasValue)
            {
                switch (_lineW)
                {
                    case 0.25d:
                        btnWeight1.IsChecked = true;
                        break;
                    case 0.5d:
                        btnWeight2.IsChecked = true;
                        break;
                    case 0.75d:
                        btnWeight3.IsChecked = true;
                        break;
                    case 1.0d:
                        btnWeight4.IsChecked = true;
                        break;
                    case 1.5d:
                        btnWeight5.IsChecked = true;
                        break;
                    case 2.25d:
                        btnWeight6.IsChecked = true;
                        break;
                    case 3.0d:
                        btnWeight7.IsChecked = true;
                        break;
                    case 4.5d:
                        btnWeight8.IsChecked = true;
                        break;
                    case 6.0d:
                        btnWeight9.IsChecked = true;
                        break;
                }
            }
            // Each dash style maps to one item in submenu order; a style outside these eight
            // leaves nothing checked.
            if (DashType.HasValue)
            {
                switch (_dashType)
                {
                    case GrapeCity.Drawing.DashStyle.Solid:
                        btnDashes1.IsChecked = true;
                        break;
                    case GrapeCity.Drawing.DashStyle.RoundDot:
                        btnDashes2.IsChecked = true;
                        break;
                    case GrapeCity.Drawing.DashStyle.SquareDot:
                        btnDashes3.IsChecked = true;
                        break;
                    case GrapeCity.Drawing.DashStyle.Dash:
                        btnDashes4.IsChecked = true;
                        break;
                    case GrapeCity.Drawing.DashStyle.LongDash:
                        btnDashes5.IsChecked = true;
                        break;
                    case GrapeCity.Drawing.DashStyle.DashDot:
                        btnDashes6.IsChecked = true;
                        break;
                    case GrapeCity.Drawing.DashStyle.LongDashDot:
                        btnDashes7.IsChecked = true;
                        break;
                    case GrapeCity.Drawing.DashStyle.LongDashDotDot:
                        btnDashes8.IsChecked = true;
                        break;
                }
            }
            // Only 0 and 4 through 10 map to items, matching the values SetSelected stores; any
            // other index leaves every arrow unchecked.
            if (ArrowIndex.HasValue)
            {
                switch (_arrowIndex)
                {
                    case 0:
                        btnArrow1.IsChecked = true;
                        break;
                    case 4:
                        btnArrow5.IsChecked = true;
                        break;
                    case 5:
                        btnArrow6.IsChecked = true;
                        break;
                    case 6:
                        btnArrow7.IsChecked = true;
                        break;
                    case 7:
                        btnArrow8.IsChecked = true;
                        break;
                    case 8:
                        btnArrow9.IsChecked = true;
                        break;
                    case 9:
                        btnArrow10.IsChecked = true;
                        break;
                    case 10:
                        btnArrow11.IsChecked = true;
                        break;
                }
            }

            // Recorded last, so the label setters and the A, M and N forwarding use this control
            // from now on.
            _colorControl = control;

        }

        /// <summary>
        /// Resets the check marks of every weight, dash and arrow item. The arrow list has no items
        /// for indices 1 to 3.
        /// </summary>
        private void ClearChecked()
        {
            btnWeight1.IsChecked = false;
            btnWeight2.IsChecked = false;
            btnWeight3.IsChecked = false;
            btnWeight4.IsChecked = false;
            btnWeight5.IsChecked = false;
            btnWeight6.IsChecked = false;
            btnWeight7.IsChecked = false;
            btnWeight8.IsChecked = false;
            btnWeight9.IsChecked = false;

            btnDashes1.IsChecked = false;
            btnDashes2.IsChecked = false;
            btnDashes3.IsChecked = false;
            btnDashes4.IsChecked = false;
            btnDashes5.IsChecked = false;
            btnDashes6.IsChecked = false;
            btnDashes7.IsChecked = false;
            btnDashes8.IsChecked = false;

            btnArrow1.IsChecked = false;
            btnArrow5.IsChecked = false;
            btnArrow6.IsChecked = false;
            btnArrow7.IsChecked = false;
            btnArrow8.IsChecked = false;
            btnArrow9.IsChecked = false;
            btnArrow10.IsChecked = false;
            btnArrow11.IsChecked = false;
        }

        /// <summary>
        /// Write-only. Besides enabling or disabling the arrow submenu, it swaps the submenu icon
        /// between two packaged images. The keyboard code checks IsEnabled, so a disabled arrow
        /// submenu is also skipped by R, Down and Up.
        /// </summary>
        public bool EnableArrowItem
        {
            set
            {
                btnFormat_SsOutlineArrows.IsEnabled = value;
                var img = new Image();
                if (value)
                {
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Arrow.png", UriKind.Absolute));
                }
                else
                {
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Arrow1.png", UriKind.Absolute));
                }
                btnFormat_SsOutlineArrows.Icon = img;
            }
        }

        /// <summary>
        /// A click on the picture item opens the image file dialog.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void Picture_Click(object sender, RoutedEventArgs e)
        {
            FileFill();
        }

        /// <summary>
        /// Lets the user choose an image file for a picture fill. It reports null first, then the
        /// chosen path if the dialog returns true. The null pick means choosing the same file again
        /// still changes the property value and raises SelectedObjectChanged. A cancel leaves
        /// SelectedObject null. Each PickItem call raises ItemClicked, so this raises it once or
        /// twice.
        /// </summary>
        private void FileFill()
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Multiselect = true;
            // The localized filter is a format string with two placeholders, filled with the
            // image-files and all-files labels.
            dlg.Filter = string.Format(resourceManager.GetString("FileType.Filter"), resourceManager.GetString("FileType.ImageFiles"), resourceManager.GetString("FileType.AllFiles"));
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            PickItem(null);
            if (dlg.ShowDialog() == true)
            {
                PickItem(dlg.FileName);
            }
        }

        /// <summary>
        /// When one of the three outline submenus closes, its keyboard highlight is cleared, so the
        /// next opening starts with no active item.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void btnFormat_SubmenuClosed(object sender, RoutedEventArgs e)
        {
            if (sender == btnFormat_SsOutlineWeigth)
            {
                DeActivedSubMenu(btnFormat_SsOutlineWeigth);
                return;
            }
            if (sender == btnFormat_SsOutlineArrows)
            {
                DeActivedSubMenu(btnFormat_SsOutlineArrows);
                return;
            }
            if (sender == btnFormat_SsOutlineDashes)
            {
                DeActivedSubMenu(btnFormat_SsOutlineDashes);
                return;
            }
        }

        /// <summary>
        /// Clears the first active item it finds and then stops. Every item must be a TempMenuItem;
        /// any other item makes the cast yield null and the access throw.
        /// </summary>
        private void DeActivedSubMenu(MenuItem parent)
        {
            for (int i = 0, end = parent.Items.Count; i < end; i++)
            {
                if ((parent.Items[i] as TempMenuItem).IsActived)
                {
                    (parent.Items[i] as TempMenuItem).IsActived = false;
                    break;
                }
            }
        }

        /// <summary>
        /// Moves the keyboard highlight inside an open outline submenu and applies it on Enter. It
        /// returns whether the key was consumed, so the caller can fall back to its own handling.
        /// Every item must be a TempMenuItem.
        /// </summary>
        private bool ProcessKeySubMenu(MenuItem parent, KeyEventArgs e)
        {
            // -1 means no item is active yet, as after DeActivedSubMenu.
            int actived = -1;
            Key key = e.Key;
            for (int i = 0, end = parent.Items.Count; i < end; i++)
            {
                if ((parent.Items[i] as TempMenuItem).IsActived)
                {
                    actived = i;
                    break;
                }
            }

            // Down wraps around. With three items, active 0 moves to 1, active 2 goes back to 0,
            // and none active (-1) moves to 0.
            if (key == Key.Down)
            {
                if (actived < parent.Items.Count - 1)//不是最后一个
                {
                    if (actived >= 0)
                    {
                        (parent.Items[actived] as TempMenuItem).IsActived = false;
                    }
                    (parent.Items[actived + 1] as TempMenuItem).IsActived = true;
                    e.Handled = true;

                }
                else//是最后一个
                {
                    if (actived >= 0)
                    {
                        (parent.Items[actived] as TempMenuItem).IsActived = false;
                    }
                    (parent.Items[0] as TempMenuItem).IsActived = true;
                    e.Handled = true;

                }
            }
            else if (key == Key.Up)
            {
                // Up wraps the other way. Active 2 moves to 1, while active 0 or none active (-1)
                // moves to the last item.
                if (actived > 0)//不是第一个
                {
                    if (actived >= 0)
                    {
                        (parent.Items[actived] as TempMenuItem).IsActived = false;
                    }
                    (parent.Items[actived - 1] as TempMenuItem).IsActived = true;
                    e.Handled = true;

                }
                else//是第一个
                {
                    if (actived >= 0)
                    {
                        (parent.Items[actived] as TempMenuItem).IsActived = false;
                    }
                    (parent.Items[parent.Items.Count - 1] as TempMenuItem).IsActived = true;
                    e.Handled = true;

                }
            }
            else if (key == Key.Enter)
            {
                // Enter with no active item is left unhandled. With an active item it checks that
                // item, applies its value through SetSelected and raises both events. SetSelected
                // already raises ItemClicked through PickItem, so ItemClicked fires twice.
                if (actived != -1)
                {
                    if (parent == btnFormat_SsOutlineArrows)
                    {
                        (btnFormat_SsOutlineArrows.Items[actived] as MenuItem).IsChecked = true;
                        SetSelected(btnFormat_SsOutlineArrows.Items[actived] as MenuItem);
                        RaiseItemClicked();
                        RaiseSelectedColorChanged();
                        e.Handled = true;
                    }
                    else if (parent == btnFormat_SsOutlineDashes)
                    {
                        (btnFormat_SsOutlineDashes.Items[actived] as MenuItem).IsChecked = true;
                        SetSelected(btnFormat_SsOutlineDashes.Items[actived] as MenuItem);
                        RaiseItemClicked();
                        RaiseSelectedColorChanged();
                        e.Handled = true;
                    }
                    else if (parent == btnFormat_SsOutlineWeigth)
                    {
                        (btnFormat_SsOutlineWeigth.Items[actived] as MenuItem).IsChecked = true;
                        SetSelected(btnFormat_SsOutlineWeigth.Items[actived] as MenuItem);
                        RaiseItemClicked();
                        RaiseSelectedColorChanged();
                        e.Handled = true;
                    }
                }
            }
            // Returns e.Handled itself rather than a local flag, so it also reports true if an
            // earlier handler had already marked the key.
            return e.Handled;
        }


        /// <summary>
        /// Letter shortcuts. A, M and N go to the inner color control and require it to have
        /// loaded. W, S and R open their submenu only when it is visible (R also needs it enabled),
        /// focus its first item and make it the navigation cursor. P opens the file dialog.
        /// </summary>
        public void ProcessKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.A:
                case Key.M:
                case Key.N:

                    _colorControl.ProcessKeyDown(sender, e);
                    break;
                case Key.W:
                    if (btnFormat_SsOutlineWeigth.Visibility == Visibility.Visible)
                    {
                        _activedControl = btnFormat_SsOutlineWeigth;
                        btnFormat_SsOutlineWeigth.IsSubmenuOpen = true;
                        // Focus on the first item lets ProcessKeySubMenu's Up and Down work at
                        // once.
                        Keyboard.Focus(btnFormat_SsOutlineWeigth.Items[0] as MenuItem);
                        e.Handled = true;
                    }
                    break;
                case Key.S:
                    if (btnFormat_SsOutlineDashes.Visibility == Visibility.Visible)
                    {
                        _activedControl = btnFormat_SsOutlineDashes;
                        btnFormat_SsOutlineDashes.IsSubmenuOpen = true;
                        Keyboard.Focus(btnFormat_SsOutlineDashes.Items[0] as MenuItem);
                        e.Handled = true;
                    }
                    break;
                case Key.R:
                    if (btnFormat_SsOutlineArrows.Visibility == Visibility.Visible && btnFormat_SsOutlineArrows.IsEnabled)
                    {
                        _activedControl = btnFormat_SsOutlineArrows;
                        btnFormat_SsOutlineArrows.IsSubmenuOpen = true;
                        Keyboard.Focus(btnFormat_SsOutlineArrows.Items[0] as MenuItem);
                        e.Handled = true;
                    }
                    break;
                case Key.P:
                    FileFill();
                    break;

            }

        }

        /// <summary>
        /// Keyboard handler for the whole picker. Open submenus get the key first. Then Up and Down
        /// walk _activedControl through a fixed cycle of sections, Left and Right move within a
        /// palette row or open a submenu, Enter picks the highlighted entry, Escape raises
        /// ItemClicked, and other keys go to ProcessKeyDown. Nothing happens until the inner color
        /// control is found.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void _colorPicker_KeyDown(object sender, KeyEventArgs e)
        {
            var control = _colorPicker != null ? _colorPicker.FindChild<ComboxColorControl>("comboxColorControl") : null;
            if (control != null)
            {
                // The color selected when the key arrived. After each move the matching swatch is
                // selected again so the current color stays visible.
                var selected = control.SelectedColor;
                int index = -1;
                // Left closes an open submenu. Any other key goes to the open submenu's
                // ProcessKeySubMenu; if that does not consume it, the key falls through to the
                // section navigation below.
                if (btnFormat_SsOutlineWeigth.IsSubmenuOpen || btnFormat_SsOutlineDashes.IsSubmenuOpen || btnFormat_SsOutlineArrows.IsSubmenuOpen)
                {
                    var actived = _activedControl as MenuItem;
                    if (actived != null && e.Key == Key.Left)
                    {
                        actived.IsSubmenuOpen = false;
                        e.Handled = true;
                        return;
                    }

                    if (btnFormat_SsOutlineWeigth.IsSubmenuOpen && ProcessKeySubMenu(btnFormat_SsOutlineWeigth, e))
                    {
                        return;
                    }
                    else if (btnFormat_SsOutlineDashes.IsSubmenuOpen && ProcessKeySubMenu(btnFormat_SsOutlineDashes, e))
                    {
                        return;
                    }
                    else if (btnFormat_SsOutlineArrows.IsSubmenuOpen && ProcessKeySubMenu(btnFormat_SsOutlineArrows, e))
                    {
                        return;
                    }
                }

                // Down cycle: automatic button, theme row, detailed theme grid row by row,
                // standard colors, no fill, more colors. Fill mode then goes to the picture item;
                // outline mode goes to weight, dashes and arrows. The cycle then returns to the
                // automatic button.
                if (e.Key == Key.Down)
                {
                    if (_activedControl == null)
                    {
                        // With no cursor, Down starts at the automatic button.
                        control.AutomaticButton.IsChecked = true;
                        _activedControl = control.AutomaticButton;
                        Keyboard.Focus(control.AutomaticButton);
                        e.Handled = true;
                    }
                    else if (_activedControl == control.AutomaticButton)
                    {
                        control.AutomaticButton.IsChecked = false;
                        // Entering a palette selects its first swatch, index 0.
                        control.themedColor.colorPicker.Selected(0);
                        _activedControl = control.themedColor;
                        Keyboard.Focus(control.themedColor);
                        e.Handled = true;
                    }
                    else if (_activedControl == control.themedColor)
                    {
                        control.themedColor.colorPicker.UnSelected();
                        control.detailThemedColor.colorPicker.Selected(0);
                        _activedControl = control.detailThemedColor;
                        Keyboard.Focus(control.detailThemedColor);
                        e.Handled = true;
                    }
                    else if (_activedControl == control.detailThemedColor)
                    {
                        // Moves one row down in the detailed grid, keeping the column. For
                        // example, 23 becomes 33 and stays in the grid, while 45 becomes 55,
                        // outside 0..49, so the highlight passes to the first standard color.
                        var index2 = control.detailThemedColor.colorPicker.GetFirstSelected() + 10;
                        control.detailThemedColor.colorPicker.UnSelected();
                        if (index2 >= 0 && index2 <= 49)
                        {
                            control.detailThemedColor.colorPicker.Selected(index2 / 10 * 10 + index2 % 10);
                            Keyboard.Focus(control.detailThemedColor);
                        }
                        else
                        {
                            control.detailThemedColor.colorPicker.UnSelected();
                            control.standardColor.colorPicker.Selected(0);
                            _activedControl = control.standardColor;
                            Keyboard.Focus(control.standardColor);
                        }
                        e.Handled = true;
                    }
                    else if (_activedControl == control.standardColor)
                    {
                        control.standardColor.colorPicker.UnSelected();
                        // After the standard colors come the no-fill and more-colors buttons, each
                        // marked by its IsChecked state.
                        control.NoFillButton.IsChecked = true;
                        _activedControl = control.NoFillButton;
                        Keyboard.Focus(control.NoFillButton);
                        e.Handled = true;
                    }
                    else if (_activedControl == control.NoFillButton)
                    {
                        control.NoFillButton.IsChecked = false;
                        control.MoreColorButton.IsChecked = true;
                        _activedControl = control.MoreColorButton;
                        Keyboard.Focus(control.MoreColorButton);
                        e.Handled = true;
                    }
                    else if (_activedControl == control.MoreColorButton && btnPicture.Visibility == Visibility.Visible)
                    {
                        control.MoreColorButton.IsChecked = false;
                        Keyboard.Focus(btnPicture);
                        _activedControl = btnPicture;
                        e.Handled = true;
                    }
                    else if (_activedControl == control.MoreColorButton && btnFormat_SsOutlineWeigth.Visibility == Visibility.Visible)
                    {
                        // Outline mode moves on to the weight header. Its submenu stays closed
                        // until Right or W opens it.
                        control.MoreColorButton.IsChecked = false;
                        _activedControl = btnFormat_SsOutlineWeigth;
                        btnFormat_SsOutlineWeigth.IsSubmenuOpen = false;
                        Keyboard.Focus(btnFormat_SsOutlineWeigth);
                        e.Handled = true;
                    }
                    else if (_activedControl == btnPicture)
                    {
                        control.AutomaticButton.IsChecked = true;
                        _activedControl = control.AutomaticButton;
                        Keyboard.Focus(control.AutomaticButton);
                        e.Handled = true;
                    }
                    else if (btnFormat_SsOutlineWeigth == _activedControl)
                    {
                        _activedControl = btnFormat_SsOutlineDashes;
                        btnFormat_SsOutlineDashes.IsSubmenuOpen = false;
                        Keyboard.Focus(btnFormat_SsOutlineDashes);
                        e.Handled = true;
                    }
                    else if (btnFormat_SsOutlineDashes == _activedControl && btnFormat_SsOutlineArrows.Visibility == Visibility.Visible && btnFormat_SsOutlineArrows.IsEnabled)
                    {
                        _activedControl = btnFormat_SsOutlineArrows;
                        btnFormat_SsOutlineArrows.IsSubmenuOpen = false;
                        Keyboard.Focus(btnFormat_SsOutlineArrows);
                        e.Handled = true;
                    }
                    else if (btnFormat_SsOutlineArrows == _activedControl)
                    {
                        control.AutomaticButton.IsChecked = true;
                        _activedControl = control.AutomaticButton;
                        Keyboard.Focus(control.AutomaticButton);
                        e.Handled = true;
                    }
                    else if (btnFormat_SsOutlineDashes == _activedControl)
                    {
                        // Reached when the arrow submenu is hidden or disabled, so Down from
                        // dashes wraps to the automatic button.
                        control.AutomaticButton.IsChecked = true;
                        _activedControl = control.AutomaticButton;
                        Keyboard.Focus(control.AutomaticButton);
                        e.Handled = true;
                    }


                    // Restores the highlight of the incoming color in whichever palette contains
                    // it, because the moves above may have cleared it.
                    if (control.themedColor.colorPicker.IsExist(selected, out index))
                    {
                        control.themedColor.colorPicker.Selected(index);
                    }
                    if (control.detailThemedColor.colorPicker.IsExist(selected, out index))
                    {
                        control.detailThemedColor.colorPicker.Selected(index);
                    }
                    if (control.standardColor.colorPicker.IsExist(selected, out index))
                    {
                        control.standardColor.colorPicker.Selected(index);
                    }
                }
                else if (e.Key == Key.Up)
                {
                    // Up from no cursor or from the automatic button wraps to the last visible
                    // item: arrows if shown and enabled, otherwise dashes, otherwise the picture
                    // item.
                    if (_activedControl == null || _activedControl == control.AutomaticButton)
                    {
                        if (_activedControl == control.AutomaticButton)
                        {
                            control.AutomaticButton.IsChecked = false;
                        }
                        if (btnFormat_SsOutlineArrows.Visibility == Visibility.Visible && btnFormat_SsOutlineArrows.IsEnabled)
                        {
                            _activedControl = btnFormat_SsOutlineArrows;
                            btnFormat_SsOutlineArrows.IsSubmenuOpen = false;
                            Keyboard.Focus(btnFormat_SsOutlineArrows);
                            e.Handled = true;
                        }
                        else if (btnFormat_SsOutlineDashes.Visibility == Visibility.Visible)
                        {
                            _activedControl = btnFormat_SsOutlineDashes;
                            btnFormat_SsOutlineDashes.IsSubmenuOpen = false;
                            Keyboard.Focus(btnFormat_SsOutlineDashes);
                            e.Handled = true;
                        }
                        else if (btnPicture.Visibility == Visibility.Visible)
                        {
                            _activedControl = btnPicture;
                            Keyboard.Focus(btnPicture);
                            e.Handled = true;
                        }
                    }
                    else if (_activedControl == btnPicture)
                    {
                        control.MoreColorButton.IsChecked = true;
                        _activedControl = control.MoreColorButton;
                        Keyboard.Focus(control.MoreColorButton);
                        e.Handled = true;
                    }
                    else if (_activedControl == control.MoreColorButton)
                    {
                        control.MoreColorButton.IsChecked = false;
                        control.NoFillButton.IsChecked = true;
                        _activedControl = control.NoFillButton;
                        Keyboard.Focus(control.MoreColorButton);
                        e.Handled = true;
                    }
                    else if (_activedControl == control.NoFillButton)
                    {
                        control.NoFillButton.IsChecked = false;
                        // From no fill, Up enters the standard palette at its first swatch.
                        control.standardColor.colorPicker.Selected(0);
                        _activedControl = control.standardColor;
                        Keyboard.Focus(control.standardColor);
                        e.Handled = true;
                    }
                    else if (_activedControl == control.standardColor)
                    {
                        control.standardColor.colorPicker.UnSelected();
                        // Entering the detailed grid from below lands on index 40, the first cell
                        // of its last row within the 0..49 range of ten per row.
                        control.detailThemedColor.colorPicker.Selected(40);
                        _activedControl = control.detailThemedColor;
                        Keyboard.Focus(control.detailThemedColor);
                        e.Handled = true;
                    }
                    else if (_activedControl == control.detailThemedColor)
                    {
                        // Moves one row up, keeping the column. For example, 33 becomes 23, while
                        // 7 becomes -3, out of range, so the highlight moves to the first theme
                        // swatch.
                        var index2 = control.detailThemedColor.colorPicker.GetFirstSelected() - 10;
                        control.detailThemedColor.colorPicker.UnSelected();
                        if (index2 >= 0 && index2 <= 49)
                        {
                            control.detailThemedColor.colorPicker.Selected(index2 / 10 * 10 + index2 % 10);
                            _activedControl = control.detailThemedColor;
                            Keyboard.Focus(control.detailThemedColor);
                        }
                        else
                        {
                            control.themedColor.colorPicker.Selected(0);
                            _activedControl = control.themedColor;
                            Keyboard.Focus(control.themedColor);
                        }
                        e.Handled = true;
                    }
                    else if (_activedControl == control.themedColor)
                    {
                        // Up from the theme row returns to the automatic button, the top of the
                        // cycle.
                        control.themedColor.colorPicker.UnSelected();
                        control.AutomaticButton.IsChecked = true;
                        _activedControl = control.AutomaticButton;
                        Keyboard.Focus(control.AutomaticButton);
                        e.Handled = true;
                    }
                    else if (_activedControl == btnFormat_SsOutlineArrows)
                    {
                        _activedControl = btnFormat_SsOutlineDashes;
                        btnFormat_SsOutlineDashes.IsSubmenuOpen = false;
                        Keyboard.Focus(btnFormat_SsOutlineDashes);
                        e.Handled = true;
                    }
                    else if (_activedControl == btnFormat_SsOutlineDashes)
                    {
                        _activedControl = btnFormat_SsOutlineWeigth;
                        btnFormat_SsOutlineWeigth.IsSubmenuOpen = false;
                        Keyboard.Focus(btnFormat_SsOutlineWeigth);
                        e.Handled = true;
                    }
                    else if (_activedControl == btnFormat_SsOutlineWeigth)
                    {
                        // From the weight header, Up returns to the more-colors button and keeps
                        // the weight submenu closed.
                        control.MoreColorButton.IsChecked = true;
                        _activedControl = control.MoreColorButton;
                        btnFormat_SsOutlineWeigth.IsSubmenuOpen = false;
                        e.Handled = true;
                    }

                    if (control.themedColor.colorPicker.IsExist(selected, out index))
                    {
                        control.themedColor.colorPicker.Selected(index);
                    }
                    if (control.detailThemedColor.colorPicker.IsExist(selected, out index))
                    {
                        control.detailThemedColor.colorPicker.Selected(index);
                    }
                    if (control.standardColor.colorPicker.IsExist(selected, out index))
                    {
                        control.standardColor.colorPicker.Selected(index);
                    }

                }
                else if (e.Key == Key.Right)
                {
                    // Right moves within the current palette row, wrapping at its end. On an
                    // outline header it opens that header's submenu if it is closed.
                    if (_activedControl == control.themedColor)
                    {
                        UpdateSelectedIndex(control.themedColor.colorPicker, true);
                        e.Handled = true;
                    }
                    else if (_activedControl == control.detailThemedColor)
                    {
                        UpdateSelectedIndex(control.detailThemedColor.colorPicker, true);
                        e.Handled = true;
                    }
                    else if(_activedControl == control.standardColor)
                    {
                        UpdateSelectedIndex(control.standardColor.colorPicker, true);
                        e.Handled = true;
                    }
                    else if (_activedControl == btnFormat_SsOutlineWeigth && !btnFormat_SsOutlineWeigth.IsSubmenuOpen)
                    {
                        btnFormat_SsOutlineWeigth.IsSubmenuOpen = true;
                        e.Handled = true;
                    }
                    else if (_activedControl == btnFormat_SsOutlineDashes && !btnFormat_SsOutlineDashes.IsSubmenuOpen)
                    {
                        btnFormat_SsOutlineDashes.IsSubmenuOpen = true;
                        e.Handled = true;
                    }
                    else if (_activedControl == btnFormat_SsOutlineArrows && !btnFormat_SsOutlineArrows.IsSubmenuOpen)
                    {
                        btnFormat_SsOutlineArrows.IsSubmenuOpen = true;
                        e.Handled = true;
                    }

                    if (control.themedColor.colorPicker.IsExist(selected, out index))
                    {
                        control.themedColor.colorPicker.Selected(index);
                    }
                    if (control.detailThemedColor.colorPicker.IsExist(selected, out index))
                    {
                        control.detailThemedColor.colorPicker.Selected(index);
                    }
                    if (control.standardColor.colorPicker.IsExist(selected, out index))
                    {
                        control.standardColor.colorPicker.Selected(index);
                    }
                }
                else if (e.Key == Key.Left)
                {
                    // Left only moves within palette rows; closing an open submenu with Left is
                    // handled earlier.
                    if (_activedControl == control.themedColor)
                    {
                        UpdateSelectedIndex(control.themedColor.colorPicker, false);
                        e.Handled = true;
                    }
                    else if (_activedControl == control.detailThemedColor)
                    {
                        UpdateSelectedIndex(control.detailThemedColor.colorPicker, false);
                        e.Handled = true;
                    }
                    else if (_activedControl == control.standardColor)
                    {
                        UpdateSelectedIndex(control.standardColor.colorPicker, false);
                        e.Handled = true;
                    }
                    // As after Up, Down and Right, the incoming color's swatch is selected again
                    // in every palette that contains it.
                    if (control.themedColor.colorPicker.IsExist(selected, out index))
                    {
                        control.themedColor.colorPicker.Selected(index);
                    }
                    if (control.detailThemedColor.colorPicker.IsExist(selected, out index))
                    {
                        control.detailThemedColor.colorPicker.Selected(index);
                    }
                    if (control.standardColor.colorPicker.IsExist(selected, out index))
                    {
                        control.standardColor.colorPicker.Selected(index);
                    }
                }
                else if (e.Key == Key.Enter)
                {
                    // Enter applies the highlighted entry and then clears the cursor.
                    if (_activedControl == control.AutomaticButton)
                    {
                        // The automatic button picks Color.Auto, which is a Spreadsheet.Color, so
                        // SelectedColor holds it as well.
                        PickItem(GrapeCity.Spreadsheet.Color.Auto);
                        e.Handled = true;
                        Keyboard.Focus(control);
                    }
                    else if (_activedControl == control.MoreColorButton)
                    {
                        // Leaves early: the cursor is kept and e.Handled is left as it was, so the
                        // key keeps routing to other handlers.
                        control.MoreColorButton.IsChecked = false;
                        Keyboard.Focus(control);
                        return;
                    }
                    else if (_activedControl == control.NoFillButton)
                    {
                        // No fill picks Color.Empty, and the explicit raise reports even a
                        // repeated no-fill pick whose value has not changed.
                        PickItem(Spreadsheet.Color.Empty);
                        e.Handled = true;
                        Keyboard.Focus(control);
                        RaiseSelectedColorChanged();
                    }
                    else if (_activedControl is ColorSelector)
                    {
                        // Palettes are checked in order: theme, detailed, standard. The first one
                        // with a selected swatch supplies the color; if none has one, nothing is
                        // picked.
                        index = control.themedColor.colorPicker.GetFirstSelected(false);
                        if (index != -1)
                        {
                            PickItem((Spreadsheet.Color)control.themedColor.colorPicker.GetSelected(index));
                        }
                        else
                        {
                            index = control.detailThemedColor.colorPicker.GetFirstSelected(false);
                            if (index != -1)
                            {
                                PickItem((Spreadsheet.Color)control.detailThemedColor.colorPicker.GetSelected(index));
                            }
                            else
                            {
                                index = control.standardColor.colorPicker.GetFirstSelected(false);
                                if (index != -1)
                                {
                                    PickItem((Spreadsheet.Color)control.standardColor.colorPicker.GetSelected(index));
                                }
                            }
                        }
                    }
                    else if (_activedControl == btnPicture)
                    {
                        // Enter on the picture item opens the same file dialog as a click.
                        FileFill();
                        
                    }
                    else if (_activedControl == btnFormat_SsOutlineWeigth)
                    {
                        SetSelected(btnFormat_SsOutlineWeigth);
                        RaiseSelectedColorChanged();
                    }
                    else if (_activedControl == btnFormat_SsOutlineDashes)
                    {
                        SetSelected(btnFormat_SsOutlineDashes);
                        RaiseSelectedColorChanged();
                    }
                    else if (_activedControl == btnFormat_SsOutlineArrows)
                    {
                        SetSelected(btnFormat_SsOutlineArrows);
                        RaiseSelectedColorChanged();
                    }
                    // Any Enter ends navigation, so the next arrow key starts from the top or the
                    // bottom again.
                    _activedControl = null;
                    e.Handled = true;

                }
                else if (e.Key == Key.Escape)
                {
                    // Escape is reported as an item click without changing SelectedObject.
                    RaiseItemClicked();
                    e.Handled = true;
                }
                else
                {
                    // Keys not used for navigation fall through to the letter shortcuts.
                    ProcessKeyDown(sender, e);
                }
            }
        }

        /// <summary>
        /// Moves the selection one cell within its row of ten, wrapping at the row's ends. Moving
        /// forward from index 19, which is in row 1, gives 20; that exceeds 19, so it wraps to 10.
        /// Moving back from index 10 gives 9; that is below 10, so it wraps to 19.
        /// </summary>
        private void UpdateSelectedIndex(ColorPickerControl colorPicker, bool isIncrease)
        {
            // The current selection is cleared before the new index is selected, so only one cell
            // stays highlighted.
            var index = colorPicker.GetFirstSelected();
            colorPicker.UnSelected();
            var row = index / 10;
            var column = index % 10;
            var newIndex = -1;
            if (isIncrease)
            {
                if (index + 1 > row * 10 + 9)
                {
                    newIndex = row * 10;
                }
                else
                {
                    newIndex = index + 1;
                }
            }
            else
            {
                if (index - 1 < row * 10)
                {
                    newIndex = row * 10 + 9;
                }
                else
                {
                    newIndex = index - 1;
                }
            }
            colorPicker.Selected(newIndex);
        }

        /// <summary>
        /// Mouse click on any weight, dash or arrow item; the item's Name decides the value.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = (MenuItem)sender;
            SetSelected(menuItem);
        }

        /// <summary>
        /// Turns the inner control's selection change into a pick. The extra explicit raise means
        /// SelectedObjectChanged can fire twice when the color actually changed.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void comboxColorControl_SelectedColorChanged(object sender, RoutedEventArgs e)
        {
            var control = sender as ComboxColorControl;
            PickItem(control.SelectedColor);
            // Focus returns to the color control, and the cursor is cleared so keyboard navigation
            // restarts.
            Keyboard.Focus(control);
            _activedControl = null;
            RaiseSelectedColorChanged();
        }

        /// <summary>
        /// Hovering the sender header opens its submenu and gives that header keyboard focus.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void btnFormat_SsOutlineWeigth_MouseEnter(object sender, MouseEventArgs e)
        {
            var control = sender as MenuItem;
            control.IsSubmenuOpen = true;
            Keyboard.Focus(control);
        }

        /// <summary>
        /// set selected
        /// </summary>
        /// <param name="menuItem"></param>
        private void SetSelected(MenuItem menuItem)
        {
            // Maps an item's name to its value, stores the value in LineWeight, DashType or
            // ArrowIndex, and reports it through PickItem. Any name not listed does nothing.
            switch (menuItem.Name)
            {
                case "btnWeight1":
                    // The nullable local is boxed as a plain double, so SelectedObject then holds
                    // a double and SelectedColor becomes null.
                    double? lineWeight1 = 0.25d;
                    LineWeight = lineWeight1;
                    PickItem(lineWeight1);
                    break;
                case "btnWeight2":
                    double? lineWeight2 = 0.5d;
                    LineWeight = lineWeight2;
                    PickItem(lineWeight2);
                    break;
                case "btnWeight3":
                    double? lineWeight3 = 0.75d;
                    LineWeight = lineWeight3;
                    PickItem(lineWeight3);
                    break;
                case "btnWeight4":
                    double? lineWeight4 = 1.0d;
                    LineWeight = lineWeight4;
                    PickItem(lineWeight4);
                    break;
                case "btnWeight5":
                    double? lineWeight5 = 1.5d;
                    LineWeight = lineWeight5;
                    PickItem(lineWeight5);
                    break;
                case "btnWeight6":
                    double? lineWeight6 = 2.25d;
                    LineWeight = lineWeight6;
                    PickItem(lineWeight6);
                    break;
                case "btnWeight7":
                    double? lineWeight7 = 3.0d;
                    LineWeight = lineWeight7;
                    PickItem(lineWeight7);
                    break;
                case "btnWeight8":
                    double? lineWeight8 = 4.5d;
                    LineWeight = lineWeight8;
                    PickItem(lineWeight8);
                    break;
                case "btnWeight9":
                    double? lineWeight9 = 6.0d;
                    LineWeight = lineWeight9;
                    PickItem(lineWeight9);
                    break;
                case "btnDashes1":
                    // Boxed as a plain DashStyle; the order of the eight cases matches the order
                    // of the submenu items.
                    GrapeCity.Drawing.DashStyle? dash1 = GrapeCity.Drawing.DashStyle.Solid;
                    DashType = dash1;
                    PickItem(dash1);
                    break;
                case "btnDashes2":
                    GrapeCity.Drawing.DashStyle? dash2 = GrapeCity.Drawing.DashStyle.RoundDot;
                    DashType = dash2;
                    PickItem(dash2);
                    break;
                case "btnDashes3":
                    GrapeCity.Drawing.DashStyle? dash3 = GrapeCity.Drawing.DashStyle.SquareDot;
                    DashType = dash3;
                    PickItem(dash3);
                    break;
                case "btnDashes4":
                    GrapeCity.Drawing.DashStyle? dash4 = GrapeCity.Drawing.DashStyle.Dash;
                    DashType = dash4;
                    PickItem(dash4);
                    break;
                case "btnDashes5":
                    GrapeCity.Drawing.DashStyle? dash5 = GrapeCity.Drawing.DashStyle.LongDash;
                    DashType = dash5;
                    PickItem(dash5);
                    break;
                case "btnDashes6":
                    GrapeCity.Drawing.DashStyle? dash6 = GrapeCity.Drawing.DashStyle.DashDot;
                    DashType = dash6;
                    PickItem(dash6);
                    break;
                case "btnDashes7":
                    GrapeCity.Drawing.DashStyle? dash7 = GrapeCity.Drawing.DashStyle.LongDashDot;
                    DashType = dash7;
                    PickItem(dash7);
                    break;
                case "btnDashes8":
                    GrapeCity.Drawing.DashStyle? dash8 = GrapeCity.Drawing.DashStyle.LongDashDotDot;
                    DashType = dash8;
                    PickItem(dash8);
                    break;
                case "btnArrow1":
                    // One nullable local is reused by every arrow case. The indices skip 1 to 3,
                    // matching the item names btnArrow1 and then btnArrow5 onward.
                    int? arrow = 0;
                    ArrowIndex = arrow;
                    PickItem(arrow);
                    break;
                case "btnArrow5":
                    arrow = 4;
                    ArrowIndex = arrow;
                    PickItem(arrow);
                    break;
                case "btnArrow6":
                    arrow = 5;
                    ArrowIndex = arrow;
                    PickItem(arrow);
                    break;
                case "btnArrow7":
                    arrow = 6;
                    ArrowIndex = arrow;
                    PickItem(arrow);
                    break;
                case "btnArrow8":
                    arrow = 7;
                    ArrowIndex = arrow;
                    PickItem(arrow);
                    break;
                case "btnArrow9":
                    arrow = 8;
                    ArrowIndex = arrow;
                    PickItem(arrow);
                    break;
                case "btnArrow10":
                    arrow = 9;
                    ArrowIndex = arrow;
                    PickItem(arrow);
                    break;
                case "btnArrow11":
                    arrow = 10;
                    ArrowIndex = arrow;
                    PickItem(arrow);
                    break;
            }
        }
    }
}
