/*
 * A WPF page-setup tab for editing a sheet's top, bottom, header, footer, left and right margins
 * and its centre-on-page options. The constructor fills the labels, loads values from the active
 * sheet's PageSetup in inches, or in centimetres when the current region is metric, and then wires
 * the event handlers. When a margin box takes focus, an arrow image moves over the preview
 * picture, and the centring checkboxes shift an inner image. Execute validates the values against
 * the selected paper size and writes them back in inches. IsLandscape and PaperSize are write-only
 * and are read again each time a handler or the validation runs.
 */
using System;
using System.Printing;
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs;

internal partial class PageSetup_Margins : UserControl, IPageSetupTab
{
    /// <summary>
    /// Source of ActiveSheet.PageSetup, read in Init and written in Execute.
    /// </summary>
    private BelnoRex _spread;
    /// <summary>
    /// Chooses which preview and arrow images and which offset constants the visibility, focus and
    /// checkbox handlers use.
    /// </summary>
    private bool _isLandscape;

    private System.Resources.ResourceManager resourceManager => GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.PageSetup;
    /// <summary>
    /// Used only by CheckValidateValue to find the page dimensions; when no size can be resolved,
    /// validation passes.
    /// </summary>
    private GrapeCity.Spreadsheet.Printing.PaperSize _paperSize;
    #region Constants
    #region Portrait
    /// <summary>
    /// Portrait arrow offsets in pixels. TOP_MARGIN1 to TOP_MARGIN4 place the top arrow for the
    /// header, top, bottom and footer boxes; LEFT_MARGIN1 and LEFT_MARGIN2 place the left arrow for
    /// the left and right boxes.
    /// </summary>
    private const int TOP_MARGIN1 = 22;
    private const int TOP_MARGIN2 = 31;
    private const int TOP_MARGIN3 = 126;
    private const int TOP_MARGIN4 = 135;
    private const int LEFT_MARGIN1 = 30;
    private const int LEFT_MARGIN2 = 99;
    #endregion

    #region Landscape
    /// <summary>
    /// Landscape counterparts of the portrait arrow offsets, in the same field order.
    /// </summary>
    private const int TOP_MARGIN_LANDS1 = 24;
    private const int TOP_MARGIN_LANDS2 = 30;
    private const int TOP_MARGIN_LANDS3 = 99;
    private const int TOP_MARGIN_LANDS4 = 105;
    private const int LEFT_MARGIN1_LANDS = 27;
    private const int LEFT_MARGIN2_LANDS = 122;
    #endregion

    #region Portrait
    /// <summary>
    /// Left and top offsets of the inner preview image: the plain values apply when a centring box
    /// is unchecked, and the HOZ and VER values apply when it is checked.
    /// </summary>
    private const int LEFT_INSIDE_MARGIN = 32;
    private const int LEFT_HOZ_INSIDE_MARGIN = 35;
    private const int TOP_INSIDE_MARGIN = 33;
    private const int TOP_VER_INSIDE_MARGIN = 50;
    #endregion

    #region Landscape
    private const int LEFT_INSIDE_MARGIN_LANDS = 29;
    private const int LEFT_HOZ_INSIDE_MARGIN_LANDS = 45;
    private const int TOP_INSIDE_MARGIN_LANDS = 32;
    private const int TOP_VER_INSIDE_MARGIN_LANDS = 36;
    #endregion
    #endregion
    /// <summary>
    /// Setting this changes nothing on screen until the next visibility change, focus change or
    /// checkbox click.
    /// </summary>
    public bool IsLandscape
    {
        set
        {
            _isLandscape = value;
        }
    }
    public GrapeCity.Spreadsheet.Printing.PaperSize PaperSize
    {
        set
        {
            _paperSize = value;
        }
    }

