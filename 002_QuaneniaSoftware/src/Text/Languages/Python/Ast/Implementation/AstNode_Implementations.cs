using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
	#region Base Classes

	#region AwaitExpression

	/// <summary>Represents an <c>await</c> expression.</summary>
	[GeneratedCode("LanguageDesigner", "21.1.2.0")]
	public class AwaitExpression : Expression {

		private Expression stm_childExpression;

		/// <summary>Gets the identifier that represents the type of node.</summary>
		public override int Id => 14005;

		/// <summary>Gets or sets the child expression.</summary>
		public Expression ChildExpression {
			get => this.stm_childExpression;
			set => this.stm_childExpression = value;
		}
		/// <summary>Gets an enumerator that traverses the children of the node.</summary>
		/// <returns>An enumerator that may be used to traverse the children of the node.</returns>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
			if (baseEnumerator != null)
				while (baseEnumerator.MoveNext())
					yield return baseEnumerator.Current;
			if (this.stm_childExpression != null) yield return this.stm_childExpression;
		}
	}

	#endregion
	#region BinaryOperatorExpression

	/// <summary>Represents a binary operator expression.</summary>
	[GeneratedCode("LanguageDesigner", "14.2.610.0")]
	public class BinaryOperatorExpression : Expression {

		private Expression stm_leftExpression;
		private OperatorKind stm_operator;
		private Expression stm_rightExpression;

		/// <summary>Gets the identifier that represents the type of node.</summary>
		public override int Id => 14006;

		/// <summary>Gets or sets the left expression.</summary>
		public Expression LeftExpression {
			get => this.stm_leftExpression;
			set => this.stm_leftExpression = value;
		}
		/// <summary>Gets or sets the <see cref="OperatorKind"/>.</summary>
		public OperatorKind Operator {
			get => this.stm_operator;
			set => this.stm_operator = value;
		}
		/// <summary>Gets or sets the right expression.</summary>
		public Expression RightExpression {
			get => this.stm_rightExpression;
			set => this.stm_rightExpression = value;
		}
		/// <summary>Gets an enumerator that traverses the children of the node.</summary>
		/// <returns>An enumerator that may be used to traverse the children of the node.</returns>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
			if (baseEnumerator != null)
				while (baseEnumerator.MoveNext())
					yield return baseEnumerator.Current;
			if (this.stm_leftExpression != null) yield return this.stm_leftExpression;
			if (this.stm_rightExpression != null) yield return this.stm_rightExpression;
		}
	}

	#endregion
	#region BlockStatement

	/// <summary>Represents a block statement.</summary>
	[GeneratedCode("LanguageDesigner", "14.2.610.0")]
	public class BlockStatement : Statement {

		private IList<Statement> stm_childStatements;

		/// <summary>Gets the identifier that represents the type of node.</summary>
		public override int Id => 14007;

		/// <summary>Gets the child <see cref="Statement"/> objects.</summary>
		public IList<Statement> ChildStatements {
			get {
				// Lazily instantiate the collection
				if (this.stm_childStatements == null) this.stm_childStatements = new List<Statement>();
				return this.stm_childStatements;
			}
		}
		/// <summary>Returns whether the <see cref="ChildStatements"/> property has been assigned to a non-empty collection.</summary>
		/// <value><see langword="True"/> if the <see cref="ChildStatements"/> property contains a non-empty collection; otherwise, <see langword="false"/>.</value>
		public bool HasChildStatements {
			get {
				if ((this.stm_childStatements != null) && (this.stm_childStatements.Count > 0))
					return true;
				return false;
			}
		}
		/// <summary>Gets an enumerator that traverses the children of the node.</summary>
		/// <returns>An enumerator that may be used to traverse the children of the node.</returns>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
			if (baseEnumerator != null)
				while (baseEnumerator.MoveNext())
					yield return baseEnumerator.Current;
			if (this.stm_childStatements != null)
				foreach (IAstNode childNode in this.stm_childStatements)
					if (childNode != null) yield return childNode;
		}
	}

	#endregion
	#region BreakStatement

	/// <summary>Represents a "break" statement.</summary>
	[GeneratedCode("LanguageDesigner", "14.2.610.0")]
	public class BreakStatement : Statement {

		/// <summary>Gets the identifier that represents the type of node.</summary>
		public override int Id => 14009;
	}

	#endregion
	#region ClassDeclaration

	/// <summary>Represents a class declaration.</summary>
	[GeneratedCode("LanguageDesigner", "14.2.610.0")]
	public class ClassDeclaration : DeclarationBase {

		private IList<Expression> stm_inheritance;

		/// <summary>Gets the identifier that represents the type of node.</summary>
		public override int Id => 14010;

		/// <summary>Gets a collection of the children <see cref="Expression"/> objects that are inherited.</summary>
		public IList<Expression> Inheritance {
			get {
				// Lazily instantiate the collection
				if (this.stm_inheritance == null) this.stm_inheritance = new List<Expression>();
				return this.stm_inheritance;
			}
		}
		/// <summary>Gets whether there are any items in the <see cref="Inheritance"/> collection.</summary>
		/// <value><see langword="true"/> if there are any items in the <see cref="Inheritance"/> collection; otherwise, <see langword="false"/>.</value>
		public bool HasInheritance {
			get {
				if ((this.stm_inheritance != null) && (this.stm_inheritance.Count > 0))
					return true;
				return false;
			}
		}
		/// <summary>Gets an enumerator that traverses the children of the node.</summary>
		/// <returns>An enumerator that may be used to traverse the children of the node.</returns>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
			if (baseEnumerator != null)
				while (baseEnumerator.MoveNext())
					yield return baseEnumerator.Current;
			if (this.stm_inheritance != null)
				foreach (IAstNode childNode in this.stm_inheritance)
					if (childNode != null) yield return childNode;
		}
	}

	#endregion
	#region CompilationUnit

	/// <summary>Represents a compilation unit.</summary>
	[GeneratedCode("LanguageDesigner", "14.2.610.0")]
	public class CompilationUnit : AstNodeBase {

		private IList<Statement> stm_statements;

		/// <summary>Gets the identifier that represents the type of node.</summary>
		public override int Id => 14000;

		/// <summary>Gets a collection of the child <see cref="Statement"/> objects that are specified in the compilation unit.</summary>
		public IList<Statement> Statements {
			get {
				// Lazily instantiate the collection
				if (this.stm_statements == null) this.stm_statements = new List<Statement>();
				return this.stm_statements;
			}
		}
		/// <summary>Returns whether the <see cref="Statements"/> property has been assigned to a non-empty collection.</summary>
		/// <value><see langword="True"/> if the <see cref="Statements"/> property contains a non-empty collection; otherwise, <see langword="false"/>.</value>
		public bool HasStatements {
			get {
				if ((this.stm_statements != null) && (this.stm_statements.Count > 0))
					return true;
				return false;
			}
		}
		/// <summary>Gets an enumerator that traverses the children of the node.</summary>
		/// <returns>An enumerator that may be used to traverse the children of the node.</returns>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
			if (baseEnumerator != null)
				while (baseEnumerator.MoveNext())
					yield return baseEnumerator.Current;
			if (this.stm_statements != null)
				foreach (IAstNode childNode in this.stm_statements)
					if (childNode != null) yield return childNode;
		}
	}

	#endregion
	#region ComprehensionClauseBase

	/// <summary>Represents a base class for a comprehension clause in a list comprehension, generator expression, etc.</summary>
	[GeneratedCode("LanguageDesigner", "14.2.610.0")]
	public class ComprehensionClauseBase : AstNodeBase {

		private ComprehensionClauseBase stm_nextClause;

		/// <summary>Gets the identifier that represents the type of node.</summary>
		public override int Id => 14011;

		/// <summary>Gets or sets the <see cref="ComprehensionClauseBase"/> that follows this instance.</summary>
		public ComprehensionClauseBase NextClause {
			get => this.stm_nextClause;
			set => this.stm_nextClause = value;
		}
		/// <summary>Gets an enumerator that traverses the children of the node.</summary>
		/// <returns>An enumerator that may be used to traverse the children of the node.</returns>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
			if (baseEnumerator != null)
				while (baseEnumerator.MoveNext())
					yield return baseEnumerator.Current;
			if (this.stm_nextClause != null) yield return this.stm_nextClause;
		}
	}

	#endregion

	#endregion
}
