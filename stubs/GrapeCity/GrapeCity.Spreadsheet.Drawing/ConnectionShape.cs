// Stand-in for GrapeCity.Spreadsheet.Drawing.ConnectionShape (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{
    public class ConnectionShape : global::GrapeCity.Spreadsheet.Drawing.Shape, global::GrapeCity.Spreadsheet.Drawing.IShape
    {
        public bool IsBeginConnected() => default!;
        public bool IsEndConnected() => default!;
        public void AutoLayout(global::GrapeCity.Drawing.Point point2, global::GrapeCity.Drawing.Point unResizePoint) { }
        public void BeginDisconnect() { }
        public void EndDisconnect() { }
        public void BeginConnect(global::GrapeCity.Spreadsheet.Drawing.Shape gcShape, int index, bool arg2) { }
        public void EndConnect(global::GrapeCity.Spreadsheet.Drawing.Shape gcShape, int index, bool arg2) { }
        public void AutoLayout(bool arg0, bool arg1) { }
    }
}
