using GrapeCity.CalcEngine;
using Valrebex.Core.Models.Run;
using Spreado.Data;
using Spreado.Functions.Abstractions;
using Spreado.Navigation;
using ValueType = GrapeCity.CalcEngine.ValueType;

namespace Spreado.Functions.Value;

/// <summary>
/// _Q.Compounds([sortBy], [sample], [filterBy], ...)
///
/// Registered as "_Q.Compounds" (hidden alias); users call Q.Compounds.
///
/// Result shape: N rows × 1 col of analyte names, where N is the count of compounds
/// across every sample in the sample argument (default: the current sample).
/// </summary>
public sealed class CompoundsFunction : ValrebexFunctionBase
{
    public const string FunctionName = "Q.Compounds";

    public CompoundsFunction()
        : base(
            name: "_Q.Compounds",
            minArgs: 0,
            maxArgs: 14,
            attributes: FunctionAttributes.DependsOnCellValue)
    {
    }

    protected override void EvaluateCore(IArguments arguments, IValue result)
    {
        IEvaluationContext context = arguments.EvaluationContext;

        // The sample spec; an empty scalar argument falls back to the current sample.
        ObjectTable samples = arguments.Count > 1
            ? CalcValueExtensions.ToObjectTable(arguments[1], context)
            : CreateDefaultSampleTable();

        // An empty scalar sample argument is replaced by the current sample path.
        if (arguments.Count > 1 && arguments[1].ValueType == ValueType.Scalar
            && string.IsNullOrEmpty(samples.GetString(0, 0)))
        {
            samples.Objects[0, 0] = SelectionContext.CurrentSampleRelativePath ?? string.Empty;
        }

        // Array and reference arguments resolve sample paths through the array-aware lookup.
        bool samples2D = arguments.Count > 1 && (
            arguments[1].ValueType == ValueType.Array
            || arguments[1].ValueType == ValueType.ArrayConstant
            || arguments[1].ValueType == ValueType.ReferenceArea
            || arguments[1].ValueType == ValueType.SpecialReferenceArea);

        // One entry per (sample, compound) pair for every sample in the argument, with
        // sortBy / filterBy applied per sample.
        List<(string samplePath, Compound compound)> entries = new();
        for (int r = 0; r < samples.RowCount; r++)
        {
            for (int c = 0; c < samples.ColCount; c++)
            {
                string raw = samples.GetString(r, c);
                string? samplePath = samples2D
                    ? SelectionContext.ResolveSamplePathFromArray(raw)
                    : SelectionContext.ResolveSamplePath(raw);

                // Sort and filter are applied to a working copy of the list.
                List<Compound> perSample = new(BatchAccess.GetCompoundsForSample(samplePath));
                // Sort starts at argument 0 and filter at argument 2, so the sample argument sits
                // between them and both engines read it.
                CriteriaEngine.SortBy<Compound>(perSample, arguments, startIdx: 0,
                    resolver: static (compound, field) => FieldResolver.GetCompoundValue(compound, field));
                CriteriaEngine.FilterBy<Compound>(perSample, arguments, startIdx: 2,
                    resolver: static (compound, field) => FieldResolver.GetCompoundValue(compound, field));

                foreach (Compound compound in perSample)
                {
                    // Compounds whose sample path resolves to null or empty are dropped, so an
                    // unresolved sample adds no rows.
                    if (!string.IsNullOrEmpty(samplePath))
                    {
                        entries.Add((samplePath, compound));
                    }
                }
            }
        }

        if (entries.Count == 0)
        {
            result.SetValue(SpillResults.CreateEmpty(result));
            return;
        }

        // Each spill row shows the analyte name; navigation targets that compound's sample/analyte.
        IValuesArray valueArray = result.CreateValuesArray(entries.Count, 1);
        // Rows follow sample order, row by row, then the sorted compounds within each sample. The
        // same analyte can appear once per sample.
        for (int r = 0; r < entries.Count; r++)
        {
            (string samplePath, Compound compound) = entries[r];
            string analyteName = compound.Analyte.Name;
            valueArray[r, 0].SetValue(analyteName, semanticEquals: true);

            CellNavigation.Register(context, r, 0, samplePath, analyteName);
        }

        result.SetValue(valueArray);
    }

    private static ObjectTable CreateDefaultSampleTable()
    {
        ObjectTable table = new(1, 1);
        table.Objects[0, 0] = SelectionContext.CurrentSampleRelativePath ?? string.Empty;
        return table;
    }
}
