/*
 * Compiles and evaluates maths expressions with the Jace CalculationEngine, extended with a
 * constant, degree-based trig and other functions, and custom operators that are rewritten into
 * function calls. The static constructor creates one engine shared by all instances, registers
 * these additions from the attributes on the Operators and MathFunction enums, and builds the
 * separator set. Evaluate passes an expression through ExpressionHelper, which turns hex literals
 * into decimals and each custom operator into a call named after its enum member, then renames
 * two-argument Round to roundn, builds a delegate with the engine and caches it by the original
 * text. ExpressionHelper reads the separator and operator lists back from ExpressionEvaluator, so
 * it relies on the static constructor having finished.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

using Jace;

namespace Melmevo.MathsChannel
{
    [System.CLSCompliant(false)]
    public class ExpressionEvaluator
    {
        static ExpressionEvaluator()
        {
            // The engine is static, so every evaluator and every cached delegate share these
            // registrations; the three Add calls must run before any Build.
            engine = new CalculationEngine();
            AddConstants();
            AddCustomOperators();
            AddCustomMethods();

            // Separators are the characters that end a token for hex detection and operand
            // splitting: fixed punctuation and whitespace here, plus the first and last character
            // of each operator text added below.
            List<Char> op = new List<char>();
            op.Add(' ');
            op.Add('\'');
            op.Add('(');
            op.Add(')');
            op.Add(',');
            op.Add('\r');
            op.Add('\n');
            
            foreach (Operators item in Enum.GetValues(typeof(Operators)))
            {
                OperatorDetailAttribute operatorDetail = typeof(Operators).GetMember(item.ToString())[0].GetCustomAttributes(typeof(OperatorDetailAttribute), false)[0] as OperatorDetailAttribute;
                if (operatorDetail != null)
                {
                    // For a multi-character operator text only its two end characters are added,
                    // and a character already present is skipped, so each appears once.
                    if (!op.Contains(operatorDetail.OperatorText[0]))
                    {
                        op.Add(operatorDetail.OperatorText[0]);
                    }
                    if (operatorDetail.OperatorText.Length > 1 && !op.Contains(operatorDetail.OperatorText[operatorDetail.OperatorText.Length - 1]))
                    {
                        op.Add(operatorDetail.OperatorText[operatorDetail.OperatorText.Length - 1]);
                    }
                }
            }
            // Assigned last, after all registrations; ReplaceHexNumbers and OperatorsAndSeperators
            // read this field.
            seperators = new ReadOnlyCollection<Char>(op);
        }
        //explicit static constructor to tell C# compiler
        //not to mark type as beforefieldinit
        public static readonly ReadOnlyCollection<Char> seperators;
        /// <summary>
        /// Mathmatical expression used
        /// </summary>
        readonly string myExpression;
        readonly bool noCache;
        readonly bool IsInDegrees;
        /// <summary>
        /// Jace Calculation engine instance
        /// </summary>
        static CalculationEngine engine;
        /// <summary>
        /// Keyed by the expression text exactly as passed in, before any rewriting, so two
        /// spellings of the same maths compile separately; entries are never removed.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Func<Dictionary<string, double>, double>> _expressionCache = new ConcurrentDictionary<string, Func<Dictionary<string, double>, double>>();

        internal static List<string> OperatorsAndSeperators
        {
            get
            {
                // Built once on first use: the text of every operator followed by each separator
                // as a one-character string. ReplaceWithFunction scans for all of them to find
                // where an operand starts or ends.
                if (operatorsAndSeperators == null)
                {
                    operatorsAndSeperators = OperatorsList.Select(c => c.Value.OperatorText).ToList<string>();
                    operatorsAndSeperators.AddRange(seperators.Select(c => c.ToString()));
                }
                return operatorsAndSeperators;
            }
        }

        private static List<string> operatorsAndSeperators;
        public static Dictionary<Operators, OperatorDetailAttribute> OperatorsList
        {
            get
            {
                // Filled once from the OperatorDetailAttribute on each Operators member;
                // AddCustomOperators reads it while the static constructor runs.
                if (operatorsList == null)
                {
                    operatorsList = new Dictionary<Operators, OperatorDetailAttribute>();
                    foreach (Operators item in Enum.GetValues(typeof(Operators)))
                    {
                        OperatorDetailAttribute operatorDetail = typeof(Operators).GetMember(item.ToString())[0].GetCustomAttributes(typeof(OperatorDetailAttribute), false)[0] as OperatorDetailAttribute;
                        if (operatorDetail != null)
                        {
                            operatorsList.Add(item, operatorDetail);
                        }
                    }
                }
                return operatorsList;
            }
        }
        public static Dictionary<MathFunction, FunctionDetailsAttribute> FunctionsList
        {
            get
            {
                // Filled once from the FunctionDetailsAttribute on each MathFunction member;
                // AddCustomMethods reads it while the static constructor runs.
                if (functionsList == null)
                {
                    functionsList = new Dictionary<MathFunction, FunctionDetailsAttribute>();
                    foreach (MathFunction item in Enum.GetValues(typeof(MathFunction)))
                    {
                        FunctionDetailsAttribute functionDetail = typeof(MathFunction).GetMember(item.ToString())[0].GetCustomAttributes(typeof(FunctionDetailsAttribute), false)[0] as FunctionDetailsAttribute;
                        if (functionDetail != null)
                        {
                            functionsList.Add(item, functionDetail);
                        }
                    }
                }
                return functionsList;
            }
        }
        private static Dictionary<Operators, OperatorDetailAttribute> operatorsList;
        private static Dictionary<MathFunction, FunctionDetailsAttribute> functionsList;

        /// <summary>
        /// Adds the necessary constants to the Jace calculation engine
        /// </summary>
        private static void AddConstants()
        {
            // Registers 9.81 under the name MathParameter.G.ToString() gives, so expressions can
            // use it as a constant.
            engine.AddConstant(MathParameter.G.ToString(), 9.81);
        }
        private static void AddCustomOperators()
        {
            foreach (var op in OperatorsList)
            {
                // Only operators flagged custom get a function, registered under the enum member
                // name, which is the name ReplaceOperatorsWithFunction writes into the rewritten
                // text.
                if (op.Value.CustomOperator)
                {
                    engine.AddFunction(op.Key.ToString(), (arg1, arg2) =>
                    {
                        // Each lambda captures its own op, so the switch picks the behaviour of
                        // the operator it was registered for; a custom operator with no case here
                        // returns 0.
                        switch (op.Key)
                        {
                            case Operators.RightShift:
                                {
                                    // Convert.ToInt32 rounds to the nearest integer with ties to
                                    // even, so 2.5 becomes 2 and 3.5 becomes 4 before any bit
                                    // operation here.
                                    int shifted = Convert.ToInt32(arg1);
                                    // Shifts right by halving arg2 times with integer division,
                                    // which truncates toward zero: for 20 and 2 it goes 20, 10, 5.
                                    // A zero or negative count leaves the value unchanged.
                                    for (int i = Convert.ToInt32(arg2); i > 0; i--)
                                    {
                                        shifted = shifted / 2;
                                    }
                                    return shifted;
                                }
                            case Operators.LeftShift:
                                // C# masks an int shift count to its low five bits, so a count of
                                // 33 shifts by 1.
                                return Convert.ToInt32(arg1) << Convert.ToInt32(arg2);
                            case Operators.BitwiseAND:
                                return Convert.ToInt32(arg1) & Convert.ToInt32(arg2);
                            case Operators.BitwiseOR:
                                return Convert.ToInt32(arg1) | Convert.ToInt32(arg2);
                            case Operators.BitwiseXOR:
                                return Convert.ToInt32(arg1) ^ Convert.ToInt32(arg2);
                            default:
                                return 0;
                        }
                    });
                }
            }
        }
        private static void AddCustomMethods()
        {
            foreach (var md in FunctionsList)
            {
                if (md.Value.IsCustomFunction)
                {
                    // Looks up an existing engine function with the same name, ignoring case, and
                    // marks it overwritable so the AddFunction below can replace it.
                    var function = engine.Functions.FirstOrDefault(c => string.Compare(c.FunctionName, md.Key.ToString(), true) == 0);
                    if (function != null)
                    {
                        function.IsOverWritable = true;
                    }

                    // The delegate shape matches the declared argument count; a count other than
                    // 1, 2 or 3 registers nothing.
                    if (md.Value.NumberOfArguments == 1)
                    {
                        engine.AddFunction(md.Key.ToString(), arg1 =>
                        {
                            switch (md.Key)
                            {
                                case MathFunction.Rad:
                                    // Degrees to radians: Rad(180) gives π.
                                    return Math.PI * arg1 / 180;
                                case MathFunction.Modf:
                                    // Fractional part with its sign, via truncation toward zero:
                                    // Modf(-2.75) gives -0.75.
                                    return arg1 - (int)arg1;
                                case MathFunction.Integer:
                                    // Truncates toward zero: Integer(-2.7) gives -2.
                                    return (int)arg1;
                                case MathFunction.Deg:
                                    return 180 * arg1 / Math.PI;
                                case MathFunction.Ln:
                                    return Math.Log(Convert.ToDouble(arg1));
                                case MathFunction.Heaviside:
                                    // Zero counts as non-negative, so Heaviside(0) is 1.
                                    return arg1 < 0 ? 0 : 1;

                                // Sin, Cos and Tan take their argument in degrees: Sin(30)
                                // computes Math.Sin(π/6), which is 0.5.
                                case MathFunction.Sin:
                                    {
                                        double x = arg1;
                                        return Math.Sin(Math.PI * x / 180d);
                                    }
                                case MathFunction.Cos:
                                    {
                                        double x = arg1;
                                        return Math.Cos(Math.PI * x / 180d);
                                    }
                                case MathFunction.Tan:
                                    {
                                        double x = arg1;
                                        return Math.Tan(Math.PI * x / 180d);
                                    }
                                case MathFunction.Asin:                                    
                                    // The inverse functions return degrees: Asin(0.5) gives 30.
                                    return Math.Asin(arg1)*180d/Math.PI;
                                case MathFunction.Acos:
                                    return Math.Acos(arg1) * 180d / Math.PI;
                                case MathFunction.Atan:
                                    return Math.Atan(arg1) * 180d / Math.PI;

                                case MathFunction.Sinh:
                                    {
                                        double x = arg1;
                                        return Math.Sinh(Math.PI * x / 180d);
                                    }
                                case MathFunction.Cosh:
                                    {
                                        double x = arg1;
                                        return Math.Cosh(Math.PI * x / 180d);
                                    }
                                case MathFunction.Tanh:
                                    {
                                        double x = arg1;
                                        return Math.Tanh(Math.PI * x / 180d);
                                    }
                                case MathFunction.Exp:
                                    return Math.Exp(arg1);
                                default:
                                    return 0;
                            }
                        });
                    }
                    if (md.Value.NumberOfArguments == 2)
                    {
                        engine.AddFunction(md.Key.ToString(), (arg1, arg2) =>
                        {
                            switch (md.Key)
                            {
                                case MathFunction.Log:
                                    // Argument order is value then base: Log(8, 2) gives 3.
                                    return Math.Log(arg1, arg2);
                                case MathFunction.Pow:
                                    return Math.Pow(arg1, arg2);
                                default:
                                    return 0;
                            }
                        });
                    }
                    if (md.Value.NumberOfArguments == 3)
                    {
                        engine.AddFunction(md.Key.ToString(), (arg1, arg2, arg3) =>
                        {
                            switch (md.Key)
                            {
                                case MathFunction.If:
                                    // Only an exact 1 selects arg2; any other condition, such as 2
                                    // or 0.999, selects arg3. Both branches are evaluated before
                                    // the call.
                                    return arg1 == 1 ? arg2 : arg3;
                                default:
                                    return 0;
                            }
                        });
                    }
                }
            }
            // Target of ReplaceTwoArgRound: roundn(x, n) rounds x to n decimals with Math.Round,
            // whose default midpoint rule is to even, so roundn(2.5, 0) gives 2. An n outside 0 to
            // 15 throws ArgumentOutOfRangeException.
            engine.AddFunction("roundn", (arg1, arg2) => Math.Round(arg1, Convert.ToInt32(arg2)));
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ExpressionEvaluator"/> class with Cached disabled.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="isInDegrees">Whether angles are in degrees.</param>
        public ExpressionEvaluator(string expression, bool isInDegrees = true)
            : this(expression, false, isInDegrees)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpressionEvaluator"/> class with Cached set by user.
        /// </summary>
        /// <param name="expression">The expression.</param>
        [Obsolete("no cache argument is no more used for performance, Please other contructor")]
        public ExpressionEvaluator(string expression, bool noCache, bool isInDegrees = true)
        {
            myExpression = expression;
            this.noCache = noCache;
            IsInDegrees = isInDegrees;
        }

        /// <summary>
        /// Evaluates the expression without any variables.
        /// </summary>
        /// <returns>Evaluated result</returns>
        public object Evaluate()
        {
            return Evaluate((Dictionary<string, double>)null);
        }

        /// <summary>
        /// Evaluates the expression with the dictionary of variables that passed as argument.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns>Evaluated result</returns>
        [Obsolete("For better performance please use other method Evaluate(Dictionary<string, double> parameters)")]
        public object Evaluate(Dictionary<string, object> parameters)
        {
            return Evaluate(parameters.ToDictionary(c => c.Key, d => Convert.ToDouble(d.Value)));
        }

        public double Evaluate(Dictionary<string, double> parameters)
        {
            // On a cache miss the rewriting runs in a fixed order: hex literals become decimals
            // first, so operands hold plain numbers when custom operators become calls, and the
            // Round rename comes last.
            if (!_expressionCache.TryGetValue(myExpression, out var function))
            {
                string funcString = ExpressionHelper.Instance.ReplaceHexNumbers(myExpression);
                funcString = ExpressionHelper.Instance.ReplaceOperatorsWithFunction(funcString);
                funcString = ReplaceTwoArgRound(funcString);
                function = engine.Build(funcString);
                // Two threads missing at once may both build; the indexer keeps whichever is
                // stored last.
                _expressionCache[myExpression] = function;
            }
            return function(parameters);
        }

        /// <summary>
        /// Renames Round to roundn when its top-level argument list holds a comma, ignoring case:
        /// Round(x,2) becomes roundn(x,2), while Round(f(a,b)) keeps its name because that comma
        /// sits at depth 2.
        /// </summary>
        private static string ReplaceTwoArgRound(string expression)
        {
            string result = expression;
            int idx = 0;
            while (true)
            {
                int pos = result.IndexOf("Round(", idx, StringComparison.OrdinalIgnoreCase);
                if (pos < 0) break;
                // A match preceded by a letter or digit is the end of a longer name, such as
                // myRound(, and is skipped.
                if (pos > 0 && char.IsLetterOrDigit(result[pos - 1]))
                {
                    idx = pos + 6;
                    continue;
                }
                // pos + 5 is the '(' after the five letters of Round.
                int argStart = pos + 5; // '(' position
                int depth = 1;
                bool hasComma = false;
                // Walks to the matching ')' while counting depth; only commas at depth 1 belong to
                // this call. An unclosed call simply scans to the end of the text.
                for (int j = argStart + 1; j < result.Length && depth > 0; j++)
                {
                    if (result[j] == '(') depth++;
                    else if (result[j] == ')') depth--;
                    else if (result[j] == ',' && depth == 1) hasComma = true;
                }
                if (hasComma)
                {
                    // Swaps the five letters for roundn and keeps everything from '(' on; the text
                    // grows by one, and pos + 6 then points at that '(' so the search resumes
                    // inside the arguments, where nested Round calls are still found.
                    result = result.Substring(0, pos) + "roundn" + result.Substring(argStart);
                    idx = pos + 6;
                }
                else
                {
                    idx = pos + 6;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Text-rewriting steps that Evaluate applies before the engine builds an expression.
    /// </summary>
    public class ExpressionHelper
    {
        private static ExpressionHelper instance;
        private ExpressionHelper()
        {
        }

        public static ExpressionHelper Instance
        {
            get
            {
                // Created on first access and reused afterwards; the instance holds no state.
                if (instance == null)
                {
                    instance = new ExpressionHelper();
                }
                return instance;
            }
        }

        /// <summary>
        /// Replaces each hex literal that starts the text or follows a separator with its decimal
        /// value, so (0x1F) becomes (31); the literal runs up to the next separator character.
        /// </summary>
        internal string ReplaceHexNumbers(string text)
        {
            ReadOnlyCollection<char> operators = ExpressionEvaluator.seperators;
            // The search runs on a lower-cased copy so 0X is found too; the index is used on the
            // original text.
            int hexStart = text.ToLower(CultureInfo.InvariantCulture).IndexOf("0x");
            while (hexStart != -1)
            {
                // A 0x preceded by anything other than a separator, such as a letter or digit, is
                // left as it is.
                if (hexStart == 0 || operators.Contains(text[hexStart - 1]))
                {
                    string hexString = new string(text.Substring(hexStart).TakeWhile(c => !operators.Contains(c)).ToArray());
                    // A bare 0x with no digits after it is left unchanged.
                    if (hexString.Length > 2)
                    {
                        // Parsed as a 32-bit int: eight digits with the top bit set give a
                        // negative value, so 0xFFFFFFFF becomes -1; more digits throw
                        // OverflowException and non-hex characters throw FormatException.
                        int hexValue = int.Parse(hexString.Substring(2), NumberStyles.HexNumber);
                        text = text.Substring(0, hexStart) + hexValue.ToString(CultureInfo.InvariantCulture) + text.Substring(hexStart + hexString.Length);
                    }
                }

                // The search resumes two characters past the match in the possibly shorter text;
                // the length check keeps the start index inside the text.
                if (text.Length > hexStart + 2)
                {
                    hexStart = text.ToLower(CultureInfo.InvariantCulture).IndexOf("0x", hexStart + 2);
                }
                else
                {
                    hexStart = -1;
                }
            }
            return text;
        }

        /// <summary>
        /// Rewrites custom operators one at a time in OperatorsList order, so an operator earlier
        /// in that order is rewritten first and its call can become an operand of a later one.
        /// </summary>
        public string ReplaceOperatorsWithFunction(string expression)
        {
            foreach (var item in ExpressionEvaluator.OperatorsList)
            {
                if (item.Value.CustomOperator)
                {
                    expression = ReplaceWithFunction(expression, item.Value.OperatorText, item.Key.ToString());
                }
            }
            return expression;
        }
        /// <summary>
        /// Rewrites the first occurrence of operatorString as functionname(arg1,arg2) and recurses
        /// until none remains or an operand cannot be found, in which case the text comes back with
        /// that occurrence still in it. Each operand is a bracketed group next to the operator if
        /// there is one, otherwise the run of characters up to the nearest operator or separator.
        /// </summary>
        private string ReplaceWithFunction(string expression, string operatorString, string functionname)
        {
            /// Railsback's algorithm for getting a substring from a set of ')'
            /// The set of open parenthesis, P, is initially empty. The index c is an integer counter. No ')' parentheses, no 
            /// parentheses, or parentheses that are not subparentheses of existing parentheses will cause a return of the null string.
            /// 1)If the current character is ')'; set p[c] to the index of the parenthesis; increment c.
            /// 2)If the current character is '('; decrement c; set a[c] to the index of the parenthesis.
            /// 3)If the current character is '(' and c was 0 before it was decremented, store the substring indicated by Pc and Ac
            string GetBracketSubstringRight(string input, int index)
            {
                int c = 0;
                Dictionary<int, int> P = new Dictionary<int, int>();
                Dictionary<int, int> A = new Dictionary<int, int>();
                for (int i= input.Length - 1; i >= index; i--)
                {
                    var ch = input[i];
                    // The scan runs backwards, so a non-space character between the operator and
                    // an already closed top-level group cancels that group; a ')' nearer the
                    // operator then records a new one.
                    if (ch != ' ' && A.ContainsKey(c))
                    {
                        A[c] = -1;
                    }
                    if (ch == ')')
                    {
                        A[c] = i;
                        c++;
                    }
                    else if(ch=='(')
                    {
                        c--;
                        P[c] = i;
                    }
                }

                // Succeeds only when the scan ends at depth 0 with a valid group: if the operator
                // is followed by (b)+(c) this returns (b); unbalanced brackets give an empty
                // string.
                if (P.ContainsKey(c) && A.ContainsKey(c) && P[c] >= 0 && A[c] >= 0 && A[c] >= P[c])
                {
                    return input.Substring(P[c], (A[c] - P[c]) + 1).Trim();
                }

                return string.Empty;                
            }

            string GetBracketSubstringOnLeft(string input, int index)
            {
                int c = 0;
                Dictionary<int, int> P = new Dictionary<int, int>();
                Dictionary<int, int> A = new Dictionary<int, int>();
                for (int i = 0; i < index; i++)
                {
                    var ch = input[i];
                    // Mirror of the right-hand scan: any non-space character between a closed
                    // top-level group and the operator cancels it.
                    if (ch != ' ' && P.ContainsKey(c))
                    {
                        P[c] = -1;
                    }
                    if (ch == '(')
                    {
                        P[c] = i;
                        c++;
                    }
                    else if (ch == ')')
                    {
                        c--;
                        A[c] = i;
                    }
                }

                if (P.ContainsKey(c) && A.ContainsKey(c) && P[c] >= 0 && A[c] >= 0)
                {
                    var value = input.Substring(P[c], (A[c] - P[c]) + 1).Trim();
                    var valueIndex = input.IndexOf(value);
                    if(valueIndex>0)
                    {
                        var stringLeftOfResult = input.Substring(0, valueIndex).Trim();
                        // The text before the group must end with an operator or separator;
                        // otherwise the group is a call's argument list, as in sin(x), and empty
                        // is returned so the fallback takes the whole call.
                        if (ExpressionEvaluator.OperatorsAndSeperators.Max(aw => stringLeftOfResult.LastIndexOf(aw) != -1 ? stringLeftOfResult.LastIndexOf(aw) + aw.Length : -1) != stringLeftOfResult.Length)
                        {
                            return string.Empty;
                        }
                    }
                    return value;
                }
                return "";
            }

            string GetLeftSideByOperator(string input, int index)
            {
                string leftstring = input.Substring(0, index).Trim();
                // Finds where the last operator or separator ends and keeps what follows: for a +
                // b the last space gives b. If none is found, or it ends the text as the ')' of
                // sin(x) does, the whole trimmed left side is returned.
                int leftOperatorIndex = ExpressionEvaluator.OperatorsAndSeperators.Max(c => leftstring.LastIndexOf(c) != -1 ? leftstring.LastIndexOf(c) + c.Length : -1);
                if (leftOperatorIndex == -1 || leftOperatorIndex >= leftstring.Length)
                {
                    return leftstring;
                }
                return leftstring.Substring(leftOperatorIndex);
            }

            string GetRightSideByOperator(string input, int index)
            {
                string rightstring = input.Substring(index).Trim();
                // Keeps the text up to the first operator or separator; with none, the
                // Int32.MaxValue marker exceeds the length and the whole trimmed right side is
                // returned. If one starts the text the result is empty and no rewrite happens.
                int rightOperatorIndex = ExpressionEvaluator.OperatorsAndSeperators.Min(c => rightstring.IndexOf(c) != -1 ? rightstring.IndexOf(c) : Int32.MaxValue);
                if (rightOperatorIndex > rightstring.Length)
                {
                    return rightstring;
                }
                return rightstring.Substring(0, rightOperatorIndex);
            }

            // Only the first occurrence is handled here; the recursion below handles the rest.
            int index = expression.IndexOf(operatorString);
            if (index == -1)
            {
                return expression; //returning whole statement itself
            }

            string arg1 = GetBracketSubstringOnLeft(expression, index);
            if (string.IsNullOrEmpty(arg1))
            {
                //dont have a bracket on the left
                arg1 = GetLeftSideByOperator(expression, index);
            }


            string arg2 = GetBracketSubstringRight(expression, (index + operatorString.Length));
            if (string.IsNullOrEmpty(arg2))
            {
                //dont have a bracket on the right
                arg2 = GetRightSideByOperator(expression, index + operatorString.Length);
            }

            if (!string.IsNullOrEmpty(arg1) && !string.IsNullOrEmpty(arg2))
            {
                // Searches up to and including the operator's first character for the last copy of
                // arg1, which is where the left operand begins.
                int arg1Index = expression.Substring(0, index + 1).LastIndexOf(arg1);
                // Position just past arg2 in the full text: its first occurrence after the
                // operator, plus its length, shifted back by index + operatorString.Length.
                int arg2Index = expression.Substring(index + operatorString.Length).IndexOf(arg2) + arg2.Length + index + operatorString.Length;
                // The call is padded with spaces to keep it apart from neighbouring tokens; with
                // OP as the LeftShift text, (a) OP (b) becomes LeftShift((a),(b)).
                var result = expression.Substring(0, arg1Index) + " " + functionname + "(" + arg1 + "," + arg2 + ") " + expression.Substring(arg2Index);
                // In the new text the first occurrence is the next one, so each pass removes one.
                return ReplaceWithFunction(result, operatorString, functionname);
            }

            return expression;
        }
    }
}
