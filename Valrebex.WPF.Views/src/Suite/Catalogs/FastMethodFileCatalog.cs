/*
 * Builds the columns of the method file grid, where each row is a MethodFile. Every read-only
 * getter goes through View, which wraps the row in a fresh MethodFileView and reads one property
 * from it, so reading every read-only cell of one row builds eighteen separate views. AcqKey is
 * the only editable column and is built without a getter. All columns share the MethodFile source
 * name in their keys and are marked essential.
 */
using System.Collections.Generic;
using Valrebex.GridViewModels.Metadata;
using Valrebex.GridViewModels.Views.Method;
using Valrebex.Shared.Core.Types;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>
/// Field catalog for Fast-backed <see cref="MethodFileView"/> grids — one row per
/// <c>MethodInfo.json</c> package on disk, plus the editable <c>AcqKey</c>.
/// </summary>
internal static class FastMethodFileCatalog
{
    /// <summary>
    /// Three columns, Saved, Calibrated and File time, receive nameof(FastDateFormat.DateTime),
    /// which is the string "DateTime", as their format. Every other read-only column passes null
    /// for the format, and each one here supplies an explicit tooltip.
    /// </summary>
    public static List<FastColumnDefinition> Create() =>
    [
        Col(nameof(MethodFileView.MethodName), "Method", 140,
            r => View(r).MethodName, null, "Method file name"),
        Col(nameof(MethodFileView.MethodPath), "Path", 100,
            r => View(r).MethodPath, null, "Directory that contains the method package"),
        EditableCol(nameof(MethodFileView.AcqKey), "AcqKey", 110,
            "Optional AcqKey override when importing or appending this method. "
            + "Empty uses the next incrementing number; the method name is stored on the AcqKey."),
        Col(nameof(MethodFileView.Status), "Status", 80,
            r => View(r).Status, null, "Whether the method package was read successfully"),
        Col(nameof(MethodFileView.LastSaved), "Saved", 132,
            r => View(r).LastSaved, nameof(FastDateFormat.DateTime), "When the method package was last saved"),
        Col(nameof(MethodFileView.LastUser), "User", 90,
            r => View(r).LastUser, null, "Who last saved the method package"),
        Col(nameof(MethodFileView.ProductVersion), "Version", 90,
            r => View(r).ProductVersion, null, "Valrebex version that saved the method package"),
        Col(nameof(MethodFileView.CompoundCount), "Analytes", 64,
            r => View(r).CompoundCount, null, "Number of analytes in the method package"),
        Col(nameof(MethodFileView.AcqKeyCount), "AcqKeys", 64,
            r => View(r).AcqKeyCount, null, "Number of AcqKeys in the method package"),
        Col(nameof(MethodFileView.QntKeyCount), "QntKeys", 64,
            r => View(r).QntKeyCount, null, "Number of QntKeys (quants) in the method package"),
        Col(nameof(MethodFileView.DoseCount), "Doses", 56,
            r => View(r).DoseCount, null, "Number of doses in the method package"),
        Col(nameof(MethodFileView.Calibrated), "Calibrated", 132,
            r => View(r).Calibrated, nameof(FastDateFormat.DateTime), "When the method was last calibrated"),
        Col(nameof(MethodFileView.CalibratedBy), "Cal by", 90,
            r => View(r).CalibratedBy, null, "Who last calibrated the method"),
        Col(nameof(MethodFileView.CalibrateProductVersion), "Cal ver", 90,
            r => View(r).CalibrateProductVersion, null, "Valrebex version that last calibrated the method"),
        Col(nameof(MethodFileView.CalibrationMode), "Cal mode", 80,
            r => View(r).CalibrationMode, null, "Calibration mode stored in the method package"),
        Col(nameof(MethodFileView.DataProvider), "Provider", 100,
            r => View(r).DataProvider, null, "Method-importer add-in that produced this package"),
        Col(nameof(MethodFileView.FileDateTime), "File time", 132,
            r => View(r).FileDateTime, nameof(FastDateFormat.DateTime), "When the method file was last written"),
        Col(nameof(MethodFileView.Comment), "Comment", 140,
            r => View(r).Comment, null, "Comment stored in MethodInfo.json"),
        Col(nameof(MethodFileView.FileName), "File", 200,
            r => View(r).FileName, null, "Method path and file name")
        ];

    /// <summary>
    /// Casts the row to MethodFile, so a row of another type throws InvalidCastException, and binds
    /// it to a new MethodFileView through SetItem. The view is not cached, so each getter call
    /// repeats this work for the same row.
    /// </summary>
    private static MethodFileView View(object row)
    {
        MethodFileView view = new();
        view.SetItem((Valrebex.Shared.Core.Types.MethodFile)row);
        return view;
    }

    /// <summary>
    /// Read-only column factory. The Title comes from GridMetadata.TitleFor applied to the header.
    /// A null tooltip falls back to the header text: a column with header "Path" and no tooltip
    /// would show "Path". EditableCol, by contrast, keeps a null tooltip as null.
    /// </summary>
    private static FastColumnDefinition Col(string property, string header, double width,
        System.Func<object, object?> getter, string? format = null,
        string? tooltip = null) =>
        new()
        {
            Key = new FastFieldKey(nameof(MethodFile), property),
            Title = GridMetadata.TitleFor(header),
            Header = header,
            Width = width,
            FormatString = format,
            Getter = getter,
            Tooltip = tooltip ?? header,
            IsEssential = true,
            IsReadOnly = true,
        };

    /// <summary>Editable text column on a <see cref="MethodFile"/> row (use <see cref="MethodFileView"/> as the view type).</summary>
    private static FastColumnDefinition EditableCol(string property, string header, double width,
        string? tooltip = null) =>
        new()
        {
            Key = new FastFieldKey(nameof(MethodFile), property),
            Title = GridMetadata.TitleFor(header),
            Header = header,
            Width = width,
            Tooltip = tooltip,
            IsEssential = true,
            IsReadOnly = false,
            EditableIndicator = true,
            ValueType = typeof(string),
        };
}
