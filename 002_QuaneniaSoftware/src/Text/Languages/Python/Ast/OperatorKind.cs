using System.Diagnostics.CodeAnalysis;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.LLParser;
using QuaneniaSoftware.Text.Utility;

namespace QuaneniaSoftware.Text.Languages.Python.Ast
{
	/// <summary>
	/// Represents a kind of invocation expression operator.
	/// </summary>
	public enum OperatorKind {
		/// <summary>
		/// The operator kind is unknown.
		/// </summary>
		None,
		/// <summary>
		/// The operator <c>left + right</c> is used for addition.
		/// </summary>
		Addition,
		/// <summary>
		/// The operator <c>left - right</c> is used for subtraction.
		/// </summary>
		Subtraction,
		/// <summary>
		/// The operator <c>left * right</c> is used for multiplication.
		/// </summary>
		Multiplication,
		/// <summary>
		/// The operator <c>left ** right</c> is used for power.
		/// </summary>
		Power,
		/// <summary>
		/// The operator <c>left / right</c> is used for division.
		/// </summary>
		Division,
		/// <summary>
		/// The operator <c>left // right</c> is used for floor division.
		/// </summary>
		FloorDivision,
		/// <summary>
		/// The operator <c>left % right</c> is used for modulus.
		/// </summary>
		Modulus,
		/// <summary>
		/// The operator <c>left &amp; right</c> is used for bitwise and.
		/// </summary>
		BitwiseAnd,
		/// <summary>
		/// The operator <c>left | right</c> is used for bitwise or.
		/// </summary>
		BitwiseOr,
		/// <summary>
		/// The operator <c>left ^ right</c> is used for exclusive or.
		/// </summary>
		ExclusiveOr,
		/// <summary>
		/// The operator <c>-expression</c> is used for negation.
		/// </summary>
		Negation,
		/// <summary>
		/// The operator <c>~expression</c> is used for 1s complement.
		/// </summary>
		OnesComplement,
		/// <summary>
		/// The operator <c>left &lt; right</c> is used for less than comparison.
		/// </summary>
		LessThan,
		/// <summary>
		/// The operator <c>left &gt; right</c> is used for greater than comparison.
		/// </summary>
		GreaterThan,
		/// <summary>
		/// The operator <c>left &lt;&lt; right</c> is used for left shift.
		/// </summary>
		LeftShift,
		/// <summary>
		/// The operator <c>left &gt;&gt; right</c> is used for right shift.
		/// </summary>
		RightShift,
		/// <summary>
		/// The operator <c>left == right</c> is used for value equality comparison.
		/// </summary>
		ValueEquality,
		/// <summary>
		/// The operator <c>left != right</c> is used for value inequality comparison.
		/// </summary>
		ValueInequality,
		/// <summary>
		/// The operator <c>left is right</c> is used for reference equality comparison.
		/// </summary>
		ReferenceEquality,
		/// <summary>
		/// The operator <c>left is not right</c> is used for reference inequality comparison.
		/// </summary>
		ReferenceInequality,
		/// <summary>
		/// The operator <c>left &lt;= right</c> is used for less than or equal to comparison.
		/// </summary>
		LessThanOrEqual,
		/// <summary>
		/// The operator <c>left &gt;= right</c> is used for greater than or equal to comparison.
		/// </summary>
		GreaterThanOrEqual,
		/// <summary>
		/// The operator <c>left or right</c> is used for conditional or.
		/// </summary>
		ConditionalOr,
		/// <summary>
		/// The operator <c>left and right</c> is used for conditional and.
		/// </summary>
		ConditionalAnd,
		/// <summary>
		/// The operator <c>left in right</c> is used for in.
		/// </summary>
		In,
		/// <summary>
		/// The operator <c>left not in right</c> is used for not in.
		/// </summary>
		NotIn,
		/// <summary>
		/// The operator <c>left @ right</c> is used for matrix multiplication.
		/// </summary>
		MatrixMultiplication,
		/// <summary>
		/// The operator <c>expression := expression</c> is used for an assignment expression.
		/// </summary>
		Walrus
	}
}
