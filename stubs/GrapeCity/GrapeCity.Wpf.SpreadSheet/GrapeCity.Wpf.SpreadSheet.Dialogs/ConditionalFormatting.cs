// Stand-in for GrapeCity.Wpf.SpreadSheet.Dialogs.ConditionalFormatting, the conditional-formatting helper of the dialogs:
// its string table (forwarded to UI.ResourceManagers.ConditionalFormatting) and GetCfValue, which reads a rule value typed by the user
// (engine work: the stand-in returns no value).
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal static class ConditionalFormatting
    {
        public static string GetString(string name) => global::GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.ConditionalFormatting.GetString(name);
        public static object GetObject(string name) => global::GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.ConditionalFormatting.GetObject(name);

        public static global::GrapeCity.Spreadsheet.CfValue GetCfValue(global::GrapeCity.Spreadsheet.Worksheet worksheet, int row, int column, string value,
            global::GrapeCity.Spreadsheet.UI.ParseInputMode mode, global::GrapeCity.Spreadsheet.CfValueType valueType) => default;
    }
}
