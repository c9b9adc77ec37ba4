// Stand-in for the DataFitX3 COM library's data containers (not served by any registry): only the members
// that ValrebexDataFix3Wrap calls.
namespace DataFitX3;

/// <summary>The series handed to <see cref="NonlinearRegression.FitCollection"/>.</summary>
public sealed class DataCollection
{
    private readonly List<DataSeries> _series = [];

    public DataSeries AddSeries(string name, int numObservations)
    {
        var series = new DataSeries(numObservations);
        _series.Add(series);
        return series;
    }

    /// <summary>The series that plays a role in the regression ("X", "Y" or "SD"), or null.</summary>
    internal DataSeries? ByKey(string key) =>
        _series.FirstOrDefault(s => string.Equals(s.RegressionKey, key, StringComparison.OrdinalIgnoreCase));
}

/// <summary>One column of observations; <see cref="NumObservations"/> is the size it was declared with.</summary>
public sealed class DataSeries
{
    private readonly List<double> _values;

    internal DataSeries(int numObservations)
    {
        NumObservations = numObservations;
        _values = new List<double>(Math.Max(numObservations, 0));
    }

    public int NumObservations { get; }

    public string RegressionKey { get; set; } = "";

    public void AddObservation(double value) => _values.Add(value);

    internal IReadOnlyList<double> Values => _values;
}
