/*
 * Code-behind for a formula bar that wraps an inner bar, formulaBar, along with a name box showing
 * the active cell's address. On the first Loaded event it builds bordered function and description
 * panels and hooks window events. It also fills the name box from the main window's spreadsheet
 * and registers itself in EditingContext. The control's height and the inner bar's expanded state
 * follow each other: the size handler expands or collapses the bar, and the expand handler resizes
 * the control. A draggable border and a toggle button also set the height.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.Spreadsheet;
using ReportDesign.Items;
using GrapeCity.Wpf.SpreadSheet;
using ReportDesign.Properties;
using Border = System.Windows.Controls.Border;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace ReportDesign.Views
{
    /// <summary>
    /// Interaction logic for FormulaBar.xaml
    /// </summary>
    [DesignTimeVisible(false)]
    internal partial class FormulaBar : UserControl
    {
        private readonly ListBox _functionListBox = new ListBox();
        private readonly TextBlock _descriptionTextBlock = new TextBlock();
        private readonly WrapPanel _functionPanel = new WrapPanel();
        private bool _isLoaded;
        /// <summary>
        /// Holds the height before the most recent size change, restored when the bar expands or
        /// the toggle button opens it.
        /// </summary>
        private double _previousHeight = 23;
        private string _oldFormula = string.Empty; 
        CellPosition _oldCellPositon = new CellPosition(0,0);        
        private const double DefaultHeight = 26.0;
        private readonly Thickness _functionTextBlockMargin = new Thickness(0, 3, 0, 3);
        private const double SplitterHeight = 3.0;
        /// <summary>
        /// Drag state: the pointer position and control height captured when the left button went
        /// down on the border.
        /// </summary>
        private Point _mouseDownPosition;
        private bool _isMouseDown;
        private double _oldHeight;
        public FormulaBar()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is re-attached to the visual tree; the flag
            // keeps this setup from running twice.
            if (_isLoaded)
            {
                return;
            }
            _isLoaded = true;
            Border border = new Border();
            border.BorderBrush = new SolidColorBrush(Colors.Black);
            border.BorderThickness = new Thickness(1);
            border.Background = Resources["ScreenTipBackgroundBrush"] as Brush;
            _functionPanel.Orientation = Orientation.Horizontal;
            _functionPanel.VerticalAlignment = VerticalAlignment.Center;
            border.Child = _functionPanel;
            StackPanel stackPanel = new StackPanel();
            stackPanel.Children.Add(_functionListBox);
            Border descriptionBorder = new Border();
            descriptionBorder.BorderBrush = new SolidColorBrush(Colors.Black);
            descriptionBorder.BorderThickness = new Thickness(1d);
            descriptionBorder.Background = Resources["ScreenTipBackgroundBrush"] as Brush;
            descriptionBorder.Child = _descriptionTextBlock;
            _descriptionTextBlock.MinHeight = 20.0;
            _descriptionTextBlock.TextWrapping = TextWrapping.Wrap;
            _descriptionTextBlock.VerticalAlignment = VerticalAlignment.Center;
            _descriptionTextBlock.Foreground = new SolidColorBrush(Colors.Black);
            // Window events are hooked only when the control is inside a window, and the name box
            // is filled only when that window is a MainWindow.
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                window.LocationChanged += MainWindow_LocationChanged;
                window.Deactivated += MainWindow_Deactivated;
                window.Activated += MainWindow_Activated;
            }
            MainWindow mwindow = window as MainWindow;
            if (mwindow != null)
            {
                UpdateNameBox(mwindow.MainSpread);
            }
            InitResources();
            // Stores a CurrentFormulaBar wrapping this control in EditingContext's items.
            EditingContext.Instance.Items.SetValue(new CurrentFormulaBar(this));
        }

        internal void UpdateNameBox(BelnoRex belnoRex )
        {
            // With no active sheet the name box keeps its text; a null active cell sets it to
            // null.
            IWorksheet worksheet = belnoRex.Workbook.ActiveSheet;
            if (worksheet == null)
            {
                return;
            }
            // Both absolute flags are false, and the reference style comes from the calculation
            // engine, so the address follows the workbook's reference style.
            LocationTextBlock.Text = worksheet.ActiveCell?.Address(false, false, belnoRex.Workbook.WorkbookSet.CalculationEngine.ReferenceStyle);
        }

        private void Spread_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public void InitResources()
        {
            LocationTextBlock.ToolTip = new EnhancedToolTip() { Content = Properties.Resources.FormulaBar_NameBox };
        }       

        private void MyFormulaBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Every size change records the prior height so a later expand can return to it.
            _previousHeight = e.PreviousSize.Height;
            if (formulaBar.Expanded)
            {
                // An expanded bar collapses only when the control is at exactly MinHeight; a
                // collapsed bar expands once the control is taller than MinHeight.
                if (ActualHeight != MinHeight)
                {
                    return;
                }
                formulaBar.Expanded = false;
                return;
            }
            else if (this.ActualHeight > MinHeight)
            {
                formulaBar.Expanded = true;
            }
        }

        private void heightButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between the 26-unit collapsed height and an open height, which is
            // _previousHeight when above 49 and otherwise 49. For example, 80 restores 80 and 30
            // opens to 49. Any height other than 26 collapses to 26.
            if (Height == 26)
            {
                if (_previousHeight <= 49)
                {
                    Height = 49;
                    return;
                }
                Height = _previousHeight;
                return;
            }
            else
            {
                Height = 26;
            }
        }
        
        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {

        }

        private void MainWindow_Deactivated(object sender, EventArgs e)
        {

        }

        private void MainWindow_Activated(object sender, EventArgs e)
        {

        }

        private int GetNameStartIndex(string s)
        {
            // Scans back from the end for the last character that cannot be part of a name and
            // returns its index, so the name begins one past it. For example, "=SUM(A1" returns 4
            // and "A1" returns -1, while null returns 0.
            int n = 0;
            if (s != null )
            {
                // Upper-casing first lets the A to Z test in IsNameChar accept lowercase letters
                // too.
                s = s.ToUpper();
                n = s.Length - 1;
                while (n >= 0)
                {
                    bool? b = this.IsNameChar(s[n]);
                    bool c = false;
                    // True only when IsNameChar returns false.
                    if (b.GetValueOrDefault() == c & b.HasValue)
                    {
                        break;
                    }
                    n--;
                }
            }
            return n;
        }

        private bool? IsNameChar(char c)
        {
            // Only ASCII uppercase letters, digits and the dot count as name characters.
            if (c <= 'Z' && c >= 'A')
            {
                return new bool?(true);
            }
            if (c <= '9' && c >= '0')
            {
                return new bool?(true);
            }
            if (c == '.')
            {
                return new bool?(true);
            }
            return new bool?(false);
        }

        private bool CommitFormula(CellPosition cellPosition)
        {
            return false;
        }

        private void CancelFormula()
        {
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Positions here and in the move handler are both taken with GetPosition(null), so
            // their difference is the vertical drag distance. Capturing the mouse keeps move and
            // up events reaching the border after the pointer leaves it.
            _mouseDownPosition = e.GetPosition(null);
            _isMouseDown = true;
            _oldHeight = Height;
            (sender as Border).CaptureMouse();            
        }

        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isMouseDown)
                return;
              // The new height is the starting height plus the vertical travel, clamped between
              // MinHeight and MaxHeight. For example, starting at 40 and dragging 30 down gives
              // 70, or MaxHeight if that is lower.
              Height = Math.Min(MaxHeight, Math.Max(MinHeight, _oldHeight + e.GetPosition(null).Y - _mouseDownPosition.Y));
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isMouseDown = false;
            (sender as Border).ReleaseMouseCapture();
        }

        private void formulaBar_ExpandChanged(object sender, EventArgs e)
        {
            // Expanding from MinHeight or below restores _previousHeight. Collapsing sets
            // MinHeight, which the size handler then leaves alone because the bar is no longer
            // expanded.
            if ((sender as GcFormulaBar).Expanded)
            {
                if (ActualHeight <= MinHeight)
                {
                    Height = _previousHeight;
                    return;
                }
            }
            else
            {
                Height = MinHeight;
            }
        }
    }
}
