/*
 * Imports another program's method through the method-importer add-ins and maps it onto the
 * batch's method model. FindMethods asks every registered importer for the method files in a
 * folder and reads each one. ImportMethod then loads one of those files through the importer
 * recorded on it, creates an analyte per imported compound under one acquisition key, and a quant
 * per compound or extra slice with its channels, qualifiers and doses. Internal standards are
 * linked in a second pass, after every quant exists, because a compound may name a standard that
 * appears later in the list. Last, the method is set on the batch, sample extraction is applied
 * and the data is marked changed.
 */
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Interfaces;
using Valrebex.Shared.Core.Types;
using CurveFit = Valrebex.Core.Enums.CurveFit;
using CurveOrigin = Valrebex.Core.Enums.CurveOrigin;
using MethodModel = Valrebex.Core.Models.Method.Method;

namespace Valrebex.Services;

/// <summary>
/// Imports the method of another program through a method-importer add-in: each imported compound
/// becomes an analyte with its quants, qualifiers, channels and doses.
/// </summary>
public sealed class MethodImportService(ServiceProvider services)
{
    /// <summary>The methods that the importers find in the folder, read.</summary>
    public IReadOnlyList<MethodFile> FindMethods(string folder)
    {
        var found = new List<MethodFile>();
        foreach (IMethodImporter importer in services.MethodImporterRegistry.All)
        {
            // An exception from one importer is logged and that importer is skipped, so the others
            // still run. Files it had already added before failing stay in the result.
            try
            {
                foreach (MethodFile file in importer.FindMethods(folder))
                {
                    // An importer already set on the file is kept. Otherwise this importer is
                    // recorded, and ImportMethod later loads the file through it.
                    file.MethodImporter ??= importer;
                    importer.ReadMethodFile(file);
                    found.Add(file);
                }
            }
            catch (Exception ex)
            {
                Logging.Exception(ex, $"Method importer {AddInRegistry<IMethodImporter>.NameOf(importer)} failed on {folder}");
            }
        }

        return found;
    }

    /// <summary>Imports the method file into the batch's method (created when the batch has none).</summary>
    public MethodModel ImportMethod(Batch batch, MethodFile methodFile)
    {
        // A file that carries no importer cannot be imported, so the call throws before anything
        // is changed.
        IMethodImporter importer = methodFile.MethodImporter
            ?? throw new InvalidOperationException($"No method importer reads {methodFile.PathAndName}.");
        importer.LoadMethod(methodFile.PathAndName);
        ICompound[] compounds = importer.GetCompounds();

        ModelFactory factory = services.ModelFactory;
        MethodModel method = BatchMethod.GetOrCreateMethod(batch, factory);
        // A method with no analytes, or only deleted ones, counts as a first import (All is true
        // on an empty list). Only then does it take the file's path, name and provider.
        bool firstImport = method.AnalyteList.All(a => a.IsDeleted);
        if (firstImport)
        {
            method.PathAndName = methodFile.PathAndName;
            method.Name = methodFile.Name;
            method.MethodProvider = AddInRegistry<IMethodImporter>.NameOf(importer);
        }

        // A first import uses the default acquisition key. Each later import adds a new key with
        // the next proposed numeric name, so each imported file's analytes keep a key of their
        // own.
        AcqKeyName acqKey = firstImport ? BatchMethod.EnsureDefaultAcqKeyName(method) : new AcqKeyName(method.AcqKeyList) { Name = BatchMethod.ProposeNextNumericAcqKey(method) };
        // When the file has no name, the file name is taken from its path.
        acqKey.MethodName = string.IsNullOrEmpty(methodFile.Name) ? Path.GetFileName(methodFile.PathAndName) : methodFile.Name;

        var quantsByCompound = new Dictionary<ICompound, Quant>();
        foreach (ICompound compound in compounds)
        {
            // A live analyte name that matches after trimming, ignoring case, is reused. Each
            // compound still gets a new analyte.
            Analyte analyte = factory.CreateAnalyte(method, FindOrCreateName(method, compound.Name));
            analyte.AcqKeyRef = acqKey;
            analyte.Time = compound.Time;
            // An offset the importer leaves null keeps the analyte's own default.
            analyte.BeginOffset = compound.BeginOffset ?? analyte.BeginOffset;
            analyte.EndOffset = compound.EndOffset ?? analyte.EndOffset;
            analyte.AnalyteType = compound.IsIstd ? AnalyteType.InternalStandard : AnalyteType.Target;
            analyte.QuantitateByHeight = compound.QuantitateByHeight;
            analyte.IsTimeReference = compound.IsTimeReference;
            // The group is trimmed and added only when the name does not already hold it, ignoring
            // case.
            if (!string.IsNullOrWhiteSpace(compound.Group) && analyte.AnalyteName is { } name
                && !name.Groups.Contains(compound.Group.Trim(), StringComparer.OrdinalIgnoreCase))
                name.Groups.Add(compound.Group.Trim());

            // The dictionary is keyed by compound instance. Additional quant slices get their own
            // quants on the same analyte.
            quantsByCompound[compound] = AddQuant(factory, method, analyte, compound);
            if (compound is ICompoundWithAdditionalQuants withSlices)
                foreach (ICompound slice in withSlices.AdditionalQuantSlices)
                    quantsByCompound[slice] = AddQuant(factory, method, analyte, slice);
        }

        // Internal standards are linked once every compound has its quant. The spike
        // concentration, given on the standard or on the compounds it serves, becomes its IS dose.
        foreach ((ICompound compound, Quant quant) in quantsByCompound)
        {
            // A standard's own spike concentration becomes its IS dose only while it has no live
            // IS dose. So whichever entry reaches it first sets the value.
            if (compound.IsIstd && compound.IstdConcentration is double ownConcentration && quant.Analyte is { } own
                && !own.DoseList.Any(d => !d.IsDeleted && DoseNames.IsIsDoseName(d.Name)))
                AddDose(factory, method, own, DoseNames.IsDoseName, ownConcentration);
            if (compound.Istd is null)
                continue;
            // The standard is matched by reference first, then by name among internal standards,
            // ignoring case. When neither matches, FirstOrDefault yields a default pair, so
            // IstdQuant becomes null.
            Quant? istdQuant = quantsByCompound.GetValueOrDefault(compound.Istd)
                ?? quantsByCompound.FirstOrDefault(p => p.Key.IsIstd && string.Equals(p.Key.Name, compound.Istd.Name, StringComparison.OrdinalIgnoreCase)).Value;
            quant.IstdQuant = istdQuant;
            // A concentration given on a compound served by the standard also becomes the
            // standard's IS dose, again only when none exists yet.
            if (istdQuant?.Analyte is { } istdAnalyte && compound.IstdConcentration is double istdConcentration
                && !istdAnalyte.DoseList.Any(d => !d.IsDeleted && DoseNames.IsIsDoseName(d.Name)))
                AddDose(factory, method, istdAnalyte, DoseNames.IsDoseName, istdConcentration);
        }

        MethodSampleTypeDefaults.EnsureDefaults(method, batch.Data);
        BatchMethod.SetBatchMethod(batch, method);
        BatchMethod.ApplySampleExtraction(batch, method);
        batch.Data.SetDataChanged(this);
        Logging.Info($"Imported {compounds.Length} compounds of {methodFile.PathAndName}");
        return method;
    }

