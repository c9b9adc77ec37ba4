/*
 * Wraps batch files, found sample files and log entries as grid rows. Each property reads through
 * Item and falls back to empty text or null while no item is set. Sample-file rows also consult
 * the open batch in ApplicationContext: for paths relative to its data folder, for whether the
 * file is already among its live samples, and for dose colours. GetColor picks a cell colour per
 * property name, with Color.Empty meaning none.
 */
using System.Drawing;
using Valrebex.Core.Attributes;
using Valrebex.Core.Configuration;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Licensing;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models;
using Valrebex.Data.PersistentServices.Services;
using Valrebex.Shared.Core.Interfaces;
using Valrebex.Shared.Core.Types;
using Valrebex.Services;

namespace Valrebex.GridViewModels.Views;

/// <summary>A batch file as the batch list shows it.</summary>
public sealed class BatchFileView : ItemViewBase<BatchFile>
{
    [Column("Batch")] public string Name => Item?.Name ?? string.Empty;
    public string FilePath => Item?.FilePath ?? string.Empty;
    public string DataPath => Item?.DataPath ?? string.Empty;
    /// <summary>
    /// Trailing separators are trimmed first because Path.GetFileName returns empty for a path
    /// ending in one: "D:\data\run\" becomes "D:\data\run" and gives "run".
    /// </summary>
    [Column("Data folder")] public string DataFolderName => Path.GetFileName((Item?.DataPath ?? string.Empty).TrimEnd('\\', '/'));
    [Column("Saved")] public DateTime? LastSaved => Item?.Values.SaveTime;
    [Column("User")] public string LastUser => Item?.Values.SaveUser ?? string.Empty;
    /// <summary>
    /// With trailing separators dropped, the last path segment without its extension is shown:
    /// "D:\Methods\Quant.m\" gives "Quant".
    /// </summary>
    [Column("Method")] public string Method => MassHunterMethodPath.DisplayName(Item?.Values.Method);
    [Column("Samples")] public int? SampleCount => Item?.Values.SampleCount;
    [Column("Comment")] public string Comment => Item?.Values.Comment ?? string.Empty;
    [Column("Version")] public string ProductVersion => Item?.Values.ProductVersion ?? string.Empty;
    [Column("Area sum")] public double? BatchAreaSum => Item is null ? null : Finite(Item.Values.AreaSum);
    public long? FileSize => Item?.FileSize;
    /// <summary>
    /// Bytes divided by 1024 × 1024 and rounded to two places, so 1,500,000 bytes gives 1.43.
    /// </summary>
    [Column("MB")] public double? FileSizeMb => Item is null ? null : Math.Round(Item.FileSize / 1048576.0, 2);

    public void SetItem(BatchFile batchFile) => base.SetItem(batchFile);
}

/// <summary>A found data file as the add-samples list shows it, before it joins a batch.</summary>
public sealed class SampleFileView : ItemViewBase<SampleFile>
{
    public string RelativePath
    {
        get
        {
            string dataPath = ApplicationContext.Batch?.BatchInfo.DataPath ?? string.Empty;
            // Without an open batch, or with an empty data path, the full file name is shown.
            // Otherwise the name is made relative, so "D:\data\a\s1.d" under "D:\data" gives
            // "a\s1.d".
            return Item is null ? string.Empty : dataPath.Length == 0 ? Item.FileName : Path.GetRelativePath(dataPath, Item.FileName);
        }
    }

    /// <summary>
    /// Trimming lets a folder-style data file such as "C:\r\s1.d\" yield "s1" rather than an empty
    /// name.
    /// </summary>
    public string FileNameWithoutExtension => Path.GetFileNameWithoutExtension((Item?.FileName ?? string.Empty).TrimEnd('\\', '/'));
    public string SampleName => Item?.SampleName ?? string.Empty;
    public string InstrumentName => Item?.InstrumentName ?? string.Empty;
    public string InstrumentSerialNumber => Item?.InstrumentSerialNumber ?? string.Empty;
    public string AcqMethod => Item?.AcqMethod ?? string.Empty;
    public string SampleType => Item?.SampleType ?? string.Empty;
    public string DoseName => Item?.DoseName ?? string.Empty;
    public double? Dilution => Item?.Dilution;

