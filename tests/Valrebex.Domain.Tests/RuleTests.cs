/*
 * Tests single rules on their own: excluding a calibration point, reading a fitted curve
 * backwards, picking a plot fit, measuring a peak on a baseline, applying sample extraction rules
 * in order, choosing one result per sample key, and keeping method key names consistent. Most
 * tests build a small model with the shared ModelFactory and call one helper or service directly.
 * The first test starts from a processed DomainData batch instead.
 */
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Calibration;
using Valrebex.Core.DataTypes;
using Valrebex.Core.Enums;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Services;
using Valrebex.Shared.Core.Types;

namespace Valrebex.Domain.Tests;

/// <summary>The rules the jobs rest on: curve points, curve reading, peak widths, rule order, key picks.</summary>
public class RuleTests
{
    private static ServiceProvider Services => DomainData.Services;

    [Fact]
    public void PointSwitchedOffStaysOutOfTheCurveThroughRecalibration()
    {
        using var data = new DomainData();
        Batch batch = data.BuildBatch();
        Quant quant = batch.Method!.AnalyteList.Single(a => a.Name == "Target").QuantList.Single();
        Compound l3 = batch.Samples.Single(s => s.Name == "Cal L3").CompoundList.Single(c => c.Analyte == quant.Analyte);
        BracketPoint point = quant.CalBrackets[0].BracketPoints.Single(p => p.DoseName == "L3");

        // After the switch, FindReplacements and then SaveDisabledOverrides run on the quant
        // before any recalibration.
        point.Use = false;
        Services.BracketPointReplacementService.FindReplacements(quant);
        quant.SaveDisabledOverrides();
        Services.CalculationService.CalibrateAndQuantitate(l3, recalibrate: true);
        // A second recalibration shows the point stays off after the bracket is rebuilt again, not
        // only after the first pass.
        Services.CalculationService.CalibrateAndQuantitate(l3, recalibrate: true);

        CalBracket bracket = quant.CalBrackets[0];
        Assert.Equal(["L1", "L2"], bracket.GetEffectiveResponses().Select(r => r.DisplayDoseName).Order());
        Assert.False(bracket.BracketPoints.Single(p => p.DoseName == "L3").Use);
        // L3 is now above the curve's highest point, so it is flagged, yet still read from the curve.
        Result l3Result = l3.Sample!.FindResult(quant)!;
        // 4.0 lies above 2.0, the L2 point, which is now the highest point left in the curve.
        Assert.Equal((ReviewFlag.Above, 4.0), (l3Result.ConcentrationFlag, Math.Round(l3Result.Concentration, 1)));
    }

    [Theory]
    [InlineData(CurveFit.Linear, 2.0, 3.0, 0.0, 11.0, 3.0)]
    [InlineData(CurveFit.Point, 2.0, 3.0, 0.0, 12.0, 4.0)]
    // y = 1 + 2x + x²: y = 9 on the rising branch is x = 2, not the root -4.
    [InlineData(CurveFit.Quadratic, 1.0, 2.0, 1.0, 9.0, 2.0)]
    // The curve never reaches y = -1: no amount.
    [InlineData(CurveFit.Quadratic, 1.0, 2.0, 1.0, -1.0, double.NaN)]
    public void CurveIsReadBackwardsOnItsRisingBranch(CurveFit fit, double b0, double b1, double b2, double response, double amount)
    {
        Assert.Equal(amount, CalibrationCurveForward.NormalizedAmount(b0, b1, b2, fit, response), 9);
    }

    [Fact]
    public void PlotFitKeepsPointAndQuadraticExceptForInternalStandards()
    {
        // The cases fix the mapping: Quadratic is kept with false and becomes Linear with true,
        // Point is kept with true, and Power and a missing fit both become Linear.
        Assert.Equal(
            [CurveFit.Quadratic, CurveFit.Point, CurveFit.Linear, CurveFit.Linear, CurveFit.Linear],
            [
                OfficialCalibrationCurve.ResolvePlotFit(false, CurveFit.Quadratic), OfficialCalibrationCurve.ResolvePlotFit(true, CurveFit.Point),
                OfficialCalibrationCurve.ResolvePlotFit(true, CurveFit.Quadratic), OfficialCalibrationCurve.ResolvePlotFit(false, CurveFit.Power),
                OfficialCalibrationCurve.ResolvePlotFit(false, null)
            ]);
    }

