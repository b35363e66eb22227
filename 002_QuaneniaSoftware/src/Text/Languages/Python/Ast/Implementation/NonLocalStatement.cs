namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using QuaneniaSoftware.Text.Parsing;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;

	/// <summary>
	/// Represents a "nonlocal" statement.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "14.2.610.0")]
	public class NonLocalStatement : Statement
	{
		private IList<SimpleName> _names;

		/// <summary>
		/// Gets the <see cref="IAstNode"/> unique identifier.
		/// </summary>
		public override int Id => 14038;

		/// <summary>
		/// Gets a strongly-typed collection of child nodes.
		/// </summary>
		/// <value>
		/// A strongly-typed collection of child nodes.
		/// </value>
		public IList<SimpleName> Names
		{
			get
			{
				if (_names == null)
					_names = new List<SimpleName>();
				return _names;
			}
		}

		/// <summary>
		/// Gets a value indicating whether there are child nodes.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if there are child nodes; otherwise, <see langword="false"/>.
		/// </value>
		public bool HasNames
		{
			get
			{
				if (_names != null)
					if (_names.Count > 0)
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
			if (_names != null)
				foreach (IAstNode child in _names)
					if (child != null)
						yield return child;
		}
	}
}
