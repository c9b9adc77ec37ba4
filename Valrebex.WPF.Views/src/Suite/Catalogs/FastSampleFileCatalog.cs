/*
 * Builds the 19 columns of the sample-file import candidate grid. Read-only columns and all colour
 * getters wrap the row in a new SampleFileView and read from it, so a row that is not a SampleFile
 * throws when cast. The editable columns (SampleName, SmpKey, AcqKey, SampleType, DoseName,
 * Dilution and Comment) are string columns, except Dilution, which is typed as a double. AcqKey,
 * SampleType and DoseName offer dropdowns built from the method names current when Create runs.
 * RefreshMethodSourceLists re-applies those lists through MethodDropdownSourceLists after the
 * method changes.
 */
using Valrebex.GridViewModels.Views;
using Valrebex.Shared.Core.Types;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>Catalog for the sample-file import candidate grid.</summary>
internal static class FastSampleFileCatalog
{
    public static List<FastColumnDefinition> Create()
    {
        // The three name lists are snapshots taken once per Create. EditableCol turns an empty
        // list into null, so a method with no names produces a column with no dropdown.
        IReadOnlyList<object> sampleTypeNames = MethodDropdownSourceLists.SampleTypeNames();
        IReadOnlyList<object> doseNames       = MethodDropdownSourceLists.DoseNames();
        IReadOnlyList<object> acqKeyNames     = MethodDropdownSourceLists.AcqKeyNames();

        // The capacity matches the 19 entries. Serial, Type, Dose, Dil and Dil exp also carry
        // colour getters that ask the view for a colour by field name.
        List<FastColumnDefinition> cols = new(19)
        {
            Col("RelativePath",                "Path",     180, r => View(r).RelativePath),
            EditableCol("SampleName",     "Sample",   120, tooltip: "Editable sample name for batch add"),
            Col("FileNameWithoutExtension",    "File",     160, r => View(r).FileNameWithoutExtension),
            Col("InstrumentName",              "Instr",    110, r => View(r).InstrumentName),
            Col(
                "InstrumentSerialNumber",
                "Serial",
                110,
                r => View(r).InstrumentSerialNumber,
                colorGetter: r => View(r).GetColor("InstrumentSerialNumber")),
            Col("AcqMethod",                   "Acq mth",  140, r => View(r).AcqMethod),
            EditableCol("SmpKey",         "SmpKey",   100, tooltip: "Filled by the extraction table (default: RelativePath)"),
            EditableCol(
                "AcqKey",
                "AcqKey",
                100,
                tooltip: "Filled by the extraction table (default: method AcqKey); edit to override",
                sourceList: acqKeyNames),
            EditableCol(
                "SampleType",
                "Type",
                100,
                tooltip:    "Free text or choose a method sample type",
                sourceList: sampleTypeNames,
                colorGetter: r => View(r).GetColor("SampleType")),
            EditableCol(
                "DoseName",
                "Dose",
                90,
                tooltip:    "Free text or choose a method dose name; becomes ManualDose after add",
                sourceList: doseNames,
                colorGetter: r => View(r).GetColor("DoseName")),
            new FastColumnDefinition
            {
                Key         = new FastFieldKey("SampleFile", "Dilution"),
                Header      = "Dil",
                Title       = Valrebex.GridViewModels.Metadata.GridMetadata.TitleFor("Dil"),
                Width       = 70,
                Tooltip     = "Dilution imported from the data file; extraction can override",
                FormatString = "Dilution",
                IsEssential = true,
                IsReadOnly  = false,
                EditableIndicator = true,
                ValueType   = typeof(double),
                ColorGetter = r => View(r).GetColor("Dilution")
            },
            new FastColumnDefinition
            {
                Key        = new FastFieldKey("SampleFile", "DilutionExponent"),
                Header     = "Dil exp",
                Width      = 56,
                Tooltip    = "log10 banding of Dilution (1→0, 10→1, 100→2)",
                IsEssential = true,
                IsReadOnly = true,
                ValueType  = typeof(int),
                Getter     = r => View(r).DilutionExponent,
                ColorGetter = r => View(r).GetColor("DilutionExponent")
            },
            EditableCol("Comment",   "Comment",   140, tooltip: "Editable comment for batch add"),
            Col("AcqDateTime",       "Acquired",  132, r => View(r).AcqDateTime, format: "DateTime"),
            Col("InBatch",           "In batch",   64, r => View(r).InBatch),
            Col("Status",            "Status",    100, r => View(r).Status),
            Col("ConvertResult",     "Convert",   120, r => View(r).ConvertResult),
            Col("CopyResult",        "Copy",      100, r => View(r).CopyResult),
            Col("DataProvider",      "Provider",  100, r => View(r).DataProvider)
        };
        return cols;
    }

    /// <summary>
    /// Each getter and colour getter builds its own view, so one cell can create more than one view
    /// for the same row. For example, the Serial cell builds one for its value and another for its
    /// colour.
    /// </summary>
    private static SampleFileView View(object row)
    {
        SampleFileView view = new();
        // The cast throws for a row that is not a SampleFile.
        view.SetItem((Valrebex.Shared.Core.Types.SampleFile)row);
        return view;
    }

    /// <summary>
    /// This re-applies the method dropdown lists to an existing catalog, so it can stand in for the
    /// snapshot taken in Create.
    /// </summary>
    public static void RefreshMethodSourceLists(IEnumerable<FastColumnDefinition> catalog) =>
        MethodDropdownSourceLists.ApplyToCatalog(catalog);

    /// <summary>Read-only grid column.</summary>
    private static FastColumnDefinition Col(
        string property,
        string header,
        double width,
        Func<object, object?> getter,
        string? format = null,
        Func<object, System.Drawing.Color?>? colorGetter = null) => new()
        {
            Key          = new FastFieldKey("SampleFile", property),
            Title        = Valrebex.GridViewModels.Metadata.GridMetadata.TitleFor(header),
            Header       = header,
            Width        = width,
            FormatString = format,
            Getter       = getter,
            Tooltip      = header,
            IsEssential  = true,
            IsReadOnly   = true,
            ColorGetter  = colorGetter
        };

    /// <summary>Text column that accepts an editable wizard override.</summary>
    private static FastColumnDefinition EditableCol(
        string property,
        string header,
        double width,
        string? tooltip = null,
        IReadOnlyList<object>? sourceList = null,
        Func<object, System.Drawing.Color?>? colorGetter = null) => new()
        {
            Key         = new FastFieldKey("SampleFile", property),
            Title       = Valrebex.GridViewModels.Metadata.GridMetadata.TitleFor(header),
            Header      = header,
            Width       = width,
            Tooltip     = tooltip,
            IsEssential = true,
            IsReadOnly  = false,
            EditableIndicator = true,
            ValueType   = typeof(string),
            SourceList  = sourceList is { Count: > 0 } ? sourceList : null,
            ColorGetter = colorGetter
        };
}
