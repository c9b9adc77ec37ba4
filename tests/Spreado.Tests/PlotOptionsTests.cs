/*
 * Checks the plot option classes that are stored as JSON: their round trip through ToJson and
 * TryParseJson, defaults and clamping when parsing, and the default fallback for text that isn't
 * an options object. Other tests cover the small mappings that plots use: the peak-label font size
 * rule, the calibration fit and forced-origin mapping, and how a plot scope matches a sample path
 * and compound name. Each test builds its own objects.
 */
using Fast.Chart.Charts;
using Spreado.Functions.Visual;
using Spreado.Plots;
using Valrebex.Core.Enums;
using Valrebex.Core.Models.Method;

namespace Spreado.Tests;

/// <summary>The plot options stored as JSON in the workbook settings sheet, and how plots map their settings.</summary>
public class PlotOptionsTests
{
    [Fact]
    public void OptionsRoundTripThroughTheirJson()
    {
        var options = VCompoundPlotOptions.CreateDefault();
        options.HideAxis = true;
        options.ChromatogramShowRtLimitLines = true;
        options.Layout.XAxisTitle = " min ";
        options.Layout.AxisFontSize = 12;
        // Normalize runs before the first ToJson, so the trimmed title "min" is already in both
        // JSON strings being compared.
        options.Normalize();

        Assert.True(VCompoundPlotOptions.TryParseJson(options.ToJson(), out var read));

        // Comparing the JSON texts checks every member at once.
        Assert.Equal(options.ToJson(), read.ToJson());
        Assert.Equal((true, true, "min", 12.0), (read.HideAxis, read.ChromatogramShowRtLimitLines, read.Layout.XAxisTitle, read.Layout.AxisFontSize));
    }

    [Fact]
    public void ParsedOptionsKeepDefaultsForMissingMembersAndAreNormalized()
    {
        // Member names match regardless of case ("hideAxis"). Out-of-range sizes are clamped (500
        // to 120, -3 to 0), a null Label becomes empty, and missing members keep their defaults.
        Assert.True(VCalibrationPlotOptions.TryParseJson("""{"hideAxis":true,"Layout":{"TitleFontSize":500,"AxisFontSize":-3,"Label":null}}""", out var calibration));
        // A null Layout is replaced by a default layout rather than left null.
        Assert.True(VSamplePlotOptions.TryParseJson("""{"Layout":null}""", out var sample));

        Assert.Equal((true, true), (calibration.HideAxis, calibration.CalibrationShowRegression));
        Assert.Equal((120.0, 0.0, string.Empty, true), (calibration.Layout.TitleFontSize, calibration.Layout.AxisFontSize, calibration.Layout.Label, calibration.Layout.ShowTitle));
        Assert.True(sample.Layout.ShowXAxis);
    }

    [Fact]
    public void TextThatIsNoOptionsObjectGivesFalseAndDefaults()
    {
        // Truncated JSON returns false but still yields default options rather than null.
        Assert.False(VQualifierPlotOptions.TryParseJson("{\"HideAxis\":", out var truncated));
        Assert.False(VSamplePlotOptions.TryParseJson("  ", out var blank));
        // A JSON array is valid JSON but not an object, so it also fails.
        Assert.False(VSamplePlotOptions.TryParseJson("[1]", out _));

        Assert.Equal(VQualifierPlotOptions.CreateDefault().ToJson(), truncated.ToJson());
        Assert.False(blank.HideAxis);
    }

    [Fact]
    public void QualifierOptionsGiveTheirOwnCopyOfCompoundStyling()
    {
        var qualifier = VQualifierPlotOptions.CreateDefault();
        qualifier.HideAxis = true;
        qualifier.ShowPeakLabels = false;
        qualifier.Layout.Label = "Q";

        // The copy has its own Layout, so changing its label leaves "Q" on the qualifier.
        VCompoundPlotOptions compound = qualifier.ToCompoundStyleOptions();
        compound.Layout.Label = "changed";

        Assert.Equal((true, false), (compound.HideAxis, compound.ShowPeakLabels));
        Assert.Equal("Q", qualifier.Layout.Label);
    }

    [Theory]
    [InlineData(9, 12, 9)]
    [InlineData(0, 12, 11)]
    [InlineData(0, 8, 8)]
    [InlineData(200, 0, 96)]
    [InlineData(0, 0, 0)]
    public void PeakLabelFontFollowsTheAxisFontUnlessSet(double peakLabel, double axis, double expected) =>
        Assert.Equal(expected, VSamplePlotLayout.ResolvePeakLabelFontSize(peakLabel, axis));

    [Fact]
    public void CalibrationPlotDrawsPointFitsAndIstdCurvesLinearThroughTheOrigin()
    {
        var quant = new Quant(new Valrebex.Core.Models.ItemList<Quant>()) { CurveFit = CurveFit.Point, CurveOrigin = CurveOrigin.Include };

        // Point fits draw as linear, and an ISTD curve (first argument true) is linear whatever
        // its fit.
        Assert.Equal(CalibrationFit.Linear, CalibrationChartFit.MapFit(false, CurveFit.Point));
        Assert.True(CalibrationChartFit.MapForceOrigin(false, quant));
        Assert.Equal(CalibrationFit.Quadratic, CalibrationChartFit.MapFit(false, CurveFit.Quadratic));
        Assert.Equal(CalibrationFit.Linear, CalibrationChartFit.MapFit(true, CurveFit.Quadratic));
        quant.CurveFit = CurveFit.Linear;
        // With CurveOrigin still Include, moving the fit from Point to Linear turns the forced
        // origin off.
        Assert.False(CalibrationChartFit.MapForceOrigin(false, quant));
        // An ISTD curve is forced through the origin even when no quant is given.
        Assert.True(CalibrationChartFit.MapForceOrigin(true, null));
    }

    [Fact]
    public void PlotScopeMatchesItsCompoundAndSamplePlotsMatchTheirSample()
    {
        var compoundPlot = new ValrebexPlotScope(PlotKind.Compound, "run/s1.d", "Target", 0);
        var samplePlot = new ValrebexPlotScope(PlotKind.Sample, "run\\s1.d", string.Empty, 0);

        // Matching ignores case and slash direction; a compound plot needs both the path and the
        // compound name to match.
        Assert.True(compoundPlot.MatchesCompound("RUN\\S1.D", "target"));
        Assert.False(compoundPlot.MatchesCompound("run\\s1.d", "ISTD"));
        Assert.False(compoundPlot.MatchesCompound("run\\s2.d", "Target"));
        // A sample plot has an empty compound name, so it matches any compound of its sample.
        Assert.True(samplePlot.MatchesCompound("run/s1.d", "ISTD"));
    }
}
