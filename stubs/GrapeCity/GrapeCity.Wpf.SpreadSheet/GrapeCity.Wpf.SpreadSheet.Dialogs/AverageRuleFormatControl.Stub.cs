// Stand-in for the missing members of GrapeCity.Wpf.SpreadSheet.Dialogs.AverageRuleFormatControl, a partial class of GrapeCity.Wpf.SpreadSheet: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    partial class AverageRuleFormatControl
    {
        public global::GrapeCity.Wpf.SpreadSheet.Dialogs.ITextBlockRanges textBlockRanges { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.Dialogs.ITextBlockDescription textBlockDescription { get; set; }
        public global::System.Windows.Controls.ComboBox comboBoxStyleInfos { get; set; }
        internal void InitializeComponent() { }
    }
}
