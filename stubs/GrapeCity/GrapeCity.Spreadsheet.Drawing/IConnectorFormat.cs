// Stand-in for GrapeCity.Spreadsheet.Drawing.IConnectorFormat (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{
    public interface IConnectorFormat
    {
        bool BeginConnected { get; }
        bool EndConnected { get; }
        global::GrapeCity.Spreadsheet.Drawing.IBeginConnectedShape BeginConnectedShape { get; }
        global::GrapeCity.Spreadsheet.Drawing.IEndConnectedShape EndConnectedShape { get; }
    }
}
