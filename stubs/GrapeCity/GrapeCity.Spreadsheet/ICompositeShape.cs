// Stand-in for GrapeCity.Spreadsheet.ICompositeShape (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface ICompositeShape
    {
        void Select(global::GrapeCity.Spreadsheet.Drawing.Shape adornerShape);
        bool ContainsSelectedChild();
    }
}
