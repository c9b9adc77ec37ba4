/*
 * A tab-strip button for one worksheet that draws its own tab shape and colors itself from the
 * sheet's tab color. For renaming, it swaps its content between a TextBlock label and an inline
 * EditBox. Setting IsActive to true activates the worksheet when it is not already the active
 * sheet, then invalidates the spread and notifies the UI manager. Colors and the active look are
 * set once in the constructor. The label and edit-box swaps take effect only after OnApplyTemplate
 * has found the content presenter. Mouse clicks activate the sheet through TabStripCommands, and a
 * double click starts worksheet renaming through BuiltInCommands.
 */
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Spreadsheet;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Markup;
using Color = System.Windows.Media.Color;
using GradientStop = System.Windows.Media.GradientStop;
using VerticalAlignment = System.Windows.VerticalAlignment;


namespace GrapeCity.Wpf.SpreadSheet
{
    internal class SheetTab : Button
    {
        /// <summary>
        /// Space kept free at the bottom of the render area; OnRender draws only in the height
        /// above it.
        /// </summary>
        const int PADDING_BOTTOM = 4;
        BelnoRex _spread;
        /// <summary>
        /// The change callback makes setting IsActive to true a way to activate the sheet, not just
        /// a visual flag; setting it to false does nothing beyond storing the value.
        /// </summary>
        static DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(SheetTab), new PropertyMetadata(OnActiveChanged));
        private TextBox _editingElement;
        private TextBlock _displayElement;
        internal Worksheet _worksheet;
        internal int SheetTabIndex;
        private ContentControl _content;
        internal Thickness contentMargin;
        /// <summary>
        /// Inline rename box. Once loaded it shifts its inner content host 1 unit right and reports
        /// one unit more width than its base measure.
        /// </summary>
        internal class EditBox : TextBox
        {
            public EditBox()
            {
                Loaded += new RoutedEventHandler(OnLoaded);
            }

            private void OnLoaded(object sender, RoutedEventArgs e)
            {
                ScrollViewer sv = this.Template.FindName("PART_ContentHost", this) as ScrollViewer;
                if (sv != null && sv.Content != null && sv.Content is FrameworkElement)
                {
                    // Modify the margin of editbox to the same as the max margin
                    FrameworkElement fe = sv.Content as FrameworkElement;
                    fe.Margin = new Thickness(1, 0, 0, 0);
                }
            }

            protected override Size MeasureOverride(Size constraint)
            {
                Size size = base.MeasureOverride(constraint);
                size.Width += 1;
                return size;
            }
        }

