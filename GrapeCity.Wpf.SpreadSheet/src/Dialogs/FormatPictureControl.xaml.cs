/*
 * Hosts the picture-format dialog body: it edits an IGraphic's size, colour mode, brightness and
 * contrast, and writes them back in Execute. The host passes the graphic in through Value; on
 * Loaded the control fills labels and the colour list, copies the graphic's settings into
 * spinners, sliders and check boxes, and only then attaches the change handlers, so that first
 * fill raises no handler logic. Sizes are shown in pixels at the image's own DPI, computed from
 * the graphic's 96-per-inch size. Handlers that write to other controls detach the matching
 * handler group first, so one edit does not set off another.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Drawing;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// Interaction logic for FormatPictureControl.xaml
    /// </summary>
    internal partial class FormatPictureControl : UserControl, IDialogControl
    {
        #region Private memebers
        /// <summary>
        /// Graphic being edited; it is set through Value before the control loads and is updated
        /// only by Execute.
        /// </summary>
        private IGraphic _picture;
        /// <summary>
        /// Brightness and contrast percentage for the Automatic colour preset. It is also the reset
        /// value for both.
        /// </summary>
        private const int AUTO_DEFAULT_BRIGHNESS = 50;
        /// <summary>
        /// Brightness and contrast percentages that mark the Washout preset. FillData recognises a
        /// graphic as Washout only when its values round to exactly 85 and 15.
        /// </summary>
        private const int WATERMARK_DEFAULT_BRIGHNESS = 85;
        private const int WATERMARK_DEFAULT_CONTRAST = 15;

        /// <summary>
        /// Decoded bitmap, cached by GetImage so that the original size is measured from a single
        /// decode.
        /// </summary>
        private BitmapSource _originalImage;
        /// <summary>
        /// Lazily cached pixel sizes and DPI. They are null until first read.
        /// </summary>
        private int? _originalWidth;
        private int? _originalHeight;
        private double? _dpiX;
        private double? _dpiY;
        /// <summary>
        /// Set while a reset writes the size spinners, so the size handlers skip recalculating
        /// scales from half-updated values.
        /// </summary>
        private bool IsReseting;

        #endregion Private memebers

        #region ctor
        /// <summary>
        /// Event wiring is deferred to Loaded so that InitResource and Init can fill the controls
        /// before any handler is attached.
        /// </summary>
        public FormatPictureControl()
        {
            InitializeComponent();
            Loaded += FormatPictureControl_Loaded;
        }
        #endregion ctor

        #region Properties
        /// <summary>
        /// Localised strings come from the page-setup resource set, which includes this dialog's
        /// captions.
        /// </summary>
        private ResourceManager resourceManager
        {
            get { return ResourceManagers.PageSetup; }
        }
        public ICommand Command { get; set; }

        /// <summary>
        /// The setter casts to IGraphic, so a value of another type throws. Null is accepted, and
        /// Init then leaves the controls empty.
        /// </summary>
        public object Value
        {
            get
            {
                return _picture;
            }
            set
            {
                _picture = (GrapeCity.Spreadsheet.IGraphic)value;
            }
        }
        /// <summary>
        /// Returns the cached bitmap when there is one. A null decode result is not kept, so a
        /// later call tries the decode again.
        /// </summary>
        private BitmapSource GetImage(IGraphic picture)
        {
            if (_originalImage != null) { return _originalImage; }
            _originalImage = PageSetup_HeaderFooter.GetGraphicImage(picture);
            return _originalImage;
        }
        /// <summary>
        /// Native pixel width of the picture data. When no bitmap can be decoded, it falls back to
        /// the graphic's current width converted to pixels, for example 192 / 96 * 144 dpi = 288.
        /// </summary>
        public int OriginalWidth
        {
            get
            {
                if (!_originalWidth.HasValue)
                {
                    BitmapSource bitmap = GetImage(_picture);
                    if (bitmap != null)
                    {
                        _originalWidth = bitmap.PixelWidth;
                    }
                    else
                    {
                        _originalWidth = (int)Math.Round((_picture.Width / 96d * dpiX));
                    }
                }
                return _originalWidth.Value;
            }
        }
        /// <summary>
        /// Height counterpart of OriginalWidth, with the same bitmap-first, converted-size
        /// fallback.
        /// </summary>
        public int OriginalHeight
        {
            get
            {
                if (!_originalHeight.HasValue)
                {
                    BitmapSource bitmap = GetImage(_picture);
                    if (bitmap != null)
                    {
                        _originalHeight = bitmap.PixelHeight;
                    }
                    else
                    {
                        _originalHeight = (int)Math.Round((_picture.Height / 96d * dpiY));
                    }
                }
                return _originalHeight.Value;
            }
        }
        /// <summary>
        /// Horizontal DPI of the picture data. Both DPI fields are filled from one decode, so
        /// reading either one makes the other available too.
        /// </summary>
        public double dpiX
        {
            get
            {
                if (!_dpiX.HasValue)
                {
                    var bitmap = ControlUIHelper.GetBitmapImage(_picture.Data, true, true);
                    _dpiX = bitmap.DpiX;
                    _dpiY = bitmap.DpiY;
                }
                return _dpiX.Value;
            }
        }
        /// <summary>
        /// Vertical DPI, filled from the same decode as dpiX.
        /// </summary>
        public double dpiY
        {
            get
            {
                if (!_dpiY.HasValue)
                {
                    var bitmap = ControlUIHelper.GetBitmapImage(_picture.Data, true, true);
                    _dpiX = bitmap.DpiX;
                    _dpiY = bitmap.DpiY;
                }
                return _dpiY.Value;
            }
        }


        /// <summary>
        /// Height-to-width ratio of the original image when the graphic is sized relative to it,
        /// otherwise 1.
        /// </summary>
        private double _heightWidthRatio = 1;

        #endregion Properties

        #region Private Methods
        #region AttachEvents
        /// <summary>
        /// The brightness/contrast and size groups are removed before being added, so a repeated
        /// call leaves each of those handlers subscribed once.
        /// </summary>
        private void AttachEvents()
        {
            btnReset.Click += BtnReset_Click;

            tabMainControl.SelectionChanged += TabMainControl_SelectionChanged;
            chkRelativeOriginalSize.Click += ChkRelativeOriginalSize_Click;
            AttachBrighnessContrastEvents(isAttached: false);
            AttachSizetEvents(isAttach: false);
            AttachBrighnessContrastEvents(isAttached: true);
            AttachSizetEvents(isAttach: true);
        }

        /// <summary>
        /// Adds or removes, as one group, the handlers that keep the colour list, brightness and
        /// contrast spinners and sliders in step. Callers remove them around programmatic writes so
        /// those writes don't clear the colour preset.
        /// </summary>
        private void AttachBrighnessContrastEvents(bool isAttached = true)
        {
            if (isAttached)
            {
                cboColor.SelectionChanged += CboColor_SelectionChanged;
                cboBrightnessPer.ValueChanged += CboBrightnessPer_ValueChanged;
                cboContrastPer.ValueChanged += CboContrastPer_ValueChanged;
                sldBrightness.ValueChanged += SldBrightness_ValueChanged;
                sldContrast.ValueChanged += SldContrast_ValueChanged;
            }
            else
            {
                cboColor.SelectionChanged -= CboColor_SelectionChanged;
                cboBrightnessPer.ValueChanged -= CboBrightnessPer_ValueChanged;
                cboContrastPer.ValueChanged -= CboContrastPer_ValueChanged;
                sldBrightness.ValueChanged -= SldBrightness_ValueChanged;
                sldContrast.ValueChanged -= SldContrast_ValueChanged;
            }
        }

        /// <summary>
        /// Picking Automatic (index 0) or Washout (index 3) loads that preset's brightness and
        /// contrast into both sliders and spinners. Grayscale and Black &amp; White change no
        /// values here.
        /// </summary>
        private void CboColor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index;
            if ((index = cboColor.SelectedIndex) != -1)
            {
                switch (index)
                {
                    case 0:
                        //for automatic:                      
                        AttachBrighnessContrastEvents(isAttached: false);
                        sldBrightness.Value = sldContrast.Value = AUTO_DEFAULT_BRIGHNESS;
                        cboBrightnessPer.Value = cboContrastPer.Value = AUTO_DEFAULT_BRIGHNESS;
                        AttachBrighnessContrastEvents(isAttached: true);
                        break;
                    case 3:
                        //for watermark
                        AttachBrighnessContrastEvents(isAttached: false);
                        sldBrightness.Value = WATERMARK_DEFAULT_BRIGHNESS;
                        sldContrast.Value = WATERMARK_DEFAULT_CONTRAST;
                        cboBrightnessPer.Value = WATERMARK_DEFAULT_BRIGHNESS;
                        cboContrastPer.Value = WATERMARK_DEFAULT_CONTRAST;
                        AttachBrighnessContrastEvents(isAttached: true);
                        break;
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Toggling "relative to original size" keeps the width and height and recomputes the
        /// scales against the new reference. Checked, the reference is the native pixel size, so
        /// 300 px over an original 200 is 150%. Unchecked, the reference is the graphic's stored
        /// size in pixels, which gives 100% while the size is unchanged.
        /// </summary>
        private void ChkRelativeOriginalSize_Click(object sender, RoutedEventArgs e)
        {
            AttachSizetEvents(false);
            if (chkRelativeOriginalSize.IsChecked.Value)
            {
                // Math.Max(1, …) keeps a zero reference size from dividing by zero.
                cboScaleWidth.Value = cboWidth.Value.Value / Math.Max(1, OriginalWidth) * 100;
                cboScaleHeight.Value = cboHeight.Value.Value / Math.Max(1, OriginalHeight) * 100;
            }
            else
            {
                cboScaleWidth.Value = cboWidth.Value.Value / Math.Max(1, (_picture.Width / 96d * dpiX)) * 100;
                cboScaleHeight.Value = cboHeight.Value.Value / Math.Max(1, (_picture.Height / 96d * dpiY)) * 100;
            }

            AttachSizetEvents(true);
        }

        /// <summary>
        /// Adds or removes the four size handlers together; UpdateScale, UpdateSize and the
        /// relative-size toggle detach them while they write linked spinners.
        /// </summary>
        private void AttachSizetEvents(bool isAttach = true)
        {
            if (isAttach)
            {
                cboWidth.ValueChanged += WidthHeight_ValueChanged;
                cboHeight.ValueChanged += WidthHeight_ValueChanged;
                cboScaleWidth.ValueChanged += ScaleWidthHeight_ValueChanged;
                cboScaleHeight.ValueChanged += ScaleWidthHeight_ValueChanged;
            }
            else
            {
                cboWidth.ValueChanged -= WidthHeight_ValueChanged;
                cboHeight.ValueChanged -= WidthHeight_ValueChanged;
                cboScaleWidth.ValueChanged -= ScaleWidthHeight_ValueChanged;
                cboScaleHeight.ValueChanged -= ScaleWidthHeight_ValueChanged;
            }
        }

        #region Size - Width/Height
        /// <summary>
        /// Runs when a scale spinner changes, unless a reset is writing values or either scale
        /// spinner is empty. The sender's name decides whether width or height was edited.
        /// </summary>
        private void ScaleWidthHeight_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (IsReseting) return;
            var spinner = sender as Spinner;
            if ((spinner == null && e.NewValue.HasValue) || (!(cboScaleWidth.Value.HasValue && cboScaleHeight.Value.HasValue))) { return; }
            UpdateScale(e.NewValue.Value, spinner.Name.Equals(cboScaleWidth.Name), chkLockAspectRatio.IsChecked.Value, chkRelativeOriginalSize.IsChecked.Value);
        }
        /// <summary>
        /// Turns a scale percentage into a pixel size for the edited axis, truncated to a whole
        /// pixel, for example reference 400 at 50% gives 200. With the aspect ratio locked, the
        /// other axis takes the same percentage and its size follows from its own reference. Size
        /// handlers are detached meanwhile so these writes do not call UpdateSize back.
        /// </summary>
        private void UpdateScale(double scale, bool isWidth, bool isLockAspectRatio, bool relativeOriginal)
        {
            AttachSizetEvents(false);
            var cbo = isWidth ? cboWidth : cboHeight;
            var orgSize = isWidth ? OriginalWidth : OriginalHeight;
            // The reference is the native pixel size when relative-to-original is on; otherwise it
            // is the graphic's stored size converted to pixels.
            var orgPxSize = (int)Math.Round(relativeOriginal ? orgSize : (isWidth ? _picture.Width / 96d * dpiX : _picture.Height / 96d * dpiY));
            cbo.Value = (int)(orgPxSize * scale / 100d);
            if (isLockAspectRatio)
            {
                if (isWidth)
                {
                    cboScaleHeight.Value = scale;
                    orgPxSize = relativeOriginal ? OriginalHeight : (int)Math.Round(_picture.Height / 96d * dpiX);
                    cboHeight.Value = orgPxSize * scale / 100d;
                }
                else
                {
                    cboScaleWidth.Value = scale;
                    orgPxSize = relativeOriginal ? OriginalWidth : (int)Math.Round(_picture.Width / 96d * dpiY);
                    cboWidth.Value = orgPxSize * scale / 100d;
                }
            }
            AttachSizetEvents(true);
        }

        /// <summary>
        /// Runs when the width or height spinner changes, with the same reset and empty-value
        /// guards as the scale handler.
        /// </summary>
        private void WidthHeight_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (IsReseting) return;
            var spinner = sender as Spinner;
            if ((spinner == null && e.NewValue.HasValue) || (!(cboWidth.Value.HasValue && cboHeight.Value.HasValue))) { return; }
            UpdateSize(e.NewValue.Value, spinner.Name.Equals(cboWidth.Name), chkLockAspectRatio.IsChecked.Value, chkRelativeOriginalSize.IsChecked.Value);
        }
        /// <summary>
        /// Turns a typed pixel size into a percentage of the reference size. For example, 150 px
        /// over a 300 px reference gives 50%. The edited axis shows that percentage rounded to a
        /// whole number. With the aspect ratio locked, the other axis takes the unrounded
        /// percentage and its size follows from its own reference, so a 200 px reference height
        /// becomes 100.
        /// </summary>
        private void UpdateSize(double size, bool isWidth, bool isLockAspectRatio, bool relativeOriginal)
        {
            AttachSizetEvents(false);
            var cbo_SCALE = isWidth ? cboScaleWidth : cboScaleHeight;
            var orgSize = isWidth ? OriginalWidth : OriginalHeight;
            var sizeInPixel = (int)Math.Round((isWidth ? _picture.Width / 96d * dpiX : _picture.Height / 96d * dpiY));
            var orgSizeInPixel = relativeOriginal ? orgSize : sizeInPixel;
            var scale = (size / orgSizeInPixel) * 100d;
            cbo_SCALE.Value = (int)Math.Round(scale);
            if (isLockAspectRatio)
            {
                if (isWidth)
                {
                    cboScaleHeight.Value = scale;
                    size = relativeOriginal ? OriginalHeight : (int)Math.Round(_picture.Height / 96d * dpiX);
                    cboHeight.Value = size * scale / 100d;
                }
                else
                {
                    cboScaleWidth.Value = scale;
                    size = relativeOriginal ? OriginalWidth : (int)Math.Round(_picture.Width / 96d * dpiY);
                    cboWidth.Value = size * scale / 100d;
                }
            }
            AttachSizetEvents(true);
        }
        private void ChangeHeight(double value, bool isLockAspectRatio = false)
        {
        }
        #endregion Size - Width/Height

        /// <summary>
        /// Spinner edits copy into the slider. A manual brightness or contrast change then drops an
        /// Automatic or Washout selection through UpdateByChangedValues.
        /// </summary>
        private void CboContrastPer_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (!cboContrastPer.Value.HasValue) return;
            sldContrast.Value = cboContrastPer.Value.Value;
            UpdateByChangedValues();
        }

        private void CboBrightnessPer_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (!cboBrightnessPer.Value.HasValue) return;
            sldBrightness.Value = cboBrightnessPer.Value.Value;
            UpdateByChangedValues();
        }

        /// <summary>
        /// Slider moves copy into the spinner and then go through the same preset check as spinner
        /// edits.
        /// </summary>
        private void SldContrast_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            cboContrastPer.Value = e.NewValue;
            UpdateByChangedValues();
        }

        private void SldBrightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            cboBrightnessPer.Value = e.NewValue;
            UpdateByChangedValues();
        }

        /// <summary>
        /// Resets only the tab in view. On the first tab, width and height go back to the native
        /// pixel size at 100% scale. On any other tab, the colour returns to Automatic with
        /// brightness and contrast at 50. Brightness/contrast handlers are detached so that the
        /// reset does not clear the Automatic selection it has just set.
        /// </summary>
        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            if (_picture != null)
            {
                AttachBrighnessContrastEvents(false);
                FillData(_picture, isReset: true, isSize: tabMainControl.SelectedIndex == 0);

                AttachBrighnessContrastEvents(true);
            }
        }

        #endregion AttachEvents

        /// <summary>
        /// Order matters: InitResource must fill the colour list before Init selects an index, and
        /// handlers are attached last.
        /// </summary>
        private void FormatPictureControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitResource();
            Init();
            AttachEvents();
        }

        /// <summary>
        /// With the aspect ratio locked, the larger of the two stored scales drives UpdateScale,
        /// which evens both axes to it. For example, 120% and 80% both become 120% and the height
        /// is recomputed.
        /// </summary>
        private void Init()
        {
            if (_picture != null)
            {
                FillData(_picture);

                //init check boxes:
                chkLockAspectRatio.IsChecked = _picture.LockAspectRatio;
                chkRelativeOriginalSize.IsChecked = _picture.RelativeOriginalSize;
                if (_picture.LockAspectRatio)
                {
                    var w = cboScaleWidth.Value;
                    var h = cboScaleHeight.Value;
                    if (w.HasValue && h.HasValue)
                    {
                        if (w.Value > h.Value)
                        {
                            //update height by width:
                            UpdateScale(w.Value, isWidth: true, isLockAspectRatio: chkLockAspectRatio.IsChecked.Value, relativeOriginal: _picture.RelativeOriginalSize);
                        }
                        else
                        {
                            UpdateScale(h.Value, isWidth: false, isLockAspectRatio: chkLockAspectRatio.IsChecked.Value, relativeOriginal: _picture.RelativeOriginalSize);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Automatic and Washout are defined by fixed brightness and contrast values, so any manual
        /// change leaves neither preset. The selection is cleared to -1, which Execute saves as
        /// Custom. Grayscale and Black &amp; White stay selected because their identity does not
        /// depend on these values.
        /// </summary>
        private void UpdateByChangedValues()
        {
            if ((cboColor.SelectedIndex == 0 || cboColor.SelectedIndex == 3))
            {
                AttachBrighnessContrastEvents(isAttached: false);
                cboColor.SelectedIndex = -1;
                AttachBrighnessContrastEvents(isAttached: true);
            }
        }

        #region FillData
        /// <summary>
        /// Copies the graphic into the controls. When isReset is false, it loads every stored
        /// setting. When isReset is true, it restores defaults only for the section chosen by
        /// isSize: size when true, colour and brightness/contrast when false. Either way, it
        /// refreshes the original-size labels.
        /// </summary>
        private void FillData(IGraphic picture, bool isReset = false, bool isSize = true)
        {
            if (picture != null)
            {
                //init View:
                if (isReset)
                {
                    if (isSize)
                    {
                        IsReseting = true;
                        cboWidth.Value = OriginalWidth;
                        cboHeight.Value = OriginalHeight;
                        cboScaleHeight.Value = 100;
                        cboScaleWidth.Value = 100;
                        IsReseting = false;
                    }
                }
                else
                {
                    // Stored sizes are in 96-per-inch units; multiplying by the image DPI gives
                    // the pixels shown, for example 192 at 144 dpi shows 288.
                    cboWidth.Value = (picture.Width / 96d * dpiX);
                    cboHeight.Value = (picture.Height / 96d * dpiY);
                    cboScaleHeight.Value = picture.RelativeOriginalSize ? (picture.Height / 96d * dpiX / Math.Max(1, OriginalHeight) * 100) : 100d;
                    cboScaleWidth.Value = picture.RelativeOriginalSize ? (picture.Width / 96d * dpiY / Math.Max(1, OriginalWidth) * 100) : 100d;
                    _heightWidthRatio = picture.RelativeOriginalSize ? (double)OriginalHeight / OriginalWidth : 1d;
                }
                lblOrgHeightValue.Content = OriginalHeight;
                lblOrgWidthValue.Content = OriginalWidth;

                if (isReset)
                {
                    if (isSize == false)
                    {
                        cboColor.SelectedIndex = 0;
                        sldBrightness.Value = AUTO_DEFAULT_BRIGHNESS;
                        cboBrightnessPer.Value = AUTO_DEFAULT_BRIGHNESS;
                        sldContrast.Value = AUTO_DEFAULT_BRIGHNESS;
                        cboContrastPer.Value = AUTO_DEFAULT_BRIGHNESS;
                    }
                }
                else
                {
                    //Image Control:
                    int index = -1;
                    // Grayscale and Black & White map directly to list indices 1 and 2. Every
                    // other type is matched by value: 50/50 selects Automatic, 85/15 selects
                    // Washout, and anything else leaves no selection.
                    switch (picture.ColorType)
                    {
                        case PictureColorType.GrayScale:
                            index = 1;
                            break;
                        case PictureColorType.BlackWhite:
                            index = 2;
                            break;
                        default:
                            // Brightness and contrast are stored as fractions and shown as
                            // percentages. For example, 0.5 becomes 50; rounding away from zero
                            // compares whole percentages.
                            var brightness = (int)Math.Round(picture.Brightness * 100, MidpointRounding.AwayFromZero);
                            var contrast = (int)Math.Round(picture.Contrast * 100, MidpointRounding.AwayFromZero);
                            if (brightness == AUTO_DEFAULT_BRIGHNESS && contrast == AUTO_DEFAULT_BRIGHNESS)
                            {
                                index = 0;
                            }
                            else if (brightness == WATERMARK_DEFAULT_BRIGHNESS && contrast == WATERMARK_DEFAULT_CONTRAST)
                            {
                                index = 3;
                            }
                            break;
                    }
                    cboColor.SelectedIndex = index;

                    sldBrightness.Value = (picture.Brightness * 100);
                    cboBrightnessPer.Value = (picture.Brightness * 100);

                    sldContrast.Value = (picture.Contrast * 100);
                    cboContrastPer.Value = (picture.Contrast * 100);
                }
            }
        }
        #endregion FillData

        #endregion Private Methods

        /// <summary>
        /// Hides the Reset button on the third tab and shows it on every other tab.
        /// </summary>
        private void TabMainControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnReset.Visibility = (tabMainControl.SelectedIndex != 2) ? Visibility.Visible : Visibility.Collapsed;
        }


        #region IDialogControl Members
        /// <summary>
        /// Fills the captions and rebuilds the colour list. The item order (Automatic, Grayscale,
        /// Black &amp; White, Washout) must match the indices 0 to 3 used by the colour handler,
        /// FillData and UpdateByChangedValues. Each item's Tag holds the colour type that Execute
        /// saves.
        /// </summary>
        private void InitResource()
        {
            //Size
            tabSize.Header = resourceManager.GetString("Size");
            txtSizeAndRotate.Text = resourceManager.GetString("SizeAndRotate");
            lblHeight.Content = resourceManager.GetString("Height");
            lblWidth.Content = resourceManager.GetString("Width");
            txtScale.Text = resourceManager.GetString("Scale");
            lblScaleHeight.Content = resourceManager.GetString("ScaleHeight");
            lblScaleWidth.Content = resourceManager.GetString("ScaleWidth");
            chkLockAspectRatio.Content = resourceManager.GetString("LockAspectRatio");
            chkRelativeOriginalSize.Content = resourceManager.GetString("RelativeOriginalSize");
            txtOriginalSize.Text = resourceManager.GetString("OriginalSize");
            lblOrgHeight.Content = resourceManager.GetString("HeightText");
            lblOrgWidth.Content = resourceManager.GetString("WidthText");
            lblOrgHeightUnit.Content = resourceManager.GetString("Pixels");
            lblOrgWidthUnit.Content = resourceManager.GetString("Pixels");

            //Picture Control (ImageControl)
            tabPicture.Header = resourceManager.GetString("Picture");
            txtImageControl.Text = resourceManager.GetString("Imagecontrol");
            lblColor.Content = resourceManager.GetString("Color");
            cboColor.Items.Clear();

            var item = new ComboBoxItem() { Tag = PictureColorType.Automatic, Content = resourceManager.GetString("AutomaticText") };
            cboColor.Items.Add(item);
            item = new ComboBoxItem() { Tag = PictureColorType.GrayScale, Content = resourceManager.GetString("Grayscale") };
            cboColor.Items.Add(item);
            item = new ComboBoxItem() { Tag = PictureColorType.BlackWhite, Content = resourceManager.GetString("BlackWhite") };
            cboColor.Items.Add(item);
            item = new ComboBoxItem() { Tag = PictureColorType.Washout, Content = resourceManager.GetString("Washout") };
            cboColor.Items.Add(item);

            lblBrightness.Content = resourceManager.GetString("Brightness");
            lblContrast.Content = resourceManager.GetString("Contrast");
            //Alt Text
            tabAltText.Header = resourceManager.GetString("AltText");
            lblAltText.Content = resourceManager.GetString("AlternativeText");
            //Button
            btnReset.Content = resourceManager.GetString("Reset");
        }

        /// <summary>
        /// No input is rejected here; the dialog always accepts.
        /// </summary>
        public bool ValidateValue()
        {
            return true;
        }
        /// <summary>
        /// Writes the edited values back to the graphic. Pixel sizes are converted back to
        /// 96-per-inch units, rounded half-to-even and kept at least 1, so 288 px at 144 dpi stores
        /// 192. Execute reads the width, height, brightness and contrast spinners with .Value, so
        /// each must hold a value. With no colour selected, the colour type is saved as Custom.
        /// </summary>
        public bool Execute()
        {
            //rounding to an integer pixel width and height values.
            _picture.Width = Math.Max(1, (int)Math.Round((cboWidth.Value.Value * 96 / dpiX), MidpointRounding.ToEven));
            _picture.Height = Math.Max(1, (int)Math.Round((cboHeight.Value.Value * 96 / dpiY), MidpointRounding.ToEven));
            _picture.LockAspectRatio = chkLockAspectRatio.IsChecked.Value;
            PictureColorType colorType = PictureColorType.Custom;
            if (cboColor.SelectedIndex != -1)
            {
                colorType = (PictureColorType)(cboColor.SelectedItem as ComboBoxItem).Tag;
            }
            _picture.ColorType = colorType;
            // Percentages go back to fractions, so 85 is stored as 0.85.
            _picture.Brightness = (cboBrightnessPer.Value.Value / 100d);
            _picture.Contrast = (cboContrastPer.Value.Value / 100d);
            _picture.RelativeOriginalSize = chkRelativeOriginalSize.IsChecked.GetValueOrDefault();
            return true;
        }

        public void OnClosing()
        {
        }

        public void OnShown()
        {
        }

        /// <summary>
        /// Sets the dialog's title, makes it size to this content and turns off resizing. A null
        /// dialog is ignored.
        /// </summary>
        public void AttachToDialogWindow(DesignerDialogBase dialog)
        {
            if (dialog != null)
            {
                dialog.Title = resourceManager.GetString("FormatPicture");
                dialog.SizeToContent = SizeToContent.WidthAndHeight;
                dialog.ResizeMode = ResizeMode.NoResize;
            }
        }
        #endregion IDialogControl Members
    }
}
