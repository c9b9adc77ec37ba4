// Stand-in for GrapeCity.Spreadsheet.Commands.RowColumnActionsCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Commands
{
    public class RowColumnActionsCommand : global::GrapeCity.Spreadsheet.Commands.Command
    {
        public RowColumnActionsCommand(object isColumn, object worksheet, object paneIndex, object data = default) { }
        public RowColumnActionsCommand(global::GrapeCity.Spreadsheet.Worksheet worksheet, int arg1, int newModelIndex, int arg3, int newModelIndex2, bool arg5 = default) { }
        public class Actions
        {
            public static bool Hide { get; set; }
            public static bool Unhide { get; set; }
        }
        public RowColumnActionsCommand(bool isColumn, global::GrapeCity.Spreadsheet.Worksheet worksheet, int index, int index2, bool group = true) { }
    }
}
