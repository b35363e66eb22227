namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using QuaneniaSoftware.Text.Parsing;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;

	/// <summary>
	/// Represents a lambda expression.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "14.2.610.0")]
	public class LambdaExpression : Expression
	{
		private Expression _childExpression;
		private IList<Parameter> _parameters;

		/// <summary>
		/// Gets the <see cref="IAstNode"/> unique identifier.
		/// </summary>
		public override int Id => 14035;

		/// <summary>
		/// Gets or sets the child expression.
		/// </summary>
		/// <value>
		/// The child expression.
		/// </value>
		public Expression ChildExpression
		{
			get => _childExpression;
			set => _childExpression = value;
		}

		/// <summary>
		/// Gets a strongly-typed collection of child nodes.
		/// </summary>
		/// <value>
		/// A strongly-typed collection of child nodes.
		/// </value>
		public IList<Parameter> Parameters
		{
			get
			{
				if (_parameters == null)
					_parameters = new List<Parameter>();
				return _parameters;
			}
		}

		/// <summary>
		/// Gets a value indicating whether there are child nodes.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if there are child nodes; otherwise, <see langword="false"/>.
		/// </value>
		public bool HasParameters
		{
			get
			{
				if (_parameters != null)
					if (_parameters.Count > 0)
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
			if (_parameters != null)
				foreach (IAstNode child in _parameters)
					if (child != null)
						yield return child;
			if (_childExpression != null)
				yield return _childExpression;
		}
	}
}
