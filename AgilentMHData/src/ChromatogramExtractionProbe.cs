/*
 * Extracts a single chromatogram from a data file by turning mass, time and instrument-setting
 * windows into one filter request. Both public entry points take the acquisition mode from the
 * caller or detect it from the file, then share ProbeInternal. ProbeInternal opens the sample
 * index, builds the request through BuildFilter and CreateChromFilter, and converts the float
 * intensities to double. If the index fails to open or extraction yields nothing, the result has
 * zero counts, null arrays and a "no chromatogram" message.
 */
using System;
using System.Collections.Generic;
using Valrebex.Shared.Core.Enums;

namespace AgilentMHData;

public static class ChromatogramExtractionProbe
{
    /// <summary>
    /// Reads the window centred on rt with the given begin and end offsets, but only while
    /// restrictTimeRange is true; a supplied mode skips detection entirely.
    /// </summary>
    public static ChromatogramProbeResult Probe(
        string dataFilePath,
        double rt,
        double beginOffsetTime,
        double endOffsetTime,
        double mass1,
        double mass1BeginOffset,
        double mass1EndOffset,
        double mass2,
        double mass2BeginOffset,
        double mass2EndOffset,
        double? collisionEnergy = null,
        IonPolarity? ionPolarity = null,
        double? fragmentorVoltage = null,
        bool restrictTimeRange = true,
        AgilentAcquisitionMode? mode = null)
        => ProbeInternal(
            dataFilePath,
            mode ?? AgilentAcquisitionModeDetector.GetMode(dataFilePath),
            rt,
            beginOffsetTime,
            endOffsetTime,
            mass1,
            mass1BeginOffset,
            mass1EndOffset,
            mass2,
            mass2BeginOffset,
            mass2EndOffset,
            collisionEnergy,
            ionPolarity,
            fragmentorVoltage,
            restrictTimeRange);

    /// <summary>
    /// Always returns a one-element list; rt and its offsets are passed as zero but never used,
    /// because restrictTimeRange is false and no time window is set, so the whole run is read.
    /// </summary>
    public static IReadOnlyList<ChromatogramProbeResult> ProbeAllChromatograms(
        string dataFilePath,
        double mass1,
        double mass1BeginOffset,
        double mass1EndOffset,
        double mass2,
        double mass2BeginOffset,
        double mass2EndOffset,
        double? collisionEnergy = null,
        IonPolarity? ionPolarity = null,
        double? fragmentorVoltage = null,
        AgilentAcquisitionMode? mode = null)
        => [ProbeInternal(
            dataFilePath,
            mode ?? AgilentAcquisitionModeDetector.GetMode(dataFilePath),
            0,
            0,
            0,
            mass1,
            mass1BeginOffset,
            mass1EndOffset,
            mass2,
            mass2BeginOffset,
            mass2EndOffset,
            collisionEnergy,
            ionPolarity,
            fragmentorVoltage,
            restrictTimeRange: false)];

    private static ChromatogramProbeResult ProbeInternal(
        string dataFilePath,
        AgilentAcquisitionMode mode,
        double rt,
        double beginOffsetTime,
        double endOffsetTime,
        double mass1,
        double mass1BeginOffset,
        double mass1EndOffset,
        double mass2,
        double mass2BeginOffset,
        double mass2EndOffset,
        double? collisionEnergy,
        IonPolarity? ionPolarity,
        double? fragmentorVoltage,
        bool restrictTimeRange)
    {
        // Treats None as MRM, so the request gets collision energy and fragmentor windows like an
        // MRM filter.
        if (mode == AgilentAcquisitionMode.None)
            mode = AgilentAcquisitionMode.Mrm;

        var index = GalriRel.SampleIndex.TryOpen(dataFilePath);
        // A file that cannot be opened gives the same empty result as a failed extraction, so
        // callers cannot tell the two apart.
        if (index == null)
            return new ChromatogramProbeResult(0, 0, null, null, "no chromatogram");

        var request = BuildFilter(mode, mass1, mass1BeginOffset, mass1EndOffset, mass2, mass2BeginOffset, mass2EndOffset,
            collisionEnergy, ionPolarity, fragmentorVoltage, restrictTimeRange, rt, beginOffsetTime, endOffsetTime);
        // An extraction that succeeds but returns zero time points also counts as no chromatogram.
        if (!index.TryExtract(request, out var times, out var intensitiesFloat) || times.Length == 0)
            return new ChromatogramProbeResult(0, 0, null, null, "no chromatogram");

        // Widens each float intensity to double one for one, so the intensities stay index-aligned
        // with times.
        var intensities = Array.ConvertAll(intensitiesFloat, f => (double)f);
        // A success reports 1 in the first field and the number of time points in the second.
        return new ChromatogramProbeResult(1, times.Length, times, intensities, null);
    }

    private static GalriRel.ChromRequest BuildFilter(
        AgilentAcquisitionMode mode,
        double mass1,
        double mass1BeginOffset,
        double mass1EndOffset,
        double mass2,
        double mass2BeginOffset,
        double mass2EndOffset,
        double? collisionEnergy,
        IonPolarity? ionPolarity,
        double? fragmentorVoltage,
        bool restrictTimeRange,
        double rt = 0,
        double beginOffsetTime = 0,
        double endOffsetTime = 0)
    {
        var request = CreateChromFilter(mode);

        // A mass1 of zero or below leaves the precursor unfiltered, while the product window is
        // always applied.
        if (mass1 > 0)
            request.Precursor = GalriRel.Window.Around(mass1, mass1BeginOffset, mass1EndOffset);
        request.Product = GalriRel.Window.Around(mass2, mass2BeginOffset, mass2EndOffset);

        // SIM requests never get collision energy or fragmentor windows, whatever values were
        // passed.
        if (mode != AgilentAcquisitionMode.Sim)
        {
            // A non-wildcard value becomes a window extending the spec's Tolerance on both sides
            // of it.
            if (!Valrebex.Shared.Core.Types.CollisionEnergySpec.IsWildcard(collisionEnergy))
                request.CollisionEnergy = GalriRel.Window.Around(collisionEnergy.GetValueOrDefault(), Valrebex.Shared.Core.Types.CollisionEnergySpec.Tolerance, Valrebex.Shared.Core.Types.CollisionEnergySpec.Tolerance);
            if (!Valrebex.Shared.Core.Types.FragmentorVoltageSpec.IsWildcard(fragmentorVoltage))
                request.FragmentorVoltage = GalriRel.Window.Around(fragmentorVoltage.GetValueOrDefault(), Valrebex.Shared.Core.Types.FragmentorVoltageSpec.Tolerance, Valrebex.Shared.Core.Types.FragmentorVoltageSpec.Tolerance);
        }

        // A wildcard polarity is sent as 0; otherwise the enum's integer value is sent.
        request.Polarity = Valrebex.Shared.Core.Types.IonPolaritySpec.IsWildcard(ionPolarity)
            ? 0
            : (int)ionPolarity!.Value;

        if (restrictTimeRange)
            request.Time = GalriRel.Window.Around(rt, beginOffsetTime, endOffsetTime);

        return request;
    }

    /// <summary>
    /// Sim and Scan map to their own factories; every other mode, None included, falls through to
    /// Mrm.
    /// </summary>
    private static GalriRel.ChromRequest CreateChromFilter(AgilentAcquisitionMode mode)
    {
        if (mode == AgilentAcquisitionMode.Sim)
            return GalriRel.ChromRequest.Sim();
        if (mode == AgilentAcquisitionMode.Scan)
            return GalriRel.ChromRequest.Scan();
        return GalriRel.ChromRequest.Mrm();
    }
}
