using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Languages.Python.Ast;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	/// <summary>Represents a function declaration.</summary>
	[System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "21.1.2.0")]
	public class FunctionDeclaration : DeclarationBase
	{
		private bool isAsync;

		private System.Collections.Generic.IList<Parameter> parameters;

		private Expression returnAnnotationExpression;

		/// <summary>Gets the <see cref="T:QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.ClassDeclaration" /> that declares the method.</summary>
		/// <value>The <see cref="T:QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.ClassDeclaration" /> that declares the method, or <see langword="null" /> if the function is not nested within a class declaration.</value>
		public ClassDeclaration DeclaringClass
		{
			get
			{
				BlockStatement parent = this.Parent as BlockStatement;
				if (parent != null)
				{
					if (parent.Parent != null && (parent.Parent.Id == (System.Int32)PyNodeId.ClassDeclaration))
						return parent.Parent as ClassDeclaration;
				}
				return null;
			}
		}
		
		/// <summary>Gets whether this function is a class method.</summary>
		/// <value><see langword="true" /> if this function is a class method; otherwise, <see langword="false" />.</value>
		public bool IsClassMethod 
		{
			get
			{
				if (this.HasDecorators)
				{
					foreach (Decorator decorator in this.Decorators)
					{
						if (decorator != null)
						{
							Expression nameExpression = decorator.Expression;	
							SimpleName nameExpressionSimpleName = nameExpression as SimpleName;
							if (nameExpressionSimpleName != null)
							{
								if (nameExpressionSimpleName.Text == "classmethod")
									return true;
							}
						}
					}
				}
				
				return false;
			}
		}
		
		/// <summary>Gets whether the method is a method.</summary>
		/// <value><see langword="true" /> if the method is a method; otherwise, <see langword="false" />.</value>
		public bool IsMethod
		{
			get
			{
				return this.DeclaringClass != null;
			}
		}		
		
		/// <summary>Gets whether this function is a static method.</summary>
		/// <value><see langword="true" /> if this function is a static method; otherwise, <see langword="false" />.</value>
		public bool IsStaticMethod 
		{
			get
			{
				if (this.HasDecorators)
				{
					foreach (Decorator decorator in this.Decorators)
					{
						if (decorator != null)
						{
							Expression nameExpression = decorator.Expression;	
							SimpleName nameExpressionSimpleName = nameExpression as SimpleName;
							if (nameExpressionSimpleName != null)
							{
								if (nameExpressionSimpleName.Text == "staticmethod")
									return true;
							}
						}
					}
				}
				
				return false;
			}
		}
		
		/// <summary>Gets the type or kind of the node.</summary>
		/// <value>An <see cref="T:System.Int32" /> representing the type or kind of the node.</value>
		public override System.Int32 Id
		{
			get
			{
				return (System.Int32)PyNodeId.FunctionDeclaration;
			}
		}
		
		/// <summary>Gets or sets whether the declaration is asynchronous.</summary>
		/// <value><see langword="true" /> if the declaration is asynchronous; otherwise <see langword="false" />.</value>
		public bool IsAsync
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
		
		/// <summary>Gets a list of parameters.</summary>
		/// <value>A list of parameters.</value>
		public System.Collections.Generic.IList<Parameter> Parameters
		{
			get
			{
				if (this.parameters == null)
					this.parameters = new System.Collections.Generic.List<Parameter>();
				
				return this.parameters;
			}
		}
		
		/// <summary>Gets whether the node contains any parameters.</summary>
		/// <value>The node contains any parameters <see langword="true" />; otherwise, <see langword="false" />.</value>
		public bool HasParameters
		{
			get
			{
				if (this.parameters != null)
				{
					return (this.parameters.Count > 0);
				}
				return false;
			}
		}
		
		/// <summary>Gets or sets the return annotation expression.</summary>
		/// <value>The return annotation expression.</value>
		public Expression ReturnAnnotationExpression
		{
			get
			{
				return this.returnAnnotationExpression;
			}
			set
			{
				this.returnAnnotationExpression = value;
			}
		}
		
		/// <summary>Returns an enumerator that enumerates all of the children in the node.</summary>
		/// <returns>An enumerator that enumerates all of the children in the node.</returns>
		protected override System.Collections.Generic.IEnumerator<IAstNode> GetChildrenEnumerator()
		{
			System.Collections.Generic.IEnumerator<IAstNode> baseChildren = base.GetChildrenEnumerator();
			if (baseChildren != null)
			{
				while (baseChildren.MoveNext())
					yield return baseChildren.Current;
			}

			if (this.parameters != null)
			{
				foreach (Parameter parameter in this.parameters)
				{
					if (parameter != null)
						yield return parameter;
				}
			}

			if (this.returnAnnotationExpression != null)
				yield return this.returnAnnotationExpression;
		}

		/// <summary>Initializes a new instance of the <see cref="T:QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.FunctionDeclaration" /> class.</summary>
		public FunctionDeclaration()
		{
		}
	}

	/// <summary>Represents an argument.</summary>
	[System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "14.2.610.0")]
	public class Argument : AstNodeBase
	{
		private Expression expression;

		private ArgumentKind kind;

		private SimpleName name;

		/// <summary>Gets the type or kind of the node.</summary>
		/// <value>An <see cref="T:System.Int32" /> representing the type or kind of the node.</value>
		public override System.Int32 Id
		{
			get
			{
				return (System.Int32)PyNodeId.Argument;
			}
		}
		
		/// <summary>Gets or sets the <see cref="T:QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression" />.</summary>
		/// <value>The <see cref="T:QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression" />.</value>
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
		
		/// <summary>Gets or sets the argument kind.</summary>
		/// <value>The argument kind.</value>
		public ArgumentKind Kind
		{
			get
			{
				return this.kind;
			}
			set
			{
				this.kind = value;
			}
		}
		
		/// <summary>Gets or sets the <see cref="T:QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.SimpleName" />.</summary>
		/// <value>The <see cref="T:QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.SimpleName" />.</value>
		public SimpleName Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}
		
		/// <summary>Returns an enumerator that enumerates all of the children in the node.</summary>
		/// <returns>An enumerator that enumerates all of the children in the node.</returns>
		protected override System.Collections.Generic.IEnumerator<IAstNode> GetChildrenEnumerator()
		{
			System.Collections.Generic.IEnumerator<IAstNode> baseChildren = base.GetChildrenEnumerator();
			if (baseChildren != null)
			{
				while (baseChildren.MoveNext())
					yield return baseChildren.Current;
			}

			if (this.name != null)
				yield return this.name;

			if (this.expression != null)
				yield return this.expression;
		}

		/// <summary>Initializes a new instance of the <see cref="T:QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Argument" /> class.</summary>
		public Argument()
		{
		}
	}

	/// <summary>Represents a <see langword="assert" /> statement.</summary>
	[System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "14.2.610.0")]
	public class AssertStatement : Statement
	{
		private Expression conditionExpression;

		private Expression messageExpression;

		/// <summary>Gets the type or kind of the node.</summary>
		/// <value>An <see cref="T:System.Int32" /> representing the type or kind of the node.</value>
		public override System.Int32 Id
		{
			get
			{
				return (System.Int32)PyNodeId.AssertStatement;
			}
		}
		
		/// <summary>Gets or sets the condition expression.</summary>
		/// <value>The condition expression.</value>
		public Expression ConditionExpression
		{
			get
			{
				return this.conditionExpression;
			}
			set
			{
				this.conditionExpression = value;
			}
		}
		
		/// <summary>Gets or sets the message expression.</summary>
		/// <value>The message expression.</value>
		public Expression MessageExpression
		{
			get
			{
				return this.messageExpression;
			}
			set
			{
				this.messageExpression = value;
			}
		}
		
		/// <summary>Returns an enumerator that enumerates all of the children in the node.</summary>
		/// <returns>An enumerator that enumerates all of the children in the node.</returns>
		protected override System.Collections.Generic.IEnumerator<IAstNode> GetChildrenEnumerator()
		{
			System.Collections.Generic.IEnumerator<IAstNode> baseChildren = base.GetChildrenEnumerator();
			if (baseChildren != null)
			{
				while (baseChildren.MoveNext())
					yield return baseChildren.Current;
			}

			if (this.conditionExpression != null)
				yield return this.conditionExpression;

			if (this.messageExpression != null)
				yield return this.messageExpression;
		}

		/// <summary>Initializes a new instance of the <see cref="T:QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.AssertStatement" /> class.</summary>
		public AssertStatement()
		{
		}
	}
	
	/// <summary>Represents an assignment statement.</summary>
	[System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "14.2.610.0")]
	public class AssignmentStatement : Statement
	{
		private Expression leftExpression;

		private OperatorKind operatorKind;

		private Expression rightExpression;

		/// <summary>Gets the type or kind of the node.</summary>
		/// <value>An <see cref="T:System.Int32" /> representing the type or kind of the node.</value>
		public override System.Int32 Id
		{
			get
			{
				return (System.Int32)PyNodeId.AssignmentStatement;
			}
		}
		
		/// <summary>Gets or sets the left <see cref="T:QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression" />.</summary>
		/// <value>The left <see cref="T:QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression" />.</value>
		public Expression LeftExpression
		{
			get
			{
				return this.leftExpression;
			}
			set
			{
				this.leftExpression = value;
			}
		}
		
		/// <summary>Gets or sets the <see cref="T:QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.OperatorKind" />.</summary>
		/// <value>The <see cref="T:QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.OperatorKind" />.</value>
		public OperatorKind Operator
		{
			get
			{
				return this.operatorKind;
			}
			set
			{
				this.operatorKind = value;
			}
		}
		
		/// <summary>Gets or sets the right <see cref="T:QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression" />.</summary>
		/// <value>The right <see cref="T:QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression" />.</value>
		public Expression RightExpression
		{
			get
			{
				return this.rightExpression;
			}
			set
			{
				this.rightExpression = value;
			}
		}
		
		/// <summary>Returns an enumerator that enumerates all of the children in the node.</summary>
		/// <returns>An enumerator that enumerates all of the children in the node.</returns>
		protected override System.Collections.Generic.IEnumerator<IAstNode> GetChildrenEnumerator()
		{
			System.Collections.Generic.IEnumerator<IAstNode> baseChildren = base.GetChildrenEnumerator();
			if (baseChildren != null)
			{
				while (baseChildren.MoveNext())
					yield return baseChildren.Current;
			}

			if (this.leftExpression != null)
				yield return this.leftExpression;

			if (this.rightExpression != null)
				yield return this.rightExpression;
		}

		/// <summary>Initializes a new instance of the <see cref="T:QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.AssignmentStatement" /> class.</summary>
		public AssignmentStatement()
		{
		}
	}

	/// <summary>Represents an attribute reference expression.</summary>
	[System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "14.2.610.0")]
	public class AttributeReferenceExpression : Expression
	{
		private SimpleName name;

		private Expression targetExpression;

		/// <summary>Gets the type or kind of the node.</summary>
		/// <value>An <see cref="T:System.Int32" /> representing the type or kind of the node.</value>
		public override System.Int32 Id
		{
			get
			{
				return (System.Int32)PyNodeId.AttributeReferenceExpression;
			}
		}
		
		/// <summary>Gets or sets the name.</summary>
		/// <value>The name.</value>
		public SimpleName Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}
		
		/// <summary>Gets or sets the target expression.</summary>
		/// <value>The target expression.</value>
		public Expression TargetExpression
		{
			get
			{
				return this.targetExpression;
			}
			set
			{
				this.targetExpression = value;
			}
		}
		
		/// <summary>Returns an enumerator that enumerates all of the children in the node.</summary>
		/// <returns>An enumerator that enumerates all of the children in the node.</returns>
		protected override System.Collections.Generic.IEnumerator<IAstNode> GetChildrenEnumerator()
		{
			System.Collections.Generic.IEnumerator<IAstNode> baseChildren = base.GetChildrenEnumerator();
			if (baseChildren != null)
			{
				while (baseChildren.MoveNext())
					yield return baseChildren.Current;
			}

			if (this.targetExpression != null)
				yield return this.targetExpression;

			if (this.name != null)
				yield return this.name;
		}

		/// <summary>Initializes a new instance of the <see cref="T:QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.AttributeReferenceExpression" /> class.</summary>
		public AttributeReferenceExpression()
		{
		}
	}
}
