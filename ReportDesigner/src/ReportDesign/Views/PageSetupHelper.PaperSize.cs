using System;
using System.Printing;
using GrapeCity.Spreadsheet.Printing;

namespace ReportDesign.Views
{
    internal partial class PageSetupHelper
    {
        /// <summary>
        /// The sheet paper size of a printer's media size, with its name; null when the media has no
        /// sheet paper size of the same name (the region prefixes ISO, JIS and NorthAmerica aside).
        /// </summary>
        public static Tuple<PaperSize, string> GetPaperSize(PageMediaSizeName mediaSizeName)
        {
            var name = mediaSizeName.ToString();
            foreach (var prefix in new[] { "ISO", "JIS", "NorthAmerica" })
            {
                if (name.StartsWith(prefix, StringComparison.Ordinal))
                {
                    name = name.Substring(prefix.Length);
                    break;
                }
            }
            if (!Enum.TryParse(name, out PaperSize paperSize))
                return null;
            return Tuple.Create(paperSize, paperSize.ToString());
        }
    }
}
