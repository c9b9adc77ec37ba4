// Stand-in for GrapeCity.Spreadsheet.PlainTextSource (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class PlainTextSource : global::System.Windows.Media.TextFormatting.TextSource
    {
        public PlainTextSource(string line, object textRunProperties, object arg2, int arg3, int arg4) { }
        public override global::System.Windows.Media.TextFormatting.TextSpan<global::System.Windows.Media.TextFormatting.CultureSpecificCharacterBufferRange> GetPrecedingText(int textSourceCharacterIndexLimit) => default!;
        public override int GetTextEffectCharacterIndexFromTextSourceCharacterIndex(int textSourceCharacterIndex) => default!;
        public override global::System.Windows.Media.TextFormatting.TextRun GetTextRun(int textSourceCharacterIndex) => default!;
    }
}