        static private void OnActiveChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            SheetTab btn = source as SheetTab;
            // The guard against the sheet already being active prevents repeated activation and
            // repaint when the constructor sets IsActive on the current sheet's tab.
            if (btn.IsActive && btn._worksheet.Workbook.ActiveSheet != btn._worksheet)
            {
                btn._worksheet.Activate();
                btn._spread.Invalidate(false, false);
                btn._worksheet.WorkbookSet.UIManager.SheetActivateChanged();
            }
        }

        public SheetTab(BelnoRex spreadsheet, Worksheet worksheet, int viewIndex)
        {
            Content = worksheet.Name;
            _worksheet = worksheet;
            DataContext = worksheet;
            _spread = spreadsheet;
            SheetTabIndex = viewIndex;

            // Setting IsActive here also runs OnActiveChanged, but nothing happens because the
            // sheet is already active whenever the value is true.
            IsActive = worksheet.Workbook.ActiveSheet == worksheet;
            Focusable = false;
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            var tabcolor = worksheet.TabColor;
            if (IsActive)
            {
                // The active tab uses the tab color with tint 0.5 before converting it to ARGB; an
                // automatic color falls back to white.
                tabcolor.Tint = 0.5;
            }
            tabcolor = worksheet.WorkbookSet.ColorManager.ToArgbColor(worksheet.Workbook, tabcolor);

            if (IsActive)
            {
                var gsCollect = new GradientStopCollection();
                // With angle 90 the gradient runs vertically, from white at offset 0 to the tab
                // color at offset 1.
                gsCollect.Add(new GradientStop(tabcolor.IsAutoColor() ? Colors.White : _spread.SharedObjects.GetColor(ref tabcolor), 1));
                gsCollect.Add(new GradientStop(Colors.White, 0));
                var lgBrush = new LinearGradientBrush(gsCollect, 90);
                Background = lgBrush;
                Foreground = _spread.SpreadSkin.SelectionBorderBrush;
                Margin = new Thickness(-1, 0, 0, 0);
            }
            else
            {
                Background = tabcolor.IsAutoColor() ? Brushes.Transparent : _spread.SharedObjects.GetBrush(ref tabcolor);
                // Inactive tabs with a dark color get white text: a grayscale red channel of 40
                // gives white, 96 or above gives black, and an automatic color always gives black.
                Foreground = !(tabcolor.IsAutoColor()) && tabcolor.ToGrayscale().R < 96 ? Brushes.White : Brushes.Black;
            }
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            SpreadSkin skin = _spread.SpreadSkin;
            var size = RenderSize;
            double width = size.Width;
            // Example: a 24-high tab draws within 20. The active tab's selection bar then sits at
            // 18 to 20, and its background is the rectangle at 3,3 with size width-6 by 14.
            double height = size.Height - PADDING_BOTTOM;
            Rect rect = new Rect(0, 0, width, height);
            if (IsActive)
            {
                drawingContext.DrawRectangle(Brushes.White, null, rect);
                var pen = skin.AreaBorderStroke;
                double bottomLine = height - 2;
                // Vertical borders are placed at half-unit offsets, so with aliased edges each one
                // fills exactly one pixel column.
                drawingContext.DrawLine(pen, new Point(0.5, 1), new Point(0.5, bottomLine));
                double xx = width - 0.5;
                drawingContext.DrawLine(pen, new Point(xx, 1), new Point(xx, bottomLine));
                //draw the bottom selected line
                drawingContext.DrawRectangle(_spread.SpreadSkin.SelectionBorderBrush, null, new Rect(0, bottomLine, width, 2));
                rect.Inflate(-3, -3);
            }
            else
            {
                // Only the first tab draws a left edge; every inactive tab draws its right edge,
                // so neighbouring tabs share one separator.
                if (SheetTabIndex == 0)
                {
                    drawingContext.DrawRectangle(skin.AreaBorderBrush, null, new Rect(0, 4, 1, height - 5));
                }
                drawingContext.DrawRectangle(skin.AreaBorderBrush, null, new Rect(width - 1, 4, 1, height - 5));
                // The inactive background is inset 2 on the left, 3 on the right and 3 on top, and
                // runs to the bottom of the drawing height.
                rect = new Rect(2, 3, width - 5, height - 3);
            }
            drawingContext.DrawRectangle(this.Background, null, rect);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template's own margin is kept in contentMargin: editing uses it as is, and
            // display mode widens it by 1 on each side.
            _content = GetTemplateChild("PART_ContentPresenter") as ContentControl;
            contentMargin = _content.Margin;
            _content.Margin = GetDisplayMargin();
        }

        private Thickness GetDisplayMargin()
        {
            return new Thickness(this.contentMargin.Left + 1, this.contentMargin.Top, this.contentMargin.Right + 1, this.contentMargin.Bottom);
        }

        /// <summary>
        /// Does nothing until the template has been applied; otherwise it puts the reused
        /// TextBlock, holding the current sheet name, into the presenter.
        /// </summary>
        internal void PrepareForDisplay()
        {
            if (_content != null)
            {
                var displayElement = GetDisplayElement();
                displayElement.Text = _worksheet.Name;
                _content.Content = displayElement;
                _content.Margin = GetDisplayMargin();
            }
        }

        /// <summary>
        /// Shows the EditBox with the current sheet name and restores the template margin, since
        /// the EditBox adds its own 1-unit inner offset.
        /// </summary>
        internal void PrepareForEditing()
        {
            if (_content != null)
            {
                var displayElement = GetEditingElement();
                displayElement.Text = _worksheet.Name;
                _content.Content = displayElement;
                _content.Margin = this.contentMargin;
            }
        }

        /// <summary>
        /// The label and edit box are created on first use and then reused for every swap.
        /// </summary>
        internal TextBlock GetDisplayElement()
        {
            if (_displayElement == null)
            {
                _displayElement = new TextBlock();
                _displayElement.Padding = new Thickness(0);
                _displayElement.VerticalAlignment = VerticalAlignment.Center;
            }
            return _displayElement;
        }

        internal TextBox GetEditingElement()
        {
            if (_editingElement == null)
            {
                _editingElement = new EditBox();
                _editingElement.Padding = new Thickness(0);
                _editingElement.BorderThickness = new Thickness(0);
            }
            return _editingElement;
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            BelnoRex spreadsheet = _spread;
            if (spreadsheet.ControlsCreated)
            {
                // Activation runs unless this tab is the active sheet while the tab strip is
                // editing. In that case the click is left unhandled for the edit box. The base
                // handler runs in both cases.
                if (!_spread.TabStrip.IsEditing || _spread.Workbook.ActiveSheet != _worksheet)
                {
                    TabStripCommands.ActiveSheet.Execute(null, this);
                    e.Handled = true;
                }
            }
            base.OnMouseRightButtonDown(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            BelnoRex spreadsheet = _spread;
            if (spreadsheet.ControlsCreated)
            {
                if (!_spread.TabStrip.IsEditing || _spread.Workbook.ActiveSheet != _worksheet)
                {
                    TabStripCommands.ActiveSheet.Execute(null, this);
                    e.Handled = true;
                }

                // Any click with ClickCount two or more starts renaming on the nearest BelnoRex
                // ancestor, and only when the command reports it can execute.
                if (e.ClickCount >= 2)
                {
                    spreadsheet = TreeHelper.FindVisualParrent<BelnoRex>(this);
                    if (spreadsheet != null)
                    {
                        if (BuiltInCommands.EditWorksheetName.CanExecute(e, spreadsheet))
                        {
                            BuiltInCommands.EditWorksheetName.Execute(e, spreadsheet);
                            e.Handled = true;
                        }
                    }
                }
            }
            base.OnMouseLeftButtonDown(e);
        }
    }
}
