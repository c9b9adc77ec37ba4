using System;
using System.Linq;
using System.Windows.Media;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.MethodMatching;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Maps navigator list items to WPF checkbox colors (designer/method colors when definitions exist).
/// </summary>
internal static class NavigatorCheckboxColors
{
    /// <summary>
    /// Resolved color for an Analyte Group list item (including Unassigned), if any.
    /// </summary>
    public static Color? ForAnalyteGroup(GroupFilterListItem item)
    {
        var batch = ApplicationContext.Batch;
        var method = batch is null ? null : BatchMethod.GetMethod(batch);

        // Type categories are matched by enum name, ignoring case. The method or batch display
        // color wins, then the type's default color. Names that do not parse are looked up as
        // named groups instead.
        if (item.IsTypeCategory && Enum.TryParse<AnalyteType>(item.Name, ignoreCase: true, out var type))
        {
            return FromDisplay(
                AnalyteTypeMatching.ResolveDisplayColor(method, batch?.Data, type)
                ?? AnalyteTypeColors.DefaultFor(type));
        }

        // Deleted groups are skipped. The first name match, ignoring case, is used, so duplicate
        // names resolve to the earlier group.
        var group = method?.AnalyteGroupList.FirstOrDefault(g =>
            !g.IsDeleted && string.Equals(g.Name, item.Name, StringComparison.OrdinalIgnoreCase));
        return FromDisplay(group?.Color);
    }

    /// <summary>
    /// Resolved color for a Sample Type or Sample Group list item (including Unassigned), if any.
    /// </summary>
    public static Color? ForSampleGroup(GroupFilterListItem item)
    {
        var batch = ApplicationContext.Batch;
        var method = batch is null ? null : BatchMethod.GetMethod(batch);

        if (item.IsTypeCategory && Enum.TryParse<SampleType>(item.Name, ignoreCase: true, out var type))
        {
            return FromDisplay(
                SampleTypeMatching.ResolveDisplayColor(method, batch?.Data, type)
                ?? SampleTypeColors.DefaultFor(type));
        }

        var group = method?.SampleGroupList.FirstOrDefault(g =>
            !g.IsDeleted && string.Equals(g.Name, item.Name, StringComparison.OrdinalIgnoreCase));
        return FromDisplay(group?.Color);
    }

    /// <summary>
    /// Resolved color for an acquisition key list item, if any.
    /// </summary>
    public static Color? ForAcqKey(GroupFilterListItem item)
    {
        var batch = ApplicationContext.Batch;
        var method = batch is null ? null : BatchMethod.GetMethod(batch);
        // Item names hold filter ids, so each method key name is converted with ToFilterId before
        // comparing.
        var acqKey = method?.AcqKeyList.FirstOrDefault(a =>
            !a.IsDeleted && string.Equals(
                AcqKeyFilterCoordinator.ToFilterId(a.Name),
                item.Name,
                StringComparison.OrdinalIgnoreCase));
        return FromDisplay(acqKey?.Color);
    }

    /// <summary>
    /// Both an unresolvable value and a fully transparent one (A == 0) give null, meaning no color.
    /// </summary>
    public static Color? FromDisplay(string? display)
    {
        var drawing = MethodDisplayColor.ToDrawingColor(display);
        if (drawing is not { A: not 0 } c)
        {
            return null;
        }

        return Color.FromArgb(c.A, c.R, c.G, c.B);
    }
}
