// Stand-in for GrapeCity.Spreadsheet.IName (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IName
    {
        string Name { get; set; }
        bool Visible { get; set; }
        string GetRefersTo(int arg0, int arg1);
        bool SetRefersTo(int arg0, int arg1, string value);
        string Comment { get; set; }
        global::GrapeCity.Spreadsheet.Worksheet Worksheet { get; }
        string RefersToR1C1 { get; set; }
        void Delete();
    }
}
