/*
 * Looks up field values of compounds by sample and analyte and spills them as a cross-product
 * grid. Each argument becomes an ObjectTable. A missing or blank scalar sample or analyte argument
 * falls back to the current selection in SelectionContext. Six nested loops visit every
 * field/sample/analyte combination. Each one resolves the sample path and compound name, using the
 * array-aware lookups for array arguments, finds the compound through BatchAccess.FindCompound and
 * writes FieldResolver.GetCompoundValue into its cell. Every written cell also registers
 * navigation to that sample and analyte.
 */
using GrapeCity.CalcEngine;
using Valrebex.Core.Models.Run;
using Spreado.Data;
using Spreado.Functions.Abstractions;
using Spreado.Navigation;
using ValueType = GrapeCity.CalcEngine.ValueType;

namespace Spreado.Functions.Value;

/// <summary>
/// _Q.Compound(field, [samplePath], [analyteName])
///
/// Accepts scalar strings, 1D vectors, and full 2D tables for all three arguments.
/// Result rows = field rows × sample rows × analyte rows; result columns =
/// field columns × sample columns × analyte columns (in that order).
/// </summary>
public sealed class CompoundFunction : ValrebexFunctionBase
{
    public const string FunctionName = "Q.Compound";

    public CompoundFunction()
        : base(
            name: "_Q.Compound",
            minArgs: 1,
            maxArgs: 3,
            attributes: FunctionAttributes.DependsOnCellValue)
    {
    }

