/*
 * Maps spreadsheet function names to help-page URLs and to in-app links, and maps such URLs back
 * to names. GetHelpUrl tries three case-insensitive lookup tables, then falls back to a section
 * chosen by the first letter of the name. TryParseFunctionNameFromHelpUrl reverses the in-app
 * links, the generic "/Function{name}" pages and the override paths. The tables are frozen once at
 * type load and only read afterwards.
 */
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using System;

namespace Spreado.Functions.Metadata;
//Usage: FunctionDocUrls.GetHelpUrl("SUM");
public static partial class FunctionDocUrls
{
    private const string InAppFunctionScheme = "valrebex";
    private const string InAppFunctionHost = "function";

    private const string MesciusFunctionsRoot =
        "https://developer.mescius.com/spreadnet/docs/latest/online-formula/formulas-functionsall";

    private const string SpreadJsFunctionsRoot =
        "https://developer.mescius.com/spreadjs/docs/formulareference/FormulaFunctions";

    /// <summary>
    /// Case-insensitive, so "drop" and "DROP" both resolve here. Each value is appended to
    /// MesciusFunctionsRoot, and the reverse parser searches URLs for the same values.
    /// </summary>
    private static readonly System.Collections.Frozen.FrozenDictionary<string, string> MesciusSlugOverrides = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["DROP"] = "formulas-functsDtoG/drop-function",
        ["EXPAND"] = "formulas-functsDtoG/expand-function",
        ["HSTACK"] = "formulas-functsFtoK/hstack-function",
        ["IMAGE"] = "formulas-functsFtoK/image-function",
        ["TAKE"] = "formulas-functsTtoZ/take-function",
        ["TEXTAFTER"] = "formulas-functsTtoZ/textafter-function",
        ["TEXTBEFORE"] = "formulas-functsTtoZ/textbefore-function",
        ["TEXTSPLIT"] = "formulas-functsTtoZ/textsplit-function",
        ["TOCOL"] = "formulas-functsTtoZ/tocol-function",
        ["TOROW"] = "formulas-functsTtoZ/torow-function",
        ["VSTACK"] = "formulas-functsTtoZ/vstack-function",
    }.ToFrozenDictionary(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Values are relative to SpreadJsFunctionsRoot, so "XLOOKUP" gives
    /// ".../FormulaFunctions/lookup-reference-functions/XLOOKUP".
    /// </summary>
    private static readonly System.Collections.Frozen.FrozenDictionary<string, string> SpreadJsDocOverrides = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["GETPIVOTDATA"] = "lookup-reference-functions/GETPIVOTDATA",
        ["ODDFPRICE"] = "financial-functions/ODDFPRICE",
        ["TRIMRANGE"] = "lookup-reference-functions/TRIMRANGE",
        ["XLOOKUP"] = "lookup-reference-functions/XLOOKUP",
        ["XMATCH"] = "lookup-reference-functions/XMATCH",
    }.ToFrozenDictionary(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Names in this set get a search-page URL instead of a direct documentation link.
    /// </summary>
    private static readonly System.Collections.Frozen.FrozenSet<string> LearnMicrosoftSearchFunctions =
        FrozenSet.Create(StringComparer.OrdinalIgnoreCase, "CHOOSECOLS", "CHOOSEROWS", "INFO", "REGEXEXTRACT", "REGEXREPLACE", "REGEXTEST", "WRAPCOLS", "WRAPROWS");

    /// <summary>
    /// The lazy capture stops before an optional ".html" and needs a following '?', '#' or end of
    /// string. For example, ".../FunctionSUM.html#x" gives "SUM".
    /// </summary>
    [GeneratedRegex(@"/Function([A-Za-z0-9_.]+?)(?:\.html)?(?:[?#]|$)", RegexOptions.IgnoreCase)]
    private static partial Regex FunctionSegmentRegex();

    public static string GetHelpUrl(string functionName)
    {
        // Null, empty or whitespace input yields an empty string rather than a URL.
        if (string.IsNullOrWhiteSpace(functionName))
        {
            return string.Empty;
        }

        if (SpreadJsDocOverrides.TryGetValue(functionName, out var spreadJsPath))
        {
            return $"{SpreadJsFunctionsRoot}/{spreadJsPath}";
        }

        if (LearnMicrosoftSearchFunctions.Contains(functionName))
        {
            return BuildLearnMicrosoftSearchUrl(functionName);
        }

        if (MesciusSlugOverrides.TryGetValue(functionName, out var slug))
        {
            return $"{MesciusFunctionsRoot}/{slug}";
        }

        // Names without an override, such as "HLOOKUP", take the section from their first letter,
        // giving ".../formulas-functsFtoK/FunctionHLOOKUP".
        var section = GetSection(functionName);
        return $"{MesciusFunctionsRoot}/{section}/Function{functionName}";
    }

    private static string BuildLearnMicrosoftSearchUrl(string functionName)
    {
        // The name and the words " function Excel" are escaped together as one query value, so the
        // spaces become %20.
        return $"https://learn.microsoft.com/en-us/search/?terms={Uri.EscapeDataString(functionName + " function Excel")}";
    }

    private static string GetSection(string functionName)
    {
        // Indexing [0] is safe here because GetHelpUrl has already rejected null and empty names.
        var c = char.ToUpperInvariant(functionName[0]);
        // The arms are checked in order against the upper-cased first character. Any character
        // below 'A', such as a digit, and any character above 'S' both fall into the TtoZ section.
        return c switch
        {
            < 'A' => "formulas-functsTtoZ",
            <= 'C' => "formulas-functsAtoC",
            <= 'G' => "formulas-functsDtoG",
            <= 'L' => "formulas-functsFtoK",
            <= 'Q' => "formulas-functsMtoQ",
            <= 'S' => "formulas-functsRtoS",
            _ => "formulas-functsTtoZ",
        };
    }

    public static string BuildInAppFunctionUrl(string functionName)
    {
        return $"{InAppFunctionScheme}://{InAppFunctionHost}/{Uri.EscapeDataString(functionName.Trim())}";
    }

    public static bool TryParseFunctionNameFromHelpUrl(string? url, out string functionName)
    {
        functionName = string.Empty;
        if (string.IsNullOrWhiteSpace(url))
        {
            return false;
        }

        // In-app links are handled before any pattern matching. Their scheme and host are compared
        // case-insensitively against the constants used by BuildInAppFunctionUrl.
        if (Uri.TryCreate(url, UriKind.Absolute, out var parsed) &&
            string.Equals(parsed.Scheme, InAppFunctionScheme, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(parsed.Host, InAppFunctionHost, StringComparison.OrdinalIgnoreCase))
        {
            var path = parsed.AbsolutePath.Trim('/');
            if (path.Length == 0)
            {
                return false;
            }

            functionName = Uri.UnescapeDataString(path);
            return functionName.Length > 0;
        }

        // Other URLs are tried against the "/Function{name}" pattern first. Only then are the
        // override tables scanned, using a case-insensitive substring match.
        var match = FunctionSegmentRegex().Match(url);
        if (match.Success)
        {
            functionName = match.Groups[1].Value;
            return true;
        }

        // On a match, the name returned is the table's key as stored, not the text found in the
        // URL.
        foreach (var (name, slugUrl) in MesciusSlugOverrides)
        {
            if (url.Contains(slugUrl, StringComparison.OrdinalIgnoreCase))
            {
                functionName = name;
                return true;
            }
        }

        foreach (var (name, specificSpreadJsUrl) in SpreadJsDocOverrides)
        {
            if (url.Contains(specificSpreadJsUrl, StringComparison.OrdinalIgnoreCase))
            {
                functionName = name;
                return true;
            }
        }

        // On failure, functionName stays the empty string assigned at entry.
        return false;
    }
}
