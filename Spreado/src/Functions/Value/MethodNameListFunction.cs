/*
 * Shared evaluation for name-list functions that take no arguments. It spills the names a subclass
 * enumerates from the batch's current method into one column, or an empty spill when no method is
 * loaded.
 */
using GrapeCity.CalcEngine;
using Valrebex.Core.Models.Method;
using Spreado.Data;
using Spreado.Functions.Abstractions;

namespace Spreado.Functions.Value;

/// <summary>Method名のリスト（サンプル線種・ブロック線種・Quant・合計群）を返す Q.* 関数の共通基底</summary>
public abstract class MethodNameListFunction : ValrebexFunctionBase
{
    protected abstract IEnumerable<string> EnumerateNames(Method method); // Method から名前を列挙する（削除済みなどの除外込み）

    /// <summary>
    /// The registered name is the given name with an underscore prefix, matching the "_Q.*" names
    /// passed by the other functions.
    /// </summary>
    protected MethodNameListFunction(string functionName)
        : base($"_{functionName}", 0, 0, FunctionAttributes.ReferenceDependent)
    {
    }

    protected override void EvaluateCore(IArguments arguments, IValue result)
    {
        var method = BatchAccess.CurrentMethod;
        if (method is null)
        {
            result.SetValue(SpillResults.CreateEmpty(result));
            return;
        }

        SpillResults.SetNameColumn(result, EnumerateNames(method));
    }
}
