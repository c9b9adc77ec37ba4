/*
 * Hosts a two-pane design surface in a three-row grid, with the panes in rows 0 and 2 and a
 * 20-pixel strip of pane buttons and a splitter in row 1. Designer commands, button clicks,
 * double-clicks, focus changes and strip drags only change a few layout flags. Each flag setter
 * marks the layout dirty and queues Update on the dispatcher, and Update rebuilds row heights,
 * pane rows, button styles, z-order and button colors from those flags in one pass. Update ends in
 * UpdateCurrentDesigner, which sets pane child visibility and activates spreadView when the
 * remembered state has changed.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.UI;
using ReportDesign.Properties;
using Button = System.Windows.Controls.Button;
using Grid = System.Windows.Controls.Grid;
using UserControl = System.Windows.Controls.UserControl;

namespace ReportDesign.Views;

[DesignTimeVisible(false)]
internal partial class DesignSurfaceView : UserControl
{
    /// <summary>
    /// None shows only the first pane, with the strip and the second row collapsed; any other value
    /// shows the split or tabbed two-pane layout.
    /// </summary>
    internal enum DesignerType
    {
        None,
        Group,
        Template,
        Header,
    }

    /// <summary>
    /// Assigning the same value does nothing; a new value queues a relayout.
    /// </summary>
    internal DesignerType CurrentDesignerType
    {
        get => _currentDesignerType;
        set
        {
            if (_currentDesignerType == value)
                return;
            _currentDesignerType = value;
            InvalidateLayout();
        }
    }

    internal BelnoRex TopSpread => spreadView.spread;

    private DesignerType _currentDesignerType;
    /// <summary>
    /// Type seen by the previous UpdateCurrentDesigner call, so pane visibility is recomputed only
    /// when the type changes.
    /// </summary>
    private DesignerType _lastDesignerType;

    /// <summary>
    /// True when both panes share row 0 and only the one with z-index 100 shows; false when they
    /// are split into rows 0 and 2.
    /// </summary>
    private bool IsTabed
    {
        get => _isTabed;
        set
        {
            if (_isTabed == value)
                return;
            _isTabed = value;
            InvalidateLayout();
        }
    }

    /// <summary>
    /// Selected pane; drives button colors, z-order in tabbed mode, and whether spreadView is
    /// activated.
    /// </summary>
    internal bool IsFirstSelected
    {
        get => _isFirstSelected;
        set
        {
            if (_isFirstSelected == value)
                return;
            _isFirstSelected = value;
            InvalidateLayout();
        }
    }

    /// <summary>
    /// In split mode, true puts the first pane in row 0 and its button in column 0; false swaps
    /// both.
    /// </summary>
    private bool IsFirstOnTop
    {
        get => _isFirstOnTop;
        set
        {
            if (_isFirstOnTop == value)
                return;
            _isFirstOnTop = value;
            InvalidateLayout();
        }
    }

    /// <summary>
    /// Starts true so the first Update, run from Loaded, builds the layout even though no flag has
    /// changed yet.
    /// </summary>
    private bool _isLayoutDirty = true;
    private bool _isTabed;
    private bool _isFirstSelected = true;
    private bool _isFirstOnTop = true;
    /// <summary>
    /// Selection seen by the previous UpdateCurrentDesigner call; it starts false while
    /// _isFirstSelected starts true, so the first update counts as a change and activates
    /// spreadView.
    /// </summary>
    private bool _isFirstSelectedOldValue;

    /// <summary>
    /// Star heights of rows 0 and 2 in split mode, kept across tabbed toggles so returning to split
    /// restores the last dragged proportion; both start at 1, an even split.
    /// </summary>
    private GridLength _headerDefinition = new(1, GridUnitType.Star);
    private GridLength _footerDefinition = new(1, GridUnitType.Star);

    /// <summary>
    /// Set only after the strip captures the mouse; the move and up handlers ignore events without
    /// it.
    /// </summary>
    private bool _isMouseDown;
    /// <summary>
    /// Drag preview bar on previewCanvas; null until the pointer leaves the strip vertically during
    /// a drag.
    /// </summary>
    private Border? _previewElement;
    private RecentFileHelper? _recentFileHelper;
    private OpenSaveFileHelper? _openSaveFileHelper;

    public DesignSurfaceView()
    {
        InitializeComponent();
        InitializeResources();
        InitializeCommandBindings();

        Loaded += SpreadSurfaceViewLoaded;
    }

    /// <summary>
    /// 资源初始化
    /// </summary>
    private void InitializeResources()
    {
        firstButton.Content = ReportDesign.Properties.Resources.DesignSurface_Separator_SpreadTabHeader;
        firstButton.ToolTip = new EnhancedToolTip { Content = ReportDesign.Properties.Resources.DesignSurface_Separator_SpreadTabHeader_Tooltip };
        secondButton.Content = ReportDesign.Properties.Resources.DesignSurface_Separator_DesignerTabHeader;
        secondButton.ToolTip = new EnhancedToolTip { Content = ReportDesign.Properties.Resources.DesignSurface_Separator_DesignerTabHeader_Tooltip };
        splitterButton.ToolTip = new EnhancedToolTip { Content = ReportDesign.Properties.Resources.DesignSurface_Separator_SwapPanes_Tooltip };
        ExpandedButton.ToolTip = new EnhancedToolTip { Content = ReportDesign.Properties.Resources.DesignSurface_Separator_CollapsePane_Tooltip };
    }

    /// <summary>
    /// Attaches the three designer commands to this control so routed invocations that reach it run
    /// the handlers below.
    /// </summary>
    private void InitializeCommandBindings()
    {
        _recentFileHelper = new RecentFileHelper();
        _openSaveFileHelper = OpenSaveFileHelper.Instance;

        CommandBindings.Add(new CommandBinding(
            DesignerCommands.GroupDesigner,
            OnExecuteGroupDesigner,
            OnCanExecuteGroupDesigner
        ));

        CommandBindings.Add(new CommandBinding(
            DesignerCommands.TemplateDesigner,
            OnExecuteTemplateDesigner,
            OnCanExecuteTemplateDesigner
        ));

        CommandBindings.Add(new CommandBinding(
            DesignerCommands.HeaderDesigner,
            OnExecuteHeaderDesigner,
            OnCanExecuteHeaderDesigner
        ));
    }

    private void SpreadSurfaceViewLoaded(object sender, RoutedEventArgs e)
    {
        Update();
    }

    /// <summary>
    /// Each designer command is always enabled; when its parameter is an IButtonCommandParameter,
    /// IsChecked mirrors whether this designer is the current one, so a toggle button shows the
    /// active designer.
    /// </summary>
    private void OnCanExecuteGroupDesigner(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = true;

        if (e.Parameter is not IButtonCommandParameter parameter)
            return;

        if (CurrentDesignerType == DesignerType.Group)
            parameter.IsChecked = true;
        else
            parameter.IsChecked = false;
    }
    private void OnExecuteGroupDesigner(object sender, ExecutedRoutedEventArgs e)
    {

    }
    private void OnCanExecuteTemplateDesigner(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = true;

        if (e.Parameter is not IButtonCommandParameter parameter)
            return;

        if (CurrentDesignerType == DesignerType.Template)
            parameter.IsChecked = true;
        else
            parameter.IsChecked = false;
    }
    /// <summary>
    /// Toggles the template designer: turning it on also selects the second pane, turning it off
    /// returns to None. Both setters queue an Update, but the second one finds the layout clean and
    /// returns at once.
    /// </summary>
    private void OnExecuteTemplateDesigner(object sender, ExecutedRoutedEventArgs e)
    {
        if (CurrentDesignerType != DesignerType.Template)
        {
            CurrentDesignerType = DesignerType.Template;
            IsFirstSelected = false;
            return;
        }
        CurrentDesignerType = DesignerType.None;
    }
    private void OnCanExecuteHeaderDesigner(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = true;

        if (e.Parameter is not IButtonCommandParameter parameter)
            return;

        if (CurrentDesignerType == DesignerType.Header)
            parameter.IsChecked = true;
        else
            parameter.IsChecked = false;

    }
    /// <summary>
    /// Toggles between Header and None without changing pane selection.
    /// </summary>
    private void OnExecuteHeaderDesigner(object sender, ExecutedRoutedEventArgs e)
    {
        if (CurrentDesignerType == DesignerType.Header)
            CurrentDesignerType = DesignerType.None;
        else
            CurrentDesignerType = DesignerType.Header;

    }

    /// <summary>
    /// 将布局设置标记为脏
    /// </summary>
    private void InvalidateLayout()
    {
        _isLayoutDirty = true;
        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(Update));

    }


    private void Update()
    {
        if (!_isLayoutDirty)
            return;
        // Offsets are reset first so a transform from the previous layout does not carry over into
        // the new one.
        firstButton.RenderTransform = null;
        secondButton.RenderTransform = null;
        _isLayoutDirty = false;
        if (CurrentDesignerType != DesignerType.None)
        {

            // Tabbed: row 0 takes all space and row 2 gets zero. Both panes go to row 0, so only
            // z-index decides which one shows.
            if (IsTabed)
            {
                gridRoot.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                gridRoot.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Star);
                gridRoot.RowDefinitions[1].Height = new GridLength(20, GridUnitType.Pixel);

                ExpandedButton.IsChecked = true;
                ExpandedButton.ToolTip = new EnhancedToolTip { Content = ReportDesign.Properties.Resources.DesignSurface_Separator_ExpandPane_Tooltip };
                splitterButton.Visibility = Visibility.Collapsed;

                firstButton.Style = firstButton.FindResource("TabStripButton") as Style;
                secondButton.Style = secondButton.FindResource("TabStripButton") as Style;

                secondButton.RenderTransform = null;
                firstButton.RenderTransform = null;
                // Shifts the element in column 2 of splitGrid 10 pixels left; First throws if
                // splitGrid has no child in that column. Button columns are left as the last split
                // layout set them.
                splitGrid.Children.OfType<FrameworkElement>()
                    .First(element => Grid.GetColumn(element) == 2).RenderTransform =
                    new TranslateTransform(-10.0, 0.0);

                Grid.SetRow(FirstContent, 0);
                Grid.SetRow(SecondContent, 0);

                // The selected pane and its button get z-index 100 so they draw over the other
                // pane in the shared row.
                if (IsFirstSelected)
                {
                    Panel.SetZIndex(firstButton, 100);
                    Panel.SetZIndex(secondButton, 0);
                    Panel.SetZIndex(FirstContent, 100);
                    Panel.SetZIndex(SecondContent, 0);
                }
                else
                {
                    Panel.SetZIndex(firstButton, 0);
                    Panel.SetZIndex(secondButton, 100);
                    Panel.SetZIndex(FirstContent, 0);
                    Panel.SetZIndex(SecondContent, 100);
                }
            }
            else
            {
                // Split: the remembered star heights are restored around the fixed 20-pixel strip.
                gridRoot.RowDefinitions[0].Height = _headerDefinition;
                gridRoot.RowDefinitions[1].Height = new GridLength(20, GridUnitType.Pixel);
                gridRoot.RowDefinitions[2].Height = _footerDefinition;

                ExpandedButton.IsChecked = false;
                ExpandedButton.ToolTip = new EnhancedToolTip { Content = ReportDesign.Properties.Resources.DesignSurface_Separator_CollapsePane_Tooltip };
                splitterButton.Visibility = Visibility.Visible;

                // The top pane's button goes to column 0 with TabStripButton; the bottom pane's
                // button goes to column 2 with TabStripButton2.
                if (IsFirstOnTop)
                {
                    Grid.SetRow(FirstContent, 0);
                    Grid.SetRow(SecondContent, 2);

                    Grid.SetColumn(firstButton, 0);
                    Grid.SetColumn(secondButton, 2);

                    firstButton.Style = firstButton.FindResource("TabStripButton") as Style;
                    secondButton.Style = secondButton.FindResource("TabStripButton2") as Style;
                }
                else
                {
                    Grid.SetRow(FirstContent, 2);
                    Grid.SetRow(SecondContent, 0);

                    Grid.SetColumn(firstButton, 2);
                    Grid.SetColumn(secondButton, 0);

                    firstButton.Style = firstButton.FindResource("TabStripButton2") as Style;
                    secondButton.Style = secondButton.FindResource("TabStripButton") as Style;
                }
            }
            // White marks the selected pane's button in both tabbed and split modes.
            if (IsFirstSelected)
            {
                firstButton.Background = Brushes.White;
                secondButton.Background = Brushes.LightGray;
            }
            else
            {
                firstButton.Background = Brushes.LightGray;
                secondButton.Background = Brushes.White;
            }

            UpdateCurrentDesigner();
        }
        else
        {
            // None: only row 0 has height. The strip and row 2 collapse to zero, and the panes
            // return to rows 0 and 2.
            gridRoot.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
            gridRoot.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Star);
            gridRoot.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Star);
            Grid.SetRow(FirstContent, 0);
            Grid.SetRow(SecondContent, 2);
            UpdateCurrentDesigner();
        }
    }

    /// <summary>
    /// Compares current state with values remembered from the last call. A designer type change
    /// reruns the visibility pass, where spreadView is the only FirstContent child left visible. A
    /// type or selection change while the first pane is selected calls spreadView.OnActivate.
    /// Example: on first load the type is None both times but selection goes from false to true, so
    /// only OnActivate runs.
    /// </summary>
    private void UpdateCurrentDesigner()
    {
        if (_lastDesignerType != CurrentDesignerType)
        {
            Control? spreadButton = spreadView;
            Control? designerButton = null;
            foreach (FrameworkElement element in FirstContent.Children)
            {
                if (ReferenceEquals(element, spreadButton))
                {
                    element.Visibility = Visibility.Visible;
                }
                else
                {
                    element.Visibility = Visibility.Collapsed;
                }
            }
            foreach (FrameworkElement element in SecondContent.Children)
            {
                if (ReferenceEquals(element, designerButton))
                {
                    element.Visibility = Visibility.Visible;
                }
                else
                {
                    element.Visibility = Visibility.Collapsed;
                }
            }
        }
        if ((_lastDesignerType != CurrentDesignerType) || (_isFirstSelectedOldValue != _isFirstSelected))
        {
            if (_isFirstSelected)
            {
                spreadView.OnActivate();
            }
        }
        // State is remembered so the next call reacts only to changes.
        _lastDesignerType = CurrentDesignerType;
        _isFirstSelectedOldValue = _isFirstSelected;
    }

    /// <summary>
    /// Only split mode reads IsFirstOnTop, so while tabbed this changes nothing visible until split
    /// is restored.
    /// </summary>
    private void OnSplitterButtonClick(object sender, RoutedEventArgs e)
    {
        IsFirstOnTop = !IsFirstOnTop;
    }

    /// <summary>
    /// Entering tabbed mode selects the pane that was on top. The field is written directly because
    /// the IsTabed change already queues the relayout.
    /// </summary>
    private void OnExpandedButtonClick(object sender, RoutedEventArgs e)
    {
        if (!IsTabed)
        {
            _isFirstSelected = IsFirstOnTop;
        }
        IsTabed = !IsTabed;
    }

    private void OnButtonFirstClick(object sender, RoutedEventArgs e)
    {
        IsFirstSelected = true;
    }

    private void OnButtonSecondClick(object sender, RoutedEventArgs e)
    {
        IsFirstSelected = false;
    }

    /// <summary>
    /// Focus inside a pane selects it, so the tabbed view and button colors follow focus.
    /// </summary>
    private void FirstContentGotFocus(object sender, RoutedEventArgs e)
    {
        IsFirstSelected = true;
    }

    private void SecondContentGotFocus(object sender, RoutedEventArgs e)
    {
        IsFirstSelected = false;
    }

    /// <summary>
    /// While split, double-clicking a button puts its pane on top, selects it and enters tabbed
    /// mode; while tabbed, it returns to split with the current IsFirstOnTop. Example:
    /// double-clicking the second button while split gives IsFirstOnTop false, the second pane
    /// selected, and tabbed mode.
    /// </summary>
    private void FirstButton_DoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (!IsTabed)
        {
            _isFirstOnTop = true;
            _isFirstSelected = true;
        }
        IsTabed = !IsTabed;
    }

    private void SecondButton_DoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (!IsTabed)
        {
            _isFirstOnTop = false;
            _isFirstSelected = false;
        }
        IsTabed = !IsTabed;
    }



    /// <summary>
    /// Capture keeps move and up events coming to the strip after the pointer leaves it, which the
    /// drag relies on; if capture fails, no drag starts.
    /// </summary>
    private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (!(sender as FrameworkElement)!.CaptureMouse())
            return;
        _isMouseDown = true;
    }

    /// <summary>
    /// The preview bar appears only once the pointer has left the strip above or below, so small
    /// moves inside the strip do not start a resize.
    /// </summary>
    private void Border_MouseMove(object sender, MouseEventArgs e)
    {
        if (!_isMouseDown)
            return;
        if (_previewElement == null)
        {
            var border = sender as FrameworkElement;
            var point = e.GetPosition(border);
            if (point.Y < 0 || point.Y > border!.ActualHeight)
            {
                _previewElement = new Border
                {
                    Height = 5,
                    Background = Brushes.Gray,
                    Opacity = 0.6,
                    Width = previewCanvas.ActualWidth
                };
                previewCanvas.Children.Add(_previewElement);
            }
        }
        if (_previewElement == null)
            return;
        // Keeps the 5-pixel bar inside the canvas by clamping its top to the range from 0 to
        // canvas height minus 5.
        Canvas.SetTop(_previewElement, Math.Min(Math.Max(0, e.GetPosition(previewCanvas).Y), previewCanvas.ActualHeight - _previewElement.Height));
    }

    /// <summary>
    /// The drop depends on Y in previewCanvas. Within 30 pixels of the top, the panes swap and the
    /// view goes tabbed. Within 40 pixels of the bottom, it goes tabbed with the top pane selected.
    /// Otherwise it stays split and resizes.
    /// </summary>
    private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (!_isMouseDown)
            return;
        _isMouseDown = false;
        if (_previewElement != null)
        {
            var point = e.GetPosition(previewCanvas);
            if (point.Y < 30)
            {
                // Example: with the first pane on top, a drop at Y 10 gives IsFirstOnTop false and
                // IsFirstSelected false, so the second pane shows.
                IsTabed = true;
                IsFirstOnTop = !IsFirstOnTop;
                IsFirstSelected = IsFirstOnTop;
            }
            else if (point.Y > previewCanvas.ActualHeight - 40)
            {
                IsTabed = true;
                IsFirstSelected = IsFirstOnTop;
            }
            else
            {
                IsTabed = false;
                // Row 0 gets the clamped drop Y and row 2 gets the grid height minus that value
                // minus 30, both as star weights. Example: a grid 500 high and a drop at 200 give
                // 200 and 270, so row 0 takes 200/470 of the star space.
                var row1 = Math.Min(Math.Max(0, point.Y), previewCanvas.ActualHeight - _previewElement.Height);
                var row3 = gridRoot.ActualHeight - row1 - 30;
                // Storing the heights matters because IsTabed = false may queue an Update, which
                // runs after these assignments and reapplies the stored fields in split mode.
                gridRoot.RowDefinitions[0].Height = _headerDefinition = new GridLength(row1, GridUnitType.Star);
                gridRoot.RowDefinitions[2].Height = _footerDefinition = new GridLength(row3, GridUnitType.Star);
            }

            // The bar is removed here; capture is released below whether or not a preview was
            // shown.
            previewCanvas.Children.Remove(_previewElement);
            _previewElement = null;
        }
        (sender as FrameworkElement)!.ReleaseMouseCapture();
    }
}
