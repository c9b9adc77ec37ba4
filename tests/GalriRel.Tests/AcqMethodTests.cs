/*
 * Tests AcqMethod.Load and TryLoad on acquisition methods written by Sample. Each sample is a new
 * ".d" folder with qqqacqmethod.xml under AcqData in one or more method folders. The XML fixtures
 * check which MRM and SIM targets are kept, which values default from the segment, and when
 * TryLoad gives null instead of a method.
 */
namespace GalriRel.Tests;

public sealed class AcqMethodTests : IDisposable
{
    readonly string _root = Directory.CreateTempSubdirectory("galrirel-m-").FullName;

    public void Dispose() => Directory.Delete(_root, recursive: true);

    string Sample(string xml, params string[] methodFolders)
    {
        string folder = Path.Combine(_root, Guid.NewGuid().ToString("N") + ".d");
        // With no folder names given, a single "Method.m" is created; passing several makes the
        // method ambiguous.
        foreach (string m in methodFolders.Length == 0 ? ["Method.m"] : methodFolders)
        {
            string dir = Directory.CreateDirectory(Path.Combine(folder, "AcqData", m)).FullName;
            File.WriteAllText(Path.Combine(dir, "qqqacqmethod.xml"), xml);
        }
        return folder;
    }

    [Fact]
    public void Reads_the_mrm_transitions_of_the_method()
    {
        AcqMethod method = AcqMethod.Load(Sample("""
            <method><timeSegment><scanSegment>
              <scanType>MRM</scanType><ionPolarity>Positive</ionPolarity>
              <scanElement>
                <compoundName> Atrazine </compoundName><compoundGroup>Triazines</compoundGroup>
                <ms1LowMz>216.1</ms1LowMz><ms2LowMz>174.1</ms2LowMz><retTime>4.2</retTime>
                <leftRTDelta>0.5</leftRTDelta><rightRTDelta>0.7</rightRTDelta>
                <collisionEnergy>15</collisionEnergy><fragmentor>110</fragmentor><isISTD>true</isISTD>
              </scanElement>
            </scanSegment></timeSegment></method>
            """));

        // The one MRM target: the compound name loses its surrounding spaces, and IsPrimary is
        // true when the element does not set it.
        MrmScan t = Assert.Single(method.Mrm);
        Assert.Equal(("Atrazine", "Triazines", 216.1, 174.1, 4.2, 0.5, 0.7, 15d, 110d, true, true),
            (t.CompoundName, t.CompoundGroup, t.PrecursorMz, t.ProductMz, t.ScheduledRt, t.LeftRtDelta, t.RightRtDelta,
             t.CollisionEnergy, t.FragmentorVoltage, t.IsIstd, t.IsPrimary));
        // An MRM-only method yields no SIM targets.
        Assert.Empty(method.Sim);
    }

    [Fact]
    public void Keeps_only_saved_enabled_targets_and_fills_segment_defaults()
    {
        AcqMethod method = AcqMethod.Load(Sample("""
            <method>
              <timeSegment><isDataSaved>false</isDataSaved><scanSegment><scanType>MRM</scanType>
                <scanElement><compoundName>Unsaved</compoundName><ms2LowMz>1</ms2LowMz></scanElement>
              </scanSegment></timeSegment>
              <timeSegment>
                <scanSegment><scanType>DynamicMRM</scanType><ionPolarity>Negative</ionPolarity><scheduledTime>2.5</scheduledTime>
                  <scanElement isEnabled="false"><compoundName>Off</compoundName></scanElement>
                  <scanElement><compoundName>Late</compoundName><ms1LowMz>200</ms1LowMz><ms2LowMz>100</ms2LowMz>
                    <leftRTDelta>0.4</leftRTDelta><isPrimaryMRM>false</isPrimaryMRM>
                    <qualifier><compoundName>Nested</compoundName></qualifier></scanElement>
                </scanSegment>
                <scanSegment><scanType>MS1SIM</scanType>
                  <scanElement><compoundName>Ion</compoundName><ms1LowMz>88.5</ms1LowMz><fragmentor>90</fragmentor></scanElement>
                </scanSegment>
                <scanSegment><scanType>MS2SIM</scanType>
                  <scanElement><compoundName>NoMass</compoundName><ms1LowMz>50</ms1LowMz></scanElement>
                </scanSegment>
              </timeSegment>
            </method>
            """));

        // Only "Late" survives: the first time segment is not saved, "Off" is disabled, and the
        // nested qualifier is not a target of its own.
        MrmScan t = Assert.Single(method.Mrm);
        // The dynamic MRM target takes the segment's scheduledTime of 2.5 as its retention time,
        // the missing right delta copies the left 0.4, a missing group becomes "DefaultGroup", and
        // polarity comes from the segment.
        Assert.Equal(("Late", "DefaultGroup", 2.5, 0.4, 0.4, false, Polarity.Negative),
            (t.CompoundName, t.CompoundGroup, t.ScheduledRt, t.LeftRtDelta, t.RightRtDelta, t.IsPrimary, t.Polarity));
        // Only the MS1SIM entry counts as SIM; the MS2SIM entry is kept as neither kind.
        SimScan s = Assert.Single(method.Sim);
        // Without ionPolarity the SIM target defaults to positive.
        Assert.Equal(("Ion", 88.5, 90d, Polarity.Positive), (s.CompoundName, s.Mz, s.FragmentorVoltage, s.Polarity));
    }

    [Fact]
    public void A_missing_ambiguous_or_malformed_method_gives_none()
    {
        const string xml = "<method><timeSegment><scanSegment><scanType>MRM</scanType></scanSegment></timeSegment></method>";

        // No ".d" folder exists at all.
        Assert.Null(AcqMethod.TryLoad(Path.Combine(_root, "missing.d")));
        // Two method folders leave it unclear which to read.
        Assert.Null(AcqMethod.TryLoad(Sample(xml, "A.m", "B.m")));
        // The XML is not closed.
        Assert.Null(AcqMethod.TryLoad(Sample("<method><timeSegment>")));
        // A well-formed method with no targets still loads.
        Assert.NotNull(AcqMethod.TryLoad(Sample(xml)));
    }
}
