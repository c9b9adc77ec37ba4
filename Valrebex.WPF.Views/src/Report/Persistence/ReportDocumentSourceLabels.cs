/*
 * Maps a report document source to display text, but every method ignores its argument: pane
 * titles are always "Report", short and designer labels "method" and "Method", and any pane title
 * resolves to ReportDocumentSource.Method.
 */
namespace Valrebex.WPF.Views.Report.Persistence;

/// <summary>
/// Display labels for method reports, report sheets, and the report designer.
/// </summary>
public static class ReportDocumentSourceLabels
{
    internal const string MenuTitle = "Report";
    internal const string MethodShort = "method";
    internal const string MethodDesigner = "Method";

    public static string GetPaneBaseTitle(ReportDocumentSource source)
        => MenuTitle;

    internal static string GetShortLabel(ReportDocumentSource source)
        => MethodShort;

    internal static string GetDesignerLabel(ReportDocumentSource source)
        => MethodDesigner;

    public static ReportDocumentSource ResolveFromPaneTitle(string? title)
        => ReportDocumentSource.Method;
}
