// Stand-in for the missing members of GrapeCity.Wpf.SpreadSheet.Dialogs.CellsRulePreviewControl, a partial class of GrapeCity.Wpf.SpreadSheet: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    partial class CellsRulePreviewControl
    {
        public global::GrapeCity.Wpf.SpreadSheet.Dialogs.ISpread spread { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.Dialogs.ILabelPreview labelPreview { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.Dialogs.IButtonFormat buttonFormat { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.Dialogs.ICanvas canvas1 { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.Dialogs.IBorder border1 { get; set; }
        internal void InitializeComponent() { }
    }
}
