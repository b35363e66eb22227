namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using QuaneniaSoftware.Text;
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.Text.Parsing.Implementation;
	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;

	/// <summary>
	/// An AST (Abstract Syntax Tree) node class for an instance of <c>FromImportStatement</c>.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "14.2.610.0")]
	public class FromImportStatement : Statement
	{
		#region Private Fields
		private IList<BoundName> identifiers;
		private BoundName moduleName;
		#endregion
		
		#region Public Properties

		/// <summary>
		/// Gets the unique identifier for the AST node type.
		/// </summary>
		public override Int32 Id
		{
			get
			{
				return 14026;
			}
		}

		/// <summary>
		/// Gets a collection of identifiers for the node.
		/// </summary>
		public IList<BoundName> Identifiers
		{
			get
			{
				if (this.identifiers == null)
				{
					this.identifiers = new List<BoundName>();
				}
				return this.identifiers;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the node has identifiers.
		/// </summary>
		public Boolean HasIdentifiers
		{
			get
			{
				if (this.identifiers != null)
				{
					if (this.identifiers.Count > 0)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Gets or sets the value of the AST node's ModuleName property.
		/// </summary>
		public BoundName ModuleName
		{
			get
			{
				return this.moduleName;
			}
			set
			{
				this.moduleName = value;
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
				if (this.ModuleName != null)
				{
					yield return this.ModuleName;
				}
				if (this.identifiers != null)
				{
					IEnumerator<BoundName> _e = this.identifiers.GetEnumerator();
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
