using GrapeCity.Spreadsheet;


namespace GrapeCity.Wpf.SpreadSheet.Printing
{
    /// <summary>
    /// Represents the specified print settings.
    /// </summary>
    public sealed class PrintSettings
    {
        /// <summary>
        /// Initializes a new instance of <see cref="PrintSettings"/> class.
        /// </summary>
        public PrintSettings()
        {
            // Defaults: collated output and an empty print area. FromPage and ToPage stay 0 until
            // set, and hidden sheets are left out.
            Collated = true;
            PrintArea = Reference.Empty;
        }
        /// <summary>
        /// Gets or sets the first page to print.
        /// </summary>
        public int FromPage { get; set; }
        /// <summary>
        /// Gets or sets the last page to print.
        /// </summary>
        public int ToPage { get; set; }
        /// <summary>
        /// Gets or sets a value that indicates whether to collate pages when printing multiple copies.
        /// </summary>
        public bool Collated { get; set; }
        /// <summary>
        /// Gets or sets a area to be printed.
        /// </summary>
        public Reference PrintArea { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether to include Hidden/VeryHidden sheets in the print output.
        /// </summary>
        public bool IncludeHiddenSheets { get; set; }
    }
}
