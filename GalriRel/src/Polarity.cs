/*
 * Sequential polarity codes zero to three; Mixed is its own code, not Positive combined with
 * Negative.
 */
namespace GalriRel;

/// <summary>Polarity constants.</summary>
public static class Polarity
{
    public const int Positive = 0;
    public const int Negative = 1;
    public const int Unassigned = 2;
    public const int Mixed = 3;
}
