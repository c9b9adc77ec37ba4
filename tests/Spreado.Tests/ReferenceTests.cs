/*
 * Covers the designer's reference help text, the in-app link format for names and references, the
 * fallback chain for name descriptions, the current selection behind Q.CurrentSample and
 * Q.CurrentCompound, and the sample path comparison helpers. The selection test sets
 * SelectionContext's values on the test thread. It then checks that a thread override made under
 * BeginThreadOverride is seen only on the thread that made it.
 */
using Spreado.Data;
using Spreado.Design;
using Spreado.Functions.Metadata;
using Spreado.Infrastructure;

namespace Spreado.Tests;

/// <summary>The designer's reference help, its in-app links, and the selection that Q.CurrentSample and Q.CurrentCompound stand for.</summary>
public class ReferenceTests
{
    [Fact]
    public void ReferenceHelpUsesTheCuratedPageOrBuildsOneFromTheRow()
    {
        // Q.Compound has a curated page, so its "x" and "y" fields don't appear; MyName has none,
        // so its page is built from the row's own fields.
        string curated = ValrebexReferenceDescriptions.FormatReferenceDescription(new ValrebexReferenceInfo("Q.Compound", "Function", "x", "y"));
        string built = ValrebexReferenceDescriptions.FormatReferenceDescription(new ValrebexReferenceInfo("MyName", "Name", "A <b>", " =F(1) "));

        Assert.StartsWith("<h1>Q.Compound</h1>", curated);
        Assert.Contains("=Q.Compound(propertyPath, [sample], [compound])", curated);
        // In the built page the description is HTML-escaped and the example is trimmed.
        Assert.Equal("<h1>MyName</h1>\n<p>A &lt;b&gt;</p><p><b>Kind:</b> Name</p><h2>Example</h2><p><code>=F(1)</code></p>", built);
    }

    [Fact]
    public void InAppLinksRoundTripNamesFunctionsAndBuiltInHelp()
    {
        // The name is trimmed on its way through the URL.
        Assert.True(ValrebexReferenceDescriptions.TryParseNameFromUrl(ValrebexReferenceDescriptions.BuildInAppNameUrl(" Peak ", "AutoInt.Area"), out var source, out var property));
        Assert.Equal(("Peak", "AutoInt.Area"), (source, property));
        // A slash inside a reference name survives the URL round trip.
        Assert.True(ValrebexReferenceDescriptions.TryParseReferenceNameFromUrl(ValrebexReferenceDescriptions.BuildInAppReferenceUrl("Q.A/B"), out var reference));
        Assert.Equal("Q.A/B", reference);
        // Name URLs and reference URLs are told apart, so a name URL does not parse as a
        // reference.
        Assert.False(ValrebexReferenceDescriptions.TryParseReferenceNameFromUrl(ValrebexReferenceDescriptions.BuildInAppNameUrl("Peak", "Area"), out _));
        Assert.True(FunctionDocUrls.TryParseFunctionNameFromHelpUrl(FunctionDocUrls.GetHelpUrl("VLOOKUP"), out var function));
        Assert.Equal("VLOOKUP", function);
    }

    [Fact]
    public void NameDescriptionsPreferTheCuratedSummaryThenTheColumnTooltipThenTheGridTooltip()
    {
        // The lookup ignores case, and the curated summary wins over the tooltip.
        Assert.Equal(ValrebexNameDescriptions.GetSummary("Batch", "Name"), ReferenceNameDescriptions.Resolve("batch", "name", "tip"));
        // Peak.Nothing has no curated summary, so the trimmed tooltip is returned.
        Assert.Equal("tip", ReferenceNameDescriptions.Resolve("Peak", "Nothing", " tip "));
        Assert.Equal("Coefficient of determination of the curve.", ReferenceNameDescriptions.Resolve("CalBracket", "R2", null));
        // PropertyKey compares both parts ignoring case.
        Assert.True(ReferenceNameDescriptions.PropertyKey.Equals(("Peak", "AREA"), ("peak", "Area")));
        Assert.Contains("=Q.Sample(\"Comment\", Q.CurrentSample)", ValrebexNameDescriptions.FormatHelp("Sample", "Comment", string.Empty));
    }

    [Fact]
    public void SelectionMacrosAndBlanksResolveToTheActiveSelectionOfTheThread()
    {
        SelectionContext.CurrentSampleRelativePath = "run\\s1.d";
        SelectionContext.CurrentCompoundName = "Target";
        string? seenOnRefresh = null;

        var refresh = new Thread(() =>
        {
            // Inside this scope, the assignment below applies only to this thread; the test thread
            // still resolves run\s1.d afterwards.
            using (SelectionContext.BeginThreadOverride())
            {
                SelectionContext.CurrentSampleRelativePath = "run\\s2.d";
                // The macro is recognized after trimming and regardless of case.
                seenOnRefresh = SelectionContext.ResolveSamplePath(" q.currentsample ");
            }
        });
        refresh.Start();
        // Join runs before the asserts, so seenOnRefresh has already been written.
        refresh.Join();

        Assert.Equal("run\\s2.d", seenOnRefresh);
        // Blank text resolves to the current sample.
        Assert.Equal("run\\s1.d", SelectionContext.ResolveSamplePath(""));
        // The array form of a blank gives null instead of the current sample.
        Assert.Null(SelectionContext.ResolveSamplePathFromArray(" "));
        Assert.Equal("Target", SelectionContext.ResolveCompoundName("Q.CurrentCompound"));
        // Any other text is trimmed and returned as it is.
        Assert.Equal("x.d", SelectionContext.ResolveSamplePath(" x.d "));
    }

    [Fact]
    public void SamplePathsMatchByNormalizedPathOrFileNameAndBlanksNeverMatch()
    {
        // Paths compare after trimming, ignoring case and slash direction.
        Assert.True(PathHelper.PathsEqual(" Run/S1.d ", "run\\s1.D"));
        // Blank paths never count as equal, even to each other.
        Assert.False(PathHelper.PathsEqual(" ", " "));
        // A bare file name matches the same file under a folder; a different folder and file does
        // not.
        Assert.True(PathHelper.SampleTextMatches("s1.d", "run\\s1.d"));
        Assert.False(PathHelper.SampleTextMatches("run2\\s2.d", "run\\s1.d"));
        Assert.Equal("s1.d", PathHelper.GetFileName("a/b/s1.d"));
    }
}