    /// <summary>log10 banding of the dilution: 1 → 0, 10 → 1, 100 → 2.</summary>
    public int? DilutionExponent => Item is { Dilution: > 0 } file ? (int)Math.Round(Math.Log10(file.Dilution)) : null;

    public string Comment => Item?.Comment ?? string.Empty;
    public DateTime? AcqDateTime => Item?.AcqDateTime;

    /// <summary>The open batch holds the file already.</summary>
    public bool InBatch => Item is not null && ApplicationContext.Batch?.Samples.Any(s => !s.IsDeleted
        && string.Equals(s.GetFilePath(ApplicationContext.Batch.BatchInfo.DataPath), Item.FileName, StringComparison.OrdinalIgnoreCase)) == true;

    public string Status => Item?.Status ?? string.Empty;

    /// <summary>Outcome of converting the file on add; empty while none was made.</summary>
    public string ConvertResult { get; set; } = string.Empty;

    /// <summary>Outcome of copying the file on add; empty while none was made.</summary>
    public string CopyResult { get; set; } = string.Empty;

    /// <summary>
    /// Empty when the file names no provider; otherwise the registry's name for that provider.
    /// </summary>
    public string DataProvider => Item?.DataProvider is { } provider ? AddInRegistry<IDataProvider>.NameOf(provider) : string.Empty;

    public void SetItem(SampleFile sampleFile) => base.SetItem(sampleFile);

    /// <summary>Unlicensed serials, sample types, doses and dilutions other than 1 are coloured.</summary>
    public override Color GetColor(string propertyName)
    {
        // Without an item, no field is coloured.
        if (Item is null)
            return Color.Empty;
        // The serial check calls IsLicensed, which loads the licence folder again on each call.
        // Sample-type text is parsed before its default colour is chosen, so "Std1" counts as
        // calibration and gets PaleGreen. The dose colour comes from the first live dose of the
        // open batch's method with the same name, ignoring case. A missing dilution also differs
        // from 1, so it is shaded yellow too.
        return propertyName switch
        {
            nameof(InstrumentSerialNumber) when !string.IsNullOrWhiteSpace(Item.InstrumentSerialNumber)
                                               && !InstrumentLicenses.IsLicensed(Item.InstrumentSerialNumber) => Color.LightCoral,
            nameof(SampleType) => MethodDisplayColor.ToDrawingColor(SampleTypeColors.DefaultFor(SampleTypeMatching.Parse(Item.SampleType))) ?? Color.Empty,
            nameof(DoseName) => MethodDisplayColor.ToDrawingColor(ApplicationContext.Batch?.GetMethod()?.DoseList
                .FirstOrDefault(d => !d.IsDeleted && string.Equals(d.Name, Item.DoseName, StringComparison.OrdinalIgnoreCase))?.Color) ?? Color.Empty,
            nameof(Dilution) or nameof(DilutionExponent) when Item.Dilution != 1 => Color.LightYellow,
            _ => Color.Empty
        };
    }
}

/// <summary>A log entry as the logbook shows it.</summary>
public sealed class LogView : ItemViewBase<Log>
{
    [Column("Time")] public DateTime? Time => Item?.Time;
    [Column("Severity")] public Severity? Severity => Item?.Severity;
    [Column("Message")] public string Message => Item?.Message ?? string.Empty;
    /// <summary>
    /// Only timed entries get an Elapsed value, set when they are disposed; other entries show null
    /// here.
    /// </summary>
    [Column("Elapsed")] public double? ElapsedMilliseconds => Item?.Elapsed?.TotalMilliseconds;

    public void SetItem(Log log) => base.SetItem(log);

    /// <summary>
    /// Only the Severity field is coloured: errors and fatal entries are coral, warnings khaki.
    /// </summary>
    public override Color GetColor(string propertyName) =>
        propertyName == nameof(Severity)
            ? Item?.Severity switch
            {
                Core.Infrastructure.Severity.Error or Core.Infrastructure.Severity.Fatal => Color.LightCoral,
                Core.Infrastructure.Severity.Warning => Color.Khaki,
                _ => Color.Empty
            }
            : Color.Empty;
}
