namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using QuaneniaSoftware.Text.Parsing;
	using System.CodeDom.Compiler;

	/// <summary>
	/// Represents some sort of literal expression.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "14.2.610.0")]
	public class LiteralExpression : Expression
	{
		private LiteralExpressionKind _kind;
		private string _stringValue;

		/// <summary>
		/// Gets the <see cref="IAstNode"/> unique identifier.
		/// </summary>
		public override int Id => 14037;

		/// <summary>
		/// Gets or sets the kind of literal expression.
		/// </summary>
		/// <value>
		/// The kind of literal expression.
		/// </value>
		public LiteralExpressionKind Kind
		{
			get => _kind;
			set => _kind = value;
		}

		/// <summary>
		/// Gets or sets the string value.
		/// </summary>
		/// <value>
		/// The string value.
		/// </value>
		public string StringValue
		{
			get => _stringValue;
			set => _stringValue = value;
		}
	}
}