    /// <summary>
    /// Calls neither InitializeComponent nor Init; only the overload that takes a spread builds the
    /// controls and loads values.
    /// </summary>
    public PageSetup_Margins()
    {
    }
    /// <summary>
    /// InitializeComponent must run first so the named controls exist before InitResource and Init
    /// touch them; the handlers are attached only after the values are loaded.
    /// </summary>
    public PageSetup_Margins(BelnoRex spread)
    {
        InitializeComponent();
        _spread = spread;
        InitResource();
        Init();
        AttachEvents();
    }
    private void AttachEvents()
    {
        this.IsVisibleChanged += PageSetup_Margins_IsVisibleChanged;
        // All six margin boxes share one GotFocus and one LostFocus handler, which tell the boxes
        // apart by Name.
        cboHeader.GotFocus += Margins_GotFocus;
        this.cboTop.GotFocus += Margins_GotFocus;
        cboBottom.GotFocus += Margins_GotFocus;
        cboFooter.GotFocus += Margins_GotFocus;
        cboLeft.GotFocus += Margins_GotFocus;
        cboRight.GotFocus += Margins_GotFocus;
        cboHeader.LostFocus += Margins_LostFocus;
        cboTop.LostFocus += Margins_LostFocus;
        cboBottom.LostFocus += Margins_LostFocus;
        cboFooter.LostFocus += Margins_LostFocus;
        cboLeft.LostFocus += Margins_LostFocus;
        cboRight.LostFocus += Margins_LostFocus;
        // Both centring checkboxes share one handler.
        this.chkHorizontally.Click += HorVerizontally_Click;
        this.chkVertically.Click += HorVerizontally_Click;
    }

    /// <summary>
    /// Only the clicked box's axis is recomputed. For example, clicking chkVertically gives
    /// isHorizontally false and isVertically true, so only the inner image's top offset changes.
    /// </summary>
    private void HorVerizontally_Click(object sender, RoutedEventArgs e)
    {
        var chk = (CheckBox)sender;
        bool isHorizontally = chk.Name.Equals(chkHorizontally.Name);
        bool isVertically = chk.Name.Equals(chkVertically.Name);
        UpdateInsideMarginImage(_isLandscape, isHorizontally, isVertically);
    }

