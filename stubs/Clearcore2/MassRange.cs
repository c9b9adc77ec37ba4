// Stand-in for the vendor SDK's mass ranges of an experiment (MassRange, MRMMassRange, Parameter).
namespace Clearcore2.Data;

/// <summary>
/// A mass range of an experiment; its position in the experiment's list selects its chromatogram.
/// </summary>
public class MassRange
{
    internal MassRange(string name) => Name = name;

    public string Name { get; }
}

/// <summary>
/// One MRM transition: precursor (Q1) and fragment (Q3) masses, retention time and window, and the
/// compound-dependent parameters such as "CE".
/// </summary>
public sealed class MRMMassRange : MassRange
{
    internal MRMMassRange(string name, double q1Mass, double q3Mass, double expectedRT, double rtWindow, Dictionary<string, Parameter> compoundDepParameters)
        : base(name)
    {
        Q1Mass = q1Mass;
        Q3Mass = q3Mass;
        ExpectedRT = expectedRT;
        RTWindow = rtWindow;
        CompoundDepParameters = compoundDepParameters;
    }

    public double Q1Mass { get; }
    public double Q3Mass { get; }
    public double ExpectedRT { get; }
    public double RTWindow { get; }
    public Dictionary<string, Parameter> CompoundDepParameters { get; }
}

/// <summary>
/// A compound-dependent parameter; the file holds one fixed value, its start.
/// </summary>
public sealed class Parameter
{
    internal Parameter(double start) => Start = start;

    public double Start { get; }
}
