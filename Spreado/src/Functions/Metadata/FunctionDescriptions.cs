/*
 * Turns function reference HTML into help text for an editor. TransformDocHtml cuts the main
 * content div out of a whole page, drops version notes, code snippets and programming examples,
 * and removes anchors whose href the help-URL parser rejects. It then tidies leftover pipe
 * separators, adds table CSS and uppercases the first visible letter. GetDescription serves
 * curated HTML from two name-keyed tables, checking ManualHtmlDescriptions before
 * BuiltInDescriptions and cleaning the result on every call. FormatReferenceDescription applies
 * the snippet and link stripping to outside HTML and prefixes an encoded H1 title. Shared state is
 * limited to static lookup tables that are filled once and only read afterwards.
 */
using System.Collections.Frozen;
using System.Net;
using System.Text.RegularExpressions;

namespace Spreado.Functions.Metadata;

public static partial class FunctionDescriptions
{
    /// <summary>
    /// Tag names whose content CapitalizeFirstTextCharacter will not uppercase. These cover inline
    /// formatting, links, images, tables, code blocks and lists, so the first letter of a table
    /// cell or link text is left as written. The comparer ignores case, so "&lt;I&gt;" and
    /// "&lt;i&gt;" both count.
    /// </summary>
    private static readonly FrozenSet<string> SkipTags = FrozenSet.ToFrozenSet(
        ["i", "u", "table", "th", "td", "pre", "ul", "ol", "li", "a", "img"],
        StringComparer.OrdinalIgnoreCase);

