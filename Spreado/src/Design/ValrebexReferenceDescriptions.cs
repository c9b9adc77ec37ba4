/*
 * Builds and parses in-app links under the "valrebex" scheme, where the host tells a function
 * reference apart from a source.property name, and renders the HTML description of a reference
 * entry. The build methods trim and percent-escape the text into the path. The parse methods
 * accept only absolute URIs whose scheme and host match case-insensitively, then unescape the
 * path, so a built link parses back to its trimmed text. The body HTML prefers stored HTML and
 * otherwise assembles encoded paragraphs from the entry's fields.
 */
using System.Collections.Generic;
using System.Net;
using Spreado.Functions.Metadata;

namespace Spreado.Design;

public static class ValrebexReferenceDescriptions
{
    private const string InAppScheme = "valrebex";
    private const string InAppHost = "qfunction";
    private const string InAppNameHost = "qname";

    public static string FormatReferenceDescription(ValrebexReferenceInfo info)
    {
        var bodyHtml = BuildBodyHtml(info);
        return FunctionDescriptions.WithFunctionTitleHeader(info.Name, bodyHtml);
    }

    public static string BuildInAppReferenceUrl(string name)
    {
        return $"{InAppScheme}://{InAppHost}/{Uri.EscapeDataString(name.Trim())}";
    }

    public static string BuildInAppNameUrl(string source, string property)
    {
        // When property is blank only the source is used; ("Sample", " Name ") gives
        // "Sample.Name".
        var combined = string.IsNullOrWhiteSpace(property) ? source.Trim() : source.Trim() + "." + property.Trim();
        return $"{InAppScheme}://{InAppNameHost}/{Uri.EscapeDataString(combined)}";
    }

    public static bool TryParseReferenceNameFromUrl(string? url, out string referenceName)
    {
        return TryParseHostPath(url, InAppHost, out referenceName);
    }

    public static bool TryParseNameFromUrl(string? url, out string source, out string property)
    {
        source = string.Empty;
        property = string.Empty;
        if (!TryParseHostPath(url, InAppNameHost, out var combined))
        {
            return false;
        }

        // The text is split at the first dot, so "A.B.C" gives source "A" and property "B.C". If
        // the dot is missing, leading or trailing, the whole text becomes the source: "Sample."
        // returns true with source "Sample." and an empty property.
        var separator = combined.IndexOf('.');
        if (separator <= 0 || separator >= combined.Length - 1)
        {
            source = combined;
            return source.Length > 0;
        }

        source = combined.Substring(0, separator);
        property = combined.Substring(separator + 1);
        return source.Length > 0 && property.Length > 0;
    }

    private static bool TryParseHostPath(string? url, string host, out string value)
    {
        value = string.Empty;
        if (string.IsNullOrWhiteSpace(url))
        {
            return false;
        }

        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
            || !string.Equals(uri.Scheme, InAppScheme, StringComparison.OrdinalIgnoreCase)
            || !string.Equals(uri.Host, host, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // AbsolutePath is still escaped and starts with '/', so slashes are trimmed before
        // unescaping.
        var path = uri.AbsolutePath.Trim('/');
        if (path.Length == 0)
        {
            return false;
        }

        value = Uri.UnescapeDataString(path);
        return value.Length > 0;
    }

    private static string BuildBodyHtml(ValrebexReferenceInfo info)
    {
        // When stored HTML exists it replaces the whole body, and the fallback fields are ignored.
        if (ValrebexFunctionDescriptions.TryGetHtml(info.Name, out var html))
        {
            return html;
        }

        // Blank fields are skipped and the others are trimmed and HTML-encoded; if all fields are
        // blank the result is an empty string.
        var sb = new List<string>();
        if (!string.IsNullOrWhiteSpace(info.Description))
        {
            sb.Add("<p>" + WebUtility.HtmlEncode(info.Description.Trim()) + "</p>");
        }

        if (!string.IsNullOrWhiteSpace(info.Kind))
        {
            sb.Add("<p><b>Kind:</b> " + WebUtility.HtmlEncode(info.Kind.Trim()) + "</p>");
        }

        if (!string.IsNullOrWhiteSpace(info.Usage))
        {
            sb.Add("<h2>Example</h2>");
            sb.Add("<p><code>" + WebUtility.HtmlEncode(info.Usage.Trim()) + "</code></p>");
        }

        return string.Concat(sb);
    }
}
