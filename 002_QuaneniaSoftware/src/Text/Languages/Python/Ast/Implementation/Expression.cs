namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using QuaneniaSoftware.Text;
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.Text.Parsing.Implementation;
	using System;
	using System.CodeDom.Compiler;

	/// <summary>
	/// An AST (Abstract Syntax Tree) node class for an instance of <c>Expression</c>.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "14.2.610.0")]
	public class Expression : AstNodeBase
	{
		#region Public Properties

		/// <summary>
		/// Gets the unique identifier for the AST node type.
		/// </summary>
		public override Int32 Id
		{
			get
			{
				return 14023;
			}
		}
		#endregion
		
	}
}