    private static Quant AddQuant(ModelFactory factory, MethodModel method, Analyte analyte, ICompound compound)
    {
        Quant quant = factory.CreateQuant(analyte);
        // The importer's key is trimmed. A blank key gets "T" or the next free "Q" number from
        // NextQntKey.
        quant.QntKey = string.IsNullOrWhiteSpace(compound.QntKey) ? NextQntKey(analyte) : compound.QntKey.Trim();
        // Any curve fit without a case here becomes Linear.
        quant.CurveFit = compound.CurveFit switch
        {
            Shared.Core.Enums.CurveFit.Quadratic => CurveFit.Quadratic,
            Shared.Core.Enums.CurveFit.AverageOfResponseFactors => CurveFit.AverageOfResponseFactors,
            Shared.Core.Enums.CurveFit.Power => CurveFit.Power,
            Shared.Core.Enums.CurveFit.FirstOrderLog => CurveFit.FirstOrderLog,
            Shared.Core.Enums.CurveFit.SecondOrderLog => CurveFit.SecondOrderLog,
            _ => CurveFit.Linear
        };
        // The weight is mapped by member name. A name that the core enum lacks makes Enum.Parse
        // throw, which ends the import.
        quant.CurveWeight = Enum.Parse<Core.Enums.CurveWeight>(compound.CurveWeight.ToString());
        // Force maps to Zero and Include to Include. Every other value becomes Ignore.
        quant.CurveOrigin = compound.CurveOrigin switch
        {
            Shared.Core.Enums.CurveOrigin.Force => CurveOrigin.Zero,
            Shared.Core.Enums.CurveOrigin.Include => CurveOrigin.Include,
            _ => CurveOrigin.Ignore
        };
        // A limit the importer does not give is stored as NaN.
        quant.ConcentrationLowerLimit = compound.ConcentrationLowerLimit ?? double.NaN;
        quant.ConcentrationLowLimit = compound.ConcentrationLowLimit ?? double.NaN;
        quant.ConcentrationHighLimit = compound.ConcentrationHighLimit ?? double.NaN;

        // The quant's signal is the first one marked IsQuant, else the first signal. With no
        // signals, the quant gets no channel and no qualifiers.
        ISignal? quantSignal = compound.Signals.FirstOrDefault(s => s.IsQuant) ?? compound.Signals.FirstOrDefault();
        if (quantSignal is not null)
            quant.Channel = FindOrCreateChannel(factory, analyte, quantSignal);
        // Every other signal, compared by reference, becomes a qualifier of this quant.
        foreach (ISignal signal in compound.Signals.Where(s => !ReferenceEquals(s, quantSignal)))
        {
            Qualifier qualifier = factory.CreateQualifier(quant);
            qualifier.Channel = FindOrCreateChannel(factory, analyte, signal);
            qualifier.Percent = signal.Percent;
            // Only a positive tolerance replaces the general tolerance.
            if (signal.Tolerance > 0)
            {
                // For example, Percent 40 with an absolute tolerance of 10 becomes 10 / 40 * 100 =
                // 25. A Percent of 0 or less keeps the value as given, so nothing is divided by
                // it.
                qualifier.UseGeneralTolerance = false;
                // An absolute tolerance (percent points) is kept as a relative one.
                qualifier.Tolerance = compound.IsQualifierToleranceRelative || signal.Percent <= 0
                    ? signal.Tolerance
                    : signal.Tolerance / signal.Percent * 100;
            }
        }

        // Each level becomes a dose on the analyte and is also listed on the quant. Two quants of
        // one analyte with the same level name share one dose, and the later concentration
        // overwrites the earlier.
        foreach (ILevel level in compound.Levels)
            quant.DoseList.Add(AddDose(factory, method, analyte, level.Name, level.Concentration));
        return quant;
    }

