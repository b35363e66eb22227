namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using QuaneniaSoftware.Text;
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.Text.Parsing.Implementation;
	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;

	/// <summary>
	/// An AST (Abstract Syntax Tree) node class for an instance of <c>ExecuteStatement</c>.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "14.2.610.0")]
	public class ExecuteStatement : Statement
	{
		#region Private Fields
		private Expression codeExpression;
		private Expression globalsExpression;
		private Expression localsExpression;
		#endregion
		
		#region Public Properties

		/// <summary>
		/// Gets the unique identifier for the AST node type.
		/// </summary>
		public override Int32 Id
		{
			get
			{
				return 14022;
			}
		}

		/// <summary>
		/// Gets or sets the value of the AST node's CodeExpression property.
		/// </summary>
		public Expression CodeExpression
		{
			get
			{
				return this.codeExpression;
			}
			set
			{
				this.codeExpression = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the AST node's GlobalsExpression property.
		/// </summary>
		public Expression GlobalsExpression
		{
			get
			{
				return this.globalsExpression;
			}
			set
			{
				this.globalsExpression = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the AST node's LocalsExpression property.
		/// </summary>
		public Expression LocalsExpression
		{
			get
			{
				return this.localsExpression;
			}
			set
			{
				this.localsExpression = value;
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
				if (this.CodeExpression != null)
				{
					yield return this.CodeExpression;
				}
				if (this.GlobalsExpression != null)
				{
					yield return this.GlobalsExpression;
				}
				if (this.LocalsExpression != null)
				{
					yield return this.LocalsExpression;
				}
			}
		}
		#endregion
		
	}
}
