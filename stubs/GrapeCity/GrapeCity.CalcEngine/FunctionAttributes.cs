// Stand-in for GrapeCity.CalcEngine.FunctionAttributes (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in Spreado; not the engine itself.
namespace GrapeCity.CalcEngine
{

    [global::System.Flags]
    public enum FunctionAttributes
    {
        None = 0,
        VolatileFunction = 1,
        ReferenceDependent = 2,
        NoCalculationData = 4,
        DependsOnCellValue = 8,
        ShowFunctionValueAsText = 16,
        GridScenariosSupported = 32,
        HandlesExpandReference = 64,
        MacroScenariosSupported = 128,
    }
}
