namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using QuaneniaSoftware.Text;
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.Text.Parsing.Implementation;
	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;

	/// <summary>
	/// An AST (Abstract Syntax Tree) node class for an instance of <c>DictionaryExpression</c>.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "14.2.610.0")]
	public class DictionaryExpression : Expression
	{
		#region Private Fields
		private IList<Expression> items;
		#endregion
		
		#region Public Properties

		/// <summary>
		/// Gets the unique identifier for the AST node type.
		/// </summary>
		public override Int32 Id
		{
			get
			{
				return 14020;
			}
		}

		/// <summary>
		/// Gets a collection of items for the node.
		/// </summary>
		public IList<Expression> Items
		{
			get
			{
				if (this.items == null)
				{
					this.items = new List<Expression>();
				}
				return this.items;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the node has items.
		/// </summary>
		public Boolean HasItems
		{
			get
			{
				if (this.items != null)
				{
					if (this.items.Count > 0)
					{
						return true;
					}
				}
				return false;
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
				if (this.items != null)
				{
					IEnumerator<Expression> _e = this.items.GetEnumerator();
					try
					{
						while (_e.MoveNext())
						{
							IAstNode node = _e.Current;
							if (node != null)
							{
								yield return node;
							}
						}
					}
					finally
					{
						if (_e != null)
						{
							_e.Dispose();
						}
					}
				}
			}
		}
		#endregion
		
	}
}
