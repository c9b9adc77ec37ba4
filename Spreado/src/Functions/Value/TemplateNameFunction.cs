/*
 * Returns SelectionContext's template file name as a 1×1 spilled array, with a null name written
 * as an empty string. No arguments are read.
 */
using GrapeCity.CalcEngine;
using Spreado.Data;
using Spreado.Functions.Abstractions;

namespace Spreado.Functions.Value;

public sealed class TemplateNameFunction : ValrebexFunctionBase
{
    public const string FunctionName = "Q.TemplateName";

    public TemplateNameFunction()
        : base("_Q.TemplateName", 0, 0, FunctionAttributes.VolatileFunction | FunctionAttributes.ReferenceDependent)
    {
    }

    protected override void EvaluateCore(IArguments arguments, IValue result)
    {
        var templateFileName = SelectionContext.TemplateFileName ?? string.Empty;

        var resultArray = result.CreateValuesArray(1, 1);
        resultArray[0, 0].SetValue(templateFileName, false);
        result.SetValue(resultArray);
    }
}
