/*
 * Spills the batch's sample keys from BatchAccess.GetSmpKeys into one column, keeping their order.
 * An empty list gives the empty spill, and unlike the sample lists, no cells are registered for
 * navigation.
 */
using GrapeCity.CalcEngine;
using Spreado.Data;
using Spreado.Functions.Abstractions;

namespace Spreado.Functions.Value;

public sealed class SmpKeysFunction : ValrebexFunctionBase
{
    public const string FunctionName = "Q.SmpKeys";

    public SmpKeysFunction()
        : base("_Q.SmpKeys", 0, 0, FunctionAttributes.ReferenceDependent)
    {
    }

    protected override void EvaluateCore(IArguments arguments, IValue result)
    {
        var shiftSmpKeys = BatchAccess.GetSmpKeys();
        if (shiftSmpKeys.Count == 0)
        {
            result.SetValue(SpillResults.CreateEmpty(result));
            return;
        }

        var spillArray = result.CreateValuesArray(shiftSmpKeys.Count, 1);
        for (var i = 0; i < shiftSmpKeys.Count; i++)
        {
            spillArray[i, 0].SetValue(shiftSmpKeys[i], true);
        }

        result.SetValue(spillArray);
    }
}
