/*
 * A user control that edits a cell fill with a background color picker, a pattern color picker, a
 * pattern style list, a gradient fill-effects dialog, a custom color dialog and, for conditional
 * formats or differential styles, a clear button. The constructor loads the style's current fill
 * into the controls through InitUI and only then subscribes the change handlers, so the initial
 * loading is not recorded as an edit. Each handler sets one of the dirty flags, writes
 * GetCurrentFill into CellStyleInfo.Background and redraws the sample rectangle. The owner later
 * calls IsChanged and GetFill to merge the edits into an existing fill. The IsInternalChanging
 * counter and the _isResetFill flag make handlers return early while the code itself is changing
 * control values.
 */
using GrapeCity.Core;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.UI;
using System;
using System.Text;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal partial class FillView : UserControl, IDialogControl
    {
        /// <summary>
        /// Pattern types offered in the style list, in display order. Automatic and None are not
        /// among them, but other methods still set or test SelectedItem for those two values.
        /// </summary>
        private PatternType[] CreatePatternStyleItems()
        {
            return new[] { 
                PatternType.Solid,
                PatternType.Gray75,
                PatternType.Gray50,
                PatternType.Gray25,
                PatternType.Gray16,
                PatternType.Gray8,
                PatternType.Horizontal,
                PatternType.Vertical,
                PatternType.Down,
                PatternType.Up,
                PatternType.Checker,
                PatternType.SemiGray75,
                PatternType.LightHorizontal,
                PatternType.LightVertical,
                PatternType.LightDown,
                PatternType.LightUp,
                PatternType.Grid,
                PatternType.CrissCross
            };
        }

        private BelnoRex _spread;
        private IRange _range;

        /// <summary>
        /// When either _isCF or _isDxf is set, background and pattern colors are read from their
        /// own slots. Otherwise a solid or automatic fill shows its pattern color as the
        /// background, as InitUI does.
        /// </summary>
        private bool _isCF;
        private bool _isDxf;

        /// <summary>
        /// Dirty flags: handlers set them and InitUI clears them. GetCurrentFill, GetFill and
        /// IsChanged decide from them which parts of a fill the user has edited.
        /// </summary>
        private bool _isBackgroundSet, _isPatternColorSet, _isPatternTypeSet;

        private bool _isGradientSet;

        /// <summary>
        /// A nesting count rather than a bool, so paired true/false assignments through
        /// IsInternalChanging only lift suppression once the outermost pair completes.
        /// </summary>
        private int _internalChanging;

        /// <summary>
        /// Set while a handler changes other controls, so the change events those controls raise
        /// return early instead of re-entering.
        /// </summary>
        private bool _isResetFill = false;
        public FillView(BelnoRex spread, IRange range, FormatCellStyleInfo style, bool isCF, bool isDxf = false)
        {
            this._spread = spread;
            this._range = range;
            this._isCF = isCF;
            this._isDxf = isDxf;
            // InitializeComponent must run before any named control is touched, and InitUI runs
            // before the handlers are attached so that loading leaves every dirty flag false.
            this.InitializeComponent();
            InitResources();

            this.patternColor.AttachSpread(spread, true);
            this.patternColor.SelectedColor = GrapeCity.Spreadsheet.Color.Auto;
            this.CellStyleInfo = style;
            this.patternStyle.Items = CreatePatternStyleItems();
            this.patternStyle.AttachSpread(spread);
            InitUI();

            this.backgrounColor.SelectedColorChanged += backgrounColor_SelectedColorChanged;
            this.patternColor.SelectedColorChanged += patternColor_SelectedColorChanged;
            this.fillEffectBtn.Click += fillEffectBtn_Click;
            this.moreColorsBtn.Click += moreColorsBtn_Click;
            // The clear button starts enabled only when the style already has a background; every
            // edit handler enables it afterwards.
            this.btnClear.IsEnabled = this.CellStyleInfo.IsBackgroundSet();
            this.btnClear.Click += BtnClear_Click;
            this.backgrounColor.LoadData(spread);
            this.patternStyle.SelectedItemChanged += PatternStyle_SelectionChanged;
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clearing happens only for conditional formats or differential styles, the same
            // condition that makes the button visible in InitResources. The style's background is
            // replaced with Fill.Empty after the controls and the sample have been reset.
            if (this._isCF || this._isDxf)
            {
                this.backgrounColor.SelectedColor = Spreadsheet.Color.Empty;
                this.patternColor.SelectedColor = Spreadsheet.Color.Empty;
                patternStyle.SelectedItem = null;
                this.btnClear.IsEnabled = false;
                this.InvalidateFillRectangle();
                CellStyleInfo.Background = Spreadsheet.Fill.Empty;
            }
        }

        /// <summary>
        /// Setting true increments and setting false decrements the counter, so every true must be
        /// matched by a false or handlers stay suppressed.
        /// </summary>
        private bool IsInternalChanging
        {
            get
            {
                return this._internalChanging != 0;
            }
            set
            {
                if (value)
                {
                    this._internalChanging++;
                }
                else
                {
                    this._internalChanging--;
                }
            }
        }

        private void InitResources()
        {
            this.btnClear.Visibility = this._isCF || this._isDxf ? Visibility.Visible : Visibility.Collapsed;
            this.btnClear.Content = resourceManager.GetString("FillView.Clear.Text");
            this.fillEffectBtn.Content = resourceManager.GetString("btFillEffect.Text");
            this.moreColorsBtn.Content = resourceManager.GetString("btMoreColor.Text");
            this.sampleGroup.Header = resourceManager.GetString("FillView.gbSample.Text");

            this.lblPatternColor.Content = resourceManager.GetString("FillView.lblPatternColor.Text");
            this.lblPatternStyle.Content = resourceManager.GetString("FillView.lblPatternStyle.Text");
        }
        private ResourceManager resourceManager
        {
            get
            {
                return ResourceManagers.FillView;
            }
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

        private FormatCellStyleInfo CellStyleInfo { get; set; }
        /// <summary>
        /// Maps the style's stored fill onto the three controls. Gradient fills are drawn straight
        /// into the sample and leave the pickers cleared.
        /// </summary>
        private void InitUI()
        {
            if (CellStyleInfo.IsBackgroundSet())
            {
                var fill = CellStyleInfo.Background;
                var fillEffect = fill.HasGradientEffect ? _spread.WorkbookInternal.Styles.GetGradientEffect(fill) : GradientFillEffect.Empty;

                if (!fill.HasGradientEffect)
                {
                    this.patternStyle.SelectedItem = fill.PatternType;

                    bool isCFOrDxf = _isCF || _isDxf;
                    switch (fill.PatternType)
                    {
                        // Outside conditional formats and differential styles, the visible color
                        // of an automatic fill is stored in the pattern color slot, so it is shown
                        // as the background and the pattern color is emptied.
                        case PatternType.Automatic:
                            this.backgrounColor.SelectedColor = isCFOrDxf ? fill.BackgroundColor : fill.PatternColor;
                            this.patternColor.SelectedColor = isCFOrDxf ? fill.PatternColor : Spreadsheet.Color.Empty;
                            break;
                        case PatternType.None:
                            this.backgrounColor.SelectedColor = Spreadsheet.Color.Auto;
                            this.patternColor.SelectedColor = Spreadsheet.Color.Empty;
                            break;
                        case PatternType.Solid:
                            this.backgrounColor.SelectedColor = isCFOrDxf ? fill.BackgroundColor : fill.PatternColor;
                            {
                                var pColor = isCFOrDxf ? fill.PatternColor : fill.BackgroundColor;
                                // The pattern color is shown as Auto when it is undefined or,
                                // outside conditional formats and differential styles, when it is
                                // an indexed color with index 0x38 (56) or higher.
                                bool patternColorIsAuto = pColor.IsNoDefinedColor() || (!isCFOrDxf && pColor.Type == ColorType.Indexed && pColor.ToIndexedColor() >= 0x38);
                                if (patternColorIsAuto)
                                {
                                    this.patternColor.SelectedColor = Spreadsheet.Color.Auto;
                                }
                                else
                                {
                                    this.patternColor.SelectedColor = pColor;
                                }
                            }
                            break;
                        default:
                            // Other patterns copy only non-empty colors. An empty color leaves
                            // that picker at its earlier value, which is Auto for the pattern
                            // color as set in the constructor.
                            if (!fill.BackgroundColor.IsEmpty())
                            {
                                this.backgrounColor.SelectedColor = fill.BackgroundColor;
                            }
                            if (!fill.PatternColor.IsEmpty())
                            {
                                this.patternColor.SelectedColor = fill.PatternColor;
                            }
                            break;
                    }

                    InvalidateFillRectangle();
                }
                else
                {
                    // The brush is built from the full fill, gradient included. The pattern style
                    // is cleared so InvalidateFillRectangle would not be used for this sample.
                    FillRectangle.Fill = _spread.SharedObjects.GetBrush(ref fill);
                    this.patternColor.SelectedColor = Spreadsheet.Color.Auto;
                    this.backgrounColor.SelectedColor = null;
                    this.patternStyle.SelectedItem = null;
                }
            }
            else
            {
                this.backgrounColor.SelectedColor = Spreadsheet.Color.Auto;
                this.patternStyle.SelectedItem = null;
                this.patternColor.SelectedColor = Spreadsheet.Color.Auto;
                // The style list uses FillColor to draw its pattern previews.
                this.patternStyle.FillColor = patternColor.GetGCSelectedColor();

                InvalidateFillRectangle();
            }

            CorrectToPatternPaint();

            // The flags are cleared last, so whatever InitUI set on the controls counts as the
            // starting state and not as an edit.
            this._isBackgroundSet = false;
            this._isPatternColorSet = false;
            this._isPatternTypeSet = false;
            this._isGradientSet = false;
        }

        /// <summary>
        /// Records a background edit, adjusts the pattern style to match, and publishes the
        /// resulting fill. Suppression is held while it changes the other controls.
        /// </summary>
        void backgrounColor_SelectedColorChanged(object sender, RoutedEventArgs e)
        {
            if (this.IsInternalChanging)
            {
                return;
            }
            if (_isResetFill)
            {
                return;
            }
            _isResetFill = true;
            this._isBackgroundSet = true;
            this._isGradientSet = false;
            this.IsInternalChanging = true;
            // An Auto, empty or null background clears the pattern color and sets the style to
            // None, which is marked as a pattern type edit.
            if(this.IsAutoColor(this.backgrounColor.SelectedColor))
            {
                this.patternStyle.SelectedItem = null;
                this.patternColor.SelectedColor = Spreadsheet.Color.Empty;
                this.patternStyle.SelectedItem = PatternType.None;
                this._isPatternTypeSet = true;
            }
            else
            {
                // Choosing a real color while no pattern, None or Automatic is selected switches
                // the style to Solid. For example, picking Red with no pattern stores the fill
                // (Solid, Empty, Red).
                if (this.patternStyle.SelectedItem == null || (this.patternStyle.SelectedItem is PatternType && (((PatternType)this.patternStyle.SelectedItem) == PatternType.None || ((PatternType)this.patternStyle.SelectedItem) == PatternType.Automatic)))
                {
                    this.patternStyle.SelectedItem = PatternType.Solid;
                    this._isPatternTypeSet = true;
                }
            }
            this.CellStyleInfo.Background = this.GetCurrentFill();
            this.btnClear.IsEnabled = true;
            InvalidateFillRectangle();

            this.IsInternalChanging = false;

            _isResetFill = false;
        }

        /// <summary>
        /// Null, Auto and empty colors are all treated as "no color".
        /// </summary>
        private bool IsAutoColor(Spreadsheet.Color? color)
        {
            return color == null || color.Value.IsAutoColor() || color.Value.IsEmpty();
        }

        /// <summary>
        /// Merges the edits into oldFill. A gradient set in this session wins outright and is taken
        /// from fillEffectBtn.Tag. Outside conditional formats and differential styles, oldFill is
        /// returned unchanged even when flags are set. Example: with old fill (Gray50, Red pattern,
        /// Blue back) and only the background changed to Green, the result is (Gray50, Red, Green).
        /// </summary>
        internal Fill GetFill(Fill oldFill)
        {
            if (_isGradientSet)
            {
                return (Fill)fillEffectBtn.Tag;
            }
            if (_isBackgroundSet || _isPatternColorSet || _isPatternTypeSet)
            {
                if (_isCF || _isDxf)
                {
                    // An old gradient fill contributes no pattern type, so unless the style was
                    // edited the result has pattern None.
                    PatternType patternType = oldFill.HasGradientEffect ? PatternType.None : oldFill.PatternType;
                    if (_isPatternTypeSet)
                    {
                        patternType = this.patternStyle.SelectedItem == null ? PatternType.None : (PatternType)this.patternStyle.SelectedItem;
                    }
                    Spreadsheet.Color patternColor = this._isPatternColorSet ? this.patternColor.GetGCSelectedColor() : oldFill.PatternColor;
                    if (patternType == PatternType.None)
                    {
                        // A None pattern never keeps a pattern color.
                        patternColor = Spreadsheet.Color.Empty;
                    }
                    Spreadsheet.Color backColor;
                    if (this._isBackgroundSet)
                    {
                        // The background picker must hold a value here, since Value is read
                        // without a null check.
                        backColor = this.backgrounColor.SelectedColor.Value;
                    }
                    else
                    {
                        // Within this branch the old fill's background color is kept.
                        backColor = (this._isCF || this._isDxf) ? oldFill.BackgroundColor : oldFill.PatternType == PatternType.Solid ? oldFill.PatternColor : oldFill.BackgroundColor;
                    }
                    return new Fill(patternType, patternColor, backColor);
                }
            }
            return oldFill;
        }

        /// <summary>
        /// Builds a fill from edited parts only; unedited parts fall back to Automatic or Empty.
        /// Example: if the style was already Gray50 and only the pattern color was changed to Blue,
        /// the result is (Automatic, Blue, Empty).
        /// </summary>
        private Fill GetCurrentFill()
        {
            var patternType = _isPatternTypeSet ? (patternStyle.SelectedItem == null ? PatternType.None : (PatternType)this.patternStyle.SelectedItem) : PatternType.Automatic;
            Fill fill = new Fill(patternType,
                _isPatternColorSet ? patternColor.GetGCSelectedColor() : Spreadsheet.Color.Empty,
                _isBackgroundSet?this.backgrounColor.SelectedColor.Value : Spreadsheet.Color.Empty);
            return fill;
        }

        /// <summary>
        /// Builds a preview fill for the sample rectangle only and never touches the style. A
        /// pattern color is dropped when the pattern is None or Automatic or the color is empty.
        /// </summary>
        private void InvalidateFillRectangle()
        {
            Spreadsheet.Color backColor = this.backgrounColor.SelectedColor == null ? Spreadsheet.Color.Auto : this.backgrounColor.SelectedColor.Value;
            Spreadsheet.Color foreColor = this.patternColor.GetGCSelectedColor();
            PatternType patternType = this.patternStyle.SelectedItem == null ? PatternType.None : (PatternType)this.patternStyle.SelectedItem;
            foreColor = (patternType == PatternType.None || foreColor.IsEmpty() || patternType == PatternType.Automatic) ? Spreadsheet.Color.Auto : foreColor;
            // A preview pattern is drawn when the background is a real color or a real pattern is
            // selected; otherwise the fill stays None with Auto colors.
            if (!this.IsAutoColor(backColor) || (this.patternStyle.SelectedItem != null && ((PatternType)this.patternStyle.SelectedItem) != PatternType.None && ((PatternType)this.patternStyle.SelectedItem) != PatternType.Automatic))
            {
                patternType = PatternType.Solid;
                PatternType? t = this.patternStyle.SelectedItem as PatternType?;
                if (t != null && ((PatternType)t) != PatternType.None)
                {
                    patternType = (PatternType)t.Value;
                }
                // For a solid preview with a real background, the colors are swapped so the
                // background becomes the foreground. For example, Red background with no pattern
                // gives (Solid, Red, Auto).
                if (this.IsAutoColor(backColor) == false && patternType == PatternType.Solid)
                {
                    Spreadsheet.Color temp = foreColor;
                    foreColor = backColor;
                    backColor = temp;
                }
                else if (this.IsAutoColor(backColor) && this.IsAutoColor(foreColor) == false && patternType == PatternType.Solid)
                {
                    Spreadsheet.Color temp = foreColor;
                    foreColor = this.IsAutoColor(backColor) ? Spreadsheet.Color.Auto : backColor;
                    backColor = temp;
                }
            }

            Fill fill = new Fill(patternType, foreColor, backColor);
            FillRectangle.Fill = _spread.SharedObjects.GetBrush(ref fill);
        }
        /// <summary>
        /// Resolves the pattern color to ARGB for the style list previews. Pure white (255, 255,
        /// 255) is replaced by Auto.
        /// </summary>
        private void CorrectToPatternPaint()
        {
            Spreadsheet.Color pfore = patternColor.GetGCSelectedColor();
            pfore = _spread.Workbook.WorkbookSet.ColorManager.ToArgbColor(_spread.Workbook, pfore);
            if (pfore.R == 255 && pfore.G == 255 && pfore.B == 255)
            {
                pfore = Spreadsheet.Color.Auto;
            }
            this.patternStyle.FillColor = pfore;
        }


        void patternColor_SelectedColorChanged(object sender, RoutedEventArgs e)
        {
            if ((this.IsInternalChanging) || _isResetFill)
            {
                return;
            }
            _isResetFill = true;
            // _isResetFill is held during the preview update so any change events it causes return
            // early.
            CorrectToPatternPaint();
            _isResetFill = false;
            this._isPatternColorSet = true;
            this._isGradientSet = false;
            this.CellStyleInfo.Background = this.GetCurrentFill();
            // A null background, left by a gradient or by InitUI, is replaced with Auto under
            // suppression so the background handler does not run.
            if (this.backgrounColor.SelectedColor == null)
            {
                this.IsInternalChanging = true;
                this.backgrounColor.SelectedColor = Spreadsheet.Color.Auto;
                this.IsInternalChanging = false;
            }
            this.btnClear.IsEnabled = true;
            this.InvalidateFillRectangle();
        }
        void PatternStyle_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if ((this.IsInternalChanging) || _isResetFill)
            {
                return;
            }
            _isResetFill = true;
            // The guard is released before publishing, because GetCurrentFill and the redraw
            // change no other control.
            this._isPatternTypeSet = true;
            this._isGradientSet = false;
            _isResetFill = false;
            this.CellStyleInfo.Background = this.GetCurrentFill();
            this.btnClear.IsEnabled = true;
            this.InvalidateFillRectangle();
        }

        void moreColorsBtn_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new ColorsDialog();
            dialog.Owner = Window.GetWindow(this);
            // The dialog opens on white when the background is Auto, empty or null.
            Spreadsheet.Color currentColor = this.backgrounColor.SelectedColor == null ? Spreadsheet.Color.Auto : this.backgrounColor.SelectedColor.Value;
            var startColor = currentColor;
            if (this.IsAutoColor(currentColor))
            {
                startColor = Spreadsheet.Color.FromKnownColor(KnownColor.White);
            }
            dialog.CurrentColor = _spread.SharedObjects.GetColor(ref startColor);
            dialog.SelectedColor = dialog.CurrentColor;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            bool? ret = dialog.ShowDialog();
            if (ret != null && (bool)ret)
            {
                if (dialog.SelectedColor != null)
                {
                    var pickedColor = dialog.SelectedColor.Value;
                    // Only red, green and blue are taken from the picked color; its alpha is not
                    // carried over.
                    var a = Spreadsheet.Color.FromArgb(pickedColor.R, pickedColor.G, pickedColor.B);
                    this.backgrounColor.SelectedColor = a;
                    this.CellStyleInfo.Background = this.GetCurrentFill();
                    this.btnClear.IsEnabled = true;
                    this.InvalidateFillRectangle();
                }
            }
        }
        /// <summary>
        /// The pattern type comes from the style list's selection, which must be non-null. The
        /// patternType argument only decides whether the two colors are swapped for Solid.
        /// </summary>
        private Fill CreateFill(PatternType patternType, Spreadsheet.Color foreColor, Spreadsheet.Color backColor)
        {
            if (patternType == PatternType.Solid)
            {
                return new Fill((PatternType)this.patternStyle.SelectedItem, backColor, foreColor);
            }
            return new Fill((PatternType)this.patternStyle.SelectedItem, foreColor, backColor);
        }
        /// <summary>
        /// Opens the fill effects dialog on the current background, preloaded only when that
        /// background is already a gradient.
        /// </summary>
        void fillEffectBtn_Click(object sender, RoutedEventArgs e)
        {
            FillEffectsControl content = new FillEffectsControl(_spread, CellStyleInfo.Background);
            var dialog = new DesignerDialog(true);
            dialog.Title = resourceManager.GetString("DialogFillEffect");
            dialog.DialogControl = content;
            var oldFill = CellStyleInfo.Background;
            if (this.CellStyleInfo.Background.HasGradientEffect)
            {
                content.Value = this.CellStyleInfo.Background;
            }
            bool? ret = ((IDialog)dialog).ShowDialog(double.NaN, double.NaN);
            if (ret != null && (bool)ret)
            {
                // Suppression is held while the pickers and the style list are cleared, so their
                // change events do not overwrite the gradient with GetCurrentFill.
                this.IsInternalChanging = true;
                this._isResetFill = true;
                var fill = (Fill)content.Value;
                // GetFill later returns the gradient from this Tag.
                fillEffectBtn.Tag = fill;
                var brush = _spread.SharedObjects.GetBrush(ref fill);
                this.backgrounColor.SelectedColor = null;
                this.patternColor.SelectedColor = Spreadsheet.Color.Auto;
                this.patternStyle.SelectedItem = null;
                this.patternStyle.FillColor = GrapeCity.Spreadsheet.Color.Auto;
                this.FillRectangle.Fill = brush;
                this._isGradientSet = true;
                // The other flags are cleared so that only the gradient counts as an edit.
                this._isPatternTypeSet = this._isBackgroundSet = this._isPatternColorSet = false;
                this.CellStyleInfo.Background = fill;
                this.btnClear.IsEnabled = true;
                _isResetFill = false;
                this.IsInternalChanging = false;
            }
        }

        /// <summary>
        /// True as soon as any part of the fill or a gradient has been edited since InitUI.
        /// </summary>
        internal bool IsChanged()
        {
            return this._isGradientSet || this._isPatternTypeSet || this._isBackgroundSet || this._isPatternColorSet;
        }

        #region IDialogControl

        /// <summary>
        /// Every combination of values is accepted.
        /// </summary>
        public bool ValidateValue()
        {
            return true;
        }

        /// <summary>
        /// Nothing is applied here; the owner reads the result through IsChanged and GetFill.
        /// </summary>
        public bool Execute()
        {
            return true;
        }

        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
        }

        void IDialogControl.OnClosing()
        {
        }
        #endregion

        /// <summary>
        /// Requires no work when the dialog is shown.
        /// </summary>
        public void OnShown()
        {
        }
    }
}
