/*
 * Builds a read-only bool grid column showing whether a SumGroup is selected for a row's sample
 * key. It shares its source name with the rejection field but differs by property, so the two
 * column keys stay distinct. With no batch loaded, null data is passed to the getter.
 */
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Run;
using Valrebex.WPF.Views.Suite;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Per-row SumGroup selected flag for Key Review grids.
/// </summary>
internal static class SmpKeySumGroupSelectedField
{
    public const string Source = "SmpKeySumGroup";

    public const string Property = "Selected";

    public static FastColumnDefinition Create(
        Func<object?, string?> resolveSmpKey,
        Func<object?, string?> resolveSumGroup)
    {
        return new FastColumnDefinition
        {
            Key = new FastFieldKey(Source, Property),
            Header = "Sel",
            Width = 64d,
            Tooltip = "Whether this SumGroup is selected in the Key Review group sum for this sample key.",
            ValueType = typeof(bool),
            IsEssential = true,
            IsReadOnly = true,
            ContentAlignment = Fast.HAlign.Center,
            Getter = row => SmpKeySumGroup.IsSelected(
                ApplicationContext.Batch?.Data,
                resolveSmpKey(row),
                resolveSumGroup(row))
        };
    }
}
