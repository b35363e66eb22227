namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using QuaneniaSoftware.Text;
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.Text.Parsing.Implementation;
	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;

	/// <summary>
	/// An AST (Abstract Syntax Tree) node class for an instance of <c>ForStatement</c>.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "21.1.2.0")]
	public class ForStatement : Statement
	{
		#region Private Fields
		private Expression elementExpression;
		private Statement elseStatement;
		private Expression enumerableExpression;
		private Boolean isAsync;
		private Statement loopStatement;
		#endregion
		
		#region Public Properties

		/// <summary>
		/// Gets the unique identifier for the AST node type.
		/// </summary>
		public override Int32 Id
		{
			get
			{
				return 14025;
			}
		}

		/// <summary>
		/// Gets or sets the value of the AST node's ElementExpression property.
		/// </summary>
		public Expression ElementExpression
		{
			get
			{
				return this.elementExpression;
			}
			set
			{
				this.elementExpression = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the AST node's ElseStatement property.
		/// </summary>
		public Statement ElseStatement
		{
			get
			{
				return this.elseStatement;
			}
			set
			{
				this.elseStatement = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the AST node's EnumerableExpression property.
		/// </summary>
		public Expression EnumerableExpression
		{
			get
			{
				return this.enumerableExpression;
			}
			set
			{
				this.enumerableExpression = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the AST node's IsAsync property.
		/// </summary>
		public Boolean IsAsync
		{
			get
			{
				return this.isAsync;
			}
			set
			{
				this.isAsync = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the AST node's LoopStatement property.
		/// </summary>
		public Statement LoopStatement
		{
			get
			{
				return this.loopStatement;
			}
			set
			{
				this.loopStatement = value;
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
				if (this.ElementExpression != null)
				{
					yield return this.ElementExpression;
				}
				if (this.EnumerableExpression != null)
				{
					yield return this.EnumerableExpression;
				}
				if (this.LoopStatement != null)
				{
					yield return this.LoopStatement;
				}
				if (this.ElseStatement != null)
				{
					yield return this.ElseStatement;
				}
			}
		}
		#endregion
		
	}
}
