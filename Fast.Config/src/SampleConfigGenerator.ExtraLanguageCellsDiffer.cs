/*
 * Checks whether a worksheet row's extra-language cells differ from the expected generated text,
 * stopping at the first mismatch.
 */
using ClosedXML.Excel;

namespace Fast.Config;

public static partial class SampleConfigGenerator
{
    private static bool ExtraLanguageCellsDiffer(IXLWorksheet sheet, int row, string key, string enTitle, string enShort, string enTip)
    {
        // Starting at column 8, each entry of ExtraLanguageCodes takes three consecutive columns,
        // and c moves forward by three per language.
        int c = 8;
        foreach (var lang in ExtraLanguageCodes)
        {
            if (sheet.Cell(row, c++).GetString() != ExtraTitle(key, lang, enTitle)) return true;
            if (sheet.Cell(row, c++).GetString() != ExtraShort(key, lang, enShort)) return true;
            if (sheet.Cell(row, c++).GetString() != ExtraTitle(key, lang, enTip)) return true;
        }
        return false;
    }
}
