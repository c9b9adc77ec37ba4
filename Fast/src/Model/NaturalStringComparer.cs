/*
 * Orders strings as alternating runs of ASCII digits and non-digits, walking both strings with one
 * index each. Digit runs compare by magnitude, then by leading-zero count. Text runs compare with
 * the caller's StringComparison. Both static properties wrap the same logic as reusable IComparer
 * instances.
 */
namespace Fast.Model;

/// <summary>An <see cref="IComparer{T}" /> that compares strings word-by-word, interpreting
/// ASCII digit runs as whole numbers (so <c> 2</c> before <c> 10</c> and <c> Vial</c> before
/// <c> Vial 10</c>). Digit runs compare by numeric value (<c> 01</c> before <c> 2</c>); equal
/// values with more leading zeros sort after the shorter form.</summary>
public static class NaturalStringComparer {

public static int Compare(string a, string b) => Compare(a, b, StringComparison.CurrentCultureIgnoreCase);

public static int Compare(string a, string b, StringComparison comparison) {
    // The same reference, including both null, is equal; otherwise null sorts first.
    if (ReferenceEquals(a, b))
        return 0;
    if (a is null) return -1;
    if (b is null) return 1;

    var i = 0;
    var j = 0;
    while (i < a.Length && j < b.Length) {
        bool da = char.IsAsciiDigit(a[i]), db = char.IsAsciiDigit(b[j]);
        if (da && db) {
            int ia = i, jb = j;
            while (i < a.Length && a[i] == '0') i++;
            while (j < b.Length && b[j] == '0') j++;
            // ea and eb mark the first significant digit; an all-zero run such as "000" keeps its
            // last zero, so it counts as the single digit 0.
            var ea = i < a.Length && char.IsAsciiDigit(a[i]) ? i : i - 1;
            var eb = j < b.Length && char.IsAsciiDigit(b[j]) ? j : j - 1;
            if (ea < ia) ea = ia;
            if (eb < jb) eb = jb;
            while (i < a.Length && char.IsAsciiDigit(a[i])) i++;
            while (j < b.Length && char.IsAsciiDigit(b[j])) j++;
            // A longer significant run is the larger number, so "10" (2 digits) beats "9" (1
            // digit) without parsing or overflow.
            int lenA = i - ea, lenB = j - eb;
            if (lenA != lenB)
                return lenA.CompareTo(lenB);
            int cmpDigits = string.Compare(a, ea, b, eb, lenA, StringComparison.Ordinal);
            if (cmpDigits != 0)
                return cmpDigits;
            // Equal values: "007" (full length 3) sorts after "7" (full length 1).
            int lenFullA = i - ia, lenFullB = j - jb;
            if (lenFullA != lenFullB)
                return lenFullA.CompareTo(lenFullB);
        } else if (!da && !db) {
            int ka = i, kb = j;
            while (i < a.Length && !char.IsAsciiDigit(a[i])) i++;
            while (j < b.Length && !char.IsAsciiDigit(b[j])) j++;
            int lenA = i - ka, lenB = j - kb;
            // Runs of unequal length compare their common prefix first, then the shorter run
            // first, so "Vial" precedes "Vial " from "Vial 10".
            if (lenA != lenB) {
                int cmpPrefix = string.Compare(a, ka, b, kb, Math.Min(lenA, lenB), comparison);
                if (cmpPrefix != 0)
                    return cmpPrefix;
                return lenA.CompareTo(lenB);
            }
            int cmpText = string.Compare(a, ka, b, kb, lenA, comparison);
            if (cmpText != 0)
                return cmpText;
        } else {
            // A digit facing a non-digit compares just those two characters, then steps past both.
            int cmpMixed = string.Compare(a, i, b, j, 1, comparison);
            if (cmpMixed != 0)
                return cmpMixed;
            i++;
            j++;
        }
    }
    // Once either string is exhausted, the one with fewer characters left sorts first; both
    // exhausted gives 0.
    return (a.Length - i).CompareTo(b.Length - j);
}

public static IComparer<string> OrdinalIgnoreCase { get; } =
    new Comparer(StringComparison.OrdinalIgnoreCase);

public static IComparer<string> CurrentCultureIgnoreCase { get; } =
    new Comparer(StringComparison.CurrentCultureIgnoreCase);

private sealed class Comparer : IComparer<string> {
    private StringComparison it;
    public Comparer(StringComparison comparison) => it = comparison;
    /// <summary>
    /// Null arguments are passed straight on, and Compare's own null checks order them.
    /// </summary>
    public int Compare(string? x, string? y) => NaturalStringComparer.Compare(x!, y!, it);
}

}