    [Fact]
    public void PeakWidthsAndTailingAreMeasuredAboveTheBaseline()
    {
        // A triangle on a baseline of 5: it rises from 0 at t=1 to 100 at t=2 and falls back to 0 at t=4.
        double[] xs = Enumerable.Range(0, 501).Select(i => i * 0.01).ToArray();
        // At t = 1.5 the value is 5 + 50 = 55, and at t = 3 it is 5 + 100 · 1 / 2 = 55: these are
        // the half-height points.
        double[] ys = xs.Select(x => 5 + (x < 1 ? 0 : x < 2 ? 100 * (x - 1) : x < 4 ? 100 * (4 - x) / 2 : 0)).ToArray();
        var batch = new Batch();
        Method method = BatchMethod.GetOrCreateMethod(batch, Services.ModelFactory);
        Analyte analyte = Services.ModelFactory.CreateAnalyte(method, new AnalyteName(method.AnalyteNameList) { Name = "T" });
        Compound compound = Services.ModelFactory.CreateCompound(Services.ModelFactory.CreateSample(batch), analyte);
        Signal signal = Services.ModelFactory.CreateSignal(compound, Services.ModelFactory.CreateChannel(analyte));
        signal.SignalPoints = new SignalPoints(xs, ys);
        Peak peak = Services.ModelFactory.CreatePeak(signal);
        // The original integration is stored first, and only the current one's bounds are then
        // moved, so Integrate works on a manual window.
        Services.PeakIntegrationService.StoreOriginalIntegration(peak);
        (peak.CurrentIntegration!.BegX, peak.CurrentIntegration.EndX) = (0.5, 4.5);

        // The window 0.5 to 4.5 starts and ends on the flat baseline, so both baseline ends read
        // 5.
        Services.PeakIntegrationService.Integrate(peak, true);

        Assert.True(peak.IsManualIntegrated);
        Assert.Equal((5.0, 5.0), (peak.BegB, peak.EndB));
        // The area above the baseline is the triangle ½ · 3 · 100 = 150. The height 100 is
        // measured from the baseline, while MaxSignal 105 is the raw top at t = 2.
        Assert.Equal((150.0, 100.0, 2.0, 105.0), (Math.Round(peak.Area, 6), Math.Round(peak.Height, 6), peak.Time, peak.MaxSignal));
        // At half height, 50, the sides cross at t = 1.5 and t = 3, a width of 1.5.
        Assert.Equal(1.5, peak.FwAt50, 6);
        // At 5 percent height, 5, the sides cross at t = 1.05 and t = 3.9, a width of 2.85.
        Assert.Equal(2.85, peak.FwAt5, 6);
        // The tailing is the 5 percent width over twice its front half (2 − 1.05 = 0.95): 2.85 /
        // 1.9 = 1.5.
        Assert.Equal(2.85 / (2 * 0.95), peak.Symmetry, 6);
        // The automatic integration stays unmeasured (NaN) after the manual integration.
        Assert.True(double.IsNaN(peak.AutoIntegration!.Area));
    }

    [Fact]
    public void ExtractionRulesRunInOrderAndABadExpressionIsSkipped()
    {
        var batch = new Batch();
        Method method = BatchMethod.GetOrCreateMethod(batch, Services.ModelFactory);
        BatchMethod.SetBatchMethod(batch, method);
        // For "Cal L 2 repeat", the groups L and 2 give L-2.
        DomainData.AddRule(method, SampleExtractionTarget.Dose, @"Cal\s+(\w+)\s+(\d)", "$1-$2");
        // An unparsable pattern; the result shows it is skipped, neither overwriting L-2 nor
        // stopping the later rules.
        DomainData.AddRule(method, SampleExtractionTarget.Dose, @"(", "never");
        DomainData.AddRule(method, SampleExtractionTarget.SampleType, @"^Cal", "Calibration");
        // Both type rules match, and the sample ends with the later one, QC.
        DomainData.AddRule(method, SampleExtractionTarget.SampleType, @"repeat", "QC");
        // Switched off with Use = false, so AcqKey stays empty although the pattern would match
        // "Cal ".
        DomainData.AddRule(method, SampleExtractionTarget.AcqKey, @"^(\w+)\s", string.Empty).Use = false;
        Sample sample = Services.ModelFactory.CreateSample(batch);
        sample.Name = "Cal L 2 repeat";

        SampleExtractionMatching.Apply(sample, method);

        Assert.Equal(("L-2", "QC", string.Empty), (sample.DoseName, sample.SampleType, sample.AcqKey));
        // The QC type maps to the quality-control category.
        Assert.Equal(SampleType.QualityControl, sample.GetSampleAnalysisCategory());
    }

