// Stand-in for GrapeCity.Spreadsheet.FilterCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class FilterCommand : global::GrapeCity.Spreadsheet.Commands.Command
    {
        public FilterCommand(global::GrapeCity.Spreadsheet.AutoFilter autoFilter, int arg1, global::GrapeCity.Spreadsheet.Commands.AutoFilterActions reApply, object arg3, global::GrapeCity.Spreadsheet.AutoFilterOperator @and, object arg5, object arg6, global::GrapeCity.Spreadsheet.Reference arg7) { }
        public FilterCommand(global::GrapeCity.Spreadsheet.AutoFilter autoFilter, int sortIndex, global::GrapeCity.Spreadsheet.Commands.AutoFilterActions applyFilter, object valueFilterCreteria, global::GrapeCity.Spreadsheet.AutoFilterOperator autoFilterOperator, object valueFilterCreteria2) { }
        public FilterCommand(global::GrapeCity.Spreadsheet.AutoFilter autoFilter, int sortIndex, global::GrapeCity.Spreadsheet.Commands.AutoFilterActions applyFilter, object fill, global::GrapeCity.Spreadsheet.AutoFilterOperator byColor) { }
    }
}