    // Manual HTML overrides for curated help strings.
    private static readonly FrozenDictionary<string, string> ManualHtmlDescriptions =
        FrozenDictionary.ToFrozenDictionary(new Dictionary<string, string>
        {
            ["CHISQ.DIST"] = @"<p>Returns the chi-square distribution function.</p> <p> This function returns a probability (a value between 0 and 1) or the value of the statistical function at a given point, depending on the arguments you specify.</p> <br/> <p>When you open a file saved in Excel 2010 or later and containing this function, the function is displayed as CHISQ.DIST in the grid, but the function name is preserved.</p> <br/> <p>The first version, supported by C1 for Excel 2007 compatibility and lower, is used to calculate the probability that a given point belongs to the distribution, i.e. it calculates the area under the curve of the distribution function between 0 and the given point.</p> <br/> <p>The second version, supported by C1 for Excel 2010 compatibility and higher, is used to calculate either the probability that a given point belongs to the distribution (like the first version) or the value of the distribution function at a given point.</p> <br/> <p>The degrees of freedom argument is the key parameter of the chi-square distribution function. As the number of degrees of freedom increases, the shape of the chi-square distribution (an asymmetrical distribution that takes values in the interval [0, +∞) ) displays the following properties:</p> <ul> <li>Peak (the value with maximum probability) shifts towards the right</li> <li>Peak's height decreases</li> <li>Skewness reduces and distribution becomes more symmetrical</li> </ul>",
            ["CHISQ.DIST.RT"] = @"<p>Returns the one-tailed probability of the chi-squared distribution.</p> <p>This function returns the chi-square probability of a right-tailed distribution, i.e. the area under the curve of the chi-square distribution to the right of a given point. For more information on the function, see <a rel=""nofollow"" href=""#chi-square/chisqdistrtex"" track-name=""cross links"" track-location=""content page"" track-label=""CHISQ.DIST.RT"">CHISQ.DIST.RT</a>.</p>",
            ["CHISQ.INV"] = @"<p>Returns the value of the cumulative chi-square distribution function.</p> <p>This function returns the inverse of the cumulative chi-square distribution, where the area (probability) under the curve to the left of that value is 'p'. For more information on the chi-square distribution, see <a href=""#chi-square/chisqinvex"" rel=""nofollow"" track-label=""CHISQ.INV"" track-location=""content page"" track-name=""cross links"">CHISQ.INV</a>.</p>",
            ["CHISQ.INV.RT"] = @"<p>Returns the inverse of the cumulative chi-square distribution function.</p> <p>This function, unlike CHISQ.INV, returns the value from a right-tailed chi-square distribution. For example, if the area (probability) under the curve to the right of a value is 'p', then this function returns the value. The 'p' here is the area under the curve of the chi-square distribution to the left of that value. For more information, see <a rel=""nofollow"" href=""#chi-square/chisqinvex"" track-name=""cross links"" track-location=""content page"" track-label=""CHISQ.INV.RT"">CHISQ.INV.RT</a>.</p>",
            ["CHISQ.TEST"] = @"<p>The CHISQ.TEST function performs a Chi-squared test for independence. The Chi-squared (χ2) test statistic measures the difference between the observed and expected frequencies, representing the degree to which there is an association between two variables in a sample. For more information, see <a rel=""nofollow"" href=""#chisquare/chisqtestex"" track-name=""cross links"" track-location=""content page"" track-label=""CHISQ.TEST"">CHISQ.TEST</a>.</p>",
            ["CHIINV"] = @"<p>The CHIINV function returns the inverse of the (right-tail) probability of the chi-squared  distribution. It can be used to test whether the observed values are within the expected range of distribution.</p> <p>In this version of the function, the argument Probability, which corresponds to the increasing area in the right tail of the chi-square density function, is compared with 'p', which in relation to the inverse right-tail chi-square distribution (defined in the CHIDIST function) is the area in the left tail. In other words, if we compare the two Probability arguments of the CHIINV and the CHIDIST function:
            <ul> <li>CHIINV - increasing probability values in the right tail of the chi-square density function correspond to increased values of the chi-square function</li> <li>CHIDIST – increasing probability values in the right tail of the chi-square density function correspond to decreased values of the chi-square function. In other words, the left area under the density curve between its beginning and the x value of 1 is increasing, while the area in the right tail is decreasing from 1 to 0.</li> </ul>",
            ["CHIDIST"] = @"<p>The CHIDIST function returns the (right-tail) probability of the chi-squared distribution.</p> <p>The chi-squared distribution, characterized by its degrees of freedom, is an asymmetrical distribution that takes values in the interval [0, +∞). The greater the number of degrees of freedom, the more the shape of distribution resembles a symmetrical normal distribution.</p> <p>This function calculates the area in the right tail of the distribution. For each value in the interval [0, +∞) of the chi-square density function, the function calculates the area under the curve between that value and infinity. The area for a 'zero' value is 1, and as the 'x' value increases, it approaches 0.</p>",
            ["CHITEST"] = @"<p>The CHITEST function uses the chi-squared test to determine the probability that sample frequencies in the observed array could be random rather than significant. This helps to determine whether a random variable X that takes on discrete values follows the null hypothesis about its distribution or another hypothesis.</p> <p>This statistical test is based on the chi-squared distribution, which is an asymmetrical distribution that takes values in the interval [0, +∞). The greater the number of degrees of freedom, the more the shape of distribution resembles a symmetrical normal distribution. The chi-squared distribution is the theoretical distribution of some biased observed values, hence values when multiplied by -2 and added, statistically approximate a chi-square distribution. The deviation of the sample distribution from the population distribution can be measured by a test statistic 'χ2'. This is why the probability of a 'χ2' value occurring randomly is also directly related to the adequacy of the sample.</p>",
            ["STDEV"] = @"<p>Returns the estimate of standard deviation of a sample.</p> <p>This function returns the estimate of standard deviation of a random variable X that takes on discrete values X1, X2, …, Xn and represents a sample taken out of the entire population.</p> <p>If the entire population is taken into account, use the STDEVP function. For more information, see <a rel=""nofollow"" href=""#stddev/stdevex"" track-name=""cross links"" track-location=""content page"" track-label=""STDEV"">STDEV</a>.</p>",
            ["STDEVA"] = @"<p>Returns the estimate of standard deviation of a sample.</p> <p>The STDEVA function, unlike the <a href=""#stddev/stdevex"" rel=""nofollow"" track-name=""cross links"" track-location=""content page"" track-label=""STDEV"">STDEV</a> function, enables you to include text, logical TRUE and FALSE in your reference arguments. The TRUE value is assigned the number '1' and the FALSE value, the number '0'. If the argument reference is empty, the argument reference is ignored. For more information on the function, see <a rel=""nofollow"" href=""#stddev/stdevaex"" track-name=""cross links"" track-location=""content page"" track-label=""STDEVA"">STDEVA</a>.</p>",
            ["STDEVP"] = @"<p>Returns the standard deviation calculated across the entire population.</p> <p>This function returns the value of the standard deviation of a random variable X that takes on discrete values X1, X2, …, Xn and takes the entire population into account, rather than a sample taken from the entire population. For more information on the function, see <a rel=""nofollow"" href=""#stddev/stdevpex"" track-name=""cross links"" track-location=""content page"" track-label=""STDEVP"">STDEVP</a>.</p>",
            ["SUM"] = @"<p>This function adds up all arguments in the version of C1 GrapeCity Wijmo for .NET that you are running. Arguments can be numbers, lists of numbers, ranges, references to ranges, arrays, or references to arrays. If the arguments can be interpreted as numerical values, they are used in the calculation, otherwise they are ignored.</p>
            <p>This function is defined as follows: SUM (arg1, arg2, …) and can take up to 255 arguments.</p>",
        }, StringComparer.Ordinal);

