using GrapeCity.CalcEngine;
using Spreado.Functions.Value;
using Spreado.Functions.Visibility;
using Spreado.Functions.Visual;

namespace Spreado.Functions.Registration;

/// <summary>
/// The Q.* worksheet functions: the instances a spreadsheet registers, and the designer's list of
/// them with their usage.
/// </summary>
public static class FunctionRegistry
{
    /// <summary>
    /// A function as the designer lists it: its name as typed in a formula and its syntax.
    /// </summary>
    public readonly record struct DesignerEntry(string Name, string Usage);

    /// <summary>
    /// Fresh instances on every call, so each spreadsheet owns its own functions.
    /// </summary>
    public static IReadOnlyList<Function> CreateFunctions() =>
    [
        new BatchFunction(),
        new MethodFunction(),
        new SampleFunction(),
        new SamplesFunction(),
        new SmpKeysFunction(),
        new AnalytesFunction(),
        new DosesFunction(),
        new AcqKeysFunction(),
        new QuantsFunction(),
        new SampleTypesFunction(),
        new AnalyteGroupsFunction(),
        new SumGroupsFunction(),
        new AnalyteTypesFunction(),
        new SampleGroupsFunction(),
        new CompoundFunction(),
        new KeyCompoundFunction(),
        new CompoundsFunction(),
        new AllCompoundsFunction(),
        new LevelFunction(),
        new LevelsFunction(),
        new AllLevelsFunction(),
        new SheetNameFunction(),
        new TemplateNameFunction(),
        new RepeatCellsFunction(),
        new ByRowAndColumnFunction(),
        new HideIfErrorFunction(),
        new HideIfBlankFunction(),
        new HideIfFalseFunction(),
        new ShowIfTrueFunction(),
        new VSampleFunction(),
        new VCompoundFunction(),
        new VCalibrationFunction(),
        new VQualifierFunction(),
    ];

    /// <summary>
    /// One entry per function of <see cref="CreateFunctions"/>, under the name a formula uses; the
    /// usage is the syntax line of the function's help page.
    /// </summary>
    public static DesignerEntry[] DesignerEntries { get; } =
    [
        new(BatchFunction.FunctionName, "=Q.Batch(field)"),
        new(MethodFunction.FunctionName, "=Q.Method(field)"),
        new(SampleFunction.FunctionName, "=Q.Sample(field, [sample])"),
        new(SamplesFunction.FunctionName, "=Q.Samples([sort], [field, operator, value, ...])"),
        new(SmpKeysFunction.FunctionName, "=Q.SmpKeys()"),
        new(AnalytesFunction.FunctionName, "=Q.Analytes()"),
        new(DosesFunction.FunctionName, "=Q.Doses()"),
        new(AcqKeysFunction.FunctionName, "=Q.AcqKeys()"),
        new(QuantsFunction.FunctionName, "=Q.Quants()"),
        new(SampleTypesFunction.FunctionName, "=Q.SampleTypes()"),
        new(AnalyteGroupsFunction.FunctionName, "=Q.AnalyteGroups()"),
        new(SumGroupsFunction.FunctionName, "=Q.SumGroups()"),
        new(AnalyteTypesFunction.FunctionName, "=Q.AnalyteTypes()"),
        new(SampleGroupsFunction.FunctionName, "=Q.SampleGroups()"),
        new(CompoundFunction.FunctionName, "=Q.Compound(propertyPath, [sample], [compound])"),
        new(KeyCompoundFunction.FunctionName, "=Q.KeyCompound(propertyPath, sampleKey, [compound])"),
        new(CompoundsFunction.FunctionName, "=Q.Compounds([sort], [sample], [field, operator, value, ...])"),
        new(AllCompoundsFunction.FunctionName, "=Q.AllCompounds([columns], [sort], [field, operator, value, ...])"),
        new(LevelFunction.FunctionName, "=Q.Level(field, [sample], [compound], [levelKey])"),
        new(LevelsFunction.FunctionName, "=Q.Levels([sort], [sample], [compound], [field, operator, value, ...])"),
        new(AllLevelsFunction.FunctionName, "=Q.AllLevels(field, [sort], [field, operator, value, ...])"),
        new(SheetNameFunction.FunctionName, "=Q.SheetName()"),
        new(TemplateNameFunction.FunctionName, "=Q.TemplateName()"),
        new(RepeatCellsFunction.FunctionName, "=Q.RepeatCells(source, rowRepeat, columnRepeat)"),
        new(ByRowAndColumnFunction.FunctionName, "=Q.ByRowAndColumn(rows, columns, lambda)"),
        new(HideIfErrorFunction.FunctionName, "=Q.HideIfError(condition)"),
        new(HideIfBlankFunction.FunctionName, "=Q.HideIfBlank(condition)"),
        new(HideIfFalseFunction.FunctionName, "=Q.HideIfFalse(condition)"),
        new(ShowIfTrueFunction.FunctionName, "=Q.ShowIfTrue(condition)"),
        new(VSampleFunction.FunctionName, "=Q.VSample(sample)"),
        new(VCompoundFunction.FunctionName, "=Q.VCompound(sample, compound, [useOriginalIntegration])"),
        new(VCalibrationFunction.FunctionName, "=Q.VCalibration(sample, compound)"),
        new(VQualifierFunction.FunctionName, "=Q.VQualifier(sample, compound, overlay)"),
    ];
}
