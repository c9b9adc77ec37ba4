// Stand-in for GrapeCity.Spreadsheet.Drawing.IShape (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{
    public interface IShape
    {
        global::GrapeCity.Spreadsheet.Drawing.IThreeD ThreeD { get; }
        void Select(bool arg0);
        global::GrapeCity.Spreadsheet.Drawing.IConnectorFormat ConnectorFormat { get; }
        global::GrapeCity.Spreadsheet.Drawing.ITextFrame TextFrame { get; }
        global::GrapeCity.Spreadsheet.Drawing.ShapeType Type { get; }
        void SetShapesDefaultProperties();
        global::GrapeCity.Spreadsheet.Drawing.Placement Placement { get; set; }
        void Unselect();
        double Left { get; set; }
        double Height { get; set; }
        double Width { get; set; }
        double Top { get; set; }
    }
}
