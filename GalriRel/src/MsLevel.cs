/*
 * Integer MS level codes, with All as zero, not a real level.
 */
namespace GalriRel;

/// <summary>MS level constants.</summary>
public static class MsLevel
{
    public const int All = 0;
    public const int Ms = 1;
    public const int MsMs = 2;
}
