/*
 * Scan types as bit flags: single-MS kinds use bits 0 to 3, MS/MS kinds bits 8 to 12.
 */
namespace GalriRel;

/// <summary>Scan type enumeration values.</summary>
public static class ScanType
{
    public const int None = 0;
    public const int Scan = 0x1;
    public const int Sim = 0x2;
    public const int HighResolutionScan = 0x4;
    public const int TotalIon = 0x8;
    /// <summary>
    /// Scan, Sim, HighResolutionScan and TotalIon combined: 1+2+4+8 = 0xf.
    /// </summary>
    public const int AllMs = 0xf;
    public const int Mrm = 0x100;

    /// <summary>MS/MS scan (fragmentation spectrum).</summary>
    public const int ProductIon = 0x200;

    public const int PrecursorIon = 0x400;
    public const int NeutralLoss = 0x800;
    public const int NeutralGain = 0x1000;
    public const int AllMsn = 0x1F00;
    /// <summary>
    /// AllMs | AllMsn, where AllMsn combines Mrm through NeutralGain.
    /// </summary>
    public const int All = 0x1F0F;
}
