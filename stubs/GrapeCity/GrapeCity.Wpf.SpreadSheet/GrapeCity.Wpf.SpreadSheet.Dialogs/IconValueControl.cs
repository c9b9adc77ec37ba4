// Stand-in for GrapeCity.Wpf.SpreadSheet.Dialogs.IconValueControl (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    public class IconValueControl : global::System.Windows.Controls.UserControl
    {
        public bool IsGreaterThanOrEqualToMin { get; set; }
        public global::GrapeCity.Spreadsheet.CfValueType IconValueType { get; set; }
        public string MinValue { get; set; }
        public global::GrapeCity.Spreadsheet.CfIcon SelectedIcon { get; set; }
        public IconValueControl(global::System.Windows.Controls.Control spreadSheet, object icon, int subItemCount, global::GrapeCity.Spreadsheet.Reference[] referens, bool arg4) { }
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public global::GrapeCity.Spreadsheet.CfValueType MinValueType { get; set; }
        public bool IsValid(int top, int left, bool showMessageValid) => default!;
        internal global::GrapeCity.Wpf.SpreadSheet.Dialogs.IconItem Item { get; set; }
        public void ChangeComboMinCfIcon(global::GrapeCity.Spreadsheet.CfIcon arg0) { }
        public void SetMaxValue(string minValue, global::GrapeCity.Spreadsheet.CfValueType minValueType, bool arg2) { }
        public bool IsFormulaCondition { get; set; }
        public bool IsPreviousFormulaConditon { get; set; }
    }
}
