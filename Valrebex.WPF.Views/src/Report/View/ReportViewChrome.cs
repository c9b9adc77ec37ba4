namespace Valrebex.WPF.Views.Report.View;

using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Switches a BelnoRex between the bare view look and the designer look. Optional properties
/// are reached by reflection, so a control without them is left unchanged.
/// </summary>
internal static class ReportViewChrome {
    private const BindingFlags _instanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    internal static void ApplyViewMode(GrapeCity.Wpf.SpreadSheet.BelnoRex spread) {
        ApplySpreadChrome(spread, false);
    }

    internal static void ApplyDesignerMode(GrapeCity.Wpf.SpreadSheet.BelnoRex spread, UIElement designerRibbonView) {
        ApplySpreadChrome(spread, true);
        SetDesignerFormulaBarVisible(designerRibbonView, true);
    }

    /// <summary>
    /// A null spread is ignored. Gridlines, headings and the spread formula bar all follow
    /// designerMode, so all are shown in the designer and hidden in view.
    /// </summary>
    private static void ApplySpreadChrome(GrapeCity.Wpf.SpreadSheet.BelnoRex spread, bool designerMode) {
        if (spread == null) {
            return;
        }

        bool showGridlines = designerMode;
        SetGridlinesVisible(spread, showGridlines);

        // Designer keeps sheet tabs so authors can rearrange MAIN/RESULT and add hidden side tabs.
        spread.ShowSheetTabs = designerMode || CountVisibleWorksheets(spread) > 1;
        // Tab renaming and reordering are allowed only in designer mode.
        spread.TabStripEditable = designerMode;

        SetHeadingsVisible(spread, showGridlines);

        // Hide spread formula bar in view mode; designer mode shows it.
        SetSpreadFormulaBarVisible(spread, showGridlines);
    }

    /// <summary>
    /// With no Workbook every Sheets entry is counted, hidden or not. Otherwise only sheets marked
    /// Visible count, so one visible sheet plus hidden side tabs still hides the tab strip in view
    /// mode.
    /// </summary>
    private static int CountVisibleWorksheets(GrapeCity.Wpf.SpreadSheet.BelnoRex spread) {
        var workbook = spread.Workbook;
        if (workbook == null) {
            return spread.Sheets.Count;
        }

        return workbook.Worksheets.Count(ws =>
            ws.Visible == GrapeCity.Spreadsheet.SheetVisibility.Visible
        );
    }

    /// <summary>
    /// Designer toggles the Spread Designer Ribbon FORMULA group (Ribbon.ShowFormulaBar),
    /// not a separate editor TextBox. Applies to DesignerRibbonView and hosted Ribbon.
    /// </summary>
    internal static void SetDesignerFormulaBarVisible(UIElement designerRibbonView, bool visible) {
        if (designerRibbonView == null) {
            return;
        }

        foreach (var formulaBarTarget in EnumerateFormulaBarTargets(designerRibbonView)) {
            TrySetShowFormulaBar(formulaBarTarget, visible);
        }
    }

    private static void SetSpreadFormulaBarVisible(GrapeCity.Wpf.SpreadSheet.BelnoRex spread, bool visible) {
        TrySetShowFormulaBar(spread, visible);
    }

    /// <summary>
    /// Sets the flag only when the target has a writable bool ShowFormulaBar. Any other target is
    /// skipped silently, so a renamed property turns this into a no-op without an error.
    /// </summary>
    private static void TrySetShowFormulaBar(object target, bool visible) {
        var property = target.GetType().GetProperty("ShowFormulaBar", _instanceMembers);
        if (property == null || !property.CanWrite || property.PropertyType != typeof(bool)) {
            return;
        }

        property.SetValue(target, visible);
    }

    /// <summary>
    /// The view itself comes first and its inner "ribbon" member second. Both get the same value,
    /// so either one that exposes ShowFormulaBar takes effect.
    /// </summary>
    private static IEnumerable<object> EnumerateFormulaBarTargets(UIElement designerRibbonView) {
        yield return designerRibbonView;
        var ribbon = Valrebex.WPF.Views.Report.Designer.SpreadDesignerReflection.TryGetDesignerMember<object>(designerRibbonView, "ribbon");
        if (ribbon != null) {
            yield return ribbon;
        }
    }

    /// <summary>
    /// The host switch is forced on first, because the per-sheet DisplayGridlines flags have no
    /// effect while it is off.
    /// </summary>
    private static void SetGridlinesVisible(GrapeCity.Wpf.SpreadSheet.BelnoRex spread, bool visible) {
        EnsureSpreadGridHostEnabled(spread);
        var workbook = spread.Workbook;
        if (workbook != null) {
            foreach (var worksheet in workbook.Worksheets) {
                worksheet.View.DisplayGridlines = visible;
            }
        }

        // Sheet view settings are written as well as workbook worksheets, so whichever model the
        // control renders from gets the same value.
        foreach (var sheetInfo in spread.Sheets) {
            sheetInfo.View.DisplayGridlines = visible;
        }
    }

    /// <summary>
    /// Spread.Windows defaults to ShowGridLine=false. Under Skia that also skips
    /// Worksheet.View.DisplayGridlines in CellRenderer.RenderGridCore, so gridlines
    /// stay off even when DisplayGridlines is true.
    /// </summary>
    private static void EnsureSpreadGridHostEnabled(GrapeCity.Wpf.SpreadSheet.BelnoRex spread) {
        PropertyInfo? gridLineProperty =
            spread.GetType().GetProperty("ShowGridLine", _instanceMembers) ??
            spread.GetType().GetProperty("ShowGridLines", _instanceMembers);

        if (gridLineProperty == null) {
            return;
        }

        // Always set to true, even when hiding. Hiding comes only from the per-sheet flags.
        gridLineProperty.SetValue(spread, true);
    }

    private static void SetHeadingsVisible(GrapeCity.Wpf.SpreadSheet.BelnoRex spread, bool visible) {
        var workbook = spread.Workbook;
        if (workbook != null) {
            foreach (var worksheet in workbook.Worksheets) {
                SetWorksheetHeadingsVisible(worksheet, visible);
            }
        }

        // Hiding relies on the row and column header visibility set above. Sheet DisplayHeadings
        // is only ever switched on here, never off.
        if (!visible) {
            return;
        }

        foreach (var sheetInfo in spread.Sheets) {
            sheetInfo.View.DisplayHeadings = true;
        }
    }

    private static void SetWorksheetHeadingsVisible(GrapeCity.Spreadsheet.IWorksheet worksheet, bool visible) {
        // RowHeader/ColumnHeader visibility is the documented way to hide the
        // A/B/C and 1/2/3 bands (see GrapeCity FAQ: display column/row formulas).
        worksheet.RowHeader.Visible = visible;
        worksheet.ColumnHeader.Visible = visible;

        if (visible) {
            // Legacy flag; keep in sync when workbook-driven Spread shows headings.
            worksheet.View.DisplayHeadings = true;
        }
    }

    /// <summary>
    /// Reports true as the default when the property is missing or not a bool, and returns false in
    /// that case.
    /// </summary>
    private static bool TryGetShowFormulaBar(object target, out bool visible) {
        object? value = target.GetType().GetProperty("ShowFormulaBar", _instanceMembers)?.GetValue(target);
        if (value is bool shown) {
            visible = shown;
            return true;
        }

        visible = true;
        return false;
    }
}