    /// <summary>
    /// Runs each time the tab becomes visible, because orientation may have been set while it was
    /// hidden. It shows the matching preview, hides the arrows, resets the inner image to the
    /// portrait resting offsets (32, 33), then reapplies both checkbox states.
    /// </summary>
    private void PageSetup_Margins_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        var result = (bool)e.NewValue;
        if (result)
        {
            this.imgMargins_Lands.Visibility = _isLandscape ? Visibility.Visible : Visibility.Collapsed;
            this.imgMargins.Visibility = _isLandscape ? Visibility.Collapsed : Visibility.Visible;
            this.imgTopArrow_Lands.Visibility = this.imgTopArrow.Visibility = Visibility.Hidden;
            this.imgLeftArrow_Lands.Visibility = this.imgLeftArrow_Lands.Visibility = Visibility.Hidden;
            this.imgMarginsInside.Margin = new Thickness(LEFT_INSIDE_MARGIN_LANDS, TOP_INSIDE_MARGIN_LANDS, 0, 0);
            this.imgMarginsInside.Margin = new Thickness(LEFT_INSIDE_MARGIN, TOP_INSIDE_MARGIN, 0, 0);
            UpdateInsideMarginImage(_isLandscape, true, true);
        }
    }

    /// <summary>
    /// Hides the portrait and landscape arrows alike, whatever the orientation, so no arrow stays
    /// visible after focus leaves a box.
    /// </summary>
    private void Margins_LostFocus(object sender, RoutedEventArgs e)
    {
        this.imgTopArrow.Visibility = Visibility.Hidden;
        this.imgLeftArrow.Visibility = Visibility.Hidden;
        this.imgTopArrow_Lands.Visibility = Visibility.Hidden;
        this.imgLeftArrow_Lands.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// A left or right box shows only the left arrow, moved sideways; every other box shows only
    /// the top arrow, moved down. For example, in portrait, focusing cboBottom makes the top arrow
    /// visible with Top = 126.
    /// </summary>
    private void Margins_GotFocus(object sender, RoutedEventArgs e)
    {
        var cbo = (System.Windows.Controls.Control)sender;
        if (cbo == null) return;

        string cboName = cbo.Name;
        System.Windows.Thickness margin;
        var imgTopArrow = _isLandscape ? this.imgTopArrow_Lands : this.imgTopArrow;
        var imgLeftArrow = _isLandscape ? this.imgLeftArrow_Lands : this.imgLeftArrow;
        int top1 = _isLandscape ? TOP_MARGIN_LANDS1 : TOP_MARGIN1;
        int top2 = _isLandscape ? TOP_MARGIN_LANDS2 : TOP_MARGIN2;
        int top3 = _isLandscape ? TOP_MARGIN_LANDS3 : TOP_MARGIN3;
        int top4 = _isLandscape ? TOP_MARGIN_LANDS4 : TOP_MARGIN4;

        int left1 = _isLandscape ? LEFT_MARGIN1_LANDS : LEFT_MARGIN1;
        int left2 = _isLandscape ? LEFT_MARGIN2_LANDS : LEFT_MARGIN2;
        if (_isLandscape)
        {
            imgTopArrow.Visibility = Visibility.Hidden;
            imgLeftArrow.Visibility = Visibility.Hidden;
        }
        else
        {
            imgTopArrow.Visibility = Visibility.Hidden;
            imgLeftArrow.Visibility = Visibility.Hidden;
        }

        if (cboName == this.cboLeft.Name || cboName == this.cboRight.Name)
        {
            imgTopArrow.Visibility = Visibility.Hidden;
            imgLeftArrow.Visibility = Visibility.Visible;
            // The other three sides of the new margin are copied from the portrait imgLeftArrow
            // field, not from the local variable chosen by orientation.
            if (cboName == this.cboLeft.Name)
                margin = new Thickness(left1, this.imgLeftArrow.Margin.Top, this.imgLeftArrow.Margin.Right, this.imgLeftArrow.Margin.Bottom);
            else
                margin = new Thickness(left2, this.imgLeftArrow.Margin.Top, this.imgLeftArrow.Margin.Right, this.imgLeftArrow.Margin.Bottom);
            imgLeftArrow.Margin = margin;
        }
        else
        {
            imgTopArrow.Visibility = Visibility.Visible;
            imgLeftArrow.Visibility = Visibility.Hidden;
            // The final else handles cboFooter and any box not matched above.
            if (cboName == this.cboHeader.Name)
                margin = new Thickness(imgTopArrow.Margin.Left, top1, imgTopArrow.Margin.Right, imgTopArrow.Margin.Bottom);
            else if (cboName == this.cboTop.Name)
                margin = new Thickness(imgTopArrow.Margin.Left, top2, imgTopArrow.Margin.Right, imgTopArrow.Margin.Bottom);
            else if (cboName == this.cboBottom.Name)
                margin = new Thickness(imgTopArrow.Margin.Left, top3, imgTopArrow.Margin.Right, imgTopArrow.Margin.Bottom);
            else
                margin = new Thickness(imgTopArrow.Margin.Left, top4, imgTopArrow.Margin.Right, imgTopArrow.Margin.Bottom);

            imgTopArrow.Margin = margin;
        }
    }

    /// <summary>
    /// Label and checkbox texts are looked up by key in the PageSetup resource manager.
    /// </summary>
    private void InitResource()
    {
        this.lblTop.Content = resourceManager.GetString("Top");
        this.lblHeader.Content = resourceManager.GetString("Header");
        this.lblLeft.Content = resourceManager.GetString("Left");
        this.lblRight.Content = resourceManager.GetString("Right");
        this.lblBottom.Content = resourceManager.GetString("Bottom");
        this.lblFooter.Content = resourceManager.GetString("Footer");
        this.txtCenterOnPage.Text = resourceManager.GetString("CenterOnPage");
        this.chkHorizontally.Content = resourceManager.GetString("Horizontally");
        this.chkVertically.Content = resourceManager.GetString("Vertically");
    }
    /// <summary>
    /// Returns early when there is no active sheet, leaving the boxes at their defaults. PageSetup
    /// holds inches, which are converted to centimetres for display only in metric regions.
    /// </summary>
    private void Init()
    {
        if (_spread.ActiveSheet == null)
            return;

        var cp = _spread.ActiveSheet.PageSetup;
        // Execute and CheckValidateValue make the same region test, so entered values are read in
        // the same unit they were shown in.
        if (System.Globalization.RegionInfo.CurrentRegion.IsMetric)
        {
            this.cboTop.Value = GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter.InchsToCentimeters(cp.TopMargin);
            this.cboLeft.Value = GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter.InchsToCentimeters(cp.LeftMargin);
            this.cboBottom.Value = GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter.InchsToCentimeters(cp.BottomMargin);
            this.cboRight.Value = GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter.InchsToCentimeters(cp.RightMargin);
            this.cboHeader.Value = GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter.InchsToCentimeters(cp.HeaderMargin);
            this.cboFooter.Value = GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter.InchsToCentimeters(cp.FooterMargin);
        }
        else
        {
            this.cboTop.Value = cp.TopMargin;
            this.cboLeft.Value = cp.LeftMargin;
            this.cboBottom.Value = cp.BottomMargin;
            this.cboRight.Value = cp.RightMargin;
            this.cboHeader.Value = cp.HeaderMargin;
            this.cboFooter.Value = cp.FooterMargin;
        }
        this.chkHorizontally.IsChecked = cp.CenterHorizontally;
        this.chkVertically.IsChecked = cp.CenterVertically;
        this.UpdateInsideMarginImage(_isLandscape, true, true);
    }

    /// <summary>
    /// Each axis changes only when its flag is set; the other sides are kept from the current
    /// margin. For example, in portrait with Horizontally checked and isHoz true, Left becomes 35
    /// instead of 32, and Top is left alone when isVer is false.
    /// </summary>
    private void UpdateInsideMarginImage(bool isLandscape, bool isHoz = false, bool isVer = false)
    {
        if (isLandscape)
        {
            if (isHoz)
                this.imgMarginsInside.Margin = new Thickness(
                    this.chkHorizontally.IsChecked.Value ? LEFT_HOZ_INSIDE_MARGIN_LANDS : LEFT_INSIDE_MARGIN_LANDS,
                    this.imgMarginsInside.Margin.Top, this.imgMarginsInside.Margin.Right, this.imgMarginsInside.Margin.Bottom);
            if (isVer)
                this.imgMarginsInside.Margin = new Thickness(this.imgMarginsInside.Margin.Left,
                    this.chkVertically.IsChecked.Value ? TOP_VER_INSIDE_MARGIN_LANDS : TOP_INSIDE_MARGIN_LANDS,
                    this.imgMarginsInside.Margin.Right, this.imgMarginsInside.Margin.Bottom);
        }
        else
        {
            if (isHoz)
                this.imgMarginsInside.Margin = new Thickness(
                    this.chkHorizontally.IsChecked.Value ? LEFT_HOZ_INSIDE_MARGIN : LEFT_INSIDE_MARGIN,
                    this.imgMarginsInside.Margin.Top,
                    this.imgMarginsInside.Margin.Right, this.imgMarginsInside.Margin.Bottom);
            if (isVer)
                this.imgMarginsInside.Margin = new Thickness(this.imgMarginsInside.Margin.Left,
                    this.chkVertically.IsChecked.Value ? TOP_VER_INSIDE_MARGIN : TOP_INSIDE_MARGIN,
                    this.imgMarginsInside.Margin.Right, this.imgMarginsInside.Margin.Bottom);
        }
    }

    /// <summary>
    /// Called through IPageSetupTab. On failed validation it returns false and leaves the sheet
    /// untouched. Values are stored in inches, rounded to two decimals with Math.Round's default
    /// midpoint-to-even rule, so 0.125 is stored as 0.12.
    /// </summary>
    public bool Execute()
    {
        if (CheckValidateValue())
        {
            var cp = _spread.ActiveSheet.PageSetup;
            if (System.Globalization.RegionInfo.CurrentRegion.IsMetric)
            {
                cp.TopMargin = Math.Round(GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter.CentimetersToInchs(this.cboTop.Value.Value), 2);
                cp.LeftMargin = Math.Round(GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter.CentimetersToInchs(this.cboLeft.Value.Value), 2);
                cp.BottomMargin = Math.Round(GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter.CentimetersToInchs(this.cboBottom.Value.Value), 2);
                cp.RightMargin = Math.Round(GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter.CentimetersToInchs(this.cboRight.Value.Value), 2);
                cp.HeaderMargin = Math.Round(GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter.CentimetersToInchs(this.cboHeader.Value.Value), 2);
                cp.FooterMargin = Math.Round(GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter.CentimetersToInchs(this.cboFooter.Value.Value), 2);
            }
            else
            {
                cp.TopMargin = Math.Round(this.cboTop.Value.Value, 2);
                cp.LeftMargin = Math.Round(this.cboLeft.Value.Value, 2);
                cp.BottomMargin = Math.Round(this.cboBottom.Value.Value, 2);
                cp.RightMargin = Math.Round(this.cboRight.Value.Value, 2);
                cp.HeaderMargin = Math.Round(this.cboHeader.Value.Value, 2);
                cp.FooterMargin = Math.Round(this.cboFooter.Value.Value, 2);
            }
            // The centring flags are copied directly, with no unit conversion.
            cp.CenterHorizontally = this.chkHorizontally.IsChecked.Value;
            cp.CenterVertically = this.chkVertically.IsChecked.Value;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Converts the PageMediaSize dimensions, given in WPF device-independent pixels, into the
    /// dialog's unit. It then tests the margins in a fixed order, stops at the first failure, warns
    /// the user and moves focus to the offending box.
    /// </summary>
    private bool CheckValidateValue()
    {
        PageMediaSize size = GrapeCity.Wpf.SpreadSheet.Printing.Printer.GetPageMediaSize(_paperSize);
        // When the paper size is unknown or has no width or height, all checks are skipped and the
        // values are accepted.
        if (size == null || !size.Width.HasValue || !size.Height.HasValue)
            return true;

        double height, width;
        if (System.Globalization.RegionInfo.CurrentRegion.IsMetric)
        {
            height = GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter.PixelsToCentimeters(size.Height.Value);
            width = GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter.PixelsToCentimeters(size.Width.Value);
        }
        else
        {
            height = GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter.PixelsToInches(size.Height.Value);
            width = GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter.PixelsToInches(size.Width.Value);
        }

        double top = cboTop.Value.Value;
        double bot = cboBottom.Value.Value;
        double header = cboHeader.Value.Value;
        double footer = cboFooter.Value.Value;
        double left = cboLeft.Value.Value;
        double right = cboRight.Value.Value;

        System.Windows.Controls.Control errCombo = null;
        // Single vertical values are tested first, then the sums, then the horizontal values. For
        // example, on an 11-inch page, top = 6 and bottom = 6 each pass alone, but their sum of 12
        // exceeds 11, which flags cboTop. Header plus footer flags cboFooter, and left plus right
        // flags cboRight.
        if (top < 0 || top > height)
            errCombo = cboTop;
        else if (bot < 0 || bot > height)
            errCombo = cboBottom;
        else if (header < 0 || header > height)
            errCombo = cboHeader;
        else if (footer < 0 || footer > height)
            errCombo = cboFooter;
        else if (top + bot > height)
            errCombo = cboTop;
        else if (header + footer > height)
            errCombo = cboFooter;
        else if (left < 0 || left > width)
            errCombo = cboLeft;
        else if (right < 0 || right > width)
            errCombo = cboRight;
        else if (left + right > width)
            errCombo = cboRight;

        if (errCombo != null)
        {
            System.Windows.MessageBox.Show(resourceManager.GetString("MarginsNotFit"), GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            // Focus is moved later, at ContextIdle priority, so it takes effect after the modal
            // message box has closed and pending input has been handled.
            this.Dispatcher.BeginInvoke(new Action(() => errCombo.Focus()), System.Windows.Threading.DispatcherPriority.ContextIdle);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Lets the host dialog check the values, with the same warning and refocus, without writing
    /// anything to the sheet.
    /// </summary>
    bool IPageSetupTab.ValidateValue() => CheckValidateValue();
}