    /// <summary>
    /// A live dose with the trimmed name is reused, ignoring case. A new dose links to the method's
    /// dose name of that name, or to a new one created in the method's list. The concentration is
    /// always overwritten.
    /// </summary>
    private static Dose AddDose(ModelFactory factory, MethodModel method, Analyte analyte, string doseName, double concentration)
    {
        Dose? dose = analyte.DoseList.FirstOrDefault(d => !d.IsDeleted && string.Equals(d.Name, doseName.Trim(), StringComparison.OrdinalIgnoreCase));
        if (dose is null)
        {
            dose = factory.CreateDose(analyte);
            dose.DoseName = method.DoseList.FirstOrDefault(d => !d.IsDeleted && string.Equals(d.Name, doseName.Trim(), StringComparison.OrdinalIgnoreCase))
                            ?? new DoseName(method.DoseList) { Name = doseName.Trim() };
        }

        dose.Concentration = concentration;
        return dose;
    }

    /// <summary>
    /// Example: Mass1 0 and Mass2 150 is not a transition, so the channel gets Mass1 150 and Mass2
    /// 0, with SIM or SCAN chosen from the acquisition mode.
    /// </summary>
    private static Channel FindOrCreateChannel(ModelFactory factory, Analyte analyte, ISignal signal)
    {
        bool transition = signal.Mass1 > 0 && signal.Mass2 > 0;
        double mass1 = transition ? signal.Mass1 : Math.Max(signal.Mass1, signal.Mass2);
        double mass2 = transition ? signal.Mass2 : 0;
        ChannelDetector detector = transition ? ChannelDetector.Primary
            : signal.AcquisitionMode == ChromatogramAcquisitionMode.Sim ? ChannelDetector.SIM : ChannelDetector.SCAN;
        // A channel is reused when the detector, both masses (within 1e-9) and the collision
        // energy match. Fragmentor voltage and polarity are not compared, so a reused channel
        // keeps its first values for them.
        Channel? channel = analyte.ChannelList.FirstOrDefault(c => !c.IsDeleted && c.Detector == detector
            && Math.Abs(c.Mass1 - mass1) < 1e-9 && Math.Abs(c.Mass2 - mass2) < 1e-9 && c.CollisionEnergy == signal.CollisionEnergy);
        if (channel is not null)
            return channel;

        channel = factory.CreateChannel(analyte);
        channel.Detector = detector;
        channel.Mass1 = mass1;
        channel.Mass2 = mass2;
        channel.CollisionEnergy = signal.CollisionEnergy;
        channel.FragmentorVoltage = signal.FragmentorVoltage;
        // Mixed and Unassigned polarity are stored as null.
        channel.IonPolarity = signal.IonPolarity is IonPolarity.Mixed or IonPolarity.Unassigned ? null : signal.IonPolarity;
        return channel;
    }

    private static AnalyteName FindOrCreateName(MethodModel method, string name) =>
        method.AnalyteNameList.FirstOrDefault(n => !n.IsDeleted && string.Equals(n.Name, name.Trim(), StringComparison.OrdinalIgnoreCase))
        ?? new AnalyteName(method.AnalyteNameList) { Name = name.Trim() };

    /// <summary>
    /// Returns "T" when no live quant holds it, else the lowest free Q number. For example, with T
    /// and Q1 taken, the result is Q2.
    /// </summary>
    private static string NextQntKey(Analyte analyte)
    {
        if (!analyte.QuantList.Any(q => !q.IsDeleted && q.QntKey == "T"))
            return "T";
        int n = 1;
        while (analyte.QuantList.Any(q => !q.IsDeleted && q.QntKey == $"Q{n}"))
            n++;
        return $"Q{n}";
    }
}