    protected override void EvaluateCore(IArguments arguments, IValue result)
    {
        IEvaluationContext context = arguments.EvaluationContext;
        // Array-like arguments are used as tables. Other arguments are read as trimmed text, and
        // blank text becomes a 0×0 table.
        ObjectTable fields = arguments[0].ValueType == ValueType.Array
                          || arguments[0].ValueType == ValueType.SpecialReferenceArea
                          || arguments[0].ValueType == ValueType.ArrayConstant
                          || arguments[0].ValueType == ValueType.ReferenceArea
            ? CalcValueExtensions.ToObjectTable(arguments[0], context)
            : ConvertScalarToTable(arguments[0].GetText(context, semanticEquals: true).Trim());

        // A blank scalar field, or an array with no elements, yields the DivisionByZero error
        // instead of an empty array.
        if (fields.Objects.Length == 0)
        {
            result.SetValue(CalcError.DivisionByZero);
            return;
        }

        ObjectTable samples = arguments.Count > 1
            ? CalcValueExtensions.ToObjectTable(arguments[1], context)
            : CreateDefaultSampleTable();

        // A blank scalar sample argument is replaced with the current sample.
        if (arguments.Count > 1 && arguments[1].ValueType == ValueType.Scalar
            && string.IsNullOrWhiteSpace(samples.GetString(0, 0)))
        {
            // A null current sample is stored as an empty string.
            samples.Objects[0, 0] = SelectionContext.CurrentSampleRelativePath ?? string.Empty;
        }

        ObjectTable analytes = arguments.Count > 2
            ? CalcValueExtensions.ToObjectTable(arguments[2], context)
            : CreateDefaultCompoundTable();

        // A blank scalar analyte argument is likewise replaced with the current compound name.
        if (arguments.Count > 2 && arguments[2].ValueType == ValueType.Scalar
            && string.IsNullOrWhiteSpace(analytes.GetString(0, 0)))
        {
            // A null current compound name is stored as an empty string.
            analytes.Objects[0, 0] = SelectionContext.CurrentCompoundName ?? string.Empty;
        }

        // Array and reference arguments resolve their names through the array-aware lookups.
        bool analytes2D = arguments.Count > 2 && (
            arguments[2].ValueType == ValueType.Array
            || arguments[2].ValueType == ValueType.ArrayConstant
            || arguments[2].ValueType == ValueType.ReferenceArea
            || arguments[2].ValueType == ValueType.SpecialReferenceArea);
        // Scalar and default sample values are resolved with the plain ResolveSamplePath instead.
        bool samples2D = arguments.Count > 1 && (
            arguments[1].ValueType == ValueType.Array
            || arguments[1].ValueType == ValueType.ArrayConstant
            || arguments[1].ValueType == ValueType.ReferenceArea
            || arguments[1].ValueType == ValueType.SpecialReferenceArea);

        // Dimensions multiply. For example, fields 2×1, samples 1×3 and analytes 1×1 give 2 rows ×
        // 3 columns.
        int rowCount = fields.RowCount * samples.RowCount * analytes.RowCount;
        int columnCount = fields.ColCount * samples.ColCount * analytes.ColCount;
        // If any table has zero rows or columns, the result is an empty 0×0 array.
        if (rowCount == 0 || columnCount == 0)
        {
            result.SetValue(result.CreateValuesArray(0, 0));
            return;
        }

        IValuesArray resultArray = result.CreateValuesArray(rowCount, columnCount);

        for (int fr = 0; fr < fields.RowCount; fr++)
        {
            for (int sr = 0; sr < samples.RowCount; sr++)
            {
                for (int ar = 0; ar < analytes.RowCount; ar++)
                {
                    // The row index treats fields as the outermost digit, then samples, then
                    // analytes. With 2 field rows, 3 sample rows and 2 analyte rows, fr=1, sr=2,
                    // ar=1 gives 1*3*2 + 2*2 + 1 = 11, the last of 12 rows.
                    int row = fr * samples.RowCount * analytes.RowCount + sr * analytes.RowCount + ar;

                    for (int fc = 0; fc < fields.ColCount; fc++)
                    {
                        for (int sc = 0; sc < samples.ColCount; sc++)
                        {
                            for (int ac = 0; ac < analytes.ColCount; ac++)
                            {
                                // Columns use the same ordering; with column counts 1, 3, 2, fc=0,
                                // sc=1, ac=0 gives column 2.
                                int column = fc * samples.ColCount * analytes.ColCount
                                           + sc * analytes.ColCount
                                           + ac;

                                string fieldName = fields.GetString(fr, fc);
                                string samplePath = samples2D
                                    ? SelectionContext.ResolveSamplePathFromArray(samples.GetString(sr, sc))
                                    : SelectionContext.ResolveSamplePath(samples.GetString(sr, sc));
                                string analyteName = analytes2D
                                    ? SelectionContext.ResolveCompoundNameFromArray(analytes.GetString(ar, ac))
                                    : SelectionContext.ResolveCompoundName(analytes.GetString(ar, ac));

                                // FindCompound can return null, and the null is passed straight to
                                // GetCompoundValue.
                                Compound? compound = BatchAccess.FindCompound(samplePath, analyteName);
                                object? value = FieldResolver.GetCompoundValue(compound, fieldName);
                                ValueWriter.SetCellValue(resultArray[row, column], value);

                                // Register per-cell so clicking resolved values jumps to this compound row.
                                CellNavigation.Register(context, row, column, samplePath, analyteName);
                            }
                        }
                    }
                }
            }
        }

        result.SetValue(resultArray);
    }

    /// <summary>
    /// A blank scalar becomes a 0×0 table, which triggers the error return in EvaluateCore; any
    /// other text becomes a one-cell table.
    /// </summary>
    private static ObjectTable ConvertScalarToTable(string scalar)
    {
        if (string.IsNullOrWhiteSpace(scalar))
        {
            return new ObjectTable(0, 0);
        }

        ObjectTable table = new(1, 1);
        table.Objects[0, 0] = scalar;
        return table;
    }

    /// <summary>
    /// Used when no sample argument is given; it holds the current sample path, or an empty string
    /// when there is none.
    /// </summary>
    private static ObjectTable CreateDefaultSampleTable()
    {
        ObjectTable table = new(1, 1);
        table.Objects[0, 0] = SelectionContext.CurrentSampleRelativePath ?? string.Empty;
        return table;
    }

    /// <summary>
    /// Used when no analyte argument is given; it holds the current compound name, or an empty
    /// string when there is none.
    /// </summary>
    private static ObjectTable CreateDefaultCompoundTable()
    {
        ObjectTable table = new(1, 1);
        table.Objects[0, 0] = SelectionContext.CurrentCompoundName ?? string.Empty;
        return table;
    }
}
