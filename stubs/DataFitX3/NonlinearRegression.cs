// Stand-in for the DataFitX3 COM regression library (not served by any registry): the members that
// ValrebexDataFix3Wrap calls. It fits for real, by weighted Levenberg-Marquardt least squares
// (MathNet.Numerics), and reports the parameters, R², the standard error and the residuals.
using System.Collections;
using System.Globalization;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;

namespace DataFitX3;

public enum InputLocaleEnum
{
    InvariantCulture,
}

public sealed class NonlinearRegression
{
    private ModelExpression? _model;
    private double[] _parameters = [];

    public bool IsSolved { get; private set; }

    /// <summary>Empty after a solved fit, else why the last fit failed.</summary>
    public string LastSolveError { get; private set; } = "";

    public double R2 { get; private set; }

    public double StandardError { get; private set; }

    public RegressionParameterCollection RegressionParameters { get; } = new();

    public ResultTableCollection ResultTables { get; } = new();

    /// <summary>The built-in models: 1 linear, 2 quadratic, 11 first-order log, 34 power.</summary>
    public void DefineInternalModel(int modelId) => _model = ModelExpression.Parse(modelId switch
    {
        1 => "a*x+b",
        2 => "a*x^2+b*x+c",
        11 => "a+b*log(x)",
        34 => "a*x^b",
        _ => throw new ArgumentOutOfRangeException(nameof(modelId), modelId, "No such internal model."),
    }, CultureInfo.InvariantCulture);

    /// <summary>
    /// Locale and description are ignored here, and the model is always read with the invariant
    /// culture, the one InputLocaleEnum value this stub declares; the library reads the text in the
    /// locale it is passed.
    /// </summary>
    public void DefineUserModel(string model, InputLocaleEnum locale, string description) =>
        _model = ModelExpression.Parse(model, CultureInfo.InvariantCulture);

    public void FitCollection(DataCollection collection)
    {
        var model = _model ?? throw new InvalidOperationException("No model is defined.");
        var xs = collection.ByKey("X")?.Values ?? throw new ArgumentException("The collection has no X series.");
        var ys = collection.ByKey("Y")?.Values ?? throw new ArgumentException("The collection has no Y series.");
        var sds = collection.ByKey("SD")?.Values;
        if (xs.Count != ys.Count || (sds != null && sds.Count != xs.Count))
            throw new ArgumentException("The X, Y and SD series differ in length.");

        IsSolved = false;
        RegressionParameters.Clear();
        ResultTables.Clear();
        int n = xs.Count, p = model.ParameterNames.Length;
        if (n < p)
        {
            LastSolveError = $"Not enough data points: {n} for {p} parameters.";
            return;
        }

        // Standard deviations become weights 1/sd²; an infinite sd gives the point no weight.
        double[] w = [.. Enumerable.Range(0, n).Select(i => sds == null ? 1.0 : 1.0 / (sds[i] * sds[i]))];
        var x = Vector<double>.Build.DenseOfEnumerable(xs);
        var y = Vector<double>.Build.DenseOfEnumerable(ys);
        var objective = ObjectiveFunction.NonlinearModel(
            (pv, xv) => Vector<double>.Build.Dense(xv.Count, i => model.Evaluate(pv.AsArray() ?? pv.ToArray(), xv[i])),
            x, y, Vector<double>.Build.DenseOfArray(w));

        NonlinearMinimizationResult result;
        try
        {
            result = new LevenbergMarquardtMinimizer(maximumIterations: 1000)
                .FindMinimum(objective, Vector<double>.Build.Dense(p, 1.0));
        }
        catch (Exception ex) when (ex is MaximumIterationsException or EvaluationException or ArithmeticException)
        {
            LastSolveError = "The fit did not converge, a poor model or poor starting values: " + ex.Message;
            return;
        }

        double[] a = result.MinimizingPoint.ToArray();
        double[] fitted = [.. xs.Select(xi => model.Evaluate(a, xi))];
        if (a.Concat(fitted).Any(v => !double.IsFinite(v)))
        {
            LastSolveError = "Arithmetic error: the model gives no finite value at the solution.";
            return;
        }
        if (result.ReasonForExit is ExitCondition.ExceedIterations or ExitCondition.InvalidValues)
        {
            LastSolveError = "The fit did not converge, a poor model or poor starting values.";
            return;
        }

        double[] residuals = [.. Enumerable.Range(0, n).Select(i => ys[i] - fitted[i])];
        double sumW = w.Sum();
        double meanY = Enumerable.Range(0, n).Sum(i => w[i] * ys[i]) / sumW;
        double ssResidual = Enumerable.Range(0, n).Sum(i => w[i] * residuals[i] * residuals[i]);
        double ssTotal = Enumerable.Range(0, n).Sum(i => w[i] * (ys[i] - meanY) * (ys[i] - meanY));
        int dof = n - p;
        _parameters = a;
        R2 = 1.0 - ssResidual / ssTotal;
        StandardError = dof > 0 ? Math.Sqrt(ssResidual / dof) : 0.0;
        double[] parameterErrors = ParameterStandardErrors(model, a, xs, w, StandardError);
        for (int i = 0; i < p; i++)
            RegressionParameters.Add(new RegressionParameter(model.ParameterNames[i], a[i], parameterErrors[i], dof));
        ResultTables.Add(new ResultTable("Residuals", residuals));
        LastSolveError = "";
        IsSolved = true;
    }