    /// <summary>
    /// Static initializers run in textual order, and TransformDocHtml can reach
    /// CapitalizeFirstTextCharacter, which reads SkipTags. SkipTags must therefore stay declared
    /// above this table. Each value is run through TransformDocHtml once, when the type is
    /// initialized. The null-forgiving operator only silences the nullable return type. Keys are
    /// compared ordinally, so lookups are case-sensitive.
    /// </summary>
    private static readonly Dictionary<string, string> BuiltInDescriptions = new(StringComparer.Ordinal)
    {
        ["CHITEST"] = FunctionDescriptions.TransformDocHtml(@"<p>The CHITEST function uses the chi-squared test to determine the probability that sample frequencies in the observed array could be random rather than significant. This helps to determine whether a random variable X that takes on discrete values follows the null hypothesis about its distribution or another hypothesis.</p> <p>This statistical test is based on the chi-squared distribution, which is an asymmetrical distribution that takes values in the interval [0, +∞). The greater the number of degrees of freedom, the more the shape of distribution resembles a symmetrical normal distribution. The chi-squared distribution is the theoretical distribution of some biased observed values, hence values when multiplied by -2 and added, statistically approximate a chi-square distribution. The deviation of the sample distribution from the population distribution can be measured by a test statistic 'χ2'. This is why the probability of a 'χ2' value occurring randomly is also directly related to the adequacy of the sample.</p>")!,
        ["CHIDIST"] = FunctionDescriptions.TransformDocHtml(@"<p>The CHIDIST function returns the (right-tail) probability of the chi-squared distribution.</p> <p>The entire deviation of the random variable X from the estimate of its expected mean E(X), which is equal to the sum of the square of these deviations, is distributed according to the chi-squared distribution. Hence, the chi-square distribution does not depend on the random variable X and represents a distribution of some biased observed values, which when multiplied by -2 and added, approach a distribution close to chi-square.</p> <p>The chi-squared distribution, characterized by its degrees of freedom, is an asymmetrical distribution that takes values in the interval [0, +∞). The greater the number of degrees of freedom, the more the shape of distribution resembles a symmetrical normal distribution.</p> <p>This function calculates the area in the right tail of the distribution. For each value in the interval [0, +∞) of the chi-square density function, the function calculates the area under the curve between that value and infinity. The area for a 'zero' value is 1, and as the 'x' value increases, it approaches 0.</p> <p>The chi-square distribution is used in statistics primarily to test the independence of phenomena (variables), consistency of the research results obtained with experimental data, and goodness of fit of empirical data to a certain theoretical distribution when the  shape of the theoretical distribution is well-known. This is why it is also called a 'goodness of fit test'.</p>")!,
        ["CHIINV"] = FunctionDescriptions.TransformDocHtml(@"<p>The CHIINV function returns the inverse of the (right-tail) probability of the chi-squared  distribution. It can be used to test whether the observed values are within the expected range of distribution.</p> <p>In this version of the function, the argument Probability, which corresponds to the increasing area in the right tail of the chi-square density function, is compared with 'p', which in relation to the inverse right-tail chi-square distribution (defined in the CHIDIST function) is the area in the left tail. In other words, if we compare the two Probability arguments of the CHIINV and the CHIDIST function:
            <ul> <li>CHIINV - increasing probability values in the right tail of the chi-square density function correspond to increased values of the chi-square function</li> <li>CHIDIST – increasing probability values in the right tail of the chi-square density function correspond to decreased values of the chi-square function. In other words, the left area under the density curve between its beginning and the x value of 1 is increasing, while the area in the right tail is decreasing from 1 to 0.</li> </ul>")!,
        ["CHISQ.DIST"] = FunctionDescriptions.TransformDocHtml(@"<p>Returns the chi-square distribution function.</p> <p> This function returns a probability (a value between 0 and 1) or the value of the statistical function at a given point, depending on the arguments you specify.</p> <br/> <p>When you open a file saved in Excel 2010 or later and containing this function, the function is displayed as CHISQ.DIST in the grid, but the function name is preserved.</p> <br/> <p>The first version, supported by C1 for Excel 2007 compatibility and lower, is used to calculate the probability that a given point belongs to the distribution, i.e. it calculates the area under the curve of the distribution function between 0 and the given point.</p> <br/> <p>The second version, supported by C1 for Excel 2010 compatibility and higher, is used to calculate either the probability that a given point belongs to the distribution (like the first version) or the value of the distribution function at a given point.</p> <br/> <p>The degrees of freedom argument is the key parameter of the chi-square distribution function. As the number of degrees of freedom increases, the shape of the chi-square distribution (an asymmetrical distribution that takes values in the interval [0, +∞) ) displays the following properties:</p> <ul> <li>Peak (the value with maximum probability) shifts towards the right</li> <li>Peak's height decreases</li> <li>Skewness reduces and distribution becomes more symmetrical</li> </ul>")!,
        ["CHISQ.INV"] = FunctionDescriptions.TransformDocHtml(@"<p>Returns the value of the cumulative chi-square distribution function.</p> <p>This function returns the inverse of the cumulative chi-square distribution, where the area (probability) under the curve to the left of that value is 'p'. For more information on the chi-square distribution, see <a href=""#chi-square/chisqinvex"" rel=""nofollow"" track-label=""CHISQ.INV"" track-location=""content page"" track-name=""cross links"">CHISQ.INV</a>.</p>")!,
        ["CHISQ.INV.RT"] = FunctionDescriptions.TransformDocHtml(@"<p>Returns the inverse of the cumulative chi-square distribution function.</p> <p>This function, unlike CHISQ.INV, returns the value from a right-tailed chi-square distribution. For example, if the area (probability) under the curve to the right of a value is 'p', then this function returns the value. The 'p' here is the area under the curve of the chi-square distribution to the left of that value. For more information, see <a rel=""nofollow"" href=""#chi-square/chisqinvex"" track-name=""cross links"" track-location=""content page"" track-label=""CHISQ.INV.RT"">CHISQ.INV.RT</a>.</p>")!,
        ["CHISQ.TEST"] = FunctionDescriptions.TransformDocHtml(@"<p>The CHISQ.TEST function performs a Chi-squared test for independence. The Chi-squared (χ2) test statistic measures the difference between the observed and expected frequencies, representing the degree to which there is an association between two variables in a sample. For more information, see <a rel=""nofollow"" href=""#chisquare/chisqtestex"" track-name=""cross links"" track-location=""content page"" track-label=""CHISQ.TEST"">CHISQ.TEST</a>.</p>")!,
        ["CHISQ.DIST.RT"] = FunctionDescriptions.TransformDocHtml(@"<p>Returns the one-tailed probability of the chi-squared distribution.</p> <p>This function returns the chi-square probability of a right-tailed distribution, i.e. the area under the curve of the chi-square distribution to the right of a given point. For more information on the function, see <a rel=""nofollow"" href=""#chi-square/chisqdistrtex"" track-name=""cross links"" track-location=""content page"" track-label=""CHISQ.DIST.RT"">CHISQ.DIST.RT</a>.</p>")!,
        ["STDEV"] = FunctionDescriptions.TransformDocHtml(@"<p>Returns the estimate of standard deviation of a sample.</p> <p>This function returns the estimate of standard deviation of a random variable X that takes on discrete values X1, X2, …, Xn and represents a sample taken out of the entire population.</p> <p>If the entire population is taken into account, use the STDEVP function. For more information, see <a rel=""nofollow"" href=""#stddev/stdevex"" track-name=""cross links"" track-location=""content page"" track-label=""STDEV"">STDEV</a>.</p>")!,
        ["STDEVA"] = FunctionDescriptions.TransformDocHtml(@"<p>Returns the estimate of standard deviation of a sample.</p> <p>The STDEVA function, unlike the <a href=""#stddev/stdevex"" rel=""nofollow"" track-name=""cross links"" track-location=""content page"" track-label=""STDEV"">STDEV</a> function, enables you to include text, logical TRUE and FALSE in your reference arguments. The TRUE value is assigned the number '1' and the FALSE value, the number '0'. If the argument reference is empty, the argument reference is ignored. For more information on the function, see <a rel=""nofollow"" href=""#stddev/stdevaex"" track-name=""cross links"" track-location=""content page"" track-label=""STDEVA"">STDEVA</a>.</p>")!,
        ["STDEVP"] = FunctionDescriptions.TransformDocHtml(@"<p>Returns the standard deviation calculated across the entire population.</p> <p>This function returns the value of the standard deviation of a random variable X that takes on discrete values X1, X2, …, Xn and takes the entire population into account, rather than a sample taken from the entire population. For more information on the function, see <a rel=""nofollow"" href=""#stddev/stdevpex"" track-name=""cross links"" track-location=""content page"" track-label=""STDEVP"">STDEVP</a>.</p>")!,
        ["SUM"] = FunctionDescriptions.TransformDocHtml(@"<p>This function adds up all arguments in the version of C1 GrapeCity Wijmo for .NET that you are running. Arguments can be numbers, lists of numbers, ranges, references to ranges, arrays, or references to arrays. If the arguments can be interpreted as numerical values, they are used in the calculation, otherwise they are ignored.</p>
            <p>This function is defined as follows: SUM (arg1, arg2, …) and can take up to 255 arguments.</p>")!,
    };

    /// <summary>
    /// Nested divs are paired through a balancing group, so the capture ends at the closing div
    /// that belongs to the content div.
    /// </summary>
    [GeneratedRegex("<div class=\"site_main_content-doc-content\">\\s*((?>(?:(?!</?div\\b).)+|<div\\b[^>]*>(?<d>)|</div>(?<-d>))*(?(d)(?!)))\\s*</div>", RegexOptions.Singleline | RegexOptions.IgnoreCase)]
    private static partial Regex DocContentRegex();

    /// <summary>
    /// Removes a "Version Available" h2 heading together with only the first paragraph after it;
    /// the lazy ".*?" stops at the first "&lt;/p&gt;", so any later paragraphs of that section
    /// stay.
    /// </summary>
    [GeneratedRegex("<h2[^>]*>\\s*Version Available\\s*</h2>\\s*<p>.*?</p>", RegexOptions.Singleline | RegexOptions.IgnoreCase)]
    private static partial Regex VersionAvailableSectionRegex();

    /// <summary>
    /// Matches a paragraph that opens with "The following code snippet" or "The following code
    /// sample", up to its first "&lt;/p&gt;", plus the whitespace after it, so no blank gap is left
    /// behind.
    /// </summary>
    [GeneratedRegex(@"<p>\s*The following code (?:snippet|sample)\b[\s\S]*?</p>\s*", RegexOptions.Singleline | RegexOptions.IgnoreCase)]
    private static partial Regex CodeSnippetIntroParagraphRegex();

    /// <summary>
    /// Matches a div whose attributes contain the code-block class token. The lazy body ends at the
    /// first "&lt;/div&gt;" after the opening tag.
    /// </summary>
    [GeneratedRegex(@"<div\b[^>]*\btoastui-editor-ww-code-block\b[^>]*>.*?</div>", RegexOptions.Singleline | RegexOptions.IgnoreCase)]
    private static partial Regex SpreadJsCodeBlockRegex();

    /// <summary>
    /// Matches a "Code Snippet" h2 and everything after it up to the next h2 or the end of the
    /// string. The lookahead leaves the next h2 in place, so the section that follows survives the
    /// replacement.
    /// </summary>
    [GeneratedRegex("<h2[^>]*>\\s*Code Snippet\\s*</h2>[\\s\\S]*?(?=<h2\\b|$)", RegexOptions.Singleline | RegexOptions.IgnoreCase)]
    private static partial Regex CodeSnippetHeadingSectionRegex();

    /// <summary>
    /// Captures the Examples heading and its body separately, so the replacement callback can
    /// rebuild the section from the kept header and a cleaned body. The body runs to the next h2 or
    /// the end, and the lookahead does not consume that h2.
    /// </summary>
    [GeneratedRegex(@"(?is)(?<header><h2\b[^>]*>\s*Examples\s*</h2>)(?<body>[\s\S]*?)(?=<h2\b|$)")]
    private static partial Regex ExamplesSectionRegex();

    /// <summary>
    /// Matches a whole pre element, lazily to its first closing tag, plus the whitespace that
    /// follows it.
    /// </summary>
    [GeneratedRegex(@"(?is)<pre\b[^>]*>.*?</pre>\s*")]
    private static partial Regex PreCodeBlockRegex();

    /// <summary>
    /// Matches the "The following code" or "The following sample code" intro paragraph that sits in
    /// front of an example's code.
    /// </summary>
    [GeneratedRegex(@"(?is)<p>\s*The following (?:sample )?code\b[\s\S]*?</p>\s*")]
    private static partial Regex ExampleSampleCodeIntroRegex();

    /// <summary>
    /// Matches a caption paragraph that starts with "The output of the above code". The tempered
    /// token stops the match from crossing the phrase "The following example". A paragraph that
    /// goes on to introduce the next example is therefore left for
    /// ExampleInlineOutputOfCodePrefixRegex.
    /// </summary>
    [GeneratedRegex(@"(?is)<p>\s*The output of (?:the )?above code\b(?:(?!The following example)[\s\S])*?</p>\s*")]
    private static partial Regex ExampleStandaloneOutputOfCodeParagraphRegex();

    /// <summary>
    /// Keeps preceding prose (e.g. getOption index table) but removes boilerplate output
    /// captions that appear as the final paragraph before the next example.
    /// </summary>
    [GeneratedRegex(@"(?is)(<p>\s*)The output of (?:the )?above code\b[\s\S]*?(?=The following example\b)")]
    private static partial Regex ExampleInlineOutputOfCodePrefixRegex();

    /// <summary>
    /// Matches any single tag. It is used only to reduce markup to text before measuring how much
    /// prose remains.
    /// </summary>
    [GeneratedRegex(@"<[^>]+>")]
    private static partial Regex HtmlTagRegex();

    /// <summary>
    /// Anchored at the start, so only a leading "&lt;p&gt;This function " is affected. Trailing
    /// space is consumed so "&lt;p&gt;This function returns" becomes "&lt;p&gt;returns", ready for
    /// capitalization.
    /// </summary>
    [GeneratedRegex(@"^\s*<p>\s*This function\s+", RegexOptions.Singleline | RegexOptions.IgnoreCase)]
    private static partial Regex ThisFunctionPrefixRegex();

    /// <summary>
    /// Matches a whole anchor with its link text, lazily up to the first "&lt;/a&gt;". A
    /// double-quoted href lands in href1 and a single-quoted one in href2, so the callback checks
    /// one group and then the other.
    /// </summary>
    [GeneratedRegex(@"(?is)<a\b[^>]*\bhref\s*=\s*(""(?<href1>[^""]*)""|'(?<href2>[^']*)')[^>]*>.*?</a>")]
    private static partial Regex AnchorWithHrefRegex();

    /// <summary>
    /// Matches two pipes separated only by whitespace, each with whitespace outside it. This
    /// pattern appears once a linked item between two separators has been removed.
    /// </summary>
    [GeneratedRegex(@"(?i)\s\|\s*\|\s")]
    private static partial Regex ConsecutivePipeDividersRegex();

    /// <summary>
    /// Captures the paragraph opening tag, with any attributes, so the replacement "$1" keeps the
    /// tag and drops only the pipe and the whitespace around it.
    /// </summary>
    [GeneratedRegex(@"(?i)(<p[^>]*>)\s*\|\s*")]
    private static partial Regex LeadingPipeInParagraphRegex();

    /// <summary>
    /// A pipe just before "&lt;/p&gt;" is removed together with the whitespace before it, so "text
    /// | &lt;/p&gt;" becomes "text&lt;/p&gt;".
    /// </summary>
    [GeneratedRegex(@"(?i)\s*\|\s*(?=</p>)")]
    private static partial Regex TrailingPipeBeforeParagraphEndRegex();

    /// <summary>
    /// Only a bare "&lt;p&gt;" with no attributes, followed by whitespace and "&lt;/p&gt;", is
    /// removed.
    /// </summary>
    [GeneratedRegex(@"(?i)<p>\s*</p>")]
    private static partial Regex EmptyParagraphRegex();

    /// <summary>
    /// Full-page pipeline. The steps run in a fixed order: extract the content div, remove the
    /// version section, strip code, drop a leading "This function", remove rejected links, add
    /// table styles and capitalize. Capitalizing runs last because dropping the prefix can leave a
    /// lowercase word at the start.
    /// </summary>
    internal static string? TransformDocHtml(string pageContent)
    {
        // The match needs the exact class attribute on the content div, although the comparison
        // ignores case. The balancing group makes group 1 hold everything between that div's own
        // tags, including any nested divs.
        var contentMatch = DocContentRegex().Match(pageContent);
        if (!contentMatch.Success)
        {
            // A page without the content div gives an empty string, not null.
            return string.Empty;
        }

        // Trimming here matters: ThisFunctionPrefixRegex is anchored at the start, and it only
        // sees "<p>" if leading whitespace is gone.
        var content = contentMatch.Groups[1].Value.Trim();
        // Version notes are removed before anything else, so later steps never see that heading.
        content = VersionAvailableSectionRegex().Replace(content, string.Empty);
        content = StripCodeSnippetSections(content);
        // Worked example: "<p>This function returns the sum.</p>" becomes "<p>returns the
        // sum.</p>" here. The capitalization step then turns it into "<p>Returns the sum.</p>".
        content = ThisFunctionPrefixRegex().Replace(content, "<p>");
        // Links are filtered after code stripping, so anchors inside removed code blocks never
        // reach the URL parser.
        content = StripUnresolvedReferenceLinks(content);

        // Styles are added after link and pipe cleanup, so the cleanup regexes never scan the
        // inserted CSS text.
        content = InjectTableStyles(content);

        // The second trim clears whitespace left at either end by the removals above.
        return CapitalizeFirstTextCharacter(content.Trim());
    }

    /// <summary>
    /// Removes anchors whose href is not a relative docs path (e.g. broken <c>http://#topic</c> cross-links).
    /// </summary>
    internal static string StripUnresolvedReferenceLinks(string? html)
    {
        // Null or empty input is returned unchanged; the null-forgiving operator lets a null pass
        // through despite the non-nullable return type.
        if (string.IsNullOrEmpty(html))
        {
            return html!;
        }

        // Each anchor is judged on its own. Returning match.Value keeps it exactly as written, and
        // returning an empty string removes the tag and its link text together.
        html = AnchorWithHrefRegex().Replace(html, match =>
        {
            // href1 is empty both for a single-quoted href and for href="". In either case href2
            // is tried next, and that group is also empty for href="", so the parser receives an
            // empty string.
            var href = match.Groups["href1"].Value;
            if (string.IsNullOrEmpty(href))
            {
                href = match.Groups["href2"].Value;
            }

            // Only success or failure of the help-URL parse matters here. The parsed function name
            // is discarded.
            if (!FunctionDocUrls.TryParseFunctionNameFromHelpUrl(href, out _))
            {
                return string.Empty;
            }

            return match.Value;
        });

        // Removing anchors can strand the " | " separators that stood between links, so cleanup
        // always follows, even when no anchor was removed.
        return CleanupOrphanPipeDividers(html);
    }

    /// <summary>
    /// Repairs separator runs left where links were removed. It first collapses doubled pipes, then
    /// strips pipes at the start or end of a paragraph, and finally removes paragraphs that this
    /// has emptied.
    /// </summary>
    private static string CleanupOrphanPipeDividers(string html)
    {
        // Each pass shrinks a run by one pipe, because a match consumes the trailing space the
        // next pair would need. Worked example: "a | | | b" becomes "a | | b" after the first pass
        // and "a | b" after the second. The limit of five passes bounds the work on long runs.
        for (var i = 0; i < 5 && ConsecutivePipeDividersRegex().IsMatch(html); i++)
        {
            html = ConsecutivePipeDividersRegex().Replace(html, " | ");
        }

        // Handles transformed HTML where link markup was removed: "<p> | <p>" or "<p> | Next:".
        html = LeadingPipeInParagraphRegex().Replace(html, "$1");
        // This runs after the leading-pipe pass, so a paragraph that held only a pipe ends up as
        // "<p></p>" and is removed by the next line.
        html = TrailingPipeBeforeParagraphEndRegex().Replace(html, string.Empty);
        // Empty paragraphs are removed last, so paragraphs emptied by the two pipe passes above
        // are caught too.
        html = EmptyParagraphRegex().Replace(html, string.Empty);

        return html;
    }

    /// <summary>
    /// Uppercases the first alphabetic character of visible text (excludes tag names and markup tokens).
    /// </summary>
    internal static string CapitalizeFirstTextCharacter(string? html)
    {
        // Null or empty input is returned as is. The null-forgiving operator lets a null through.
        if (string.IsNullOrEmpty(html))
        {
            return html!;
        }

        // The scan works on a copy of the characters but reads tags from the original string.
        // Indices stay aligned because at most one letter changes case, and the loop stops right
        // after that change.
        var chars = html.ToCharArray();
        // Depth counter for open SkipTags elements; letters are only eligible while it is zero.
        var insideSkipTag = 0;
        var i = 0;
        // The scan alternates between skipping a whole tag and stepping over a single text
        // character. It stops at the first eligible letter or at a "<" that has no closing ">".
        while (i < chars.Length)
        {
            if (chars[i] == '<')
            {
                // A "<" with no later ">" ends the scan, and the rest of the string is returned
                // unchanged.
                var close = html.IndexOf('>', i);
                if (close < 0)
                {
                    break;
                }

                // tagSpan is the text between "<" and ">" with surrounding whitespace trimmed. For
                // "<a href='x'>" it is "a href='x'".
                var tagSpan = html.AsSpan(i + 1, close - i - 1).Trim();
                // A closing tag is recognised by its leading slash. Its name is cut at the first
                // space, so "</td >" still yields "td".
                if (tagSpan.StartsWith('/'))
                {
                    var name = tagSpan[1..].Trim();
                    var endName = name.IndexOf(' ');
                    if (endName >= 0)
                    {
                        name = name[..endName];
                    }

                    // The span is turned into a string because the frozen set is looked up by
                    // string here.
                    if (SkipTags.Contains(name.ToString()))
                    {
                        // Clamped at zero, so a stray closing tag cannot make the depth negative
                        // and block the letters after it.
                        insideSkipTag = Math.Max(0, insideSkipTag - 1);
                    }
                }
                else
                {
                    // Opening-tag branch: the name ends at the first space, and a trailing slash
                    // is removed, so "<br/>" yields "br" and "<img/>" yields "img".
                    var name = tagSpan;
                    var spaceIdx = name.IndexOf(' ');
                    if (spaceIdx >= 0)
                    {
                        name = name[..spaceIdx];
                    }

                    if (name.EndsWith('/'))
                    {
                        name = name[..^1];
                    }

                    if (SkipTags.Contains(name.ToString()))
                    {
                        // Worked example: in "<p><i>note</i> value</p>" the "i" raises the depth
                        // to 1, so "note" is skipped. "</i>" lowers it back to 0, and the "v" of
                        // "value" becomes "V".
                        insideSkipTag++;
                    }
                }

                // Resume right after ">", so tag names and attribute values are never treated as
                // visible text.
                i = close + 1;
                continue;
            }

            // Digits, punctuation and spaces are passed over. The first letter outside skipped
            // tags decides the result.
            if (insideSkipTag == 0 && char.IsLetter(chars[i]))
            {
                if (char.IsLower(chars[i]))
                {
                    // The letter is uppercased with invariant rules, so the result does not depend
                    // on the current culture.
                    chars[i] = char.ToUpperInvariant(chars[i]);
                }

                // The scan stops at the first eligible letter even when it is already uppercase.
                // Later text is never changed.
                break;
            }

            i++;
        }

        return new string(chars);
    }

    /// <summary>
    /// Adds one block of table CSS in front of the first table. The selectors are element-based, so
    /// that single block styles every table that follows in the fragment.
    /// </summary>
    private static string InjectTableStyles(string html)
    {
        // Fragments without a table come back untouched, and the case-insensitive search also
        // catches "<TABLE".
        if (!html.Contains("<table", StringComparison.OrdinalIgnoreCase))
        {
            return html;
        }

        // The index is found with the same case-insensitive search as the check above, so the
        // style block lands directly before that table tag.
        var firstTable = html.IndexOf("<table", StringComparison.OrdinalIgnoreCase);
        if (firstTable > 0)
        {
            // The style block is inserted once, at the first table only. Tables further on rely on
            // the same block.
            html = html.Insert(firstTable, "<style>\ntable {\n    width: 100%;\n    border-collapse: collapse;\n}\ntable td {\n    padding: 8px;\n    border: 1px solid #ddd;\n    word-wrap: break-word;\n    overflow-wrap: break-word;\n    white-space: normal;\n}\ntable th {\n    padding: 8px;\n    border: 1px solid #ddd;\n    background-color: #f5f5f5;\n    font-weight: bold;\n    text-align: left;\n}\ntable tbody tr:nth-child(even) {\n    background-color: #f9f9f9;\n}\ntable tbody tr:hover {\n    background-color: #f0f0f0;\n}\ntable td:last-child {\n    flex: 1;\n}\n</style>");
        }

        return html;
    }

    /// <summary>
    /// Removes "Code Snippet" sections and embedded programming examples from built-in reference HTML.
    /// </summary>
    internal static string StripCodeSnippetSections(string? html)
    {
        // Null or empty input comes back unchanged, including null.
        if (string.IsNullOrEmpty(html))
        {
            return html!;
        }

        // Code-block divs go first, so their contents cannot be mistaken for the intro or heading
        // patterns that come next.
        html = SpreadJsCodeBlockRegex().Replace(html, string.Empty);
        html = CodeSnippetIntroParagraphRegex().Replace(html, string.Empty);
        // This removes the "Code Snippet" heading and everything up to the next h2, so any code or
        // prose left in that section goes too.
        html = CodeSnippetHeadingSectionRegex().Replace(html, string.Empty);
        // Examples sections are handled last and more gently, because they can hold prose worth
        // keeping.
        html = StripProgrammingExamplesFromExamplesSection(html);

        // Trimmed because the removals can leave whitespace at either end.
        return html.Trim();
    }

    /// <summary>
    /// Removes standalone "The following code sample" / "The output of the above code" blocks while
    /// preserving longer Examples prose (e.g. getOption functions that include an index table).
    /// </summary>
    internal static string StripProgrammingExamplesFromExamplesSection(string? html)
    {
        // Null or empty input is returned unchanged.
        if (string.IsNullOrEmpty(html))
        {
            return html!;
        }

        // Each Examples section is rewritten on its own, and the content outside those sections is
        // left untouched.
        return ExamplesSectionRegex().Replace(html, match =>
        {
            var body = match.Groups["body"].Value;
            // Pre blocks and code-block divs are removed before the intro captions, so the
            // captions become the only remains of each example.
            body = PreCodeBlockRegex().Replace(body, string.Empty);
            body = SpreadJsCodeBlockRegex().Replace(body, string.Empty);
            body = ExampleSampleCodeIntroRegex().Replace(body, string.Empty);
            // The inline pass runs before the standalone one. It keeps the captured "<p>", so text
            // from "The following example" onward still opens a paragraph. Worked example: "<p>The
            // output of above code is shown. The following example uses X.</p>" becomes "<p>The
            // following example uses X.</p>".
            body = ExampleInlineOutputOfCodePrefixRegex().Replace(body, "$1");
            // This removes output captions that are not followed by "The following example" in the
            // same paragraph.
            body = ExampleStandaloneOutputOfCodeParagraphRegex().Replace(body, string.Empty);

            // When too little text is left, the header is dropped as well, so no empty "Examples"
            // heading remains.
            if (!ExamplesBodyHasMeaningfulContent(body))
            {
                return string.Empty;
            }

            // The original header is kept as written, followed by the cleaned body.
            return match.Groups["header"].Value + body;
        });
    }

    /// <summary>
    /// Decides whether a cleaned Examples body still says anything. It measures visible text after
    /// tags are removed, entities are decoded and whitespace is collapsed.
    /// </summary>
    private static bool ExamplesBodyHasMeaningfulContent(string? body)
    {
        // An empty or whitespace-only body fails without any parsing.
        if (string.IsNullOrWhiteSpace(body))
        {
            return false;
        }

        // Tags become spaces, not nothing, so words in adjacent elements do not merge into a
        // single longer word.
        var text = HtmlTagRegex().Replace(body, " ");
        // Entities are decoded before counting, so "&nbsp;" counts as one character rather than
        // six.
        text = WebUtility.HtmlDecode(text);
        // After collapsing, a decoded non-breaking space counts as whitespace too. Worked example:
        // "<p>See table.</p>" leaves "See table.", which is 10 characters, below the threshold of
        // 12, so the section is dropped.
        text = Regex.Replace(text, @"\s+", " ").Trim();
        return text.Length >= 12;
    }

    /// <summary>
    /// Strips snippets and prepends an H1 header matching the function name (editor help / tooltip).
    /// </summary>
    public static string? FormatReferenceDescription(string functionName, string? descriptionHtml)
    {
        // A null description passes through both steps as null, and the result is then the bare
        // title header.
        var body = StripCodeSnippetSections(descriptionHtml);
        body = StripUnresolvedReferenceLinks(body);
        // Unlike GetDescription, this path does not capitalize the first letter.
        return WithFunctionTitleHeader(functionName, body);
    }

    public static string? WithFunctionTitleHeader(string functionName, string? descriptionHtml)
    {
        // With a blank name the description is returned unchanged, even if it is null.
        if (string.IsNullOrWhiteSpace(functionName))
        {
            return descriptionHtml;
        }

        // The name is HTML-encoded, so "A<B" is shown as "A&lt;B" instead of being read as markup.
        var name = WebUtility.HtmlEncode(functionName.Trim());
        // Null or empty descriptions give a header with no body and no trailing newline.
        if (string.IsNullOrEmpty(descriptionHtml))
        {
            return $"<h1>{name}</h1>";
        }

        // Worked example: "SUM" with "<p>Adds</p>" gives "<h1>SUM</h1>\n<p>Adds</p>".
        return $"<h1>{name}</h1>\n{descriptionHtml}";
    }

    /// <summary>
    /// Built-in editor help HTML for curated functions.
    /// </summary>
    public static string GetDescription(string functionName)
    {
        // A blank name gives an empty string, never null.
        if (string.IsNullOrWhiteSpace(functionName))
        {
            return string.Empty;
        }

        // Curated entries take priority. The lookup is ordinal and case-sensitive, so "sum" does
        // not find "SUM".
        if (ManualHtmlDescriptions.TryGetValue(functionName, out var manual))
        {
            // Link stripping and capitalization run on every call, and the result is not cached.
            return CapitalizeFirstTextCharacter(StripUnresolvedReferenceLinks(manual));
        }

        // The built-in table is checked only when there is no curated entry. Unknown names give an
        // empty string.
        return BuiltInDescriptions.TryGetValue(functionName, out var builtIn)
            ? CapitalizeFirstTextCharacter(StripUnresolvedReferenceLinks(builtIn))
            : string.Empty;
    }
}
