using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using Spreado.Data;
using Spreado.Design;

namespace Spreado.Workbooks;

/// <summary>
/// The workbook names that carry the current selection into formulas: <c>Q.CurrentSample</c>,
/// <c>Q.CurrentCompound</c> and <c>Q.CurrentSmpKey</c>.
/// </summary>
public static class WorkbookNames
{
    public const string CurrentSample = "Q.CurrentSample";
    public const string CurrentCompound = "Q.CurrentCompound";
    public const string CurrentSmpKey = "Q.CurrentSmpKey";

    public static string[] All { get; } = [CurrentSample, CurrentCompound, CurrentSmpKey];

    /// <summary>
    /// Makes the selection current for the Q.* functions and writes it into the workbook names;
    /// a name that already holds its value is not written again.
    /// </summary>
    public static void Apply(BelnoRex? spread, string? samplePath, string? compoundName, string? smpKey) =>
        Apply(spread, samplePath, compoundName, smpKey, force: false);

    /// <summary>
    /// Like <see cref="Apply"/>, but every name is written, so the formulas that read the names
    /// calculate again even when the selection is unchanged.
    /// </summary>
    public static void ForceApply(BelnoRex? spread, string? samplePath, string? compoundName, string? smpKey) =>
        Apply(spread, samplePath, compoundName, smpKey, force: true);

    private static void Apply(BelnoRex? spread, string? samplePath, string? compoundName, string? smpKey, bool force)
    {
        SelectionContext.CurrentSampleRelativePath = samplePath;
        SelectionContext.CurrentCompoundName = compoundName;
        SelectionContext.CurrentSmpKey = smpKey;

        var workbook = spread?.Workbook;
        if (workbook is null || workbook.Worksheets.Count < 1)
            return;

        WorkbookMutationScope.Run(workbook, () =>
        {
            SetName(workbook, CurrentSample, samplePath, force);
            SetName(workbook, CurrentCompound, compoundName, force);
            SetName(workbook, CurrentSmpKey, smpKey, force);
        });
    }

    private static void SetName(IWorkbook workbook, string name, string? value, bool force)
    {
        var existing = workbook.Names[name, null];
        if (force && existing is not null)
        {
            existing.SetRefersTo(-1, -1, $"=\"{(value ?? string.Empty).Replace("\"", "\"\"")}\"");
            return;
        }

        NamedRanges.SetWorkbookText(workbook, name, value ?? string.Empty);
    }
}