    [Fact]
    public void SampleKeyPicksTheLowestDilutionWithinTheCurveUnlessPinned()
    {
        var batch = new Batch();
        Method method = BatchMethod.GetOrCreateMethod(batch, Services.ModelFactory);
        BatchMethod.SetBatchMethod(batch, method);
        Analyte analyte = Services.ModelFactory.CreateAnalyte(method, new AnalyteName(method.AnalyteNameList) { Name = "T" });
        Quant quant = Services.ModelFactory.CreateQuant(analyte);
        // Every result shares quant key T and sample key S1, so all three compete for one reported
        // value.
        quant.QntKey = "T";
        // Builds one sample at the given dilution, with one selected candidate, and forces
        // concentration 1 and the given flag onto its result.
        Result Run(double dilution, ReviewFlag flag)
        {
            Sample sample = Services.ModelFactory.CreateSample(batch);
            (sample.SmpKey, sample.Dilution) = ("S1", dilution);
            Compound compound = Services.ModelFactory.CreateCompound(sample, analyte);
            Candidate candidate = Services.ModelFactory.CreateCandidate(Services.ModelFactory.CreatePeak(
                Services.ModelFactory.CreateSignal(compound, Services.ModelFactory.CreateChannel(analyte))), compound, true, true);
            Valrebex.Core.Services.PeakSelectionService.SelectAutomatically(compound);
            // Setting AutoSelectedCandidate after SelectAutomatically makes this candidate the
            // selected one, whatever that call chose.
            compound.AutoSelectedCandidate = candidate;
            Result result = candidate.ResultList.Single();
            (result.Concentration, result.ConcentrationFlag) = (1, flag);
            return result;
        }

        // Dilution 1 is above the curve, so the lowest dilution within the curve is 10, not 100.
        Result aboveCurve = Run(1, ReviewFlag.Above), diluted = Run(10, ReviewFlag.Ok), moreDiluted = Run(100, ReviewFlag.Ok);
        Services.SmpKeySelectionService.RecomputeAuto(batch.Samples);
        bool[] auto = [aboveCurve.IsSelectedForSmpKey, diluted.IsSelectedForSmpKey, moreDiluted.IsSelectedForSmpKey];

        // A manual pin on dilution 100 replaces the automatic pick on the next recompute.
        moreDiluted.IsManualSelectedForSmpKey = true;
        Services.SmpKeySelectionService.RecomputeAuto(batch.Samples);

        Assert.Equal([false, true, false], auto);
        Assert.Equal([false, false, true], [aboveCurve.IsSelectedForSmpKey, diluted.IsSelectedForSmpKey, moreDiluted.IsSelectedForSmpKey]);
    }

    [Fact]
    public void MethodMastersKeepOneDefaultKeyAndOrderDosesNaturally()
    {
        var batch = new Batch();
        Method method = BatchMethod.GetOrCreateMethod(batch, Services.ModelFactory);
        // Two keys, both marked as default.
        _ = new AcqKeyName(method.AcqKeyList) { Name = "1", Default = true };
        _ = new AcqKeyName(method.AcqKeyList) { Name = "7", Default = true };

        // The first default, 1, is kept, and the default flag on 7 is cleared.
        AcqKeyName key = BatchMethod.EnsureDefaultAcqKeyName(method);

        Assert.Equal(("1", 1), (key.Name, method.AcqKeyList.Count(a => a.Default)));
        // The next numeric key is one past the highest: 7 + 1 = 8.
        Assert.Equal("8", BatchMethod.ProposeNextNumericAcqKey(method));
        // Case is ignored and numbers inside names compare by value: Dose2 comes before dose10
        // since 2 < 10, and both come before L1.
        Assert.Equal(["Dose2", "dose10", "L1"], new[] { "dose10", "L1", "Dose2" }.Order(DoseNames.NameComparer));
    }
}
