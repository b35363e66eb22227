namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using QuaneniaSoftware.Text.Parsing;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;

	/// <summary>
	/// Represents a key value pair expression.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "14.2.610.0")]
	public class KeyValueExpression : Expression
	{
		private Expression _keyExpression;
		private Expression _valueExpression;

		/// <summary>
		/// Gets the <see cref="IAstNode"/> unique identifier.
		/// </summary>
		public override int Id => 14034;

		/// <summary>
		/// Gets or sets the key expression.
		/// </summary>
		/// <value>
		/// The key expression.
		/// </value>
		public Expression KeyExpression
		{
			get => _keyExpression;
			set => _keyExpression = value;
		}

		/// <summary>
		/// Gets or sets the value expression.
		/// </summary>
		/// <value>
		/// The value expression.
		/// </value>
		public Expression ValueExpression
		{
			get => _valueExpression;
			set => _valueExpression = value;
		}

		/// <summary>
		/// Returns an enumerator that iterates through the child nodes.
		/// </summary>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator()
		{
			IEnumerator<IAstNode> baseChildren = base.GetChildrenEnumerator();
			if (baseChildren != null)
			{
				while (baseChildren.MoveNext())
					yield return baseChildren.Current;
			}
			if (_keyExpression != null)
				yield return _keyExpression;
			if (_valueExpression != null)
				yield return _valueExpression;
		}
	}
}
