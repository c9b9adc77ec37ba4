/*
 * Implements the alignment page of a cell-format dialog as a WPF user control that edits a
 * FormatCellStyleInfo in place. The constructor loads the controls from the style's Alignment
 * first and subscribes the event handlers afterwards, so loading writes nothing back. Each handler
 * writes its change straight into CellStyleInfo and then re-derives the dependent controls. Indent
 * and rotation exclude each other, and the rotation control's vertical mode decides which combo
 * box shows the indent labels. The isUpdateProperty flag is held for the length of each handler,
 * so programmatic changes to other controls do not re-enter their handlers.
 */
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.Spreadsheet;
using HorizontalAlignment = GrapeCity.Spreadsheet.HorizontalAlignment;
using VerticalAlignment = GrapeCity.Spreadsheet.VerticalAlignment;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal partial class AlignmentView : UserControl,IDialogControl
    {
        /// <summary>
        /// Used only to reach the workbook, both for the active sheet's tables and for the normal
        /// style's vertical alignment.
        /// </summary>
        internal BelnoRex _spread;
        /// <summary>
        /// The selection being formatted; it may be null, in which case merging is disabled.
        /// </summary>
        private IRange _range;
        private ResourceManager resourceManager => UI.ResourceManagers.AlignmentView;
        public AlignmentView(BelnoRex spread, IRange range,FormatCellStyleInfo style)
        {
            InitializeComponent();
            _spread = spread;
            _range = range;

            CellStyleInfo = style;

            // Init runs before the handlers below are attached, so setting SelectedIndex,
            // IsChecked or Value during loading does not write to CellStyleInfo or trigger
            // cross-control resets.
            Init();

            hAlignComboBox.SelectionChanged += hAlignComboBox_SelectionChanged;
            vAlignComboBox.SelectionChanged += vAlignComboBox_SelectionChanged;
            indentBox.ValueChanged += indentBox_ValueChanged;
            chkWraptext.Click += wrapCheckBox_Click;
            chkMerged.Click += mergedCheckBox_Click;
            chkShrikToFit.Click += shrikToFitCheckBox_Click;

            textRotationControl.ValueChanged += TextRotationControl_ValueChanged;
            textRotationControl.IsVIndentChanged += TextRotationControl_IsVIndentChanged;
        }
        /// <summary>
        /// Re-entrancy guard for ReloadHAlign: clearing and refilling the items changes the
        /// selection, and a nested call that reaches ReloadHAlign again returns at once.
        /// </summary>
        private bool isReloadHAlign = false;
        private void InitResources()
        {
            lblAlignment.Content = resourceManager.GetString("lblTextAlignment.Text");
            lblTextControl.Content = resourceManager.GetString("lblTextControl.Text");
            lblHorizontal.Content = resourceManager.GetString("lblHoriziontal.Text");
            lblVertical.Content = resourceManager.GetString("lblVertical.Text");
            chkMerged.Content = resourceManager.GetString("chkMergeCells.Text");
            chkShrikToFit.Content = resourceManager.GetString("chkShrinkToFit.Text");
            chkWraptext.Content = resourceManager.GetString("chkWrapText.Text");
            lblTextIndent.Content = resourceManager.GetString("lblInden.Text");
        }


        public ICommand Command { get; set; }

        public object Value { get; set; }

        private FormatCellStyleInfo CellStyleInfo
        {
            get;
            set;
        }

        /// <summary>
        /// InitResources runs before LoadAlignmentInfo, because the alignment lists take their
        /// labels from the same resource manager.
        /// </summary>
        private void Init()
        {
            InitResources();
            LoadAlignmentInfo(CellStyleInfo._styleFormat.Alignment);

            UpdateControlsFromHorizontal();
        }

        /// <summary>
        /// Enables shrink-to-fit only when wrap is not checked (a mixed, null state counts as
        /// unchecked), the vertical alignment is Top, Center or Bottom, and the horizontal
        /// alignment is not Fill, Justify or Distributed. For example, vertical Justify (index 3)
        /// disables it. An unselected combo (-1) maps to General or Bottom and so allows it.
        /// </summary>
        private void UpdateShrinkToFitCheckBox()
        {
            VerticalAlignment v = ToVerticalAlignment(vAlignComboBox.SelectedIndex);
            HorizontalAlignment h = ToHorizontalAlignment(hAlignComboBox.SelectedIndex);
            bool isChkWrap = chkWraptext.IsChecked ?? false;
            bool isAblestatus = (!isChkWrap &&
                (v == Spreadsheet.VerticalAlignment.Top || v == Spreadsheet.VerticalAlignment.Center ||
                    v == Spreadsheet.VerticalAlignment.Bottom) &&
                    (
                        h == Spreadsheet.HorizontalAlignment.General ||
                        h == Spreadsheet.HorizontalAlignment.Left ||
                        h == Spreadsheet.HorizontalAlignment.Center ||
                        h == Spreadsheet.HorizontalAlignment.Right ||
                        h == Spreadsheet.HorizontalAlignment.CenterAcrossSelection)
                    );
            chkShrikToFit.IsEnabled = isAblestatus;
        }

        /// <summary>
        /// Indent is allowed only when rotation is exactly 0 (a null rotation counts as not
        /// allowed). In vertical mode the vertical alignment must then be Top, Bottom or
        /// Distributed; otherwise the horizontal alignment must be Left, Right or Distributed.
        /// </summary>
        private void UpdateLabelIndent()
        {
            VerticalAlignment v = ToVerticalAlignment(vAlignComboBox.SelectedIndex);
            HorizontalAlignment h = ToHorizontalAlignment(hAlignComboBox.SelectedIndex);
            bool isTextrotation = textRotationControl.Value == 0 ?
                        (textRotationControl.IsVIndent && (v == Spreadsheet.VerticalAlignment.Top || v == Spreadsheet.VerticalAlignment.Bottom || v == Spreadsheet.VerticalAlignment.Distributed)) ||
                         (!textRotationControl.IsVIndent && (h == Spreadsheet.HorizontalAlignment.Left || h == Spreadsheet.HorizontalAlignment.Right || h == Spreadsheet.HorizontalAlignment.Distributed)) : false;
            // When indent is not allowed, both the box and the stored TextIndent are reset to 0,
            // but only if a horizontal item is selected; with a mixed (-1) selection the indent is
            // left alone.
            if (!isTextrotation && hAlignComboBox.SelectedIndex != -1)
            {
                indentBox.Value = 0;
                if (this.CellStyleInfo.TextIndent != 0)
                {
                    this.CellStyleInfo.TextIndent = 0;
                }
            }
            lblTextIndent.IsEnabled = isTextrotation;
        }
        /// <summary>
        /// True when the rotation is 0. Callers use it to choose the indent-labelled list variants.
        /// </summary>
        private bool GetIndentState()
        {
            return textRotationControl.Value == 0;
        }

        private void LoadAlignmentInfo(Alignment alignment)
        {
            //旋转值255代表竖着排
            bool isAngle = alignment.IsSet(AlignmentAttributes.AlignmentOrientation);

            //旋转值属性
            int angle = alignment.TextRotation;

            //是否竖着排？
            bool isVSetting = isAngle && angle == 255;

            // The assignment sets vertical mode on the rotation control and also passes the same
            // flag to ReloadVAlign. The horizontal list gets the opposite variant.
            ReloadVAlign(textRotationControl.IsVIndent = isVSetting);
            ReloadHAlign(!isVSetting);

            //加载水平对齐
            if (alignment.IsSet(AlignmentAttributes.HorizontalAlignment))
                hAlignComboBox.SelectedIndex = HorizontalAlignment2Int(alignment.HAlignment);

            //加载垂直对齐
            if (alignment.IsSet(AlignmentAttributes.VerticalAlignment))
                vAlignComboBox.SelectedIndex = VerticalAlignment2Int(alignment.VAlignment);


            // A stored 255 shows as angle 0 because vertical mode already expresses it. With no
            // rotation attribute the dial hand is hidden instead.
            if (isAngle)
                textRotationControl.Value = (angle == 255 ? 0 : angle);
            else
                textRotationControl.IsHideHand = true;

            // 加载自动换行
            if (alignment.IsSet(AlignmentAttributes.WrapText))
            {
                // An unset attribute becomes a three-state checkbox with a null check, so a mixed
                // selection stays mixed unless the user clicks it.
                chkWraptext.IsThreeState = false;
                chkWraptext.IsChecked = alignment.WrapText;
            }
            else
            {
                chkWraptext.IsThreeState = true;
                chkWraptext.IsChecked = null;
            }

            // 加载缩小字体填充
            if (alignment.IsSet(AlignmentAttributes.ShrinkToFit))
            {
                chkShrikToFit.IsThreeState = false;
                chkShrikToFit.IsChecked = alignment.ShrinkToFit;
            }
            else
            {
                chkShrikToFit.IsThreeState = true;
                chkShrikToFit.IsChecked = null;
            }

            //加载合并框
            chkMerged.IsThreeState = !CellStyleInfo.IsMergedCellInternal.HasValue;
            chkMerged.IsChecked = CellStyleInfo.IsMergedCellInternal;
            //判断是否存在表格，如存在表格，禁用合并单元格选择功能
            if (_range == null || IsSelectionHasAnyTable(_range))
            {
                chkMerged.IsEnabled = false;
            }
            //加载缩进属性
            if (alignment.IsSet(AlignmentAttributes.Indent))
            {
                indentBox.Value = alignment.Indent;
            }
            else
            {
                // A null indent shows as empty; UpdateControlsFromHorizontal skips its reset when
                // the value is null.
                indentBox.Value = null;
            }
        }

        /// <summary>
        /// 判断选择区域是否存在表格
        /// </summary>
        public bool IsSelectionHasAnyTable(IRange selection)
        {
            IWorksheet sheet = _spread.Workbook.ActiveSheet;

            // Queries the active sheet's tables within the rectangle from (Row, Column) to (Row2,
            // Column2) of the selection. Any hit returns true.
            ITable[] tables = (sheet.Tables as Tables).Query(selection.Row, selection.Column,
                selection.Row2, selection.Column2, true);

            if (tables.Length > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Routes to ReloadHAlign by default, or to ReloadVAlign when isHorizontal is false;
        /// isIndent picks the list variant.
        /// </summary>
        private void UpdateHVAlignment(bool isIndent,bool isHorizontal = true)
        {
            if (isHorizontal)
            {
                ReloadHAlign(isIndent);
                return;
            }

            ReloadVAlign(isIndent);
        }

        /// <summary>
        /// Rebuilds the eight horizontal items while keeping the selected index. The item order
        /// must match ToHorizontalAlignment and HorizontalAlignment2Int, because the selection is
        /// stored and converted purely by position.
        /// </summary>
        private void ReloadHAlign(bool isIndent = false)
        {
            if (isReloadHAlign)
            {
                return;
            }
            isReloadHAlign = true;
            // Captured before Clear, which drops the selection, and restored after the refill.
            int selectIndex = hAlignComboBox.SelectedIndex;
            hAlignComboBox.Items.Clear();
            // The two variants differ only in the labels for Left, Right and Distributed, so the
            // positions stay the same.
            if (isIndent)
            {
                hAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Horiziontal.General"));
                hAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Horiziontal.Left.Indent"));
                hAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Horiziontal.Center"));
                hAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Horiziontal.Right.Indent"));
                hAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Horiziontal.Fill"));
                hAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Horiziontal.Justify"));
                hAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Horiziontal.CenterAcrossSelection"));
                hAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Horiziontal.Distibuted.Indent"));
            }
            else
            {
                hAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Horiziontal.General"));
                hAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Horiziontal.Left"));
                hAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Horiziontal.Center"));
                hAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Horiziontal.Right"));
                hAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Horiziontal.Fill"));
                hAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Horiziontal.Justify"));
                hAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Horiziontal.CenterAcrossSelection"));
                hAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Horiziontal.Distibuted"));
            }
            hAlignComboBox.SelectedIndex = selectIndex;
            isReloadHAlign = false;
        }
        private bool isReloadVAlign = false;
        /// <summary>
        /// Rebuilds the five vertical items in the same way. Some labels reuse the horizontal
        /// resource keys, but the position order must still match ToVerticalAlignment and
        /// VerticalAlignment2Int.
        /// </summary>
        private void ReloadVAlign(bool isIndent = false)
        {
            if (isReloadVAlign)
            {
                return;
            }
            // Same re-entrancy guard as ReloadHAlign, kept separately for the vertical list.
            isReloadVAlign = true;
            int selectIndex = vAlignComboBox.SelectedIndex;
            vAlignComboBox.Items.Clear();
            if (isIndent)
            {
                vAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Vertical.Top.Indent"));
                vAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Horiziontal.Center"));
                vAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Vertical.Bottom.Indent"));
                vAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Horiziontal.Justify"));
                vAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Horiziontal.Distibuted.Indent"));
            }
            else
            {
                vAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Vertical.Top"));
                vAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Horiziontal.Center"));
                vAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Vertical.Bottom"));
                vAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Horiziontal.Justify"));
                vAlignComboBox.Items.Add(resourceManager.GetString("Alignment.Horiziontal.Distibuted"));
            }
            vAlignComboBox.SelectedIndex = selectIndex;
            isReloadVAlign = false;

        }

        #region 相关转换方法

        /// <summary>
        /// An out-of-range index, including -1 for no selection, falls back to General.
        /// </summary>
        private HorizontalAlignment ToHorizontalAlignment(int index)
        {
            switch (index)
            {
                case 0: return Spreadsheet.HorizontalAlignment.General;
                case 1: return Spreadsheet.HorizontalAlignment.Left;
                case 2: return Spreadsheet.HorizontalAlignment.Center;
                case 3: return Spreadsheet.HorizontalAlignment.Right;
                case 4: return Spreadsheet.HorizontalAlignment.Fill;
                case 5: return Spreadsheet.HorizontalAlignment.Justify;
                case 6: return Spreadsheet.HorizontalAlignment.CenterAcrossSelection;
                case 7: return Spreadsheet.HorizontalAlignment.Distributed;
                default: return Spreadsheet.HorizontalAlignment.General;
            }
        }
        private int HorizontalAlignment2Int(HorizontalAlignment horizontalAlignment)
        {
            switch (horizontalAlignment)
            {
                case Spreadsheet.HorizontalAlignment.General: return 0;
                case Spreadsheet.HorizontalAlignment.Left: return 1;
                case Spreadsheet.HorizontalAlignment.Center: return 2;
                case Spreadsheet.HorizontalAlignment.Right: return 3;
                case Spreadsheet.HorizontalAlignment.Fill: return 4;
                case Spreadsheet.HorizontalAlignment.Justify: return 5;
                case Spreadsheet.HorizontalAlignment.CenterAcrossSelection: return 6;
                case Spreadsheet.HorizontalAlignment.Distributed: return 7; default: return 0;
            }
        }

        /// <summary>
        /// Out-of-range indexes fall back to Bottom. The reverse mapping below falls back to 0
        /// (Top), so the two defaults are not symmetric.
        /// </summary>
        private VerticalAlignment ToVerticalAlignment(int index)
        {
            switch (index)
            {
                case 0: return Spreadsheet.VerticalAlignment.Top;
                case 1: return Spreadsheet.VerticalAlignment.Center;
                case 2: return Spreadsheet.VerticalAlignment.Bottom;
                case 3: return Spreadsheet.VerticalAlignment.Justify;
                case 4: return Spreadsheet.VerticalAlignment.Distributed;
                default: return Spreadsheet.VerticalAlignment.Bottom;
            }
        }

        private int VerticalAlignment2Int(VerticalAlignment verticalAlignment)
        {
            switch (verticalAlignment)
            {
                case Spreadsheet.VerticalAlignment.Top: return 0;
                case Spreadsheet.VerticalAlignment.Center: return 1;
                case Spreadsheet.VerticalAlignment.Bottom: return 2;
                case Spreadsheet.VerticalAlignment.Justify: return 3;
                case Spreadsheet.VerticalAlignment.Distributed: return 4;
                default: return 0;
            }
        }
        #endregion

        /// <summary>
        /// Re-derives the controls that depend on the horizontal alignment. It is called from Init
        /// and from the horizontal selection handler.
        /// </summary>
        private void UpdateControlsFromHorizontal()
        {
            HorizontalAlignment halign = ToHorizontalAlignment(hAlignComboBox.SelectedIndex);

            // The horizontal handler sets isUpdateProperty before calling here, so this indent
            // reset runs only during Init. In the handler, UpdateLabelIndent clears the indent
            // instead.
            if (!this.isUpdateProperty && indentBox.Value != null && indentBox.Value != 0 && !textRotationControl.IsVIndent)
            {
                switch (halign)
                {
                    case Spreadsheet.HorizontalAlignment.Center:
                    case Spreadsheet.HorizontalAlignment.CenterAcrossSelection:
                    case Spreadsheet.HorizontalAlignment.Fill:
                    case Spreadsheet.HorizontalAlignment.General:
                    case Spreadsheet.HorizontalAlignment.Justify:
                        {
                            if (hAlignComboBox.SelectedIndex != -1)
                            {
                                indentBox.Value = 0;
                            }
                            this.CellStyleInfo.TextIndent = 0;
                        }
                        break;
                }
            }

            // Center Across Selection and Fill do not allow rotation. The control is forced to
            // horizontal mode at angle 0, and TextAngle is stored as 0.
            if (halign == Spreadsheet.HorizontalAlignment.CenterAcrossSelection || halign == Spreadsheet.HorizontalAlignment.Fill)
            {
                textRotationControl.IsVIndent = false;
                textRotationControl.IsEnabled = false;
                textRotationControl.angle.Value = 0;
                this.CellStyleInfo.TextAngle = 0;
            }
            else
            {
                textRotationControl.IsEnabled = true;
            }

            UpdateLabelIndent();
            UpdateShrinkToFitCheckBox();

            // Shows the indent labels in the horizontal list only when rotation is 0 and the
            // control is not in vertical mode.
            UpdateHVAlignment(GetIndentState() && !textRotationControl.IsVIndent);
        }

        /// <summary>
        /// Every handler that sets this flag must clear it again on each return path; otherwise all
        /// guarded handlers stay silent for the rest of the dialog's life.
        /// </summary>
        private bool isUpdateProperty = false;//判断整个ui的执行过程，是否在进行属性更新的过程，如果进行此过程中的更新动作，直接return
        private void TextRotationControl_IsVIndentChanged(object sender, RoutedEventArgs e)
        {
            if (isUpdateProperty)
            {
                return;
            }
            isUpdateProperty = true;

            // Captured before the lists are rebuilt so that the previous vertical choice can be
            // restored when leaving vertical mode.
            int index = vAlignComboBox.SelectedIndex;

            // Vertical mode moves the indent labels from the horizontal list to the vertical one,
            // and leaving it moves them back.
            if (textRotationControl.IsVIndent)
            {
                ReloadHAlign(false);
                ReloadVAlign(true);
            }
            else
            {
                ReloadHAlign(true);
                ReloadVAlign(false);
            }
            StyleFormat format = (_spread.Workbook as Workbook).Styles.NormalStyle;
            // Entering vertical mode resets the vertical choice to the workbook's normal-style
            // vertical alignment. Leaving it keeps the previous index.
            vAlignComboBox.SelectedIndex = (textRotationControl.IsVIndent ? VerticalAlignment2Int(format.Alignment.VAlignment) : index);
            indentBox.Value = 0;
            textRotationControl.Value = 0;
            UpdateLabelIndent();

            // Vertical mode is stored as a text angle of 255, and horizontal mode as 0. The indent
            // is cleared in both cases.
            this.CellStyleInfo.TextAngle = (textRotationControl.IsVIndent ? 255 : 0);
            this.CellStyleInfo.TextIndent = 0;

            // A -1 selection means a mixed value, and the alignment is not written, so the mixed
            // state is preserved.
            if (vAlignComboBox.SelectedIndex != -1)
            {
                this.CellStyleInfo.VerticalAlignment = ToVerticalAlignment(vAlignComboBox.SelectedIndex);
            }

            if (hAlignComboBox.SelectedIndex != -1)
            {
                this.CellStyleInfo.HorizontalAlignment = ToHorizontalAlignment(hAlignComboBox.SelectedIndex);
            }
            isUpdateProperty = false;
        }

        /// <summary>
        /// Rotation and indent are mutually exclusive, so any nonzero angle clears the indent.
        /// </summary>
        private void TextRotationControl_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (isUpdateProperty)
            {
                return;
            }
            isUpdateProperty = true;

            // At angle 0 the indent may become available again; only the angle is stored, as 255
            // in vertical mode or 0 otherwise.
            if (textRotationControl.Value == 0)
            {
                UpdateLabelIndent();
                this.CellStyleInfo.TextAngle = (textRotationControl.IsVIndent ? 255 : 0);
                isUpdateProperty = false;
                return;
            }

            if (indentBox.Value != 0)
            {
                indentBox.Value = 0;
                this.CellStyleInfo.TextIndent = 0;
            }

            UpdateLabelIndent();

            // GetIndentState is false at this point (the angle is nonzero), so both lists are
            // rebuilt with their plain labels.
            bool isIndent = GetIndentState();
            UpdateHVAlignment(isIndent && !textRotationControl.IsVIndent);


            UpdateHVAlignment(isIndent && textRotationControl.IsVIndent,false);

            // A null angle leaves TextAngle untouched. For example, 45 with the hand visible
            // stores 45.
            if (textRotationControl.Value != null)
            {
                int textAngle = textRotationControl.Value ?? 0;
                if (textRotationControl.IsHideHand)
                {
                    //隐藏旋转刻度用MAX INT
                    textAngle = int.MaxValue;
                }
                else if (textRotationControl.Value == 0 && textRotationControl.IsVIndent)
                {
                    textAngle = 255;
                }
                this.CellStyleInfo.TextAngle = textAngle;
            }

            isUpdateProperty = false;
        }

        /// <summary>
        /// Dependent controls are updated before the alignment is written. A -1 selection is stored
        /// as General through the conversion fallback.
        /// </summary>
        private void hAlignComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isUpdateProperty)
            {
                return;
            }
            isUpdateProperty = true;

            UpdateControlsFromHorizontal();
            this.CellStyleInfo.HorizontalAlignment = ToHorizontalAlignment(hAlignComboBox.SelectedIndex);

            isUpdateProperty = false;
        }

        /// <summary>
        /// Entering an indent resets the rotation to 0, because the two are mutually exclusive.
        /// </summary>
        private void indentBox_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (isUpdateProperty)
            {
                return;
            }
            isUpdateProperty = true;

            if (textRotationControl.Value != 0)
            {
                textRotationControl.Value = 0;
                this.CellStyleInfo.TextAngle = 0;
            }

            lblTextIndent.IsEnabled = true;

            bool isIndent = GetIndentState();
            // The horizontal list shows indent labels when the control is in horizontal mode or
            // rotation is disabled. The vertical list shows them only in enabled vertical mode.
            UpdateHVAlignment(isIndent && (!textRotationControl.IsVIndent || !textRotationControl.IsEnabled));
            UpdateHVAlignment(isIndent && textRotationControl.IsVIndent && textRotationControl.IsEnabled,false);

            if (textRotationControl.IsVIndent && textRotationControl.IsEnabled)
            {
                // In vertical mode, a positive indent moves a Center (1) or Justify (3) vertical
                // alignment to Bottom (2), which accepts an indent.
                if (indentBox.Value > 0 && (vAlignComboBox.SelectedIndex == 1 || vAlignComboBox.SelectedIndex == 3))
                {
                    vAlignComboBox.SelectedIndex = 2;
                    this.CellStyleInfo.VerticalAlignment = ToVerticalAlignment(vAlignComboBox.SelectedIndex);
                }
            }
            else
            {
                if (indentBox.Value > 0)
                {

                    // In horizontal mode, a positive indent moves any alignment that rejects it
                    // (none, General, Center, Fill, Justify or Center Across Selection) to Left
                    // (1). For example, Center with an indent of 2 becomes Left. Left, Right and
                    // Distributed are kept.
                    if (hAlignComboBox.SelectedIndex <= 0 ||
                        hAlignComboBox.SelectedIndex == 2 ||
                        hAlignComboBox.SelectedIndex == 4 ||
                        hAlignComboBox.SelectedIndex == 5 ||
                        hAlignComboBox.SelectedIndex == 6
                        )
                    {
                        // Setting the index here does not run the horizontal handler because
                        // isUpdateProperty is set, so the rotation and shrink updates below repeat
                        // its work.
                        hAlignComboBox.SelectedIndex = 1;
                        this.CellStyleInfo.HorizontalAlignment = ToHorizontalAlignment(hAlignComboBox.SelectedIndex);
                    }
                }


            }


            if (indentBox.Value != null)
                this.CellStyleInfo.TextIndent = (int)(indentBox.Value??0);

            var hal = ToHorizontalAlignment(hAlignComboBox.SelectedIndex);
            if (hal == Spreadsheet.HorizontalAlignment.CenterAcrossSelection || hal == Spreadsheet.HorizontalAlignment.Fill)
            {
                textRotationControl.IsEnabled = false;
            }
            else
            {
                textRotationControl.IsEnabled = true;
            }

            UpdateShrinkToFitCheckBox();

            isUpdateProperty = false;
        }

        /// <summary>
        /// A -1 selection is stored as Bottom through the ToVerticalAlignment fallback.
        /// </summary>
        private void vAlignComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isUpdateProperty)
            {
                return;
            }
            isUpdateProperty = true;

            UpdateShrinkToFitCheckBox();
            UpdateLabelIndent();

            this.CellStyleInfo.VerticalAlignment = ToVerticalAlignment(vAlignComboBox.SelectedIndex);

            isUpdateProperty = false;
        }
        /// <summary>
        /// The nullable check state is stored as is, so a mixed checkbox writes null. This handler
        /// and the two below are not guarded by isUpdateProperty.
        /// </summary>
        private void wrapCheckBox_Click(object sender, RoutedEventArgs e)
        {
            this.CellStyleInfo.WordWrap = chkWraptext.IsChecked;

            UpdateShrinkToFitCheckBox();
        }

        private void mergedCheckBox_Click(object sender, RoutedEventArgs e)
        {
            this.CellStyleInfo.IsMergedCellInternal = chkMerged.IsChecked;
        }

        private void shrikToFitCheckBox_Click(object sender, RoutedEventArgs e)
        {
            this.CellStyleInfo.ShrikToFit = chkShrikToFit.IsChecked;
        }

        /// <summary>
        /// Always succeeds because every change has already been written to CellStyleInfo as the
        /// controls changed.
        /// </summary>
        public bool ValidateValue()
        {
            return true;
        }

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
        public void OnShown()
        {
        }
    }
}
