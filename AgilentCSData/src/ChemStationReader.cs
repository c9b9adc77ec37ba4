/*
 * Reads ChemStation MS files through the MSDChem library as extracted-ion and total-ion traces,
 * full centroid spectra, distinct ion m/z lists, and header metadata copied onto a SampleFile.
 * Most reads go through ChemStationMsFileCache.Get(path).Read, which hands a callback an opened
 * file and returns the callback's result. ReadSpectra instead opens one file per parallel worker,
 * and falls back to the cached sequential path when no worker manages to open it. Spectra are
 * addressed 1-based throughout. Apart from ReadHeader, each public reader returns an empty result
 * for a blank or nonexistent path instead of opening it.
 */
using System.Collections.Concurrent;
using System.Threading;
using Agilent.MassSpectrometry.MSDChem;
using Valrebex.Shared.Core.Types;

namespace AgilentCSData;

public static class ChemStationReader
{
    /// <summary>
    /// Each output point is the sum of intensities for one spectrum within [ionMz -
    /// |beginOffsetMz|, ionMz + |endOffsetMz|]; for example, ionMz 100 with offsets 0.3 and 0.7
    /// sums every peak from 99.7 to 100.7 inclusive. Offsets are taken as absolute values, so their
    /// sign does not matter.
    /// </summary>
    public static SignalPoints ReadExtractedIon(
        string msFilePath,
        double rt,
        double beginOffsetTime,
        double endOffsetTime,
        double ionMz,
        double beginOffsetMz,
        double endOffsetMz,
        bool restrictTimeRange,
        bool excludeUnacquiredSimPoints = false)
    {
        if (ionMz <= 0 || string.IsNullOrWhiteSpace(msFilePath) || !File.Exists(msFilePath))
        {
            return new SignalPoints([], []);
        }

        double mzLow = ionMz - Math.Abs(beginOffsetMz);
        double mzHigh = ionMz + Math.Abs(endOffsetMz);
        // With restrictTimeRange false, the infinite bounds let every spectrum through both time
        // checks.
        double timeLow = restrictTimeRange ? rt - Math.Abs(beginOffsetTime) : double.NegativeInfinity;
        double timeHigh = restrictTimeRange ? rt + Math.Abs(endOffsetTime) : double.PositiveInfinity;

        return ChemStationMsFileCache.Get(msFilePath).Read(file =>
        {
            int count = file.NumberOfSpectra;
            if (count <= 0)
            {
                return new SignalPoints([], []);
            }

            var times = new List<double>(count);
            var responses = new List<double>(count);
            for (int index = 1; index <= count; index++)
            {
                // The directory record supplies the retention time without loading peaks, so
                // spectra before the window are skipped cheaply.
                file.GetDirectoryRecord1Based(index, out _, out double rtMin, out _);
                if (rtMin < timeLow)
                {
                    continue;
                }
                // Stops at the first record past timeHigh, so no later record is examined even if
                // its time were lower.
                if (rtMin > timeHigh)
                {
                    break;
                }

                // rtMin is overwritten with the spectrum's own retention time, which is the time
                // emitted for the point.
                file.GetSpectrumByIndex1Based(index, out rtMin, out _, out double[]? mz, out double[]? intensity);
                double response = 0.0D;
                if (mz is { Length: > 0 } && intensity is { Length: > 0 })
                {
                    // Uses the shorter array length so mismatched m/z and intensity arrays cannot
                    // index out of range.
                    int len = Math.Min(mz.Length, intensity.Length);
                    for (int i = 0; i < len; i++)
                    {
                        double m = mz[i];
                        if (m >= mzLow && m <= mzHigh)
                        {
                            response += intensity[i];
                        }
                    }
                }

                // When exclusion is requested, a spectrum whose window sums to exactly zero yields
                // no point at all; otherwise it yields a zero point.
                if (!excludeUnacquiredSimPoints || ChemStationSimAcquisition.IsAcquiredResponse(response))
                {
                    times.Add(rtMin);
                    responses.Add(response);
                }
            }

            return new SignalPoints(times.ToArray(), responses.ToArray());
        });
    }

    /// <summary>
    /// Intensities are narrowed to float by CopySpectrum; m/z values keep double precision.
    /// </summary>
    public readonly record struct CentroidSpectrum(
        double RetentionTime,
        double[] Mz,
        float[] Intensities);

