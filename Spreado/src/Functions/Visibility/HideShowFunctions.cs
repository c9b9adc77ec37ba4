/*
 * Declares the hide/show worksheet functions. Each subclass only picks a rule from
 * HideShowCellRules and passes it to the shared base, which hands each evaluation to
 * HideShowEvaluator with that rule.
 */
using Spreado.Functions.Abstractions;
using GrapeCity.CalcEngine;

namespace Spreado.Functions.Visibility;

public abstract class HideShowFunctionBase : ValrebexFunctionBase
{
    /// <summary>
    /// The rule is fixed at construction and is applied to every cell the evaluator visits.
    /// </summary>
    private readonly Func<IReadonlyPrimitiveValue, IEvaluationContext, bool> _shouldHideCell;

    /// <summary>
    /// The name is registered with a leading underscore, so "Q.HideIfError" becomes
    /// "_Q.HideIfError". ShowFunctionValueAsText marks the results for display as text.
    /// </summary>
    protected HideShowFunctionBase(string name, Func<IReadonlyPrimitiveValue, IEvaluationContext, bool> shouldHideCell)
        : base("_" + name, 1, 1, FunctionAttributes.ShowFunctionValueAsText)
    {
        _shouldHideCell = shouldHideCell;
    }

    protected override void EvaluateCore(IArguments arguments, IValue result)
        => HideShowEvaluator.Evaluate(arguments, result, _shouldHideCell);
}

/// <summary>Hide rows/columns when values are errors.</summary>
public sealed class HideIfErrorFunction : HideShowFunctionBase
{
    public const string FunctionName = "Q.HideIfError";

    public HideIfErrorFunction()
        : base(FunctionName, HideShowCellRules.ShouldHideForError)
    {
    }
}

/// <summary>Hide rows/columns when values are blank.</summary>
public sealed class HideIfBlankFunction : HideShowFunctionBase
{
    public const string FunctionName = "Q.HideIfBlank";

    public HideIfBlankFunction()
        : base(FunctionName, HideShowCellRules.ShouldHideForBlank)
    {
    }
}

/// <summary>Hide rows/columns when values are FALSE (blanks are not FALSE).</summary>
public sealed class HideIfFalseFunction : HideShowFunctionBase
{
    public const string FunctionName = "Q.HideIfFalse";

    public HideIfFalseFunction()
        : base(FunctionName, HideShowCellRules.ShouldHideForFalse)
    {
    }
}

/// <summary>Show rows/columns only when values are TRUE (blanks stay hidden).</summary>
public sealed class ShowIfTrueFunction : HideShowFunctionBase
{
    /// <summary>
    /// This differs from HideIfFalse: here blanks, whitespace-only text and errors also hide, and
    /// only values read as TRUE show.
    /// </summary>
    public const string FunctionName = "Q.ShowIfTrue";

    public ShowIfTrueFunction()
        : base(FunctionName, HideShowCellRules.ShouldHideForShowIfTrue)
    {
    }
}
