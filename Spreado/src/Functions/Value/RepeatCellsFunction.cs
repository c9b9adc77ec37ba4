/*
 * Enlarges a source range by repeating each source cell as a rowRepeat × colRepeat block, rather
 * than tiling the whole range. Raw cell objects are copied through ValueWriter.
 */
using GrapeCity.CalcEngine;
using Spreado.Data;
using Spreado.Functions.Abstractions;

namespace Spreado.Functions.Value;

public sealed class RepeatCellsFunction : ValrebexFunctionBase
{
    public const string FunctionName = "Q.RepeatCells";

    public RepeatCellsFunction()
        : base("_Q.RepeatCells", 3, 3, FunctionAttributes.VolatileFunction)
    {
    }

    protected override void EvaluateCore(IArguments arguments, IValue result)
    {
        var evaluationContext = arguments.EvaluationContext;
        var sourceTable = arguments[0].ToObjectTable(evaluationContext);
        // The cast truncates, so 2.7 becomes 2, while 0.5 becomes 0 and then 1.
        var rowRepeat = Math.Max(1, (int)((IReadonlyPrimitiveValue)arguments[1]).GetNumber(evaluationContext, true)); // 縦方向の繰り返し回数（1未満なら1に丸める）
        var colRepeat = Math.Max(1, (int)((IReadonlyPrimitiveValue)arguments[2]).GetNumber(evaluationContext, true)); // 横方向の繰り返し回数（1未満なら1に丸める）

        var outputRowCount = sourceTable.RowCount * rowRepeat;
        var outputColCount = sourceTable.ColCount * colRepeat;
        var outputArray = result.CreateValuesArray(outputRowCount, outputColCount);

        // 各セルから生のオブジェクト値を取得する
        for (var outputRow = 0; outputRow < outputRowCount; outputRow++)
        {
            for (var outputCol = 0; outputCol < outputColCount; outputCol++)
            {
                // Integer division maps consecutive output rows onto one source row. With
                // rowRepeat 3, output rows 0–2 read source row 0 and rows 3–5 read source row 1.
                // Columns work the same way.
                var sourceRow = outputRow / rowRepeat;
                var sourceCol = outputCol / colRepeat;
                var sourceValue = sourceTable.GetObject(sourceRow, sourceCol);
                ValueWriter.SetCellValue(outputArray[outputRow, outputCol], sourceValue);
            }
        }

        result.SetValue(outputArray);
    }
}
