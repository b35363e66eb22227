// Stands in for Jace (CalculationEngine): parses a formula once into a delegate over a dictionary of
// variables. Operators + - * / % ^ (power), unary minus, comparisons (== != < <= > >=, giving 1 or 0),
// && and ||, parentheses, constants, variables and functions; names are not case-sensitive.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Jace
{
    public class CalculationEngine
    {
        private readonly Dictionary<string, FunctionInfo> functions = new Dictionary<string, FunctionInfo>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, double> constants = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);

        public CalculationEngine()
        {
            constants["pi"] = Math.PI;
            constants["e"] = Math.E;
            AddBuiltIn("sqrt", 1, a => Math.Sqrt(a[0]));
            AddBuiltIn("abs", 1, a => Math.Abs(a[0]));
            AddBuiltIn("ceiling", 1, a => Math.Ceiling(a[0]));
            AddBuiltIn("floor", 1, a => Math.Floor(a[0]));
            AddBuiltIn("log10", 1, a => Math.Log10(a[0]));
            AddBuiltIn("round", 1, a => Math.Round(a[0]));
            AddBuiltIn("max", -1, a => a.Max());
            AddBuiltIn("min", -1, a => a.Min());
        }

        public IEnumerable<FunctionInfo> Functions => functions.Values;

        public void AddConstant(string constantName, double value)
        {
            constants[constantName] = value;
        }

        public void AddFunction(string functionName, Func<double, double> function) => Register(functionName, 1, a => function(a[0]));

        public void AddFunction(string functionName, Func<double, double, double> function) => Register(functionName, 2, a => function(a[0], a[1]));

        public void AddFunction(string functionName, Func<double, double, double, double> function) => Register(functionName, 3, a => function(a[0], a[1], a[2]));

        public Func<Dictionary<string, double>, double> Build(string formula)
        {
            if (string.IsNullOrWhiteSpace(formula))
                throw new ArgumentNullException(nameof(formula));
            return new Parser(this, formula).Parse();
        }

        private void AddBuiltIn(string name, int parameters, Func<double[], double> function)
        {
            functions[name] = new FunctionInfo(name, parameters, false, function);
        }

        private void Register(string name, int parameters, Func<double[], double> function)
        {
            if (functions.TryGetValue(name, out FunctionInfo existing) && !existing.IsOverWritable)
                throw new InvalidOperationException($"The function \"{name}\" cannot be overwritten.");
            functions[name] = new FunctionInfo(name, parameters, true, function);
        }

        /// <summary>Recursive-descent parser building a tree of delegates.</summary>
        private sealed class Parser
        {
            private readonly CalculationEngine engine;
            private readonly string text;
            private int pos;

            public Parser(CalculationEngine engine, string text)
            {
                this.engine = engine;
                this.text = text;
            }

            public Func<Dictionary<string, double>, double> Parse()
            {
                var result = Or();
                SkipSpaces();
                if (pos < text.Length)
                    throw Error($"Unexpected character '{text[pos]}'");
                return result;
            }

            private Func<Dictionary<string, double>, double> Or()
            {
                var left = And();
                while (Accept("||"))
                {
                    var l = left; var r = And();
                    left = v => l(v) != 0 || r(v) != 0 ? 1 : 0;
                }
                return left;
            }

            private Func<Dictionary<string, double>, double> And()
            {
                var left = Comparison();
                while (Accept("&&"))
                {
                    var l = left; var r = Comparison();
                    left = v => l(v) != 0 && r(v) != 0 ? 1 : 0;
                }
                return left;
            }

            private Func<Dictionary<string, double>, double> Comparison()
            {
                var left = Additive();
                while (true)
                {
                    var l = left;
                    if (Accept("==")) { var r = Additive(); left = v => l(v) == r(v) ? 1 : 0; }
                    else if (Accept("!=")) { var r = Additive(); left = v => l(v) != r(v) ? 1 : 0; }
                    else if (Accept("<=")) { var r = Additive(); left = v => l(v) <= r(v) ? 1 : 0; }
                    else if (Accept(">=")) { var r = Additive(); left = v => l(v) >= r(v) ? 1 : 0; }
                    else if (Accept("<")) { var r = Additive(); left = v => l(v) < r(v) ? 1 : 0; }
                    else if (Accept(">")) { var r = Additive(); left = v => l(v) > r(v) ? 1 : 0; }
                    else return left;
                }
            }

            private Func<Dictionary<string, double>, double> Additive()
            {
                var left = Multiplicative();
                while (true)
                {
                    var l = left;
                    if (Accept("+")) { var r = Multiplicative(); left = v => l(v) + r(v); }
                    else if (Accept("-")) { var r = Multiplicative(); left = v => l(v) - r(v); }
                    else return left;
                }
            }

            private Func<Dictionary<string, double>, double> Multiplicative()
            {
                var left = Unary();
                while (true)
                {
                    var l = left;
                    if (Accept("*")) { var r = Unary(); left = v => l(v) * r(v); }
                    else if (Accept("/")) { var r = Unary(); left = v => l(v) / r(v); }
                    else if (Accept("%")) { var r = Unary(); left = v => l(v) % r(v); }
                    else return left;
                }
            }

            private Func<Dictionary<string, double>, double> Unary()
            {
                if (Accept("-")) { var operand = Unary(); return v => -operand(v); }
                if (Accept("+")) return Unary();
                return Power();
            }

            private Func<Dictionary<string, double>, double> Power()
            {
                var left = Primary();
                if (Accept("^"))
                {
                    var right = Unary(); // right-associative: 2^3^2 is 2^(3^2)
                    return v => Math.Pow(left(v), right(v));
                }
                return left;
            }

            private Func<Dictionary<string, double>, double> Primary()
            {
                SkipSpaces();
                if (pos >= text.Length)
                    throw Error("Unexpected end of formula");

                char c = text[pos];
                if (Accept("("))
                {
                    var inner = Or();
                    Expect(")");
                    return inner;
                }
                if (char.IsDigit(c) || c == '.')
                    return Number();
                if (char.IsLetter(c) || c == '_')
                {
                    int start = pos;
                    while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_'))
                        pos++;
                    string name = text.Substring(start, pos - start);
                    return Accept("(") ? Call(name) : Name(name);
                }
                throw Error($"Unexpected character '{c}'");
            }

            private Func<Dictionary<string, double>, double> Number()
            {
                int start = pos;
                while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
                    pos++;
                if (pos < text.Length && (text[pos] == 'e' || text[pos] == 'E'))
                {
                    int mark = pos++;
                    if (pos < text.Length && (text[pos] == '+' || text[pos] == '-'))
                        pos++;
                    if (pos < text.Length && char.IsDigit(text[pos]))
                        while (pos < text.Length && char.IsDigit(text[pos])) pos++;
                    else
                        pos = mark;
                }
                string s = text.Substring(start, pos - start);
                if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    throw Error($"Invalid number '{s}'");
                return v => value;
            }

            private Func<Dictionary<string, double>, double> Name(string name)
            {
                if (engine.constants.TryGetValue(name, out double constant))
                    return v => constant;
                return v =>
                {
                    if (v != null)
                    {
                        if (v.TryGetValue(name, out double value))
                            return value;
                        foreach (var pair in v)
                            if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
                                return pair.Value;
                    }
                    throw new KeyNotFoundException($"The variable \"{name}\" used is not defined.");
                };
            }

            private Func<Dictionary<string, double>, double> Call(string name)
            {
                if (!engine.functions.TryGetValue(name, out FunctionInfo function))
                    throw Error($"Unknown function \"{name}\"");

                var args = new List<Func<Dictionary<string, double>, double>>();
                if (!Accept(")"))
                {
                    do args.Add(Or()); while (Accept(","));
                    Expect(")");
                }
                if (function.NumberOfParameters >= 0 ? args.Count != function.NumberOfParameters : args.Count == 0)
                    throw Error($"Wrong number of arguments for function \"{name}\": {args.Count}");

                // Looked up again on each call, so a function replaced later applies to formulas already built.
                var registry = engine.functions;
                var argArray = args.ToArray();
                return v =>
                {
                    var values = new double[argArray.Length];
                    for (int i = 0; i < values.Length; i++)
                        values[i] = argArray[i](v);
                    return registry[name].Function(values);
                };
            }

            private void SkipSpaces()
            {
                while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                    pos++;
            }

            private bool Accept(string token)
            {
                SkipSpaces();
                if (string.CompareOrdinal(text, pos, token, 0, token.Length) != 0)
                    return false;
                pos += token.Length;
                return true;
            }

            private void Expect(string token)
            {
                if (!Accept(token))
                    throw Error($"Expected '{token}'");
            }

            private FormatException Error(string message)
            {
                return new FormatException($"{message} at position {pos} in \"{text}\".");
            }
        }
    }
}
