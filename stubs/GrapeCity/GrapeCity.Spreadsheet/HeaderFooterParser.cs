// Stand-in for GrapeCity.Spreadsheet.HeaderFooterParser (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    /// <summary>
    /// Stub parser whose constructor ignores the workbook and code and whose ParseSection has an
    /// empty body, so OnStartSection and the protected Append hooks are never called here, while
    /// the engine's parser reads the header or footer code and reports each part through them.
    /// </summary>
    public class HeaderFooterParser
    {
        public HeaderFooterParser(global::GrapeCity.Spreadsheet.Workbook workbook, string code) { }
        public global::GrapeCity.Spreadsheet.Workbook Workbook { get; set; }
        protected virtual void OnStartSection(global::GrapeCity.Spreadsheet.HeaderFooterParser.Section section) { }
        protected virtual void Append(global::GrapeCity.Spreadsheet.HeaderFooterParser.Codes code) { }
        protected virtual void AppendColor(ref global::GrapeCity.Spreadsheet.Color color) { }
        protected virtual void AppendFont(ref global::GrapeCity.Spreadsheet.Font font) { }
        protected virtual void AppendFontSize(int fontSize) { }
        protected virtual void AppendPageNumber(int adjustment, bool isPageNumber) { }
        protected virtual void AppendText(string text) { }
        public void ParseSection(global::GrapeCity.Spreadsheet.HeaderFooterParser.Section arg0) { }
        protected virtual unsafe void AppendText(char* codePtr, int index, int length) { }
        protected virtual unsafe void AppendInvalidCode(global::GrapeCity.Spreadsheet.HeaderFooterParser.Codes code, char* codePtr, int index, int length) { }
        protected virtual void AppendText(char value) { }
        public HeaderFooterParser() { }
        public enum Section
        {
            Left,
            Center,
            Right,
            All,
        }
        public enum Codes
        {
            Underline,
            MergeSuperscript,
            MergeSubscript,
            Bold,
            Italic,
            DoubleUnderline,
            Strikethrough,
            Date,
            Time,
            FileName,
            SheetName,
            PageNumber,
            AmpersandCode,
            TotalsPage,
            FilePath,
            Picture,
            Color,
            FontSize,
            FontName,
            ModePosition,
            StartJustifyMode,
            Characters,
            ModeKanji,
            CloseLinkBrief,
            CloseLinkDetails,
            LeftMargin,
            RightMargin,
            TopMargin,
            BottomMargin,
            StartRightJustifyMode,
            StartCenterJustifyMode,
            StartLeftJustifyMode,
            PageDataByPhysicalPage,
            ModeNormal,
            PageDataByPhysicalSheet,
            Page,
            Pages,
            Graphic,
            Superscript,
            Subscript,
            Boldface,
            SingleUnderline,
            Ampersand,
            FullFileName,
        }
    }
}
