namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using QuaneniaSoftware.Text.Parsing;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;

	/// <summary>
	/// Represents a list expression.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "14.2.610.0")]
	public class ListExpression : Expression
	{
		private IList<Expression> _items;

		/// <summary>
		/// Gets the <see cref="IAstNode"/> unique identifier.
		/// </summary>
		public override int Id => 14036;

		/// <summary>
		/// Gets a strongly-typed collection of child nodes.
		/// </summary>
		/// <value>
		/// A strongly-typed collection of child nodes.
		/// </value>
		public IList<Expression> Items
		{
			get
			{
				if (_items == null)
					_items = new List<Expression>();
				return _items;
			}
		}

		/// <summary>
		/// Gets a value indicating whether there are child nodes.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if there are child nodes; otherwise, <see langword="false"/>.
		/// </value>
		public bool HasItems
		{
			get
			{
				if (_items != null)
					if (_items.Count > 0)
						return true;
				return false;
			}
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
			if (_items != null)
				foreach (IAstNode child in _items)
					if (child != null)
						yield return child;
		}
	}
}
