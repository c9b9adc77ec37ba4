/*
 * Builds a custom ribbon tab in the spreadsheet designer and fills it with groups of buttons and
 * drop-down menus, each of which runs a designer command. EnsureValrebexTab reads the "ribbon"
 * member from the designer view through reflection. It then reuses a tab it finds by name or adds
 * a new one, clears any old groups, repopulates the tab in a fixed order and selects it. All
 * controls made in one call share one SpreadDesignerContext, and each click calls Run on a command
 * instance created when the tab was built. Icon paths are appended to one pack URI base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Fluent;
using Valrebex.Core.Configuration;

namespace Valrebex.WPF.Views.Report.Designer;

internal static class SpreadDesignerRibbon
{
    /// <summary>
    /// EnsureValrebexTab looks up the tab by this name, so a repeated call finds and reuses the tab
    /// instead of adding a second one.
    /// </summary>
    private const string _valrebexTabName = "valrebexTabItem";
    /// <summary>
    /// Pack URI prefix that every relative icon path is appended to; for example "Print32.png"
    /// becomes this prefix followed by "Print32.png", resolved inside the ReportDesigner assembly.
    /// </summary>
    private const string _imageBase = "pack://application:,,,/ReportDesigner;component/Images/";

    /// <summary>
    /// Can run more than once on the same ribbon view: the tab is found by name, emptied, rebuilt
    /// with the new context and selected again.
    /// </summary>
    internal static void EnsureValrebexTab(UIElement ribbonView, ReportSpreadView ownerView,
        GrapeCity.Wpf.SpreadSheet.BelnoRex designSpread, Window ownerWindow)
    {
        // When the member is missing or is not a Fluent.Ribbon, the method returns and leaves the
        // ribbon unchanged.
        if (SpreadDesignerReflection.TryGetDesignerMember<Fluent.Ribbon>(ribbonView, "ribbon") is not { } ribbon)
        {
            return;
        }

        // One context per call, captured by every click handler created below; controls built in
        // earlier calls keep their own context until Groups.Clear removes them.
        var context = new SpreadDesignerContext(ownerView, designSpread, ownerWindow);
        var valrebexTab = ribbon.Tabs.OfType<RibbonTabItem>()
            .FirstOrDefault(tab => tab.Name == _valrebexTabName);
        if (valrebexTab == null)
        {
            valrebexTab = new RibbonTabItem { Name = _valrebexTabName, Header = "Valrebex" };
            ribbon.Tabs.Add(valrebexTab);
        }
        else
        {
            // Without this clear, a second call would append a second copy of every group to the
            // existing tab.
            valrebexTab.Groups.Clear();
        }

        // Population must come before selection so the tab is selected with its groups already in
        // place.
        PopulateValrebexTab(valrebexTab, context);
        SelectValrebexTab(ribbon, valrebexTab);
    }

    /// <summary>
    /// Selects the tab only if it is still in the ribbon's tab collection; otherwise it does
    /// nothing.
    /// </summary>
    private static void SelectValrebexTab(Fluent.Ribbon ribbon, RibbonTabItem valrebexTab)
    {
        if (!ribbon.Tabs.Contains(valrebexTab))
        {
            return;
        }

        ribbon.SelectedTabItem = valrebexTab;
    }

    /// <summary>
    /// The add order sets the left-to-right order of the groups on the tab.
    /// </summary>
    private static void PopulateValrebexTab(RibbonTabItem tab, SpreadDesignerContext context)
    {
        tab.Groups.Add(CreateWorkbooksGroup(context));
        tab.Groups.Add(CreateSheetsGroup(context));
        tab.Groups.Add(CreateValrebexGroup());
        tab.Groups.Add(CreateInsertTablesGroup(context));
        tab.Groups.Add(CreateUtilitiesGroup(context));
        tab.Groups.Add(CreateImportGroup(context));
        tab.Groups.Add(CreateReportGroup(context));
        tab.Groups.Add(CreateExportGroup(context));
        tab.Groups.Add(CreatePlotSettingsGroup(context));
    }

    private static RibbonGroupBox CreateWorkbooksGroup(SpreadDesignerContext context)
    {
        var group = CreateGroup("Workbooks", "SaveFile16.png");
        group.Items.Add(CreateLargeButton(context, "Save as", new SaveWorkbookAsCommand(),
            "MenuFile/SaveAs.png",
            "Save the report workbook under a new name"));
        group.Items.Add(CreateLargeButton(context, "Manage", new ManageWorkbooksCommand(), "Folder32.png",
            "Open, close, or reorder report workbooks"));
        return group;
    }

    /// <summary>
    /// The only group that runs no command: it holds a check box bound directly to a persisted
    /// setting.
    /// </summary>
    private static RibbonGroupBox CreateValrebexGroup()
    {
        var group = CreateGroup("Valrebex", "Tabs/Home/goto.png");
        // The initial check state is read from settings only when the tab is built; a change to
        // the setting made elsewhere shows only after the tab is rebuilt.
        var navigate = new Fluent.CheckBox
        {
            Header = "Navigate",
            IsChecked = AppSettings.Settings.SpreadDesigner.NavigateOnCellChange,
            SizeDefinition = "Middle",
            ToolTip = new ScreenTip
            {
                Title = "Navigate",
                Text = "When enabled, changing the active cell in the report designer navigates to the linked sample or compound."
            }
        };

        // Each click stores the new state, marks the settings as changed and saves them at once. A
        // null IsChecked counts as false.
        navigate.Click += (_, _) =>
        {
            AppSettings.Settings.SpreadDesigner.NavigateOnCellChange = navigate.IsChecked == true;
            AppSettings.Settings.SetSettingsChanged();
            AppSettings.Save();
        };

        group.Items.Add(navigate);
        return group;
    }

    private static RibbonGroupBox CreatePlotSettingsGroup(SpreadDesignerContext context)
    {
        var group = CreateGroup("Plot settings", "Format32.png");
        group.Items.Add(CreatePlotSettingsMenu(context));
        return group;
    }

    private static DropDownButton CreatePlotSettingsMenu(SpreadDesignerContext context)
    {
        // Each tuple is (menu header, command, small icon, tooltip) and becomes one menu item in
        // the order listed.
        return CreateLargeMenu(context, "Plot settings", "Format32.png", [
            ("Sample", new ConfigureVSamplePlotCommand(), "Tabs/Settings/Edit.png",
                "Sample TIC plot options"),
            ("Analyte", new ConfigureVCompoundPlotCommand(), "Tabs/Settings/Edit.png",
                "Analyte chromatogram options"),
            ("Curve", new ConfigureVCalibrationPlotCommand(), "Tabs/Settings/Edit.png",
                "Calibration curve options"),
            ("Qualifier", new ConfigureVQualifierPlotCommand(), "Tabs/Settings/Edit.png",
                "Qualifier chromatogram options")
        ]);
    }

    private static RibbonGroupBox CreateInsertTablesGroup(SpreadDesignerContext context)
    {
        var group = CreateGroup("Insert tables", "FormatAsTable16.png");
        // Three drop-down menus grouped by scope (batch, current sample, current analyte); each
        // item inserts one kind of content.
        group.Items.Add(CreateLargeMenu(context, "Batch", "Tabs/Table/btnTable.LargeImage.png",
            [
                ("Header", new InsertBatchHeaderCommand(), "HeaderDesigner16.png",
                    "Insert batch name, path, and save info"),
                ("Table", new InsertMatrixTableCommand(), "FormatAsTable16.png",
                    "Insert a sample × analyte concentration matrix")
            ]));
        group.Items.Add(CreateLargeMenu(context, "Sample", "HeaderDesigner32.png", [
            ("Review", new InsertSampleReviewReportCommand(), "FormatAsTable16.png",
                "Insert the sample review report template"),
            ("Header", new InsertSampleHeaderCommand(), "HeaderDesigner16.png",
                "Insert the current-sample header"),
            ("Analytes", new InsertSampleCompoundTableCommand(), "FormatAsTable16.png",
                "Insert the per-sample analyte table"),
            ("Chroms", new InsertSamplePeakGraphicsCommand(), "ImageCellType16.png", "Insert analyte chromatograms for the sample"),
            ("Curves", new InsertSampleCalibrationGraphicsCommand(), "Tabs/Home/ConditionalFormat/DataBarsGradientBlue.png",
                "Insert calibration curves for the sample")
        ]));
        group.Items.Add(CreateLargeMenu(context, "Analyte", "GroupDesigner32.png", [
            ("Header", new InsertCompoundHeaderCommand(), "HeaderDesigner16.png",
                "Insert the current-analyte header"),
            ("Table", new InsertCompoundSampleTableCommand(), "FormatAsTable16.png",
                "Insert samples for the current analyte"),
            ("Chroms", new InsertCompoundPeakGraphicsCommand(), "ImageCellType16.png",
                "Insert chromatograms for the current analyte")
        ]));
        return group;
    }

    private static RibbonGroupBox CreateUtilitiesGroup(SpreadDesignerContext context)
    {
        var group = CreateGroup("Utilities", "Tools16.png");
        // The tooltip describes the expected selection: cells that already list analyte names. The
        // command copies the remaining method analytes.
        group.Items.Add(CreateLargeButton(context, "Copy analytes", new AddAnalyteNamesToClipboardCommand(),
            "Paste32.png", "Copies analyte names that are missing from the selection to the clipboard. Select cells that already list analyte names; remaining method analytes are copied."));
        group.Items.Add(CreateLargeMenu(context, "Arrays", "Formatastable32.png", [
            ("Select", new SelectArrayCommand(), "Tabs/Home/SelectAll.png",
                "Select the spilled array at the active cell"),
            ("Fit data", new FitDataCommand(), "FitToWidth16.png", "Fit row/column size to array data"),
            ("Fit selection", new FitSelectionCommand(), "FitToHeight16.png",
                "Fit row/column size to the selection")
        ]));
        group.Items.Add(CreateLargeMenu(context, "Show/Hide", "Zoom32.png", [
            ("Hide if error", new HideIfErrorCommand(), "Delete16.png",
                "Hide rows/columns when the formula is an error"),
            ("Hide if blank", new HideIfBlankCommand(), "ClearAll16.png",
                "Hide rows/columns when the formula is blank"),
            ("Hide if false", new HideIfFalseCommand(), "Tabs/Data/HideDetailGroup.png",
                "Hide rows/columns when the formula is FALSE"),
            ("Show if true", new ShowIfTrueCommand(), "Tabs/Data/ShowDetailGroup.png",
                "Show rows/columns only when the formula is TRUE")
        ]));
        return group;
    }

    private static RibbonGroupBox CreateSheetsGroup(SpreadDesignerContext context)
    {
        var group = CreateGroup("Sheets", "FormatAsTable16.png");
        group.Items.Add(CreateLargeButton(context, "Add sheet", new AddSheetCommand(), "FormatAsTable16.png",
            "Add a worksheet to this workbook"));
        group.Items.Add(CreateLargeButton(context, "Import sheets", new ImportSheetsCommand(), "Folder32.png",
            "Import sheets from another workbook"));
        group.Items.Add(CreateLargeMenu(context, "Reports", "Print32.png", [
            ("Key Review", new InsertKeyReviewReportCommand(), "FormatAsTable16.png",
                "Insert the sample-key review report")
        ]));
        return group;
    }

    private static RibbonGroupBox CreateImportGroup(SpreadDesignerContext context)
    {
        var group = CreateGroup("Import", "OpenFile16.png");
        group.Items.Add(CreateLargeButton(context, "Import", new RunImportCommand(), "MoveDown32.png",
            "Run the defined import"));
        // Passes a group-specific tooltip in place of the generic "Define" text.
        group.Items.Add(CreateDefineButton(context, new DefineImportCommand(), "Define import sources and ranges"));
        return group;
    }

    private static RibbonGroupBox CreateReportGroup(SpreadDesignerContext context)
    {
        var group = CreateGroup("Report", "Print32.png");
        group.Items.Add(CreateLargeButton(context, "Report", new RunReportCommand(), "Print32.png",
            "Generate the defined report"));
        group.Items.Add(CreateDefineButton(context, new DefineReportCommand(), "Define report sheets and output"));
        group.Items.Add(CreateReportTestMenu(context));
        return group;
    }

    private static DropDownButton CreateReportTestMenu(SpreadDesignerContext context)
    {
        return CreateLargeMenu(context, "Test", "Zoom32.png", [
            ("PDF sheet", new ReportPdfCurrentSheetCommand(), "PrintPdf32.png",
                "Export the current sheet to PDF"),
            ("Excel sheet", new ReportExcelCurrentSheetCommand(), "Excel32.png",
                "Export the current sheet to Excel")
        ]);
    }

    private static RibbonGroupBox CreateExportGroup(SpreadDesignerContext context)
    {
        var group = CreateGroup("Export", "SaveFile16.png");
        group.Items.Add(CreateLargeButton(context, "Export", new RunExportCommand(), "MoveUp32.png",
            "Run the defined export"));
        group.Items.Add(CreateDefineButton(context, new DefineExportCommand(), "Define export targets and ranges"));
        return group;
    }

    /// <summary>
    /// Shared "Define" button used by the Import, Report and Export groups. It always uses the
    /// Validation32 icon, and the generic tooltip applies only when toolTip is null.
    /// </summary>
    private static Fluent.Button CreateDefineButton(SpreadDesignerContext context, SpreadDesignerCommand command,
        string? toolTip = null)
    {
        return CreateLargeButton(context, "Define", command, "Validation32.png",
            toolTip ?? "Define sources, sheets, and output");
    }

    private static RibbonGroupBox CreateGroup(string header, string icon)
    {
        return new RibbonGroupBox
        {
            Header = header,
            Icon = _imageBase + icon
        };
    }

    /// <summary>
    /// The same image is used for both Icon and LargeIcon, and the tooltip falls back to the header
    /// when none is given. For example, "Manage" shows its own tooltip, while a null tooltip would
    /// show "Manage".
    /// </summary>
    private static Fluent.Button CreateLargeButton(SpreadDesignerContext context, string header,
        SpreadDesignerCommand command, string largeIcon, string? toolTip = null)
    {
        var button = new Fluent.Button
        {
            Header = header,
            ToolTip = toolTip ?? header,
            Icon = _imageBase + largeIcon,
            LargeIcon = _imageBase + largeIcon,
            SizeDefinition = "Large"
        };

        // The closure holds this command instance and context, so every click runs the same
        // instance against the same context.
        button.Click += (_, _) => command.Run(context);
        return button;
    }

    /// <summary>
    /// The menu's own tooltip is always its header; only the items carry their own tooltips.
    /// </summary>
    private static DropDownButton CreateLargeMenu(SpreadDesignerContext context, string header, string largeIcon,
        IReadOnlyList<(string Header, SpreadDesignerCommand Command, string SmallIcon, string ToolTip)> items)
    {
        var menu = new DropDownButton
        {
            Header = header,
            ToolTip = header,
            Icon = _imageBase + largeIcon,
            LargeIcon = _imageBase + largeIcon,
            SizeDefinition = "Large"
        };

        AddMenuItems(context, menu, items);
        return menu;
    }

    private static void AddMenuItems(SpreadDesignerContext context, DropDownButton menu,
        IReadOnlyList<(string Header, SpreadDesignerCommand Command, string SmallIcon, string ToolTip)> items)
    {
        // Items are added in list order; an empty list gives a drop-down with no entries.
        foreach (var (header, command, smallIcon, toolTip) in items)
        {
            // A null tooltip in the tuple falls back to the item header. Small icons use the same
            // image base as large ones.
            var menuItem = new Fluent.MenuItem
            {
                Header = header,
                ToolTip = toolTip ?? header,
                Icon = _imageBase + smallIcon
            };

            // Like the buttons, each item's click runs its captured command with the shared
            // context.
            menuItem.Click += (_, _) => command.Run(context);
            menu.Items.Add(menuItem);
        }
    }
}
