/*
 * Fits calibration curves that relate amount (x) to response (y), then answers questions about the
 * fitted curve. Fit validates and copies the input, may add an origin point at the front, and
 * computes a weight for each point. Linear, Quadratic and average-of-response-factor fits are then
 * solved in closed form in this class. Every other fit type is handed to an external nonlinear
 * regression object. The _specialCase flag set during Fit decides whether IsSolved, Response,
 * residuals, R², standard error and confidence intervals come from local fields or from that
 * object. Several statistics are computed lazily and cached in fields that InitFields resets to
 * sentinel values, so instance queries expect Fit to have run first.
 */
namespace Valrebex.DataFix3Wrap.Types
{
    /// <summary>
    /// An instance keeps only the result of its most recent Fit call; calling Fit again resets
    /// every cached statistic and replaces the stored points, weights and coefficients.
    /// </summary>
    public class CurveFit
    {
        /// <summary>
        /// Confidence level handed to Statistics.GetTValue by TValue95, which the locally computed
        /// confidence intervals use as their t multiplier.
        /// </summary>
        private const double PERCENT_CONFIDENCE_95 = 95.0;
        /// <summary>
        /// Regression object created only when Fit takes the nonlinear path; for Linear, Quadratic
        /// and average-of-response-factor fits it is not consulted, because IsSolved and the other
        /// queries branch on _specialCase first.
        /// </summary>
        private DataFitX3.NonlinearRegression _nlr;
        private double _modelA;
        private double _modelB;
        private double _modelC;
        /// <summary>
        /// Number of stored points, counting the (0, 0) point that InitFields puts at index 0 when
        /// the origin is Include; it can therefore be one more than the caller's array length.
        /// </summary>
        private int _nPoints;
        /// <summary>
        /// Copies of the caller's data, shifted right by one slot when the origin is Include so
        /// that index 0 holds the origin point with amount and response both 0.
        /// </summary>
        private double[] _amounts;
        private double[] _responses;
        private CurveFitOrigin _fitOrigin;
        private CurveFitType _fitType;
        private CurveFitWeighting _fitWeighting;
        /// <summary>
        /// Fixed y-intercept used by BlankOffset fits; InitFields sets it to 0 for every other
        /// origin, so the closed-form fits can subtract it unconditionally.
        /// </summary>
        private double _blankOffset;
        /// <summary>
        /// Result flag for the locally solved fits; it is only meaningful while _specialCase is
        /// true.
        /// </summary>
        private bool _specialCaseSolved;
        /// <summary>
        /// True when the last fit was solved locally rather than by _nlr; set in FitSpecialCase.
        /// </summary>
        private bool _specialCase;
        /// <summary>
        /// Set when a local fit hit a zero determinant or produced NaN coefficients; CurveFitStatus
        /// reports ArithmeticError instead of InsufficientData when it is set.
        /// </summary>
        private bool _overflow;
        /// <summary>
        /// Unscaled variance factors of the coefficients, that is, the diagonal entries of the
        /// inverted weighted normal matrix; multiplied by the standard error and t value to give
        /// confidence half-widths.
        /// </summary>
        private double _varianceA;
        private double _varianceB;
        private double _varianceC;
        /// <summary>
        /// One weight per stored point, filled by ComputeWeights; for non-Equal weighting the
        /// origin point added by Include keeps its default weight of 0.
        /// </summary>
        private double[] _weights;
        /// <summary>
        /// Range of the stored amounts, used by FindBestQuadraticRoot to prefer the root that lies
        /// inside the calibrated range.
        /// </summary>
        private double _maxAmount;
        private double _minAmount;
        /// <summary>
        /// Cached statistics; InitFields sets them to -1.0, which the getters treat as "not yet
        /// computed".
        /// </summary>
        private double _r;
        private double _r2;
        private double _standardError;
        /// <summary>
        /// Cached worst residual as a percent of its response; 0.0 means "not computed", so a fit
        /// whose worst residual is 0 is recomputed on every read.
        /// </summary>
        private double _maxPercentResidual;
        /// <summary>
        /// Index into the caller's arrays (not the stored ones) of the point with the largest
        /// absolute residual; -1 means "not computed".
        /// </summary>
        private short _outlierIndex;
        /// <summary>
        /// Number formats read from configuration by the constructor; Equation uses the Small
        /// format for coefficients whose absolute value is at most 0.001.
        /// </summary>
        private readonly string _fitCoeffFormat;
        private readonly string _fitCoeffFormatSmall;
        /// <summary>
        /// Shared by all instances and created once by the static constructor; GetFitName looks
        /// fit-type names up through it.
        /// </summary>
        private static System.Resources.ResourceManager _resourceManager;
        /// <summary>
        /// Number of points minus the number of fitted parameters: 2 or 1 for Linear and 3 or 2 for
        /// Quadratic, depending on whether the intercept is fixed, and 1 for average of response
        /// factors. For example, Quadratic with Ignore and 5 points gives 2, and Linear with
        /// Include and 5 input points gives 6 - 2 = 4. Power and both log fits get no deduction
        /// here.
        /// </summary>
        private int DegreesOfFreedom
        {
            get
            {
                int num = _nPoints;
                if (CurveFitType.Linear == _fitType)
                {
                    switch (_fitOrigin)
                    {
                        case CurveFitOrigin.Ignore:
                        // Include counts here as a free intercept; the added origin point is
                        // already in _nPoints.
                        case CurveFitOrigin.Include:
                            num -= 2;
                            break;
                        case CurveFitOrigin.Force:
                        case CurveFitOrigin.BlankOffset:
                            num -= 1;
                            break;
                    }
                }
                else
                {
                    if (CurveFitType.Quadratic == _fitType)
                    {
                        switch (_fitOrigin)
                        {
                            case CurveFitOrigin.Ignore:
                            case CurveFitOrigin.Include:
                                num -= 3;
                                break;
                            case CurveFitOrigin.Force:
                            case CurveFitOrigin.BlankOffset:
                                num -= 2;
                                break;
                        }
                    }
                    else
                    {
                        // The average-of-response-factors model has the single slope parameter A.
                        if (CurveFitType.AverageOfResponseFactors == _fitType)
                        {
                            num -= 1;
                        }
                    }
                }
                return num;
            }
        }
        /// <summary>
        /// Throws ArgumentException until a fit has been solved; otherwise returns the first
        /// coefficient, which is the slope or the leading term depending on the fit type.
        /// </summary>
        public double A
        {
            get
            {
                if (IsSolved)
                {
                    return _modelA;
                }
                else
                {
                    throw new System.ArgumentException(
                        string.Format(
                            System.Globalization.CultureInfo.CurrentUICulture,
                            Properties.Resources.ErrMsg_ParamNotDefined,
                            "A"));
                }
            }
        }
        /// <summary>
        /// Throws one message when nothing is solved and a different one when the fit is solved but
        /// has no B (Linear forced through the origin, or average of response factors), as decided
        /// by IsDefinedB.
        /// </summary>
        public double B
        {
            get
            {
                if (IsSolved && IsDefinedB())
                {
                    return _modelB;
                }
                else if (!IsSolved)
                {
                    throw new System.ArgumentException(
                        string.Format(
                            System.Globalization.CultureInfo.CurrentUICulture,
                            Properties.Resources.ErrMsg_ParamNotDefined,
                            "B"));
                }
                else
                {
                    throw new System.ArgumentException(
                        string.Format(
                            System.Globalization.CultureInfo.CurrentUICulture,
                            Properties.Resources.ErrMsg_ParamNotDefinedForFit,
                            "B",
                            _fitType.ToString(),
                            _fitOrigin.ToString()));
                }
            }
        }
        /// <summary>
        /// Same three-way logic as B, with IsDefinedC deciding which solved fits carry a C term.
        /// </summary>
        public double C
        {
            get
            {
                if (IsSolved && IsDefinedC())
                {
                    return _modelC;
                }
                else if (!IsSolved)
                {
                    throw new System.ArgumentException(
                        string.Format(
                            System.Globalization.CultureInfo.CurrentUICulture,
                            Properties.Resources.ErrMsg_ParamNotDefined,
                            "C"));
                }
                else
                {
                    throw new System.ArgumentException(
                        string.Format(
                            System.Globalization.CultureInfo.CurrentUICulture,
                            Properties.Resources.ErrMsg_ParamNotDefinedForFit,
                            "C",
                            _fitType.ToString(),
                            _fitOrigin.ToString()));
                }
            }
        }
        /// <summary>
        /// Unweighted Pearson correlation of the stored amounts and responses, cached in _r on
        /// first read. It does not check IsSolved and includes the origin point added by Include.
        /// It divides the covariance by the square root of the product of the two sample variances;
        /// all three use n - 1, so those divisors cancel.
        /// </summary>
        public double R
        {
            get
            {
                if (-1.0 != _r)
                {
                    return _r;
                }

                double meanAmount = GetMean(_amounts);
                double meanResponse = GetMean(_responses);
                double variAmount = GetVariance(_amounts, meanAmount);
                double variResp = GetVariance(_responses, meanResponse);
                double covar = GetCovariance(_amounts, _responses, meanAmount, meanResponse);
                _r = covar / System.Math.Sqrt(variAmount * variResp);
                return _r;
            }
        }
        /// <summary>
        /// Delegates to GetR2, which serves a cached value or computes one from the local fit or
        /// from _nlr.
        /// </summary>
        public double R2
        {
            get
            {
                if (IsSolved)
                {
                    return GetR2();
                }
                throw new System.ArgumentException(Properties.Resources.ErrMsg_R2NotDefined);
            }
        }
        /// <summary>
        /// Delegates to GetStandardError; throws until the fit is solved.
        /// </summary>
        public double StandardError
        {
            get
            {
                if (IsSolved)
                {
                    return GetStandardError();
                }
                throw new System.ArgumentException(Properties.Resources.ErrMsg_StdErrNotDefined);
            }
        }
        /// <summary>
        /// Two-sided 95% t value for the current DegreesOfFreedom, so it changes with the fit type
        /// and origin of the last Fit.
        /// </summary>
        public double TValue95
        {
            get
            {
                return Statistics.GetTValue(PERCENT_CONFIDENCE_95, DegreesOfFreedom);
            }
        }
        /// <summary>
        /// Renders the solved model as text in the current UI culture. Signs of the trailing terms
        /// come from FormatParam, so a negative B gives "y = 2 * x - 3" rather than "+ -3". Linear
        /// and Quadratic forced through the origin drop the constant term, and Power shows its C
        /// only for BlankOffset.
        /// </summary>
        public string Equation
        {
            get
            {
                if (!IsSolved)
                {
                    throw new System.ArgumentException(Properties.Resources.ErrMsg_EqnNotDefined);
                }

                // Each coefficient picks its own format: magnitudes above 0.001 use the normal
                // format, smaller ones the Small format.
                string strA = System.Math.Abs(_modelA) > 0.001 ? _fitCoeffFormat : _fitCoeffFormatSmall;
                string strB = System.Math.Abs(_modelB) > 0.001 ? _fitCoeffFormat : _fitCoeffFormatSmall;
                string strC = System.Math.Abs(_modelC) > 0.001 ? _fitCoeffFormat : _fitCoeffFormatSmall;
                switch (_fitType)
                {
                    case CurveFitType.Linear:
                        if (CurveFitOrigin.Force == _fitOrigin)
                        {
                            return string.Format(System.Globalization.CultureInfo.CurrentUICulture, "y = {0} * x", _modelA.ToString(strA, System.Globalization.CultureInfo.CurrentUICulture));
                        }
                        else
                        {
                            return string.Format(System.Globalization.CultureInfo.CurrentUICulture, "y = {0} * x {1}", _modelA.ToString(strA, System.Globalization.CultureInfo.CurrentUICulture), FormatParam(_modelB, strB));
                        }
                    case CurveFitType.Quadratic:
                        if (CurveFitOrigin.Force == _fitOrigin)
                        {
                            return string.Format(System.Globalization.CultureInfo.CurrentUICulture, "y = {0} * x ^ 2 {1} * x", _modelA.ToString(strA, System.Globalization.CultureInfo.CurrentUICulture), FormatParam(_modelB, strB));
                        }
                        else
                        {
                            return string.Format(System.Globalization.CultureInfo.CurrentUICulture, "y = {0} * x ^ 2 {1} * x {2}", _modelA.ToString(strA, System.Globalization.CultureInfo.CurrentUICulture), FormatParam(_modelB, strB), FormatParam(_modelC, strC));
                        }
                    case CurveFitType.Power:
                        if (CurveFitOrigin.BlankOffset == _fitOrigin)
                        {
                            return string.Format(System.Globalization.CultureInfo.CurrentUICulture, "y = {0} * x ^ {1} {2}", _modelA.ToString(strA, System.Globalization.CultureInfo.CurrentUICulture), _modelB.ToString(strB, System.Globalization.CultureInfo.CurrentUICulture), FormatParam(_modelC, strC));
                        }
                        else
                        {
                            return string.Format(System.Globalization.CultureInfo.CurrentUICulture, "y = {0} * x ^ {1}", _modelA.ToString(strA, System.Globalization.CultureInfo.CurrentUICulture), _modelB.ToString(strB, System.Globalization.CultureInfo.CurrentUICulture));
                        }
                    case CurveFitType.OrderLog:
                        return string.Format(System.Globalization.CultureInfo.CurrentUICulture, "y = {0} {1} * ln (x)", _modelA.ToString(strA, System.Globalization.CultureInfo.CurrentUICulture), FormatParam(_modelB, strB));
                    case CurveFitType.SecondOrderLog:
                        // The second-order log fit is shown in its logarithmic form, which matches
                        // how EvaluateFitFunction computes it: exp(A + B ln x + C ln² x).
                        return string.Format(System.Globalization.CultureInfo.CurrentUICulture, "ln (y) = {0} {1} * ln (x) {2} * ln (x) ^2", _modelA.ToString(strA, System.Globalization.CultureInfo.CurrentUICulture), FormatParam(_modelB, strB), FormatParam(_modelC, strC));
                    case CurveFitType.AverageOfResponseFactors:
                        return string.Format(System.Globalization.CultureInfo.CurrentUICulture, "y = {0} * x", _modelA.ToString(strA, System.Globalization.CultureInfo.CurrentUICulture));
                }
                // Reached only for a fit type value not listed above.
                return string.Empty;
            }
        }
        /// <summary>
        /// Solves y = A x + B for x and renders x = (1/A) y - B/A; for example A = 2, B = 4 gives x
        /// = 0.5 * y - 2. Only Linear and average-of-response-factor fits are supported; any other
        /// type throws ApplicationException.
        /// </summary>
        public string InverseLinearEquation
        {
            get
            {
                if (!IsSolved)
                {
                    throw new System.ArgumentException(Properties.Resources.ErrMsg_EqnNotDefined);
                }

                double a, b;
                a = 1.0 / _modelA;
                // With the origin forced, B is 0 and only the slope term is printed below.
                b = -_modelB / _modelA;
                string strA = System.Math.Abs(a) > 0.001 ? _fitCoeffFormat : _fitCoeffFormatSmall;
                string strB = System.Math.Abs(b) > 0.001 ? _fitCoeffFormat : _fitCoeffFormatSmall;
                switch (_fitType)
                {
                    case CurveFitType.Linear:
                    case CurveFitType.AverageOfResponseFactors:
                        if (CurveFitOrigin.Force == _fitOrigin)
                        {
                            return string.Format(System.Globalization.CultureInfo.CurrentUICulture, "x = {0} * y", a.ToString(strA, System.Globalization.CultureInfo.CurrentUICulture));
                        }
                        else
                        {
                            return string.Format(System.Globalization.CultureInfo.CurrentUICulture, "x = {0} * y {1}", a.ToString(strA, System.Globalization.CultureInfo.CurrentUICulture), FormatParam(b, strB));
                        }
                }
                throw new System.ApplicationException(Properties.Resources.Msg_NoInverseEquation);
            }
        }
        public CurveFitType CurveFitType
        {
            get
            {
                return _fitType;
            }
        }
        public CurveFitOrigin CurveFitOrigin
        {
            get
            {
                return _fitOrigin;
            }
        }
        public CurveFitWeighting CurveFitWeighting
        {
            get
            {
                return _fitWeighting;
            }
        }
        /// <summary>
        /// Computed on demand by FindOutlier, which also fills OutlierIndex.
        /// </summary>
        public double MaxPercentResidual
        {
            get
            {
                if (_maxPercentResidual == 0.0)
                {
                    FindOutlier();
                }
                return _maxPercentResidual;
            }
        }
        /// <summary>
        /// Lazily computed together with MaxPercentResidual; the index refers to the caller's
        /// arrays, so the origin point added by Include is never reported.
        /// </summary>
        public short OutlierIndex
        {
            get
            {
                if (_outlierIndex == -1)
                {
                    FindOutlier();
                }
                return _outlierIndex;
            }
        }
        /// <summary>
        /// Local fits report the flag set by the closed-form solvers; other fits need an _nlr that
        /// exists and reports itself solved.
        /// </summary>
        public bool IsSolved
        {
            get
            {
                if (_specialCase)
                {
                    return _specialCaseSolved;
                }
                return _nlr != null && _nlr.IsSolved;
            }
        }
        /// <summary>
        /// Maps an unsolved fit to a cause. Local fits report ArithmeticError after a zero
        /// determinant or NaN result, and InsufficientData otherwise, for example when there are
        /// fewer points than parameters. For _nlr fits the status is inferred from the text of its
        /// last solve error.
        /// </summary>
        public CurveFitStatus CurveFitStatus
        {
            get
            {
                CurveFitStatus status = CurveFitStatus.Success;
                if (!IsSolved)
                {
                    if (_specialCase)
                    {
                        status = _overflow ? CurveFitStatus.ArithmeticError : CurveFitStatus.InsufficientData;
                    }
                    else
                    {
                        // Substring tests against the regression object's message: "enough data
                        // points" maps to InsufficientData, "poor" to PoorFit, and anything else
                        // to ArithmeticError.
                        string msg = _nlr.LastSolveError;
                        status = msg.Contains("enough data points") ? CurveFitStatus.InsufficientData :
                                     msg.Contains("poor") ? CurveFitStatus.PoorFit : CurveFitStatus.ArithmeticError;
                    }
                }
                return status;
            }
        }
        /// <summary>
        /// Dispatches Linear and Quadratic fits to the closed-form weighted least-squares solvers,
        /// picking the fixed-intercept variant for Force and BlankOffset. It records the minimum
        /// point count each model needs: 1 or 2 for Linear and 2 or 3 for Quadratic.
        /// </summary>
        private void FitLinearLeastSquares()
        {
            int minPoints = 0;
            bool ok = true;
            if (CurveFitType.Linear == _fitType)
            {
                if (CurveFitOrigin.Force == _fitOrigin || CurveFitOrigin.BlankOffset == _fitOrigin)
                {
                    minPoints = 1;
                    ok = FitLinearAx();
                }
                else
                {
                    minPoints = 2;
                    ok = FitLinearAxPlusB();
                }
            }
            else
            {
                if (CurveFitType.Quadratic == _fitType)
                {
                    if (CurveFitOrigin.Force == _fitOrigin || CurveFitOrigin.BlankOffset == _fitOrigin)
                    {
                        minPoints = 2;
                        ok = FitQuadraticAx2PlusBx();
                    }
                    else
                    {
                        minPoints = 3;
                        ok = FitQuadraticAx2PlusBxPlusC();
                    }
                }
            }
            // A solver returns false on a zero determinant; NaN coefficients are treated the same
            // way.
            _overflow = !ok || double.IsNaN(_modelA) || double.IsNaN(_modelB) || double.IsNaN(_modelC);
            // Coefficients are kept even when there are too few points, but the fit is then
            // reported as unsolved (InsufficientData).
            _specialCaseSolved = !_overflow && !(_nPoints < minPoints);
        }
        /// <summary>
        /// Weighted fit of y = A x + b0 with the intercept b0 = _blankOffset fixed, which is 0 for
        /// Force. Minimising Σw(y - A x - b0)² gives A = (Σwxy - b0 Σwx) / Σwx². Returns false when
        /// Σwx² is 0, for example when every amount is 0.
        /// </summary>
        private bool FitLinearAx()
        {
            double sumW = 0.0;
            double sumWX = 0.0;
            double sumWX2 = 0.0;
            for (int i = 0; i < _nPoints; ++i)
            {
                double x = _amounts[i];
                double wx = _weights[i] * x;
                sumWX += wx;
                sumWX2 += wx * x;
                // Despite its name, sumW accumulates Σwxy here.
                sumW += wx * _responses[i];
            }
            if (0.0 == sumWX2)
            {
                return false;
            }
            // Example with weights 1, points (1, 3) and (2, 5) and b0 = 1: Σwxy = 13, Σwx = 3,
            // Σwx² = 5, so A = (13 - 3) / 5 = 2.
            _modelA = (sumW - _blankOffset * sumWX) / sumWX2;
            _modelB = _blankOffset;
            _varianceA = 1.0 / sumWX2;
            return true;
        }
        /// <summary>
        /// Weighted fit of y = A x + B by the 2×2 normal equations. The determinant ΣwΣwx² - (Σwx)²
        /// is 0 when all weighted amounts are equal, or when fewer than two points carry non-zero
        /// weight; the method then returns false.
        /// </summary>
        private bool FitLinearAxPlusB()
        {
            double sumW = 0.0;
            double sumWX = 0.0;
            double sumWY = 0.0;
            double sumWX2 = 0.0;
            double sumWXY = 0.0;
            for (int i = 0; i < _nPoints; ++i)
            {
                double w = _weights[i];
                double x = _amounts[i];
                double y = _responses[i];
                double wx = w * x;
                sumW += w;
                sumWX += wx;
                sumWY += w * y;
                sumWXY += wx * y;
                sumWX2 += wx * x;
            }
            // Example with weights 1 and points (1, 3), (2, 5), (3, 7): Σw = 3, Σwx = 6, Σwx² =
            // 14, so denom = 42 - 36 = 6.
            double denom = sumWX2 * sumW - sumWX * sumWX;
            if (0.0 == denom)
            {
                return false;
            }
            // Continuing that example, Σwy = 15 and Σwxy = 34, so A = (102 - 90) / 6 = 2 and B =
            // (210 - 204) / 6 = 1. The variance factors are Σw/denom and Σwx²/denom.
            _modelA = (sumW * sumWXY - sumWX * sumWY) / denom;
            _modelB = (sumWX2 * sumWY - sumWX * sumWXY) / denom;
            _varianceA = sumW / denom;
            _varianceB = sumWX2 / denom;
            return true;
        }
        /// <summary>
        /// Weighted fit of y = A x² + B x + c0 with c0 = _blankOffset fixed (0 for Force), solved
        /// as a 2×2 system by Cramer's rule. Returns false when the determinant Σwx⁴Σwx² - (Σwx³)²
        /// is 0.
        /// </summary>
        private bool FitQuadraticAx2PlusBx()
        {
            double sumW = 0.0;
            double sumWX = 0.0;
            double sumX2W = 0.0;
            double sumX3W = 0.0;
            double sumX2WY = 0.0;
            double sumWXY = 0.0;
            for (int i = 0; i < _nPoints; ++i)
            {
                double w = _weights[i];
                double x = _amounts[i];
                double y = _responses[i];
                double wx = w * x;
                double wx2 = wx * x;
                double wx3 = wx2 * x;
                // The accumulator names are shifted by one power: sumW holds Σwx, sumWX holds
                // Σwx², sumX2W holds Σwx³ and sumX3W holds Σwx⁴. sumWXY holds Σwxy and sumX2WY
                // holds Σwx²y.
                sumW += wx;
                sumWX += wx2;
                sumX2W += wx3;
                sumX3W += wx3 * x;
                sumWXY += wx * y;
                sumX2WY += wx2 * y;
            }
            // Moves the fixed intercept to the left-hand side, so the system is solved for y - c0:
            // Σwx²y becomes Σwx²(y - c0) and Σwxy becomes Σwx(y - c0).
            sumX2WY -= _blankOffset * sumWX;
            sumWXY -= _blankOffset * sumW;
            double denom = sumX3W * sumWX - sumX2W * sumX2W;
            if (0.0 == denom)
            {
                return false;
            }
            // Cramer's rule on [Σwx⁴ Σwx³; Σwx³ Σwx²][A; B] = [Σwx²(y - c0); Σwx(y - c0)]; the
            // variance factors are the diagonal of that matrix's inverse.
            _modelA = (sumWX * sumX2WY - sumX2W * sumWXY) / denom;
            _modelB = (sumX3W * sumWXY - sumX2W * sumX2WY) / denom;
            _modelC = _blankOffset;
            _varianceA = sumWX / denom;
            _varianceB = sumX3W / denom;
            return true;
        }
        /// <summary>
        /// Weighted fit of y = A x² + B x + C through the 3×3 normal matrix with rows [Σwx⁴ Σwx³
        /// Σwx²], [Σwx³ Σwx² Σwx], [Σwx² Σwx Σw]. It is inverted explicitly from cofactors, so at
        /// least three distinct weighted amounts are needed for a non-zero determinant.
        /// </summary>
        private bool FitQuadraticAx2PlusBxPlusC()
        {
            double sumW = 0.0;
            double sumWX = 0.0;
            double sumWX2 = 0.0;
            double sumWX3 = 0.0;
            double sumWX4 = 0.0;
            double sumWY = 0.0;
            double sumWXY = 0.0;
            double sumWX2Y = 0.0;
            for (int i = 0; i < _nPoints; ++i)
            {
                double w = _weights[i];
                double x = _amounts[i];
                double y = _responses[i];
                double wx = w * x;
                double wx2 = wx * x;
                double wx3 = wx2 * x;
                sumW += w;
                sumWX += wx;
                sumWX2 += wx2;
                sumWX3 += wx3;
                sumWX4 += wx3 * x;
                sumWY += w * y;
                sumWXY += wx * y;
                sumWX2Y += wx2 * y;
            }
            // Cofactors of the symmetric normal matrix. Because the matrix is symmetric, only six
            // of the nine are computed, and together they form the adjugate used as the inverse
            // times det.
            double mat00 = sumW * sumWX2 - sumWX * sumWX;
            double mat01 = sumWX * sumWX2 - sumW * sumWX3;
            double mat02 = sumWX * sumWX3 - sumWX2 * sumWX2;
            double mat11 = sumW * sumWX4 - sumWX2 * sumWX2;
            double mat12 = sumWX2 * sumWX3 - sumWX * sumWX4;
            double mat22 = sumWX2 * sumWX4 - sumWX3 * sumWX3;
            // Determinant by expansion along the first row (Σwx⁴, Σwx³, Σwx²).
            double det = mat00 * sumWX4 + mat01 * sumWX3 + mat02 * sumWX2;
            if (0.0 == det)
            {
                return false;
            }
            // Each coefficient is a row of the adjugate applied to the right-hand side (Σwx²y,
            // Σwxy, Σwy), divided by det.
            _modelA = (mat00 * sumWX2Y + mat01 * sumWXY + mat02 * sumWY) / det;
            _modelB = (mat01 * sumWX2Y + mat11 * sumWXY + mat12 * sumWY) / det;
            _modelC = (mat02 * sumWX2Y + mat12 * sumWXY + mat22 * sumWY) / det;
            // Diagonal of the inverse normal matrix, kept as variance factors for the confidence
            // intervals.
            _varianceA = mat00 / det;
            _varianceB = mat11 / det;
            _varianceC = mat22 / det;
            return true;
        }
        /// <summary>
        /// Linear and Quadratic are the fit types solved in closed form by FitLinearLeastSquares.
        /// </summary>
        private bool IsLinearRegression()
        {
            return CurveFitType.Linear == _fitType || CurveFitType.Quadratic == _fitType;
        }
        /// <summary>
        /// Half-width of A's confidence interval for local fits: TValue95 times the standard error
        /// times the square root of the variance factor from the solver. The B and C versions below
        /// differ only in the variance factor they use.
        /// </summary>
        private double GetConfidenceIntervalA_SpecialCase(double confidence)
        {
            return TValue95 * StandardError * System.Math.Sqrt(_varianceA);
        }
        private double GetConfidenceIntervalB_SpecialCase(double confidence)
        {
            return TValue95 * StandardError * System.Math.Sqrt(_varianceB);
        }
        private double GetConfidenceIntervalC_SpecialCase(double confidence)
        {
            return TValue95 * StandardError * System.Math.Sqrt(_varianceC);
        }
        /// <summary>
        /// Evaluates the local model at each amount; average of response factors shares the linear
        /// formula because its B is 0.
        /// </summary>
        private double[] GetResponses_SpecialCase(double[] amountArray)
        {
            double[] responses = new double[amountArray.Length];
            if ((CurveFitType.Linear == _fitType) ||
                (CurveFitType.AverageOfResponseFactors == _fitType))
            {
                for (int i = 0; i < amountArray.Length; ++i)
                {
                    responses[i] = GetResponse_Linear(amountArray[i]);
                }
            }
            else
            {
                for (int i = 0; i < amountArray.Length; ++i)
                {
                    responses[i] = GetResponse_Quadratic(amountArray[i]);
                }
            }
            return responses;
        }
        private double GetResponse_Linear(double amount)
        {
            return _modelA * amount + _modelB;
        }
        private double GetResponse_Quadratic(double amount)
        {
            return _modelA * amount * amount + _modelB * amount + _modelC;
        }
        /// <summary>
        /// Average-of-response-factors fit. Each point's factor is response/amount, and A is their
        /// weighted mean. For example, weights 1 and points (1, 2), (2, 5) give factors 2 and 2.5,
        /// so A = 2.25. With no points, 0/0 yields NaN, which sets _overflow and reports
        /// ArithmeticError. Exceptions are traced and rethrown after marking the fit unsolved.
        /// </summary>
        private void FitAverageResponseFactor()
        {
            double sumXF = 0.0;
            double sumF = 0.0;
            try
            {
                // Skips the origin point added by Include, whose amount 0 would make its factor
                // undefined.
                for (int i = CurveFitOrigin.Include == _fitOrigin ? 1 : 0; i < _nPoints; ++i)
                {
                    sumXF += _weights[i] * _responses[i] / _amounts[i];
                    sumF += _weights[i];
                }
                double averageResponseFactor = sumXF / sumF;
                _modelA = averageResponseFactor;
                _modelB = 0.0;
                // Assigns _overflow and derives the solved flag from it in a single step.
                _specialCaseSolved = !(_overflow = double.IsNaN(_modelA));
            }
            catch (System.Exception ex)
            {
                _specialCaseSolved = false;
                System.Diagnostics.Trace.WriteLine(
                    "Average-of-Response-Factors fit failed: " + ex.Message);
                throw;
            }
        }
        private bool IsFitAverageRF()
        {
            return CurveFitType.AverageOfResponseFactors == _fitType;
        }
        /// <summary>
        /// Observed minus predicted response for every stored point, including the added origin
        /// point; Response is valid here because callers check IsSolved first.
        /// </summary>
        private double[] GetResiduals_SpecialCase()
        {
            double[] ret = new double[_nPoints];
            for (int i = 0; i < _nPoints; ++i)
            {
                ret[i] = _responses[i] - Response(_amounts[i]);
            }
            return ret;
        }
        /// <summary>
        /// Weighted coefficient of determination for local fits: 1 - Σw(y - ŷ)² / Σw(y - ȳw)²,
        /// where ȳw is the weighted mean response. A single point is defined as R² = 1. The value
        /// is stored in _r2, so GetR2 returns it without recomputation afterwards.
        /// </summary>
        private double GetR2_SpecialCase()
        {
            if (1 == _nPoints)
            {
                _r2 = 1.0;
            }
            else
            {
                double meanResponse = GetWeightedMean(_responses, _weights);
                double devSSQ = 0.0;
                double modelSSQ = 0.0;
                for (int i = 0; i < _nPoints; ++i)
                {
                    double responseDev = _responses[i] - meanResponse;
                    modelSSQ += _weights[i] * responseDev * responseDev;
                    responseDev = _responses[i] - Response(_amounts[i]);
                    devSSQ += _weights[i] * responseDev * responseDev;
                }
                // For example, a residual sum of 2 against a total sum of 20 gives R² = 0.9.
                _r2 = 1.0 - devSSQ / modelSSQ;
            }
            return _r2;
        }
        /// <summary>
        /// Weighted standard error of the regression for local fits, cached in _standardError. With
        /// no positive degrees of freedom it is 0.
        /// </summary>
        private double GetStandardError_SpecialCase()
        {
            if (_standardError == -1.0)
            {
                int degreesOfFreedom = DegreesOfFreedom;
                if (0 >= degreesOfFreedom)
                {
                    _standardError = 0.0;
                }
                else
                {
                    double variance = 0.0;
                    double meanWeight = 0.0;
                    for (int i = 0; i < _nPoints; ++i)
                    {
                        double responseDev = _responses[i] - Response(_amounts[i]);
                        variance += _weights[i] * responseDev * responseDev;
                        meanWeight += _weights[i];
                    }
                    // Dividing by the mean weight makes the result independent of the weights'
                    // overall scale. With equal weights 1, residuals 1, -1, 1, -1 and a Linear
                    // Ignore fit (4 points, 2 degrees of freedom), variance = 4 / (1 × 2) = 2 and
                    // the standard error is √2.
                    double divisor = (meanWeight / _nPoints) * degreesOfFreedom;

                    variance /= divisor;
                    _standardError = System.Math.Sqrt(variance);
                }
            }
            return _standardError;
        }
        /// <summary>
        /// Arithmetic mean; an empty array gives 0/0, which is NaN.
        /// </summary>
        private static double GetMean(double[] data)
        {
            int n = data.Length;
            double sum = 0.0;
            for (int i = 0; i < n; ++i)
            {
                sum += data[i];
            }
            return sum / n;
        }
        /// <summary>
        /// Σwᵢdᵢ / Σwᵢ over data.Length elements; the weight array must be at least that long.
        /// </summary>
        private static double GetWeightedMean(double[] data, double[] _weights)
        {
            double weightedSum = 0.0;
            double sumWeights = 0.0;
            for (int i = 0; i < data.Length; ++i)
            {
                weightedSum += _weights[i] * data[i];
                sumWeights += _weights[i];
            }
            return weightedSum / sumWeights;
        }
        /// <summary>
        /// Sample variance with the n - 1 divisor, so it needs at least two values; GetSD2Weights
        /// enforces this by requiring replicates.
        /// </summary>
        private static double GetVariance(double[] data, double mean)
        {
            int n = data.Length;
            double sum = 0;
            double temp = 0;
            for (int i = 0; i < n; ++i)
            {
                temp = data[i] - mean;
                sum += temp * temp;
            }
            return sum / (n - 1);
        }
        /// <summary>
        /// Sample covariance with the n - 1 divisor, matching GetVariance so that R's ratio is a
        /// correlation coefficient.
        /// </summary>
        private static double GetCovariance(double[] _amounts, double[] _responses, double meanAmount, double meanResponse)
        {
            int numPoints = _amounts.Length;
            double sum = 0;
            for (int j = 0; j < numPoints; ++j)
            {
                sum += (_amounts[j] - meanAmount) * (_responses[j] - meanResponse);
            }
            return sum / (numPoints - 1);
        }
        /// <summary>
        /// Builds the shared resource manager over the executing assembly once, before any instance
        /// or static member is used.
        /// </summary>
        static CurveFit()
        {
            _resourceManager =
                new System.Resources.ResourceManager(
                    "Agilent.MassSpectrometry.CurveFitStrings",
                    System.Reflection.Assembly.GetExecutingAssembly());
        }
        /// <summary>
        /// Captures the coefficient formats once; later configuration changes do not affect an
        /// existing instance.
        /// </summary>
        public CurveFit()
        {
            _fitCoeffFormat = CurveFitConfig.FitCoeffFormat;
            _fitCoeffFormatSmall = CurveFitConfig.FitCoeffFormatSmall;
        }
        /// <summary>
        /// Fit with a given y-intercept. It stores the offset before delegating, because InitFields
        /// keeps _blankOffset only when the origin is BlankOffset. The finally block then writes
        /// the offset into the intercept coefficient: B for Linear, and C for Quadratic and Power.
        /// </summary>
        public void Fit(double[] _amounts, double[] _responses, double _blankOffset, CurveFitType fitType, CurveFitWeighting weighting)
        {
            try
            {
                this._blankOffset = _blankOffset;
                Fit(_amounts, _responses, fitType, weighting, CurveFitOrigin.BlankOffset);
            }
            finally
            {
                // Runs even if the delegated Fit throws. For nonlinear models the offset is a
                // literal in the model formula rather than a fitted parameter, so no C comes back
                // from the regression object; this assignment supplies it.
                if (CurveFitType.Linear == fitType)
                {
                    _modelB = _blankOffset;
                }
                else
                {
                    if (CurveFitType.Quadratic == fitType || CurveFitType.Power == fitType)
                    {
                        _modelC = _blankOffset;
                    }
                }
            }
        }
        /// <summary>
        /// Main entry point. It validates the array lengths and the fit combination, copies the
        /// data and computes weights, and tries the local solvers. If the fit type needs it, it
        /// builds and runs the nonlinear regression. A failed nonlinear solve is only traced, so
        /// callers must check IsSolved or CurveFitStatus afterwards.
        /// </summary>
        public void Fit(double[] _amounts, double[] _responses, CurveFitType fitType, CurveFitWeighting weighting, CurveFitOrigin origin)
        {
            if (_amounts.Length != _responses.Length)
            {
                throw new System.ArgumentException(Properties.Resources.ErrMsg_InputLengthMismatch);
            }

            // Zero amounts are looked for only in the caller's data; the origin point that Include
            // adds later is not counted here.
            bool hasZeroConc = false;
            for (int i = 0; i < _amounts.Length; i++)
            {
                if (0.0 == _amounts[i])
                {
                    hasZeroConc = true;
                    break;
                }
            }

            string errMsg = ValidateFit(fitType, weighting, origin, hasZeroConc);
            if (errMsg != null)
            {
                throw new System.ArgumentException(errMsg);
            }

            // Must run before FitSpecialCase, because the solvers read the copied arrays, weights
            // and offset that InitFields prepares.
            InitFields(_amounts, _responses, fitType, weighting, origin);
            if (FitSpecialCase())
            {
                return;
            }

            // Reached only for fit types without a closed-form solver; the data collection and
            // model are both defined before FitCollection is called.
            DataFitX3.DataCollection collection = DefineDataSeriesForNLR();
            _nlr = new DataFitX3.NonlinearRegression();
            DefineCurveFitModelForNLR();
            try
            {
                _nlr.FitCollection(collection);
            }
            catch
            {
                System.Diagnostics.Trace.WriteLine("DataFit control threw an exception");
                throw;
            }

            // Coefficients are copied out only on success; otherwise they keep the 0 values set by
            // InitFields.
            if (_nlr.IsSolved)
            {
                GetRegressionParametersFromNLR();
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("DataFit model not solved: last solve error: " + _nlr.LastSolveError);
            }
        }
        /// <summary>
        /// Resets all per-fit state and copies the input into fresh arrays, so the caller's arrays
        /// are never modified. It also puts the origin point at the front for Include, resets the
        /// cached statistics to their sentinels, and then derives the amount range and the weights.
        /// </summary>
        private void InitFields(
            double[] _amounts,
            double[] _responses,
            CurveFitType fitType,
            CurveFitWeighting weighting,
            CurveFitOrigin origin)
        {
            // For Include, the new arrays are one longer and the copy starts at index 1, leaving
            // index 0 as amount 0 and response 0 from the array defaults.
            int numExtraPoints = origin == CurveFitOrigin.Include ? 1 : 0;
            _nPoints = _amounts.Length + numExtraPoints;
            this._amounts = new double[_nPoints];
            this._responses = new double[_nPoints];
            _weights = new double[_nPoints];
            System.Array.Copy(_amounts, 0, this._amounts, numExtraPoints, _amounts.Length);
            System.Array.Copy(_responses, 0, this._responses, numExtraPoints, _responses.Length);
            _fitType = fitType;
            _fitWeighting = weighting;
            _fitOrigin = origin;
            _modelA = 0.0;
            _modelB = 0.0;
            _modelC = 0.0;
            _varianceA = 0.0;
            _varianceB = 0.0;
            _varianceC = 0.0;
            // -1.0 marks these as uncomputed for R, GetR2 and GetStandardError.
            _r = _r2 = _standardError = -1.0;
            _outlierIndex = -1;
            _maxPercentResidual = 0.0;
            _specialCase = false;
            _specialCaseSolved = false;
            _overflow = false;
            // Clears any offset left from an earlier BlankOffset fit, since the closed-form
            // solvers subtract _blankOffset whatever the origin.
            if (CurveFitOrigin.BlankOffset != origin)
            {
                _blankOffset = 0.0;
            }
            // Both use the already copied arrays and the new fit settings, so they must come after
            // the assignments above.
            InitMinMaxAmount();
            ComputeWeights();
        }
        /// <summary>
        /// Scans the stored amounts, including an added origin point, for the range used in root
        /// selection.
        /// </summary>
        private void InitMinMaxAmount()
        {
            _maxAmount = double.MinValue;
            _minAmount = double.MaxValue;
            foreach (double amount in _amounts)
            {
                if (amount > _maxAmount)
                {
                    _maxAmount = amount;
                }
                if (amount < _minAmount)
                {
                    _minAmount = amount;
                }
            }
        }
        /// <summary>
        /// Runs the closed-form solver for Linear, Quadratic or average-of-response-factor fits and
        /// returns true so that Fit skips the nonlinear path.
        /// </summary>
        private bool FitSpecialCase()
        {
            bool isFitAverageRF = IsFitAverageRF();
            bool isLinearRegression = IsLinearRegression();
            _specialCase = isFitAverageRF || isLinearRegression;
            if (_specialCase)
            {
                if (isFitAverageRF)
                {
                    FitAverageResponseFactor();
                }
                else
                {
                    FitLinearLeastSquares();
                }
            }
            return _specialCase;
        }
        /// <summary>
        /// Packs amounts (X), responses (Y) and, for any non-Equal weighting, a standard-deviation
        /// series (SD) into the collection the regression object fits. The regression keys tell the
        /// object which series plays which role.
        /// </summary>
        private DataFitX3.DataCollection DefineDataSeriesForNLR()
        {
            DataFitX3.DataCollection collection = new DataFitX3.DataCollection();
            DataFitX3.DataSeries sd = null;
            DataFitX3.DataSeries amounts, responses;
            amounts = collection.AddSeries("Amount", _nPoints);
            responses = collection.AddSeries("Response", _nPoints);
            if (CurveFitWeighting.Equal != _fitWeighting)
            {
                sd = collection.AddSeries("Standard Deviation", amounts.NumObservations);
                sd.RegressionKey = "SD";
            }

            amounts.RegressionKey = "X";
            responses.RegressionKey = "Y";

            for (int i = 0; i < _responses.Length; ++i)
            {
                responses.AddObservation(_responses[i]);
                amounts.AddObservation(_amounts[i]);
                if (CurveFitWeighting.Equal != _fitWeighting)
                {
                    // Converts each weight w to a standard deviation √(1/w), so the regression's
                    // implied weight 1/SD² equals w; a weight of 4 becomes SD 0.5.
                    sd.AddObservation(System.Math.Sqrt(1 / _weights[i]));
                }
            }
            return collection;
        }
        /// <summary>
        /// Fills _weights for the current weighting and also returns that array. The 1/x and 1/y
        /// schemes take reciprocals of each amount or response, Log uses the logarithm of amount
        /// over half the smallest amount, and the SD² scheme uses replicate variances. Exceptions
        /// are traced and rethrown.
        /// </summary>
        private double[] ComputeWeights()
        {
            // Placeholder that only Log weighting replaces.
            double minAmount = double.MaxValue / 2.0;
            if (CurveFitWeighting.Log == _fitWeighting)
            {
                minAmount = GetMinimumAmountForLogWeighting(_amounts);
            }
            // Non-Equal schemes start after the origin point added by Include, so that point keeps
            // weight 0.
            int extraPoint = _fitOrigin == CurveFitOrigin.Include ? 1 : 0;
            try
            {
                switch (_fitWeighting)
                {
                    case CurveFitWeighting.Equal:
                        {
                            for (int i = 0; i < _nPoints; ++i)
                            {
                                _weights[i] = 1;
                            }
                            break;
                        }
                    // ValidateFit rejects zero amounts for the 1/x and 1/x² schemes before this
                    // point is reached.
                    case CurveFitWeighting.OneOverXSquared:
                        {
                            for (int i = extraPoint; i < _nPoints; ++i)
                            {
                                _weights[i] = 1 / (_amounts[i] * _amounts[i]);
                            }
                            break;
                        }
                    case CurveFitWeighting.OneOverX:
                        {
                            for (int i = extraPoint; i < _nPoints; ++i)
                            {
                                _weights[i] = 1 / _amounts[i];
                            }
                            break;
                        }
                    case CurveFitWeighting.OneOverYSquared:
                        {
                            for (int i = extraPoint; i < _nPoints; ++i)
                            {
                                _weights[i] = 1 / (_responses[i] * _responses[i]);
                            }
                            break;
                        }
                    case CurveFitWeighting.OneOverY:
                        {
                            for (int i = extraPoint; i < _nPoints; ++i)
                            {
                                _weights[i] = 1 / _responses[i];
                            }
                            break;
                        }
                    case CurveFitWeighting.Log:
                        {
                            for (int i = extraPoint; i < _nPoints; ++i)
                            {
                                // Example: amounts 1, 2 and 4 give minAmount 0.5 and weights ln 2,
                                // ln 4 and ln 8 (about 0.69, 1.39 and 2.08), so larger amounts
                                // weigh more.
                                _weights[i] = System.Math.Log(_amounts[i] / minAmount);
                            }
                            break;
                        }
                    case CurveFitWeighting.OneOverSDSquared:
                        {
                            // Replaces the array reference with the one GetSD2Weights returns.
                            _weights = GetSD2Weights();
                            break;
                        }
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error defining CurveFit _weights: " + ex.Message);
                throw;
            }
            return _weights;
        }
        /// <summary>
        /// Inverse-variance weights from replicate measurements. Points are grouped by exactly
        /// equal amount, each group must have at least two points, and every point in a group gets
        /// 1 / (sample variance of that group's responses).
        /// </summary>
        private double[] GetSD2Weights()
        {
            // In this first loop numReplicates only sets the initial capacity of each new list; it
            // is recomputed from the group size before it is used for anything else.
            int numReplicates = 3;
            System.Collections.Generic.Dictionary<double, System.Collections.Generic.List<int>> amountReplicateMap = 
                new System.Collections.Generic.Dictionary<double, System.Collections.Generic.List<int>>();
            int extraPoint = _fitOrigin == CurveFitOrigin.Include ? 1 : 0;
            for (int i = extraPoint; i < _nPoints; ++i)
            {
                double amount = _amounts[i];
                if (amountReplicateMap.ContainsKey(amount))
                {
                    amountReplicateMap[amount].Add(i);
                    ++numReplicates;
                }
                else
                {
                    System.Collections.Generic.List<int> replicates = new System.Collections.Generic.List<int>(numReplicates);
                    replicates.Add(i);
                    amountReplicateMap.Add(amount, replicates);
                    numReplicates = 1;
                }
            }

            System.Collections.Generic.Dictionary<double, double> weightMap = new System.Collections.Generic.Dictionary<double, double>();
            foreach (double amount in amountReplicateMap.Keys)
            {
                System.Collections.Generic.List<int> replicates = amountReplicateMap[amount];
                numReplicates = replicates.Count;
                // A single measurement has no sample variance, so any amount without a replicate
                // aborts the whole weighting.
                if (numReplicates < 2)
                {
                    throw new System.ApplicationException(Properties.Resources.Msg_NeedReplicatesForSD2Weighting);
                }
                double[] responses = new double[numReplicates];
                for (int i = 0; i < numReplicates; ++i)
                {
                    responses[i] = _responses[replicates[i]];
                }
                double mean = GetMean(responses);
                double variance = GetVariance(responses, mean);
                // For example, responses 9 and 11 at the same amount have mean 10 and variance 2,
                // so both points get weight 0.5.
                weightMap.Add(amount, 1.0 / variance);
            }

            // Indexing by the amount again hands every replicate its group's weight.
            for (int i = extraPoint; i < _nPoints; ++i)
            {
                _weights[i] = weightMap[_amounts[i]];
            }
            return _weights;
        }
        /// <summary>
        /// Chooses the regression model for the current fit type and origin. Fixed-intercept
        /// variants are user formulas with the offset written in as a constant, and the other
        /// variants select one of the library's built-in models by number. Average of response
        /// factors has no case because it never reaches the nonlinear path.
        /// </summary>
        private void DefineCurveFitModelForNLR()
        {
            switch (_fitType)
            {
                case CurveFitType.Linear:
                    {
                        if (CurveFitOrigin.Force == _fitOrigin)
                        {
                            _nlr.DefineUserModel("a*x", DataFitX3.InputLocaleEnum.InvariantCulture, "Linear, force through origin");
                        }
                        else if (CurveFitOrigin.BlankOffset == _fitOrigin)
                        {
                            // The offset is written with the invariant culture so the formula,
                            // which is also parsed as invariant, always uses '.' as the decimal
                            // separator; an offset of 0.25 yields "a*x+0.25".
                            _nlr.DefineUserModel("a*x+" + _blankOffset.ToString(System.Globalization.CultureInfo.InvariantCulture), DataFitX3.InputLocaleEnum.InvariantCulture, "Linear, force through a given y-intercept");
                        }
                        else
                        {
                            _nlr.DefineInternalModel(1);
                        }
                        break;
                    }
                case CurveFitType.Quadratic:
                    {
                        if (CurveFitOrigin.Force == _fitOrigin)
                        {
                            _nlr.DefineUserModel("a*x^2+b*x", DataFitX3.InputLocaleEnum.InvariantCulture, "Quadratic, force through origin");
                        }
                        else if (CurveFitOrigin.BlankOffset == _fitOrigin)
                        {
                            _nlr.DefineUserModel("a*x^2+b*x+" + _blankOffset.ToString(System.Globalization.CultureInfo.InvariantCulture), DataFitX3.InputLocaleEnum.InvariantCulture, "Quadratic, force through a given y-intercept");
                        }
                        else
                        {
                            _nlr.DefineInternalModel(2);
                        }
                        break;
                    }
                case CurveFitType.Power:
                    {
                        if (CurveFitOrigin.BlankOffset == _fitOrigin)
                        {
                            _nlr.DefineUserModel("a*x^b+" + _blankOffset.ToString(System.Globalization.CultureInfo.InvariantCulture), DataFitX3.InputLocaleEnum.InvariantCulture, "Power law, force through a given y-intercept");
                        }
                        else
                        {
                            _nlr.DefineInternalModel(34);
                        }
                        break;
                    }
                case CurveFitType.OrderLog:
                    {
                        _nlr.DefineInternalModel(11);
                        break;
                    }
                case CurveFitType.SecondOrderLog:
                    {
                        // The lowercase a, b and c in these formulas are the names
                        // GetRegressionParametersFromNLR matches.
                        _nlr.DefineUserModel("exp(a)*x^(b + c*log(x))", DataFitX3.InputLocaleEnum.InvariantCulture, "Second-order log");
                        break;
                    }
            }
            return;
        }
        /// <summary>
        /// Copies the solved parameters named a, b and c into the model fields; any other name is
        /// only traced, and a parameter the model lacks stays 0.
        /// </summary>
        private void GetRegressionParametersFromNLR()
        {
            foreach (DataFitX3.RegressionParameter item in _nlr.RegressionParameters)
            {
                if ("a" == item.Name)
                {
                    _modelA = item.Value;
                }
                else if ("b" == item.Name)
                {
                    _modelB = item.Value;
                }
                else if ("c" == item.Name)
                {
                    _modelC = item.Value;
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine(
                        string.Format(
                            System.Globalization.CultureInfo.InvariantCulture,
                            "Unknown model variable {0}, value = {1}",
                            item.Name,
                            item.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                }
            }
        }
        /// <summary>
        /// Half-width of A's confidence interval. Local fits use the t value, standard error and
        /// variance factor; other fits ask the regression parameter for its delta at the given
        /// confidence. Throws when the fit is unsolved.
        /// </summary>
        public double GetConfidenceIntervalA(double confidence)
        {
            if (!IsSolved)
            {
                throw new System.ArgumentException(
                    string.Format(
                        System.Globalization.CultureInfo.CurrentUICulture,
                        Properties.Resources.ErrMsg_CantComputeConfidenceInterval,
                        "A"));
            }

            if (_specialCase)
            {
                return GetConfidenceIntervalA_SpecialCase(confidence);
            }
            return _nlr.RegressionParameters["A"].CalculateCIDelta(confidence);
        }

        /// <summary>
        /// Like GetConfidenceIntervalA, except that an undefined B returns 0.0 on the nonlinear
        /// path.
        /// </summary>
        public double GetConfidenceIntervalB(double confidence)
        {
            if (!IsSolved)
            {
                throw new System.ArgumentException(
                    string.Format(
                        System.Globalization.CultureInfo.CurrentUICulture,
                        Properties.Resources.ErrMsg_CantComputeConfidenceInterval,
                        "B"));
            }

            if (_specialCase)
            {
                return GetConfidenceIntervalB_SpecialCase(confidence);
            }

            try
            {
                // Any failure in the lookup or calculation also returns 0.0 rather than throwing.
                return IsDefinedB() ? _nlr.RegressionParameters["B"].CalculateCIDelta(confidence) : 0.0;
            }
            catch (System.Exception)
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Like GetConfidenceIntervalB, with IsDefinedC deciding whether a C interval exists.
        /// </summary>
        public double GetConfidenceIntervalC(double confidence)
        {
            if (!IsSolved)
            {
                throw new System.ArgumentException(
                    string.Format(
                        System.Globalization.CultureInfo.CurrentUICulture,
                        Properties.Resources.ErrMsg_CantComputeConfidenceInterval,
                        "C"));
            }

            if (_specialCase)
            {
                return GetConfidenceIntervalC_SpecialCase(confidence);
            }

            try
            {
                return IsDefinedC() ? _nlr.RegressionParameters["C"].CalculateCIDelta(confidence) : 0.0;
            }
            catch (System.Exception)
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Returns the cached value when there is one. Otherwise local fits compute and cache R²,
        /// while nonlinear fits read the regression object's value on each call without caching it.
        /// </summary>
        private double GetR2()
        {
            if (-1.0 != _r2)
            {
                return _r2;
            }

            if (_specialCase)
            {
                return GetR2_SpecialCase();
            }

            return _nlr.R2;
        }
        /// <summary>
        /// Same caching pattern as GetR2, with -1.0 as the sentinel.
        /// </summary>
        private double GetStandardError()
        {
            if (-1.0 != _standardError)
            {
                return _standardError;
            }

            if (_specialCase)
            {
                return GetStandardError_SpecialCase();
            }

            return _nlr.StandardError;
        }
        /// <summary>
        /// Looks up a display name for the fit type by the key CurveFitEnums provides; with
        /// localized set, the current thread's UI culture is passed explicitly.
        /// </summary>
        public string GetFitName(CurveFitType ft, bool localized)
        {
            return localized ?
                _resourceManager.GetString(CurveFitEnums.GetCurveFitTypeString(ft), System.Threading.Thread.CurrentThread.CurrentUICulture) :
                _resourceManager.GetString(CurveFitEnums.GetCurveFitTypeString(ft));
        }
        public string GetFitName(CurveFitType ft)
        {
            return GetFitName(ft, true);
        }
        /// <summary>
        /// Predicted response for one amount. Local fits evaluate A x + B or A x² + B x + C from
        /// the stored coefficients, which is correct for the fixed-intercept variants because B or
        /// C already holds the offset or 0. Other fits ask the regression object.
        /// </summary>
        public double Response(double amount)
        {
            if (IsSolved)
            {
                if (_specialCase)
                {
                    if ((CurveFitType.Linear == _fitType) ||
                        (CurveFitType.AverageOfResponseFactors == _fitType))
                    {
                        return GetResponse_Linear(amount);
                    }
                    return GetResponse_Quadratic(amount);
                }
                return _nlr.PredictValue(amount);
            }
            throw new System.ArgumentException(Properties.Resources.ErrMsg_ResponseNotDefined);
        }
        /// <summary>
        /// Array version of Response; the output has one prediction per input amount, in the same
        /// order.
        /// </summary>
        public double[] Response(double[] amountArray)
        {
            if (IsSolved)
            {
                double[] predictions;
                if (_specialCase)
                {
                    predictions = GetResponses_SpecialCase(amountArray);
                }
                else
                {
                    predictions = new double[amountArray.Length];
                    for (int i = 0; i < amountArray.GetLength(0); ++i)
                    {
                        predictions[i] = _nlr.PredictValue(amountArray[i]);
                    }
                }
                return predictions;
            }
            throw new System.ArgumentException(Properties.Resources.ErrMsg_ResponseNotDefined);
        }
        /// <summary>
        /// Applies the static EvaluateFitFunction to each amount; it needs no instance and uses
        /// only the given coefficients.
        /// </summary>
        public static double[] EvaluateFitFunction(double[] _amounts, CurveFitType curveFitType, CurveFitOrigin originType, double a, double b, double c)
        {
            double[] responses = new double[_amounts.Length];
            for (int i = 0; i < _amounts.Length; ++i)
            {
                responses[i] = EvaluateFitFunction(_amounts[i], curveFitType, originType, a, b, c);
            }
            return responses;
        }
        /// <summary>
        /// Evaluates a model from explicit coefficients without a fitted instance. Amounts that fit
        /// types without a matching case here produce 0.0. The log fits take ln(amount), so amounts
        /// must be positive there.
        /// </summary>
        public static double EvaluateFitFunction(double amount, CurveFitType curveFitType, CurveFitOrigin originType, double a, double b, double c)
        {
            double response = 0.0;
            switch (curveFitType)
            {
                case CurveFitType.Linear:
                    {
                        response = CurveFitOrigin.Force != originType ? a * amount + b : a * amount;
                        break;
                    }
                case CurveFitType.Quadratic:
                    {
                        // Horner form of A x² + B x + C; for example A = 1, B = 2, C = 3 at x = 2
                        // gives (2 + 2) × 2 + 3 = 11.
                        response = CurveFitOrigin.Force != originType ? (a * amount + b) * amount + c : (a * amount + b) * amount;
                        break;
                    }
                case CurveFitType.Power:
                    {
                        // Only BlankOffset adds C to the power law, matching the Equation text.
                        response = CurveFitOrigin.BlankOffset != originType ?
                                        a * System.Math.Pow(amount, b) : a * System.Math.Pow(amount, b) + c;
                        break;
                    }
                case CurveFitType.OrderLog:
                    {
                        response = a + b * System.Math.Log(amount);
                        break;
                    }
                case CurveFitType.SecondOrderLog:
                    {
                        double logAmt = System.Math.Log(amount);
                        response = (a + logAmt * (b + c * logAmt));
                        response = System.Math.Exp(response);
                        break;
                    }
                case CurveFitType.AverageOfResponseFactors:
                    {
                        response = a * amount;
                        break;
                    }
            }
            return response;
        }
        /// <summary>
        /// Inverts a model to find the amount for a response. It is an instance method because
        /// quadratic and second-order log roots are chosen against this instance's amount range. A
        /// fit type without a matching case returns -1.0.
        /// </summary>
        public double EvaluateInverseFitFunction(double response, CurveFitType curveFitType, CurveFitOrigin originType, double a, double b, double c)
        {
            double amount = -1.0;
            switch (curveFitType)
            {
                case CurveFitType.Linear:
                    {
                        // For example A = 2, B = 1 and response 7 give (7 - 1) / 2 = 3.
                        amount = (CurveFitOrigin.Force != originType ? (response - b) / a : response / a);
                        break;
                    }
                case CurveFitType.Quadratic:
                    {
                        // Forcing through the origin solves A x² + B x = response, so C is
                        // replaced with 0.
                        amount = (CurveFitOrigin.Force != originType ?
                                    FindBestQuadraticRoot(a, b, c, response) :
                                    FindBestQuadraticRoot(a, b, 0.0, response));
                        break;
                    }
                // Power inverse x = ((y - C) / A)^(1/B); callers pass C = 0 when there is no
                // offset. For example A = 2, B = 0.5 and y = 4 give 2² = 4.
                case CurveFitType.Power:
                    {
                        // A non-positive ratio returns 0.
                        amount = (((response - c) / a) > 0 ? System.Math.Pow((response - c) / a, 1 / b) : 0);
                        break;
                    }
                case CurveFitType.OrderLog:
                    {
                        // Inverts y = A + B ln x as x = exp((y - A) / B).
                        amount = System.Math.Exp((response - a) / b);
                        break;
                    }
                case CurveFitType.SecondOrderLog:
                    {
                        // ln y = A + B L + C L², where L = ln x, is solved as the quadratic C L² +
                        // B L + (A - ln y) = 0. The amount range is switched to log space so the
                        // root choice compares like with like, and it is restored afterwards.
                        double logResp = System.Math.Log(response);
                        double maxAmount = _maxAmount;
                        double minAmount = _minAmount;
                        _maxAmount = System.Math.Log(maxAmount);
                        _minAmount = System.Math.Log(minAmount);
                        amount = FindBestQuadraticRoot(c, b, a, logResp);
                        _maxAmount = maxAmount;
                        _minAmount = minAmount;
                        // The no-real-root sentinels are passed through unchanged instead of being
                        // exponentiated.
                        if ((amount != double.MaxValue) && (amount != double.MinValue))
                        {
                            amount = System.Math.Exp(amount);
                        }
                        break;
                    }
                case CurveFitType.AverageOfResponseFactors:
                    {
                        amount = response / a;
                        break;
                    }
            }
            return amount;
        }
        /// <summary>
        /// Lowest usable amount for a curve. For Linear it is the x-intercept -B/A, and for
        /// Quadratic a root of A x² + B x + C = 0 capped at 0. OrderLog gives the amount where the
        /// response reaches 0, and SecondOrderLog the amount at the turning point in ln x. Power
        /// and average of response factors fall through to 0.
        /// </summary>
        public static double GetFitFunctionRangeBottom(CurveFitType curveFitType, CurveFitOrigin originType,
                                                double quantRangeLow, double a, double b, double c)
        {
            double low = 0.0;
            switch (curveFitType)
            {
                case CurveFitType.Linear:
                    {
                        low = -b / a;
                        break;
                    }
                case CurveFitType.Quadratic:
                    {
                        // For example A = 1, B = 3, C = 2 give a square root of 1 and the root (-3
                        // + 1) / 2 = -1. A negative discriminant makes Sqrt return NaN, and
                        // Math.Min then returns NaN as well.
                        double discriminant = System.Math.Sqrt(b * b - 4.0 * a * c);
                        low = (a > 0 ?
                            System.Math.Min(0.0, (-b + discriminant) / (2.0 * a)) :
                            System.Math.Min(0.0, (-b - discriminant) / (2.0 * a)));
                        break;
                    }
                case CurveFitType.OrderLog:
                    {
                        // The response A + B ln x is 0 at x = exp(-A/B); when A is not positive
                        // the supplied quantRangeLow is returned instead.
                        low = a > 0 ? System.Math.Exp(-a / b) : quantRangeLow;
                        break;
                    }
                case CurveFitType.SecondOrderLog:
                    {
                        // ln x = -B/(2C) is the vertex of the quadratic in ln x, used only when
                        // that lies below ln x = 0; otherwise quantRangeLow is returned.
                        double t = b / (2 * c);
                        low = t > 0 ? System.Math.Exp(-t) : quantRangeLow;
                        break;
                    }
            }
            return low;
        }
        /// <summary>
        /// Residuals for every stored point, including an origin point added by Include; nonlinear
        /// fits export the regression object's "Residuals" table.
        /// </summary>
        public double[] GetResiduals()
        {
            if (IsSolved)
            {
                if (_specialCase)
                {
                    return GetResiduals_SpecialCase();
                }
                return _nlr.ResultTables["Residuals"].ExportToArray();
            }
            throw new System.ArgumentException(Properties.Resources.ErrMsg_ResidualsNotDefined);
        }
        /// <summary>
        /// B is a real parameter for every fit except Linear forced through the origin and average
        /// of response factors; for Linear with BlankOffset it holds the given offset.
        /// </summary>
        public bool IsDefinedB()
        {
            return
                (!(CurveFitOrigin.Force == _fitOrigin && CurveFitType.Linear == _fitType)) &&
                (!(CurveFitType.AverageOfResponseFactors == _fitType));
        }
        /// <summary>
        /// C exists for Quadratic and SecondOrderLog unless the origin is forced, and for Power
        /// only with a blank offset.
        /// </summary>
        public bool IsDefinedC()
        {
            return
                ((CurveFitType.Quadratic == _fitType || CurveFitType.SecondOrderLog == _fitType) &&
                (!(CurveFitOrigin.Force == _fitOrigin))) ||
                (CurveFitType.Power == _fitType && CurveFitOrigin.BlankOffset == _fitOrigin);
        }
        /// <summary>
        /// Reads the default fit type from configuration by enum name, falling back to Linear, with
        /// a trace line, when the text does not parse.
        /// </summary>
        public static CurveFitType GetDefaultCurveFitType()
        {
            CurveFitType fitType = CurveFitType.Linear;
            try
            {
                fitType = (CurveFitType)System.Enum.Parse(typeof(CurveFitType), CurveFitConfig.CurveFitType);
            }
            catch (System.Exception)
            {
                System.Diagnostics.Trace.WriteLine("Invalid default curve fit type: " + CurveFitConfig.CurveFitType);
            }
            return fitType;
        }
        /// <summary>
        /// Same pattern for the origin setting, with Force as the fallback.
        /// </summary>
        public static CurveFitOrigin GetDefaultFitOriginType()
        {
            CurveFitOrigin fitOrigin = CurveFitOrigin.Force;
            try
            {
                fitOrigin = (CurveFitOrigin)System.Enum.Parse(typeof(CurveFitOrigin), CurveFitConfig.CurveFitOrigin);
            }
            catch (System.Exception)
            {
                System.Diagnostics.Trace.WriteLine("Invalid default fit origin type: " + CurveFitConfig.CurveFitOrigin);
            }
            return fitOrigin;
        }
        /// <summary>
        /// Same pattern for the weighting setting, with Equal as the fallback.
        /// </summary>
        public static CurveFitWeighting GetDefaultFitWeightType()
        {
            CurveFitWeighting weight = CurveFitWeighting.Equal;
            try
            {
                weight = (CurveFitWeighting)System.Enum.Parse(typeof(CurveFitWeighting), CurveFitConfig.CurveFitWeight);
            }
            catch (System.Exception)
            {
                System.Diagnostics.Trace.WriteLine("Invalid default fit weight type: " + CurveFitConfig.CurveFitWeight);
            }
            return weight;
        }
        /// <summary>
        /// Treats the data as having no zero amounts, so zero-amount conflicts with weighting are
        /// not checked.
        /// </summary>
        public static bool IsValidFit(CurveFitType fitType, CurveFitWeighting weighting, CurveFitOrigin origin)
        {
            return ValidateFit(fitType, weighting, origin, false) == null;
        }
        public static bool IsValidFit(CurveFitType fitType, CurveFitWeighting weighting, CurveFitOrigin origin, bool zeroConc)
        {
            return ValidateFit(fitType, weighting, origin, zeroConc) == null;
        }
        /// <summary>
        /// Returns null for an allowed combination or a localized message explaining the conflict.
        /// Log fits cannot include, force or offset the origin. Include excludes Log and SD²
        /// weighting, and a blank offset excludes average of response factors. Zero amounts rule
        /// out 1/x, 1/x² and Log weighting.
        /// </summary>
        public static string ValidateFit(CurveFitType fitType, CurveFitWeighting weighting, CurveFitOrigin origin, bool zeroConc)
        {
            string errMsg = null;

            if (CurveFitOrigin.Include == origin)
            {
                if (CurveFitWeighting.Log == weighting) 
                {
                    errMsg = Properties.Resources.Msg_CantIncludeOriginWithLogWeight;
                }
                else if (CurveFitWeighting.OneOverSDSquared == weighting)
                {
                    errMsg = Properties.Resources.Msg_CantIncludeOriginWithSD2Weight;
                }
                // Assignment, not an else branch, so when both the weighting and the fit type
                // conflict with Include, the fit-type message wins; for example Include with Log
                // weighting and OrderLog reports the OrderLog message.
                if (CurveFitType.OrderLog == fitType) 
                {
                    errMsg = Properties.Resources.Msg_CantIncludeOriginWithLogFit;
                }
                else if (CurveFitType.SecondOrderLog == fitType)
                {
                    errMsg = Properties.Resources.Msg_CantIncludeOriginWith2ndOrderLogFit;
                }
            }
            else if (CurveFitOrigin.Force == origin)
            {
                if (CurveFitType.OrderLog == fitType) 
                {
                    errMsg = Properties.Resources.Msg_CantForceOriginWithLogFit;
                }
                else if (CurveFitType.SecondOrderLog == fitType)
                {
                    errMsg = Properties.Resources.Msg_CantForceOriginWith2ndOrderLogFit;
                }
            }
            else if (CurveFitOrigin.BlankOffset == origin)
            {
                if (CurveFitType.AverageOfResponseFactors == fitType)
                {
                    errMsg = Properties.Resources.Msg_CantUseBlankOffsetWithAvgRespFactors;
                }
                else if (CurveFitType.OrderLog == fitType) 
                {
                    errMsg = Properties.Resources.Msg_CantUseBlankOffsetWithLogFit;
                }
                else if (CurveFitType.SecondOrderLog == fitType) 
                {
                    errMsg = Properties.Resources.Msg_CantUseBlankOffsetWith2ndOrderLogFit;
                }
            }

            // Checked only when no origin conflict was found, so at most one message is returned.
            if (zeroConc && errMsg == null)
            {
                if (CurveFitWeighting.OneOverX == weighting)
                {
                    errMsg = Properties.Resources.Msg_CantHaveZeroConcPointWithOneOverXWeighting;
                }
                else if (CurveFitWeighting.OneOverXSquared == weighting)
                {
                    errMsg = Properties.Resources.Msg_CantHaveZeroConcPointWithOneOverX2Weighting;
                }
                else if (CurveFitWeighting.Log == weighting)
                {
                    errMsg = Properties.Resources.Msg_CantHaveZeroConcPointWithLogWeighting;
                }
            }

            return errMsg;
        }
        /// <summary>
        /// Uses the enum names themselves, which are not localized.
        /// </summary>
        public string GetFitTypeString()
        {
            return string.Format(System.Globalization.CultureInfo.CurrentUICulture,
                "Fit type = {0}, Origin type = {1}, Weighting = {2}", _fitType, _fitOrigin, _fitWeighting);
        }
        /// <summary>
        /// Half of the smallest amount, so that Log weighting's ln(x / min) is ln 2 rather than 0
        /// for the smallest point; for amounts 4, 8 and 16 the result is 2.
        /// </summary>
        private static double GetMinimumAmountForLogWeighting(double[] _amounts)
        {
            double minAmount = double.MaxValue;
            for (int i = 0; i < _amounts.Length; ++i)
            {
                minAmount = System.Math.Min(_amounts[i], minAmount);
            }
            return minAmount / 2.0;
        }
        /// <summary>
        /// Solves a x² + b x + (c - response) = 0. It prefers the root inside the fitted amount
        /// range, takes the smaller one when both are inside, and otherwise takes the root nearest
        /// the range. For example a = 1, b = 0, c = 0, response 4 and range [0, 10] give roots -2
        /// and 2, and 2 is returned.
        /// </summary>
        private double FindBestQuadraticRoot(double a, double b, double c, double response)
        {
            double char3 = c - response;
            double discriminant = b * b - 4 * a * char3;
            if (discriminant >= 0)
            {
                double discRoot = System.Math.Sqrt(discriminant);
                // The labels low and high hold for positive a; when a is negative the two roots
                // swap order, which is why the smaller is chosen explicitly below.
                double lowroot = (-b - discRoot) / (2.0 * a);
                double highroot = (-b + discRoot) / (2.0 * a);

                double maxAmount = _maxAmount;
                double minAmount = _minAmount;

                if ((lowroot >= minAmount) && (lowroot <= maxAmount))
                {
                    if ((highroot >= minAmount) && (highroot <= maxAmount))
                    {
                        return (lowroot < highroot ? lowroot : highroot);
                    }
                    return lowroot;
                }
                if ((highroot >= minAmount) && (highroot <= maxAmount))
                {
                    return highroot;
                }

                // Distance of each root outside the range, measured to the nearer bound; both
                // roots are outside here, so both distances are positive.
                double mostAmbiguosRoot = lowroot > maxAmount ? lowroot - maxAmount : minAmount - lowroot;
                double leastAmbiguousRoot = highroot > maxAmount ? highroot - maxAmount : minAmount - highroot;
                return (mostAmbiguosRoot < leastAmbiguousRoot ? lowroot : highroot);
            }
            // No real root: MinValue is returned when the parabola opens upward and MaxValue when
            // it opens downward; the second-order log inverse checks for these values.
            return (a >= 0 ? double.MinValue : double.MaxValue);
        }
        /// <summary>
        /// Finds the largest absolute residual, skipping the origin point added by Include, and
        /// stores its position relative to the caller's arrays. It also records that residual as a
        /// percent of the observed response at the same point. Throws through GetResiduals when the
        /// fit is unsolved.
        /// </summary>
        private void FindOutlier()
        {
            double[] residuals = GetResiduals();
            double worstResidual = double.MinValue;
            // The stored arrays are offset by one under Include, so the loop starts at 1 and the
            // reported index is reduced by the same amount.
            short xtraPoint = (short)(CurveFitOrigin.Include == _fitOrigin ? 1 : 0);
            _outlierIndex = -1;
            int worstIndex = -1;
            for (int i = xtraPoint; i < residuals.Length; ++i)
            {
                double residual = System.Math.Abs(residuals[i]);
                if (residual > worstResidual)
                {
                    worstResidual = residual;
                    worstIndex = i;
                    _outlierIndex = (short)(i - xtraPoint);
                }
            }
            if (worstIndex >= 0 && worstResidual > 0)
            {
                // For example, a residual of 0.5 at a response of 10 gives 5%. A negative response
                // makes the percentage negative.
                _maxPercentResidual = 100.0 * worstResidual / _responses[worstIndex];
            }
            else
            {
                _maxPercentResidual = 0.0;
            }
        }
        /// <summary>
        /// Writes a trailing term with its sign as a separate operator, for example -2.5 becomes "
        /// - 2.5" and 0 becomes " + 0", using the current UI culture and the given format.
        /// </summary>
        private string FormatParam(double param, string format)
        {
            if (param >= 0.0)
            {
                return " + " + param.ToString(format, System.Globalization.CultureInfo.CurrentUICulture);
            }
            return " - " + (System.Math.Abs(param)).ToString(format, System.Globalization.CultureInfo.CurrentUICulture);
        }
    }
}
