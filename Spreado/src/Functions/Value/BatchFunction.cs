/*
 * Returns one property of the current batch as a 1×1 array. The single argument names the
 * property, FieldResolver.GetBatchValue reads it from BatchAccess.CurrentBatch, and ValueWriter
 * writes it into the only cell.
 */
using GrapeCity.CalcEngine;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Run;
using Spreado.Data;
using Spreado.Functions.Abstractions;

namespace Spreado.Functions.Value;

public sealed class BatchFunction : ValrebexFunctionBase
{
    public const string FunctionName = "Q.Batch";

    public BatchFunction()
        : base("_Q.Batch", minArgs: 1, maxArgs: 1,
               attributes: FunctionAttributes.NoCalculationData
                         | FunctionAttributes.DependsOnCellValue)
    {
    }

    protected override void EvaluateCore(IArguments arguments, IValue result)
    {
        IEvaluationContext context = arguments.EvaluationContext;
        string propertyName = arguments[0].GetText(context, semanticEquals: true).Trim();

        // CurrentBatch is nullable; a null batch is passed on to GetBatchValue rather than checked
        // here.
        Batch? batch = BatchAccess.CurrentBatch;
        object? value = FieldResolver.GetBatchValue(batch, propertyName);

        IValuesArray array = result.CreateValuesArray(1, 1);
        ValueWriter.SetCellValue(array[0, 0], value);
        result.SetValue(array);
    }
}
