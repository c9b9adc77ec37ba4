using GrapeCity.CalcEngine;
using Valrebex.Core.Models.Run;
using Spreado.Data;
using Spreado.Functions.Abstractions;
using Spreado.Navigation;

namespace Spreado.Functions.Value;

/// <summary>
/// _Q.AllCompounds(fields, [sortBy], [filterBy]) — compounds across every sample in the batch.
///
/// Registered as "_Q.AllCompounds" (hidden alias); users call Q.AllCompounds.
///
/// The first argument is a comma-separated list of fields (default:
/// "Sample.RelativePath,Analyte.Name"). Result shape: one row per distinct combination
/// of the requested field values, one column per requested field.
/// </summary>
public sealed class AllCompoundsFunction : ValrebexFunctionBase
{
    public const string FunctionName = "Q.AllCompounds";

    public AllCompoundsFunction()
        : base(
            name: "_Q.AllCompounds",
            minArgs: 0,
            maxArgs: 14,
            attributes: FunctionAttributes.DependsOnCellValue)
    {
    }

    protected override void EvaluateCore(IArguments arguments, IValue result)
    {
        IEvaluationContext context = arguments.EvaluationContext;
        string fieldsArg = arguments.Count > 0
            ? arguments[0].GetText(context, semanticEquals: true).Trim()
            : string.Empty;

        if (string.IsNullOrWhiteSpace(fieldsArg))
        {
            fieldsArg = "Sample.RelativePath,Analyte.Name";
        }

        // Splitting drops empty and whitespace-only entries, so an argument such as "," yields no
        // fields and an empty spill.
        string[] fieldNames = fieldsArg.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (fieldNames.Length == 0)
        {
            result.SetValue(SpillResults.CreateEmpty(result));
            return;
        }

        // Sort and filter are applied to a working copy of the list.
        List<Compound> compounds = new(BatchAccess.GetAllCompounds());

        // Sort criteria start at argument 1 and filter criteria at argument 2, after the fields
        // argument.
        CriteriaEngine.SortBy<Compound>(compounds, arguments, startIdx: 1,
            resolver: static (compound, field) => FieldResolver.GetCompoundValue(compound, field));
        CriteriaEngine.FilterBy<Compound>(compounds, arguments, startIdx: 2,
            resolver: static (compound, field) => FieldResolver.GetCompoundValue(compound, field));

        // Build the distinct output rows: compounds whose requested field values are
        // identical collapse into a single row.
        List<(Compound compound, string[] values)> outputRows = new(compounds.Count);
        // Rows are deduplicated on the joined field values with ordinal, case-sensitive
        // comparison, so values differing only in case stay separate rows.
        HashSet<string> seen = new(compounds.Count, StringComparer.Ordinal);
        foreach (Compound compound in compounds)
        {
            string[] rowValues = new string[fieldNames.Length];
            for (int i = 0; i < fieldNames.Length; i++)
            {
                // A null field value becomes an empty string, so a null and an empty value
                // collapse into the same row.
                rowValues[i] = Convert.ToString(FieldResolver.GetCompoundValue(compound, fieldNames[i]))
                               ?? string.Empty;
            }

            // Tab joins the values into one key; a value that itself contains a tab can make two
            // different rows share a key.
            string key = string.Join('\t', rowValues);
            if (seen.Add(key))
            {
                // The first compound in sorted order wins its row, and it alone sets that row's
                // navigation target.
                outputRows.Add((compound, rowValues));
            }
        }

        IValuesArray resultArray = result.CreateValuesArray(outputRows.Count, fieldNames.Length);
        for (int r = 0; r < outputRows.Count; r++)
        {
            (Compound compound, string[] values) = outputRows[r];
            string samplePath = compound.Sample.RelativeFilePath;
            string analyteName = compound.Analyte.Name;
            for (int c = 0; c < fieldNames.Length; c++)
            {
                // The bound check is defensive; every stored row has exactly one value per field
                // name.
                string cellVal = c < values.Length ? values[c] : string.Empty;
                resultArray[r, c].SetValue(cellVal, semanticEquals: true);

                // Each resolved cell navigates to the compound+analyte of its spill row.
                CellNavigation.Register(context, r, c, samplePath, analyteName);
            }
        }

        result.SetValue(resultArray);
    }
}
