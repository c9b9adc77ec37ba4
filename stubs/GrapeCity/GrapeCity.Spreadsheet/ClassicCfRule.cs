// Stand-in for GrapeCity.Spreadsheet.ClassicCfRule (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class ClassicCfRule : global::GrapeCity.Spreadsheet.CfRule
    {
        public global::GrapeCity.Spreadsheet.ClassicCfRuleType RuleType { get; set; }
        public int StdDev { get; set; }
        public global::GrapeCity.Spreadsheet.DifferentialFormat Formatting { get; set; }
        public bool Bottom { get; set; }
        public bool IsPercent { get; set; }
        public int Rank { get; set; }
        public global::GrapeCity.Spreadsheet.FormatConditionOperator Operator { get; set; }
        public global::GrapeCity.Spreadsheet.TimePeriods DateOperator { get; set; }
    }
}
