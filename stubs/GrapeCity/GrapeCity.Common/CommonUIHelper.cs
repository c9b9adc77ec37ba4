// Stand-in for GrapeCity.Common.UIHelper, the pivot-field helper that the pivot field list reaches as Common.UIHelper
// (the name GrapeCity.Common wins over the file's alias Common = GrapeCity.Spreadsheet.UI). It forwards to the engine's UIHelper stand-in.
namespace GrapeCity.Common
{
    public static class UIHelper
    {
        public static bool IsGroupField(global::GrapeCity.Spreadsheet.PivotTables.IPivotField field, out int childFieldIndex, out bool containsDateGroup)
            => global::GrapeCity.Spreadsheet.UI.UIHelper.IsGroupField(field, out childFieldIndex, out containsDateGroup);
    }
}
