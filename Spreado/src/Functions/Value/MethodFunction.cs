/*
 * Reads one field, named by the trimmed text of argument 0, from the batch's current method
 * through FieldResolver. It returns the value as a 1×1 spilled array, and it has no sample or
 * compound context and registers no navigation.
 */
using GrapeCity.CalcEngine;
using Spreado.Data;
using Spreado.Functions.Abstractions;

namespace Spreado.Functions.Value;

public sealed class MethodFunction : ValrebexFunctionBase
{
    public const string FunctionName = "Q.Method";

    public MethodFunction()
        : base("_Q.Method", 1, 1, FunctionAttributes.VolatileFunction)
    {
    }

    protected override void EvaluateCore(IArguments arguments, IValue result)
    {
        var evaluationContext = arguments.EvaluationContext;
        var fieldName = ((IReadonlyPrimitiveValue)arguments[0]).GetText(evaluationContext, true).Trim();
        var value = FieldResolver.GetMethodValue(BatchAccess.CurrentMethod, fieldName);
        var spillArray = result.CreateValuesArray(1, 1);
        ValueWriter.SetCellValue(spillArray[0, 0], value);
        result.SetValue(spillArray);
    }
}