    public double PredictValue(double x)
    {
        if (!IsSolved || _model == null)
            throw new InvalidOperationException("The model is not solved.");
        return _model.Evaluate(_parameters, x);
    }

    /// <summary>sqrt of the diagonal of s²·(JᵀWJ)⁻¹, J the Jacobian at the solution by central differences.</summary>
    private static double[] ParameterStandardErrors(ModelExpression model, double[] a, IReadOnlyList<double> xs, double[] w, double s)
    {
        int n = xs.Count, p = a.Length;
        var jacobian = Matrix<double>.Build.Dense(n, p, (i, j) =>
        {
            double h = 1e-6 * Math.Max(Math.Abs(a[j]), 1.0);
            double[] up = (double[])a.Clone(), down = (double[])a.Clone();
            up[j] += h;
            down[j] -= h;
            return (model.Evaluate(up, xs[i]) - model.Evaluate(down, xs[i])) / (2 * h);
        });
        var normal = jacobian.TransposeThisAndMultiply(Matrix<double>.Build.DenseOfDiagonalArray(w) * jacobian);
        var inverse = normal.Inverse();
        return [.. Enumerable.Range(0, p).Select(j => s * Math.Sqrt(inverse[j, j]))];
    }
}

public sealed class RegressionParameter
{
    private readonly double _standardError;
    private readonly int _degreesOfFreedom;

    internal RegressionParameter(string name, double value, double standardError, int degreesOfFreedom)
    {
        Name = name;
        Value = value;
        _standardError = standardError;
        _degreesOfFreedom = degreesOfFreedom;
    }

    public string Name { get; }

    public double Value { get; }

    /// <summary>Half-width of the two-sided interval at <paramref name="confidence"/> percent: t · standard error.</summary>
    public double CalculateCIDelta(double confidence)
    {
        if (_degreesOfFreedom <= 0)
            return double.PositiveInfinity;
        double t = StudentT.InvCDF(0.0, 1.0, _degreesOfFreedom, 1.0 - (1.0 - confidence / 100.0) / 2.0);
        return t * _standardError;
    }
}

/// <summary>The fitted parameters, in name order; the indexer ignores case ("A" finds a).</summary>
public sealed class RegressionParameterCollection : IEnumerable<RegressionParameter>
{
    private readonly List<RegressionParameter> _items = [];

    public RegressionParameter this[string name] =>
        _items.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase))
        ?? throw new KeyNotFoundException($"The model has no parameter '{name}'.");

    internal void Add(RegressionParameter parameter) => _items.Add(parameter);

    internal void Clear() => _items.Clear();

    public IEnumerator<RegressionParameter> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public sealed class ResultTable(string name, double[] values)
{
    internal string Name { get; } = name;

    public double[] ExportToArray() => (double[])values.Clone();
}

public sealed class ResultTableCollection
{
    private readonly List<ResultTable> _tables = [];

    public ResultTable this[string name] =>
        _tables.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))
        ?? throw new KeyNotFoundException($"No result table '{name}'.");

    internal void Add(ResultTable table) => _tables.Add(table);

    internal void Clear() => _tables.Clear();
}
