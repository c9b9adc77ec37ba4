// Stand-in for GrapeCity.Spreadsheet.Commands.PrintAreaCommand (class) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet.Commands
{
    public class PrintAreaCommand : global::GrapeCity.Spreadsheet.Commands.Command
    {
        public PrintAreaCommand(global::GrapeCity.Spreadsheet.Worksheet worksheet, global::GrapeCity.Spreadsheet.Reference printArea) { }
    }
}
