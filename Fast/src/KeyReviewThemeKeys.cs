namespace Fast;

/// <summary>Suggested theme keys for <c>KeyReviewProcess</c> to fill-flip between FIT-passing and
/// FIT-failing key choices without consulting the Model layer. Like <see cref="ThemeKeys" />/
/// <see cref="LayoutKeys" />, Fast.Core owns the <c>KeyReview.*</c> naming convention; the concrete
/// colors live JSON-side.</summary>
public static class KeyReviewThemeKeys {
/// <summary>Fill for a row whose assigned key passes its FIT.</summary>
public const string QualifiedFill = "KeyReview.QualifiedFill";

/// <summary>Solid highlight behind the <i>actually-chosen</i> key column. When no key
/// has been chosen yet, the other fills (<see cref="QualifiedFill" />/<see cref="FailFill" />)
/// remain the safe default.</summary>
public const string ChosenFill = "KeyReview.ChosenFill";

/// <summary>Fill for a row with no key assigned yet (neither qualified nor failing).</summary>
public const string EmptyFill = "KeyReview.EmptyFill";

/// <summary>Fill for a row whose assigned key fails its FIT (or is genuinely absent).</summary>
public const string FailFill = "KeyReview.FailFill";

/// <summary>Theme key for the concentration text's base color.</summary>
public const string Concentration = "KeyReview.Concentration";

/// <summary>Theme key for concentration text on a passing row ("OK" severity); the concrete
/// severity-to-color mapping lives JSON-side, Core/Avalonia just forwards the key.</summary>
public const string Pass = "KeyReview.Pass";

/// <summary>Theme key for concentration text on a failing row — a warm red, graded by severity.
/// </summary>
public const string Fail = "KeyReview.Fail";

/// <summary>Theme key for concentration text outside the reportable range — a distinct hue from
/// <see cref="Fail" /> so the states stay distinguishable at a glance; concrete
/// mapping stays JSON-side.</summary>
public const string TooHigh = "KeyReview.TooHigh";

/// <summary>Theme key for a no-calibrators row's concentration text — an idle/timeout state,
/// deliberately not a failure color.</summary>
public const string Muted = "KeyReview.Muted";
}