    /// <summary>
    /// Only the spectrum count is read through the cache. Workers fill a preallocated array by
    /// index, so output order matches file order whatever the scheduling. A maxDegreeOfParallelism
    /// of zero or less means ProcessorCount, and the result is never below 1.
    /// </summary>
    public static IReadOnlyList<CentroidSpectrum> ReadSpectra(string msFilePath, int maxDegreeOfParallelism = 0)
    {
        if (string.IsNullOrWhiteSpace(msFilePath) || !File.Exists(msFilePath))
        {
            return [];
        }

        int n = 0;
        ChemStationMsFileCache.Get(msFilePath).Read(file => n = file.NumberOfSpectra);
        if (n <= 0)
        {
            return [];
        }

        var spectra = new CentroidSpectrum[n];
        int opened = 0;
        try
        {
            Parallel.For(
                1,
                n + 1,
                new ParallelOptions
                {
                    MaxDegreeOfParallelism = Math.Max(
                        1,
                        maxDegreeOfParallelism > 0 ? maxDegreeOfParallelism : Environment.ProcessorCount)
                },
                () =>
                {
                    // Each worker opens its own file instance, separate from the cached one, so
                    // workers never share a reader.
                    var file = new MSDChemDataMSFile();
                    if (!file.OpenRead(msFilePath))
                    {
                        file.Close();
                        // A null worker file makes that worker skip every index it is given,
                        // leaving those slots at their default value.
                        return null;
                    }

                    // localInit runs concurrently on several threads, hence the atomic increment.
                    Interlocked.Increment(ref opened);
                    return file;
                },
                (i, _, file) =>
                {
                    if (file is null)
                    {
                        return file;
                    }
                    // i runs from 1 to n, so slot i - 1 keeps the array zero-based.
                    spectra[i - 1] = CopySpectrum(file, i);
                    return file;
                },
                static file => file?.Close());
        }
        catch
        {
            // Any exception from the loop discards the partial parallel results by forcing the
            // sequential fallback below.
            opened = 0;
        }

        if (opened == 0)
        {
            return ReadSpectraSequential(msFilePath);
        }

        // Slots left by workers that failed to open still hold the default struct with a null Mz.
        // They become empty spectra at time 0, so callers never see null arrays.
        for (int i = 0; i < spectra.Length; i++)
        {
            if (spectra[i].Mz is null)
            {
                spectra[i] = new CentroidSpectrum(0.0D, [], []);
            }
        }

        return spectra;
    }

    private static IReadOnlyList<CentroidSpectrum> ReadSpectraSequential(string msFilePath)
    {
        return ChemStationMsFileCache.Get(msFilePath).Read(file =>
        {
            int count = file.NumberOfSpectra;
            if (count <= 0)
            {
                return (IReadOnlyList<CentroidSpectrum>)[];
            }

            var result = new List<CentroidSpectrum>(count);
            for (int index = 1; index <= count; index++)
            {
                result.Add(CopySpectrum(file, index));
            }

            return result;
        });
    }

    /// <summary>
    /// Copies into new arrays truncated to the shorter length, casting intensities to float. Null
    /// library arrays give an empty spectrum that keeps the retention time.
    /// </summary>
    private static CentroidSpectrum CopySpectrum(MSDChemDataMSFile file, int index1Based)
    {
        file.GetSpectrumByIndex1Based(index1Based, out double rt, out _, out double[]? mzRaw, out double[]? intRaw);
        if (mzRaw is null || intRaw is null)
        {
            return new CentroidSpectrum(rt, [], []);
        }

        int n = Math.Min(mzRaw.Length, intRaw.Length);
        var mz = new double[n];
        var inten = new float[n];
        for (int j = 0; j < n; j++)
        {
            mz[j] = mzRaw[j];
            inten[j] = (float)intRaw[j];
        }

        return new CentroidSpectrum(rt, mz, inten);
    }

    public static SignalPoints ReadTotalIon(string msFilePath)
    {
        if (string.IsNullOrWhiteSpace(msFilePath) || !File.Exists(msFilePath))
        {
            return new SignalPoints([], []);
        }

        return ChemStationMsFileCache.Get(msFilePath).Read(file =>
        {
            // Both time arguments are passed as 0.0; the result is taken as returned.
            file.GetTotalIonByTime(0.0D, 0.0D, out List<double>? rts, out List<double>? response);
            // Only rts is checked for emptiness; response is copied as-is.
            if (rts is null || response is null || rts.Count == 0)
            {
                return new SignalPoints([], []);
            }
            return new SignalPoints(rts.ToArray(), response.ToArray());
        });
    }

