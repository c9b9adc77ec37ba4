/*
 * Returns the name of the sheet that holds the formula, taken from the evaluation context's
 * reference source, as a 1×1 spilled array. No arguments are read.
 */
using GrapeCity.CalcEngine;
using Spreado.Functions.Abstractions;

namespace Spreado.Functions.Value;

public sealed class SheetNameFunction : ValrebexFunctionBase
{
    public const string FunctionName = "Q.SheetName";

    public SheetNameFunction()
        : base("_Q.SheetName", 0, 0, FunctionAttributes.VolatileFunction | FunctionAttributes.ReferenceDependent)
    {
    }

    protected override void EvaluateCore(IArguments arguments, IValue result)
    {
        var evaluationContext = arguments.EvaluationContext;
        var sheetName = evaluationContext.ReferenceSource.Name;

        var resultArray = result.CreateValuesArray(1, 1);
        resultArray[0, 0].SetValue(sheetName, false);
        result.SetValue(resultArray);
    }
}
