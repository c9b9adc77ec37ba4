/*
 * Splits the designer window's surface into three columns: the sheet surface, a splitter, and a
 * side tab panel. It also applies the rest of the designer customization once the window has
 * loaded. ScheduleCustomization runs ApplyCustomization at once or defers it to the first Loaded
 * event. ApplyCustomization installs the panel, disables the built-in context menus, adds the
 * ribbon tab, unprotects the workbook, and applies designer mode and theme. The width of the side
 * tab is read from app settings when the panel is built. It is written back after each splitter
 * drag and on each close attempt.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Valrebex.Core.Configuration;
using Valrebex.WPF.Views.Report.View;

namespace Valrebex.WPF.Views.Report.Designer;

internal static class SpreadDesignerSidePanel
{
    /// <summary>
    /// Stored in root.Tag once the panel is installed; later calls see it and return without
    /// rebuilding.
    /// </summary>
    private const string _hostTag = "ValrebexSidePanelHost";
    private const double _defaultSideTabWidth = 260;
    /// <summary>
    /// Loading replaces any stored width below this value with the 260 default, while saving raises
    /// a smaller width to exactly this value.
    /// </summary>
    private const double _minSideTabWidth = 160;

    internal static void EnsureSideTabPanel(object designerWindow, ReportSpreadView ownerView)
    {
        var root = SpreadDesignerReflection.TryGetDesignerMember<Grid>(designerWindow, "surfaceRoot");
        var sheetSurface = SpreadDesignerReflection.TryGetDesignerMember<UIElement>(designerWindow,
            "designSurface");
        if (root == null || sheetSurface == null)
        {
            return;
        }

        if (Equals(root.Tag, _hostTag))
        {
            return;
        }

        // Detaches root's current children so that sheetSurface, if it is one of them, is free to
        // join the new grid, since a WPF element can have only one parent.
        root.Children.Clear();

        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(1, GridUnitType.Star),
            MinWidth = 200
        });
        // A fixed 5-pixel column that matches the splitter's width.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
        // Persisted so the side-tab width survives a designer restart.
        var sideTabColumn = new ColumnDefinition
        {
            Width = new GridLength(LoadSideTabWidth()),
            MinWidth = _minSideTabWidth
        };
        grid.ColumnDefinitions.Add(sideTabColumn);

        Grid.SetColumn(sheetSurface, 0);
        grid.Children.Add(sheetSurface);

        // PreviousAndNext makes a drag resize columns 0 and 2, limited by their MinWidth of 200
        // and 160.
        var splitter = new GridSplitter
        {
            Width = 5,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Background = SystemColors.ControlDarkBrush,
            ShowsPreview = true,
            ResizeBehavior = GridResizeBehavior.PreviousAndNext
        };
        Grid.SetColumn(splitter, 1);
        grid.Children.Add(splitter);

        var sideTabs = SpreadSideTabs.Create(ownerView);
        sideTabs.Margin = new Thickness(4, 0, 0, 0);
        Grid.SetColumn(sideTabs, 2);
        grid.Children.Add(sideTabs);

        root.Children.Add(grid);
        root.Tag = _hostTag;

        // Saves the width after every finished drag, so it is kept even if the window never raises
        // Closing.
        splitter.DragCompleted += (_, _) => SaveSideTabWidth(sideTabColumn.ActualWidth);
        HookDesignerClosing(designerWindow, sideTabColumn);
    }

    internal static void ScheduleCustomization(object designerWindow, UIElement ribbonView,
        ReportSpreadView ownerView, GrapeCity.Wpf.SpreadSheet.BelnoRex designSpread)
    {
        // An already loaded window is customized at once, because its Loaded event will not fire
        // again.
        if (designerWindow is FrameworkElement { IsLoaded: true })
        {
            ApplyCustomization(designerWindow, ribbonView, ownerView, designSpread);
            return;
        }

        // An object that is not a FrameworkElement has no Loaded event, so customization runs
        // immediately.
        if (designerWindow is not FrameworkElement designerElement)
        {
            ApplyCustomization(designerWindow, ribbonView, ownerView, designSpread);
            return;
        }

        // The handler removes itself on the first Loaded, so customization runs only once even if
        // Loaded is raised again later.
        designerElement.Loaded += OnDesignerLoaded;

        void OnDesignerLoaded(object? sender, RoutedEventArgs e)
        {
            designerElement.Loaded -= OnDesignerLoaded;
            ApplyCustomization(designerWindow, ribbonView, ownerView, designSpread);
        }
    }

    private static void ApplyCustomization(object designerWindow, UIElement ribbonView,
        ReportSpreadView ownerView, GrapeCity.Wpf.SpreadSheet.BelnoRex designSpread)
    {
        EnsureSideTabPanel(designerWindow, ownerView);
        SpreadDesignerReflection.DisableBuiltinContextMenus(designerWindow);
        SpreadDesignerContextMenus.EnsureBuiltinMenusDisabled();
        // Null when the designer is not a Window; the ribbon then gets a null owner and the theme
        // step is skipped.
        var ownerWindow = designerWindow as Window;
        SpreadDesignerRibbon.EnsureValrebexTab(ribbonView, ownerView, designSpread, ownerWindow);
        Spreado.Workbooks.ReportWorkbookProtection.Unprotect(designSpread);
        ReportViewChrome.ApplyDesignerMode(designSpread, ribbonView);

        if (ownerWindow != null)
        {
            SpreadDesignerTheme.Apply(ownerWindow);
        }
    }

    private static void HookDesignerClosing(object designerWindow, ColumnDefinition sideTabColumn)
    {
        if (designerWindow is not Window window)
        {
            return;
        }

        window.Closing += OnDesignerClosing;
        window.Closed += (_, _) => window.Closing -= OnDesignerClosing;

        void OnDesignerClosing(object? sender, CancelEventArgs e)
        {
            // The handler runs on every close attempt, since a close may be cancelled, and is
            // detached once the window has closed. Reference panels are flushed before the width
            // is saved.
            SpreadDesignerReferencePanelPersistence.FlushAll();
            SaveSideTabWidth(sideTabColumn.ActualWidth);
        }
    }

    private static double LoadSideTabWidth()
    {
        var width = AppSettings.Settings.SpreadDesigner.SideTabWidth;
        // For example, a stored width of 100 loads as 260, and 300 loads as 300.
        return width >= _minSideTabWidth ? width : _defaultSideTabWidth;
    }

    private static void SaveSideTabWidth(double width)
    {
        if (width < _minSideTabWidth)
        {
            width = _minSideTabWidth;
        }

        // Changes under half a pixel are not saved. For example, a stored 260 and a measured 260.3
        // cause no save.
        if (Math.Abs(AppSettings.Settings.SpreadDesigner.SideTabWidth - width) < 0.5)
        {
            return;
        }

        AppSettings.Settings.SpreadDesigner.SideTabWidth = width;
        AppSettings.Save();
    }
}
