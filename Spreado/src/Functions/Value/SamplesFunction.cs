/*
 * Lists the batch's samples as one spilled column of relative file paths. It takes the ordered
 * sample list, sorts it using criteria from argument 0 and filters it using criteria from argument
 * 1, both through FieldResolver.GetSampleValue.
 */
using GrapeCity.CalcEngine;
using Valrebex.Core.Models.Run;
using Spreado.Data;
using Spreado.Functions.Abstractions;
using Spreado.Navigation;

namespace Spreado.Functions.Value;

public sealed class SamplesFunction : ValrebexFunctionBase
{
    public const string FunctionName = "Q.Samples";

    public SamplesFunction()
        : base("_Q.Samples", 0, 13, FunctionAttributes.ReferenceDependent)
    {
    }

    protected override void EvaluateCore(IArguments arguments, IValue result)
    {
        var evaluationContext = arguments.EvaluationContext;

        var ordered = BatchAccess.GetOrderedSamples().ToList();
        CriteriaEngine.SortBy(ordered, arguments, 0, (sample, field) => FieldResolver.GetSampleValue(sample, field));
        CriteriaEngine.FilterBy(ordered, arguments, 1, (sample, field) => FieldResolver.GetSampleValue(sample, field));

        // An empty batch, or a filter that removes every sample, gives the empty spill.
        if (ordered.Count == 0)
        {
            result.SetValue(SpillResults.CreateEmpty(result));
            return;
        }

        var spillArray = result.CreateValuesArray(ordered.Count, 1);
        for (var rowIndex = 0; rowIndex < ordered.Count; rowIndex++)
        {
            var sample = ordered[rowIndex];
            var displayValue = sample.RelativeFilePath ?? string.Empty; // 相対ファイルパス
            spillArray[rowIndex, 0].SetValue(displayValue, true);
            // The same path that is displayed is registered for navigation, so a null path becomes
            // an empty string here too.
            CellNavigation.Register(evaluationContext, rowIndex, 0, displayValue, null);
        }

        result.SetValue(spillArray);
    }
}