    /// <summary>
    /// Collects every positive m/z across all spectra, rounded to one decimal with midpoint away
    /// from zero: 69.05 becomes 69.1 and 69.04 becomes 69.0. SortedSet returns the values
    /// ascending.
    /// </summary>
    public static IReadOnlyList<MrmTransitionIdentity> ReadSimIons(string msFilePath)
    {
        if (string.IsNullOrWhiteSpace(msFilePath) || !File.Exists(msFilePath))
        {
            return [];
        }

        return ChemStationMsFileCache.Get(msFilePath).Read(file =>
        {
            int n = file.NumberOfSpectra;
            if (n <= 0)
            {
                return (IReadOnlyList<MrmTransitionIdentity>)[];
            }

            var distinctMz = new SortedSet<double>();
            var firstRtByMz = new Dictionary<double, double>();
            for (int i = 1; i <= n; i++)
            {
                file.GetSpectrumByIndex1Based(i, out double rt, out _, out double[]? mz, out _);
                if (mz is null)
                {
                    continue;
                }
                foreach (double m in mz)
                {
                    if (m <= 0.0D)
                    {
                        continue;
                    }
                    double rounded = Math.Round(m, 1, MidpointRounding.AwayFromZero);
                    // Add succeeds only the first time a rounded value is seen, so each value
                    // keeps the retention time of the earliest spectrum containing it.
                    if (distinctMz.Add(rounded))
                    {
                        firstRtByMz[rounded] = rt;
                    }
                }
            }

            return distinctMz.Select(mz => new MrmTransitionIdentity(0.0D, mz, firstRtByMz.GetValueOrDefault(mz)))
                .ToList();
        });
    }

    /// <summary>
    /// Tries the extended header first, accepting it only when the year is 1981 or later. Any
    /// exception there is swallowed, and the standard header text is then parsed instead.
    /// </summary>
    public static bool TryReadAcqDateTime(MSDChemDataMSFile file, out DateTime acqDateTime)
    {
        acqDateTime = default;
        try
        {
            if (file.UsesExtendedHeaderFormat)
            {
                DateTime extended = file.GetExtendedHeaderTime();
                if (extended > DateTime.MinValue && extended.Year > 1980)
                {
                    acqDateTime = DateTime.SpecifyKind(extended, DateTimeKind.Unspecified);
                    return true;
                }
            }
        }
        catch
        {
        }

        string stdTime = file.GetStandardHeaderTime();
        return TryParseChemStationDate(stdTime, out acqDateTime);
    }

    /// <summary>
    /// First tries the fixed formats on trimmed text with the invariant culture, where hh with tt
    /// means a 12-hour clock. If none match, it tries a general invariant parse of the untrimmed
    /// text.
    /// </summary>
    public static bool TryParseChemStationDate(string? text, out DateTime value)
    {
        value = default;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        string[] formats =
        [
            "dd MMM yy  hh:mm tt",
            "dd MMM yy hh:mm tt",
            "dd MMM yyyy  hh:mm tt",
            "ddd MMM dd HH:mm:ss yyyy",
            "ddd MMM d HH:mm:ss yyyy",
            "yyyy-MM-ddTHH:mm:ssZ",
            "yyyy-MM-ddTHH:mm:ss"
        ];

        return DateTime.TryParseExact(
                text.Trim(),
                formats,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AllowWhiteSpaces,
                out value) ||
            DateTime.TryParse(
                text,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AllowWhiteSpaces,
                out value);
    }

    /// <summary>
    /// Fills only fields that are still blank, so values already set on sampleFile win; null header
    /// values become empty strings. AcqDateTime is replaced only when a date parses.
    /// </summary>
    public static void ReadHeader(string msFilePath, SampleFile sampleFile)
    {
        ChemStationMsFileCache.Get(msFilePath).Read(file =>
        {
            if (string.IsNullOrWhiteSpace(sampleFile.SampleName))
            {
                sampleFile.SampleName = file.DataName?.Trim() ?? string.Empty;
            }
            if (string.IsNullOrWhiteSpace(sampleFile.OperatorName))
            {
                sampleFile.OperatorName = file.Operator?.Trim() ?? string.Empty;
            }
            if (string.IsNullOrWhiteSpace(sampleFile.InstrumentName))
            {
                sampleFile.InstrumentName = file.InstrumentName?.Trim() ?? string.Empty;
            }
            if (string.IsNullOrWhiteSpace(sampleFile.AcqMethod))
            {
                sampleFile.AcqMethod = file.AcquisitionMethod?.Trim() ?? string.Empty;
            }
            if (string.IsNullOrWhiteSpace(sampleFile.SamplePosition))
            {
                sampleFile.SamplePosition = file.ALSBottle?.Trim() ?? string.Empty;
            }
            if (string.IsNullOrWhiteSpace(sampleFile.Comment))
            {
                sampleFile.Comment = file.MiscInfo?.Trim() ?? string.Empty;
            }

            if (TryReadAcqDateTime(file, out DateTime acqDateTime))
            {
                sampleFile.AcqDateTime = acqDateTime;
            }
        });
    }
}
