namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using QuaneniaSoftware.Text;
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.Text.Parsing.Implementation;
	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;

	/// <summary>
	/// An AST (Abstract Syntax Tree) node class for an instance of <c>ExpressionStatement</c>.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "14.2.610.0")]
	public class ExpressionStatement : Statement
	{
		#region Private Fields
		private Expression expression;
		#endregion
		
		#region Public Properties

		/// <summary>
		/// Gets the unique identifier for the AST node type.
		/// </summary>
		public override Int32 Id
		{
			get
			{
				return 14024;
			}
		}

		/// <summary>
		/// Gets or sets the value of the AST node's Expression property.
		/// </summary>
		public Expression Expression
		{
			get
			{
				return this.expression;
			}
			set
			{
				this.expression = value;
			}
		}
		#endregion
		
		#region Protected Methods

		/// <summary>
		/// Returns an enumerator that can iterate through the child AST nodes.
		/// </summary>
		/// <returns>An enumerator that can iterate through the child AST nodes.</returns>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator()
		{
			{
				IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
				if (baseEnumerator != null)
				{
					while (baseEnumerator.MoveNext())
					{
						yield return baseEnumerator.Current;
					}
				}
				if (this.Expression != null)
				{
					yield return this.Expression;
				}
			}
		}
		#endregion
		
	}
}
