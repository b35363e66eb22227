using System;
using System.Collections.Generic;
using Melmevo.MathsChannel.Properties;

namespace Melmevo.MathsChannel
{
	/// <summary>
	/// List of use-supplied function types
	/// </summary>
	public enum MathFunction
	{
        /// <summary>
        /// Square root, single parameter
        /// </summary>
        [FunctionDetails(1, false, false)]
        Sqrt,

        /// <summary>
        /// Sin, single parameter
        /// </summary>
        [FunctionDetails(1, true, true)]
        Sin,

        /// <summary>
        /// Cos, single parameter
        /// </summary>
        [FunctionDetails(1, true, true)]
        Cos,

        /// <summary>
        /// Tan, single parameter
        /// </summary>
        [FunctionDetails(1, true, true)]
        Tan,

        /// <summary>
        /// Take the maximum of a number of expression
        /// </summary>
        [FunctionDetails(int.MaxValue, false, false)]
        Max,

        /// <summary>
        /// Take the minimum of a number of expression
        /// </summary>
        [FunctionDetails(int.MaxValue, false, false)]
        Min,

        /// <summary>
        /// Convert from degrees to radians
        /// </summary>
        [FunctionDetails(1, false, true)]
        Rad,

        /// <summary>
        /// Convert from raidans to degrees
        /// </summary>
        [FunctionDetails(1, false, true)]
        Deg,

        /// <summary>
        /// Arc Cosine (in degrees), single parameter
        /// </summary>
        [FunctionDetails(1, true, true)]
        Acos,

        /// <summary>
        /// Arc Sine (in degrees), single parameter
        /// </summary>
        [FunctionDetails(1, true, true)]
        Asin,

        /// <summary>
        /// Arc Tangent (in degrees), single parameter
        /// </summary>
        [FunctionDetails(1, true, true)]
        Atan,

        /// <summary>
        /// Returns the cosh of the parameter
        /// </summary>
        [FunctionDetails(1, true, true)]
        Cosh,

        /// <summary>
        /// Returns the sinh of the parameter
        /// </summary>
        [FunctionDetails(1, true, true)]
        Sinh,

        /// <summary>
        /// Returns the tanh of the parameter
        /// </summary>
        [FunctionDetails(1, true, true)]
        Tanh,

        /// <summary>
        /// Ceiling function, single parameter
        /// </summary>
        [FunctionDetails(1, false, false)]
        Ceiling,

        /// <summary>
        /// Floor function, single parameter
        /// </summary>
        [FunctionDetails(1, false, false)]
        Floor,

        /// <summary>
        /// Function to return the absolute value, single parameter
        /// </summary>
        [FunctionDetails(1, false, false)]
        Abs,

        /// <summary>
        /// Euler's expontial constant, single parameter
        /// </summary>
        [FunctionDetails(1, false, true)]
        Exp,

        /// <summary>
        /// Natural logarithm of specified number, single parameter
        /// </summary>
        [FunctionDetails(1, false, true)]
        Ln,

        /// <summary>
        /// Logarithm of a specified number or expression in a specified base - for example, Log(dOrigValue, 2) will give the log of OrigValue to base 2.
        /// </summary>
        [FunctionDetails(2, false, true)]
        Log,

        /// <summary>
        /// Base 10 logarithm of a specified number, single parameter
        /// </summary>
        [FunctionDetails(1, false, false)]
        Log10,

        /// <summary>
        /// Returns a specified number or expression raised to the specified power - for example, Pow(dOrigValue, 2) will give the original value to the power 2.
        /// </summary>
        [FunctionDetails(2, false, true)]
        Pow,

        /// <summary>
        /// Return the integer value of the specified expression (round towards zero)
        /// </summary>
        [FunctionDetails(1, false, true)]
        Integer,

        /// <summary>
        /// Rounds the result of the expression(first parameter) specified to the number of decimal places specified by the second parameter
        /// </summary>
        [FunctionDetails(2, false, false)]
        Round,

        /// <summary>
        /// Splits the result of the expression (parameter) into its integer and fractional parts.
        /// Returns a string containing two values: the value of the integer part and the value of the fractional part, separated by a colon.
        /// For example, Modf(PI) will give the results 3:+0.1415926535897931
        /// </summary>
        [FunctionDetails(1, false, true)]
        Modf,

        /// <summary>
        /// Function which returns 0 if the single parameter expression is negative; 1 otherwise
        /// </summary>
        [FunctionDetails(1, false, true)]
        Heaviside,

        /// <summary>
        /// Function of three parameters. If the first parameter is zero will return second parameter, otherwise return the third
        /// </summary>
        [FunctionDetails(3, false, true)]
        If,
	}

	/// <summary>
	/// Defines the vairable parameters recognised by the system
	/// </summary>
	public enum MathParameter
	{
		/// <summary>
		/// PI
		/// </summary>
		PI,

		/// <summary>
		/// Gravitational Contstant - approximated as 9.80665
		/// </summary>
		G
	}

	/// <summary>
	/// List of operators for calcualting expressions entered in a maths channel
	/// </summary>
	public enum Operators
	{
        /// <summary>
        /// Add
        /// </summary>
        [OperatorDetail("+", false)]
        Add,

        /// <summary>
        /// Subtract
        /// </summary>
        [OperatorDetail("-", false)]
        Subtract,

        /// <summary>
        /// Multiply
        /// </summary>
        [OperatorDetail("*", false)]
        Multiply,

        /// <summary>
        /// Divide
        /// </summary>
        [OperatorDetail("/", false)]
        Divide,

        /// <summary>
        /// Remainder
        /// </summary>
        [OperatorDetail("%", false)]
        Remainder,

        /// <summary>
        /// Bitwise left shift
        /// </summary>
        [OperatorDetail("<<", true)]
        LeftShift,

        /// <summary>
        /// Bitwise right shift
        /// </summary>
        [OperatorDetail(">>", true)]
        RightShift,

        /// <summary>
        /// Bitwise AND
        /// </summary>
        [OperatorDetail("&", true)]
        BitwiseAND,

        /// <summary>
        /// Bitwise OR
        /// </summary>
        [OperatorDetail("|", true)]
        BitwiseOR,

        /// <summary>
        /// Bitwise exclusive OR
        /// </summary>
        [OperatorDetail("^", true)]
        BitwiseXOR,

        /// <summary>
        /// Equality comparison
        /// </summary>
        [OperatorDetail("==", false)]
        Equality,

        /// <summary>
        /// Non-Equality comparison
        /// </summary>
        [OperatorDetail("!=", false)]
        NonEquality,

        /// <summary>
        /// Less than or equal comparison
        /// </summary>
        [OperatorDetail("<=", false)]
        LessThanOrEqual,

        /// <summary>
        /// Greater than or equal comparison
        /// </summary>
        [OperatorDetail(">=", false)]
        GreaterThanOrEqual,

        /// <summary>
        /// Less than comparison
        /// </summary>
        [OperatorDetail("<", false)]
        LessThan,

        /// <summary>
        /// Greater than comparison
        /// </summary>
        [OperatorDetail(">", false)]
        GreaterThan,
	}
}
