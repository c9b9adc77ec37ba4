// Stand-in for GrapeCity.Spreadsheet.Charts.ISeries (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Charts
{
    public interface ISeries
    {
        string NameFormula { get; set; }
        string NameFormulaR1C1 { get; set; }
        string ValuesFormula { get; set; }
        string ValuesFormulaR1C1 { get; set; }
        void Delete();
        string XValuesFormula { get; set; }
        string XValuesFormulaR1C1 { get; set; }
        string BubbleSizesFormula { get; set; }
        string BubbleSizesFormulaR1C1 { get; set; }
        global::GrapeCity.CalcEngine.IValuesArray BubbleSizes { get; }
        string Name { get; }
        int PlotOrder { get; set; }
        global::GrapeCity.Spreadsheet.Charts.ChartType ChartType { get; }
        bool Visible { get; }
        global::GrapeCity.Spreadsheet.Charts.AxisGroup AxisGroup { get; }
        double[] Values { get; }
        global::GrapeCity.Spreadsheet.Charts.ISeries NewSeries();
        int Count { get; }
        global::GrapeCity.Spreadsheet.Charts.ISeries this[int j] { get; set; }
        global::GrapeCity.Spreadsheet.Charts.IPoints Points { get; }
        global::GrapeCity.Spreadsheet.Charts.IDataLabels DataLabels { get; set; }
        bool ShowDataLabels { get; set; }
    }
}
