/*
 * Builds an editable bool grid column for the rejection flag of a sample-key and SumGroup pair,
 * using resolver functions supplied by the caller to read both keys from a row. The getter reads
 * and the setter writes against the current batch's data. After a successful change, the setter
 * refreshes Key Review name selection for that key and marks the batch data as changed.
 */
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Run;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.KeyReview;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Per-row SumGroup rejection cell.
/// </summary>
internal static class SmpKeySumGroupRejectField
{
    public const string Source = "SmpKeySumGroup";

    public const string Property = "Reject";

    public static FastColumnDefinition Create(
        Func<object?, string?> resolveSmpKey,
        Func<object?, string?> resolveSumGroup)
    {
        return new FastColumnDefinition
        {
            Key = new FastFieldKey(Source, Property),
            Header = "Rej",
            Width = 56d,
            Tooltip = "Exclude this SumGroup from the Key Review group sum for this sample key.",
            ValueType = typeof(bool),
            IsEssential = true,
            IsReadOnly = false,
            EditableIndicator = true,
            ContentAlignment = Fast.HAlign.Center,
            Getter = row => SmpKeySumGroup.IsRejected(
                ApplicationContext.Batch?.Data,
                resolveSmpKey(row),
                resolveSumGroup(row)),
            Setter = (row, value) =>
            {
                // With no batch loaded the edit is dropped.
                Batch? batch = ApplicationContext.Batch;
                if (batch is null)
                {
                    return;
                }

                string? smpKey = resolveSmpKey(row);
                string? sumGroup = resolveSumGroup(row);
                // Any non-bool or null value counts as false and clears the flag. When SetRejected
                // returns false, nothing is refreshed and the data is not marked changed.
                if (!SmpKeySumGroup.SetRejected(
                        batch.Data,
                        smpKey,
                        sumGroup,
                        value is bool flag && flag))
                {
                    return;
                }

                // Name selection is refreshed before the dirty flag is set.
                KeyReviewDatasetBuilder.RefreshNameSelection(smpKey, batch.Samples);
                batch.Data.SetDataChanged(true);
            }
        };
    }
}
