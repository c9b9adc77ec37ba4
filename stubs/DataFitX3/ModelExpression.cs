// Stand-in for the DataFitX3 COM library's model parser (not served by any registry): reads the model
// texts that ValrebexDataFix3Wrap defines, e.g. "a*x^b+1.5" or "exp(a)*x^(b + c*log(x))".
using System.Globalization;

namespace DataFitX3;

/// <summary>
/// A model y = f(x; parameters). x is the independent variable, every other name is a parameter
/// (ordered by name), exp and log (natural) are functions. Operators: + - * / ^ and parentheses.
/// </summary>
internal sealed class ModelExpression
{
    private readonly Func<double[], double, double> _eval;

    private ModelExpression(Func<double[], double, double> eval, string[] parameterNames)
    {
        _eval = eval;
        ParameterNames = parameterNames;
    }

    public string[] ParameterNames { get; }

    public double Evaluate(double[] parameters, double x) => _eval(parameters, x);

    public static ModelExpression Parse(string text, CultureInfo culture)
    {
        var parser = new Parser(text, culture);
        var tree = parser.ParseExpression();
        if (parser.Position < text.Length)
            throw new ArgumentException($"Unexpected '{text[parser.Position]}' at {parser.Position} in model '{text}'.");
        string[] names = [.. parser.Names.Order(StringComparer.Ordinal)];
        var eval = tree(names);
        return new ModelExpression(eval, names);
    }

    // A parsed node becomes a delegate once all parameter names, and so their indexes, are known.
    private delegate Func<double[], double, double> Node(string[] names);

    private sealed class Parser(string text, CultureInfo culture)
    {
        public int Position;
        public readonly HashSet<string> Names = [];

        public Node ParseExpression()
        {
            var left = ParseTerm();
            while (Peek() is '+' or '-')
            {
                char op = text[Position++];
                var l = left;
                var r = ParseTerm();
                left = op == '+' ? n => Combine(l(n), r(n), (a, b) => a + b) : n => Combine(l(n), r(n), (a, b) => a - b);
            }
            return left;
        }

        private Node ParseTerm()
        {
            var left = ParseFactor();
            while (Peek() is '*' or '/')
            {
                char op = text[Position++];
                var l = left;
                var r = ParseFactor();
                left = op == '*' ? n => Combine(l(n), r(n), (a, b) => a * b) : n => Combine(l(n), r(n), (a, b) => a / b);
            }
            return left;
        }

        // Unary signs bind looser than '^', which is right-associative: -x^2 is -(x^2).
        private Node ParseFactor()
        {
            if (Peek() is '-' or '+')
            {
                bool negate = text[Position++] == '-';
                var operand = ParseFactor();
                return negate ? n => { var f = operand(n); return (p, x) => -f(p, x); } : operand;
            }
            var primary = ParsePrimary();
            if (Peek() != '^')
                return primary;
            Position++;
            var exponent = ParseFactor();
            return n => Combine(primary(n), exponent(n), Math.Pow);
        }

        private Node ParsePrimary()
        {
            char c = Peek();
            if (c == '(')
            {
                Position++;
                var inner = ParseExpression();
                Expect(')');
                return inner;
            }
            if (char.IsDigit(c) || c.ToString() == culture.NumberFormat.NumberDecimalSeparator)
                return ParseNumber();
            if (char.IsLetter(c))
            {
                int start = Position;
                while (Position < text.Length && (char.IsLetterOrDigit(text[Position]) || text[Position] == '_'))
                    Position++;
                string name = text[start..Position].ToLowerInvariant();
                if (Peek() == '(')
                {
                    // Only exp and log are known in this stub, and any other function name throws
                    // ArgumentException, whereas the library's model parser takes a wider set of
                    // functions.
                    Func<double, double> fn = name switch
                    {
                        "exp" => Math.Exp,
                        "log" => Math.Log,
                        _ => throw new ArgumentException($"Unknown function '{name}' in model '{text}'."),
                    };
                    Position++;
                    var arg = ParseExpression();
                    Expect(')');
                    return n => { var f = arg(n); return (p, x) => fn(f(p, x)); };
                }
                if (name == "x")
                    return _ => (_, x) => x;
                Names.Add(name);
                return n => { int i = Array.IndexOf(n, name); return (p, _) => p[i]; };
            }
            throw new ArgumentException(Position < text.Length
                ? $"Unexpected '{c}' at {Position} in model '{text}'."
                : $"Model '{text}' ends early.");
        }

        private Node ParseNumber()
        {
            int start = Position;
            while (Position < text.Length && (char.IsDigit(text[Position]) || text[Position].ToString() == culture.NumberFormat.NumberDecimalSeparator))
                Position++;
            // An exponent part: e or E, an optional sign, digits.
            if (Position + 1 < text.Length && text[Position] is 'e' or 'E'
                && (char.IsDigit(text[Position + 1]) || (text[Position + 1] is '+' or '-' && Position + 2 < text.Length && char.IsDigit(text[Position + 2]))))
            {
                Position += 2;
                while (Position < text.Length && char.IsDigit(text[Position]))
                    Position++;
            }
            double value = double.Parse(text[start..Position], NumberStyles.Float, culture);
            return _ => (_, _) => value;
        }

        private char Peek()
        {
            while (Position < text.Length && char.IsWhiteSpace(text[Position]))
                Position++;
            return Position < text.Length ? text[Position] : '\0';
        }

        private void Expect(char c)
        {
            if (Peek() != c)
                throw new ArgumentException($"'{c}' expected at {Position} in model '{text}'.");
            Position++;
        }

        private static Func<double[], double, double> Combine(
            Func<double[], double, double> l, Func<double[], double, double> r, Func<double, double, double> op) =>
            (p, x) => op(l(p, x), r(p, x));
    }
}
