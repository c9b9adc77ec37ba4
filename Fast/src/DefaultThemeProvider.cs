/*
 * Answers color lookups by name from one static table of fixed colors, under a single theme named
 * "Default". Every instance shares that table, which is built once when the type initializes and
 * frozen for read-only lookups. The theme cannot be switched: the setter and the change event do
 * nothing, so the current theme and the colors it returns stay the same for the life of the
 * process. A caller asking for a name that is not in the table gets false back and must pick its
 * own color.
 */
using System.Collections.Frozen;

namespace Fast;

/// <summary>
/// Colors for the fixed Default theme used when no theme set is loaded.
/// Names match the shared set <see cref="IThemeProvider"/> requires.
/// </summary>
public sealed class DefaultThemeProvider : IThemeProvider
{
    /// <summary>
    /// The list has one entry, and it matches CurrentTheme, so a picker built from it always shows
    /// the active theme selected.
    /// </summary>
    public IReadOnlyList<string> ThemeNames { get; } = new[] { "Default" };

    public string CurrentTheme => "Default";

    /// <summary>
    /// The argument is ignored, even for a name in ThemeNames, so CurrentTheme stays "Default" and
    /// ThemeChanged is never raised.
    /// </summary>
    public void SetTheme(string name) { }

    /// <summary>
    /// Names match case-sensitively and exactly, so "background" misses. On a miss this returns
    /// false and color holds the default FastColor value.
    /// </summary>
    public bool TryGetColor(string key, out FastColor color) => Colors.TryGetValue(key, out color);

    /// <summary>
    /// Both accessors discard the handler, so subscribing keeps no reference to the subscriber and
    /// unsubscribing needs no matching add.
    /// </summary>
    public event Action? ThemeChanged { add { } remove { } }

    /// <summary>
    /// Dotted names such as "Chart.Positive" or "KeyReview.Pass" are ordinary whole keys. The dot
    /// gives no grouping or fallback, so "Chart" alone is not found. Entries built with FromArgb
    /// take four components instead of three.
    /// </summary>
    private static readonly FrozenDictionary<string, FastColor> Colors =
        new Dictionary<string, FastColor>
        {
            ["Background"]            = FastColor.FromRgb(255, 255, 255),
            ["Foreground"]            = FastColor.FromRgb(15, 23, 42),
            ["BorderColor"]           = FastColor.FromRgb(226, 232, 240),
            ["SelectionColor"]        = FastColor.FromRgb(59, 130, 246),
            ["HeaderBackground"]      = FastColor.FromRgb(241, 245, 249),
            ["HeaderForeground"]      = FastColor.FromRgb(51, 65, 85),
            ["CurrentCellColor"]      = FastColor.FromRgb(30, 64, 175),
            ["EditBorderColor"]       = FastColor.FromRgb(234, 88, 12),
            ["SortGlyphColor"]        = FastColor.FromRgb(37, 99, 235),
            ["SortNumberColor"]       = FastColor.FromRgb(100, 116, 139),
            ["CheckBoxBorderColor"]   = FastColor.FromRgb(148, 163, 184),
            ["GridBackground"]        = FastColor.FromRgb(248, 250, 252),
            ["AlternateRowBackground"] = FastColor.FromRgb(243, 244, 246),
            ["InputBackground"]       = FastColor.FromRgb(255, 255, 255),
            ["InputForeground"]       = FastColor.FromRgb(15, 23, 42),
            ["OverlayBackground"]     = FastColor.FromArgb(210, 40, 40, 40),
            ["OverlayForeground"]     = FastColor.FromRgb(255, 255, 255),
            ["HoverOverlay"]          = FastColor.FromArgb(40, 128, 128, 128),
            ["CaptionCloseBackground"] = FastColor.FromRgb(232, 17, 35),
            ["CaptionCloseForeground"] = FastColor.FromRgb(255, 255, 255),
            ["MessageError"]          = FastColor.FromRgb(209, 52, 56),
            ["MessageWarning"]        = FastColor.FromRgb(241, 161, 10),
            ["LinkColor"]             = FastColor.FromRgb(6, 105, 197),
            ["RatingColor"]           = FastColor.FromRgb(212, 160, 23),
            ["Chart.SelectedPeakFill"]    = FastColor.FromRgb(0, 0, 255),
            ["Chart.AcceptedPeak"]        = FastColor.FromRgb(0, 255, 0),
            ["Chart.AlternatePeak"]       = FastColor.FromRgb(255, 255, 0),
            ["Chart.QuantTrace"]          = FastColor.FromRgb(0, 0, 0),
            ["ChartColor1"]               = FastColor.FromRgb(0, 0, 255),
            ["ChartColor2"]               = FastColor.FromRgb(0, 128, 0),
            ["ChartColor3"]               = FastColor.FromRgb(255, 165, 0),
            ["Chart.AutoIntegration"]     = FastColor.FromRgb(0, 0, 0),
            ["Chart.ManualIntegration"]   = FastColor.FromRgb(255, 0, 0),
            ["Chart.TooltipBackground"]   = FastColor.FromArgb(240, 45, 45, 48),
            ["Chart.TooltipForeground"]   = FastColor.FromRgb(255, 255, 255),
            ["Chart.Positive"]            = FastColor.FromRgb(46, 125, 50),
            ["Chart.Negative"]            = FastColor.FromRgb(198, 40, 40),
            ["Chart.Low"]                 = FastColor.FromRgb(25, 118, 210),
            ["Chart.ExpectedRt"]          = FastColor.FromRgb(100, 116, 139),
            ["Chart.RtRecognitionWindow"] = FastColor.FromRgb(148, 163, 184),
            ["KeyReview.QualifiedFill"]   = FastColor.FromRgb(200, 230, 201),
            ["KeyReview.ChosenFill"]      = FastColor.FromRgb(187, 222, 251),
            ["KeyReview.EmptyFill"]       = FastColor.FromRgb(250, 250, 250),
            ["KeyReview.FailFill"]        = FastColor.FromRgb(255, 255, 255),
            ["KeyReview.Concentration"]   = FastColor.FromRgb(21, 101, 192),
            ["KeyReview.Pass"]            = FastColor.FromRgb(46, 125, 50),
            ["KeyReview.Fail"]            = FastColor.FromRgb(198, 40, 40),
            ["KeyReview.TooHigh"]         = FastColor.FromRgb(229, 57, 53),
            ["KeyReview.Muted"]           = FastColor.FromRgb(66, 66, 66),
        }.ToFrozenDictionary();
}
