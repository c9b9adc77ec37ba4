// Stand-in for GrapeCity.Spreadsheet.IFormatConditions (interface) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IFormatConditions
    {
        void Delete();
    }
}
