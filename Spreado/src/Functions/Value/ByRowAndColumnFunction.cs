/*
 * Applies a two-parameter LAMBDA to every pairing of a row of the first range with a column of the
 * second range, producing a grid. Both ranges must be array constants or references and the third
 * argument must be a function; otherwise an error value is returned. For each row, the value in
 * the first range's first column is loaded into the lambda's first parameter. For each column, the
 * value in the second range's first row goes into its second parameter. The lambda is then
 * evaluated and its result copied into the grid.
 */
using GrapeCity.CalcEngine;
using Spreado.Functions.Abstractions;
using ValueType = GrapeCity.CalcEngine.ValueType;

namespace Spreado.Functions.Value;

/// <summary>
/// Match an array row and column against the LAMBDA, and calculate a value by applying these.
/// </summary>
public sealed class ByRowAndColumnFunction : ValrebexFunctionBase
{
    public const string FunctionName = "Q.ByRowAndColumn";
        
    public ByRowAndColumnFunction()
        : base(
            name: "_Q.ByRowAndColumn",
            minArgs: 3,
            maxArgs: 3,
            attributes: FunctionAttributes.DependsOnCellValue)
    {
    }

    protected override void EvaluateCore(IArguments arguments, IValue result)
    {
        var arrayVals = arguments[0];
        if (arrayVals.ValueType != ValueType.ArrayConstant && arrayVals.ValueType != ValueType.ReferenceArea)
        {
            result.SetValue(CalcError.InvalidValue);
            return;
        }

        var arrayColumns = arguments[1];
        if (arrayColumns.ValueType != ValueType.ArrayConstant && arrayColumns.ValueType != ValueType.ReferenceArea)
        {
            result.SetValue(CalcError.InvalidValue);
            return;
        }

        var calculationFunction = arguments[2];
        if (calculationFunction.ValueType != ValueType.Function)
        {
            result.SetValue(CalcError.NotAvailable);
            return;
        }

        var context = arguments.EvaluationContext;
        var calculationFunctionDelegate = calculationFunction.GetDelegate();

        var arrayValsRS = arrayVals.GetReferenceSource(context);
        var arrayValsRange = arrayVals.GetReference(context, 0);

        var arrayColumnsRS = arrayColumns.GetReferenceSource(context);
        var arrayColumnsRange = arrayColumns.GetReference(context, 0);

        // Size is the row count of the first range by the column count of the second; for example,
        // A1:A3 with B1:D1 gives a 3×3 result.
        var resultArray = result.CreateValuesArray(arrayValsRange.Row2 - arrayValsRange.Row + 1, arrayColumnsRange.Column2 - arrayColumnsRange.Column + 1);

        for (int row = arrayValsRange.Row; row <= arrayValsRange.Row2; row++)
        {
            // Parameter 0 is set once per outer row and keeps that value for the whole inner loop.
            arrayValsRS.GetValue(context, row, arrayValsRange.Column, (IPrimitiveValue)calculationFunctionDelegate[0].Value);
            for (int column = arrayColumnsRange.Column; column <= arrayColumnsRange.Column2; column++)
            {
                arrayColumnsRS.GetValue(context, arrayColumnsRange.Row, column, (IPrimitiveValue)calculationFunctionDelegate[1].Value);
                // result serves as scratch space for each evaluation, so the array must be written
                // to it only after the loops finish.
                context.Evaluate(calculationFunctionDelegate, result);

                // Subtracting the range start turns sheet coordinates into zero-based grid
                // indices.
                resultArray[row - arrayValsRange.Row, column - arrayColumnsRange.Column].SetValue(result.GetValue(context, false), false);
            }
        }

        result.SetValue(resultArray);
    }
}
