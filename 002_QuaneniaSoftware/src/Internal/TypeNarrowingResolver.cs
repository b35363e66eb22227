/*
 * Works out which type a condition expression narrows one named variable to, returning null when
 * the condition has no form it recognises. Resolve passes the condition to ResolveExpression,
 * which dispatches on Expression.Id to the binary-operator, invocation and parenthesized handlers.
 * Those handlers call back into ResolveExpression for operands and inner expressions. The stored
 * resolver looks up every type name in the scope passed to Resolve.
 */
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
namespace QuaneniaSoftware.Internal {
	internal class TypeNarrowingResolver {
		/// <summary>
		/// Each branch compares Expression.Id against these values before casting with 'as', so a
		/// value that doesn't match the intended AST class makes that branch yield null.
		/// </summary>
		private const int BinaryOperatorExpressionId = 14006;
		private const int InvocationExpressionId = 14033;
		private const int ParenthesizedExpressionId = 14040;
		private const int SimpleNameId = 14046;
		private const int TupleExpressionId = 14055;

		private PythonResolver resolver;
		private Expression conditionExpression;
		private string variableName;
		/// <summary>
		/// variableName is not checked; it is only compared against the text of the tested
		/// argument.
		/// </summary>
		public TypeNarrowingResolver(PythonResolver resolver, Expression conditionExpression, string variableName) {
			InternalUtilities.Initialize();
			if (resolver == null) {
				throw new ArgumentNullException(StringTable.v5O(56));
			}
			if (conditionExpression == null) {
				throw new ArgumentNullException(StringTable.v5O(76));
			}
			this.resolver = resolver;
			this.conditionExpression = conditionExpression;
			this.variableName = variableName;
		}
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private ITypeResolverResult ResolveBinaryOperator(ResolverScope scope, BinaryOperatorExpression binaryExpression) {
			if (binaryExpression != null) {
				QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind operatorKind = binaryExpression.Operator;
				// Operators other than ReferenceEquality and ConditionalOr fall through to the
				// final return null.
				if (operatorKind != QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.ReferenceEquality) {
					if (operatorKind == QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.ConditionalOr) {
						// The left operand wins: for "A-test or B-test" only the type from the
						// left test is returned, and the right operand is resolved only when the
						// left one gives null.
						ITypeResolverResult result = binaryExpression.LeftExpression != null ? ResolveExpression(scope, binaryExpression.LeftExpression) : null;
						if (result == null && binaryExpression.RightExpression != null) {
							result = ResolveExpression(scope, binaryExpression.RightExpression);
						}
						return result;
					}
				} else if (binaryExpression.LeftExpression != null && binaryExpression.LeftExpression.Id == InvocationExpressionId && binaryExpression.RightExpression != null && binaryExpression.RightExpression.Id == SimpleNameId) {
					InvocationExpression invocation = binaryExpression.LeftExpression as InvocationExpression;
					if (invocation != null && invocation.TargetExpression != null && invocation.TargetExpression.Id == SimpleNameId && invocation.HasArguments && invocation.Arguments.Count == 1) {
						Argument argument = invocation.Arguments[0];
						if (argument != null && argument.Expression != null && argument.Expression.Id == SimpleNameId) {
							SimpleName variable = argument.Expression as SimpleName;
							if (variable != null) {
								// A test on some other variable narrows nothing, so the method
								// stops here with null.
								if (variable.Text != variableName) {
									return null;
								}
								// Only function parameters are narrowed; any other name with the
								// same text yields null.
								if (PythonResolver.IsFunctionParameterName(variable)) {
									SimpleName functionName = invocation.TargetExpression as SimpleName;
									if (functionName != null && functionName.Text == StringTable.v5O(106)) {
										ITypeDefinition type;
										SimpleName typeName = binaryExpression.RightExpression as SimpleName;
										if (typeName != null) {
											type = resolver.GetExpressionType(scope, typeName, false);
											if (type != null) {
												// This form always reports an instance flag of true
												// and leaves the result name null.
												return new TypeResolverResult(type, null, true);
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return null;
		}
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private ITypeResolverResult ResolveExpression(ResolverScope scope, Expression expression) {
			if (expression == null) {
				return null;
			}
			switch (expression.Id) {
				case BinaryOperatorExpressionId:
					return ResolveBinaryOperator(scope, expression as BinaryOperatorExpression);
				case InvocationExpressionId:
					return ResolveInvocation(scope, expression as InvocationExpression);
				case ParenthesizedExpressionId:
					return ResolveParenthesized(scope, expression as ParenthesizedExpression);
				default:
					return null;
			}
		}
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private ITypeResolverResult ResolveInvocation(ResolverScope scope, InvocationExpression invocation) {
			if (invocation == null || invocation.TargetExpression == null || invocation.TargetExpression.Id != SimpleNameId) {
				return null;
			}
			// Exactly two arguments are required: the variable first, the type or tuple of types
			// second.
			if (!invocation.HasArguments || invocation.Arguments.Count != 2) {
				return null;
			}
			SimpleName functionName = invocation.TargetExpression as SimpleName;
			if (functionName == null) {
				return null;
			}
			if (functionName.Text != StringTable.v5O(118) && functionName.Text != StringTable.v5O(142)) {
				return null;
			}
			Argument variableArgument = invocation.Arguments[0];
			Argument typeArgument = invocation.Arguments[1];
			if (variableArgument == null || variableArgument.Expression == null || variableArgument.Expression.Id != SimpleNameId || typeArgument == null || typeArgument.Expression == null) {
				return null;
			}
			SimpleName variable = variableArgument.Expression as SimpleName;
			// The first argument must be a function parameter whose text equals variableName;
			// anything else yields null.
			if (variable == null || variable.Text != variableName || !PythonResolver.IsFunctionParameterName(variable)) {
				return null;
			}
			// True only for the first of the two accepted function names; the other one gives
			// false.
			bool typeIsInstance = functionName.Text == StringTable.v5O(118);
			switch (typeArgument.Expression.Id) {
				case SimpleNameId: {
					SimpleName typeName = typeArgument.Expression as SimpleName;
					if (typeName != null) {
						ITypeDefinition type = resolver.GetExpressionType(scope, typeName, false);
						if (type != null) {
							return new TypeResolverResult(type, null, typeIsInstance);
						}
					}
					break;
				}
				case TupleExpressionId: {
					TupleExpression tuple = typeArgument.Expression as TupleExpression;
					if (tuple != null && tuple.HasItems) {
						List<ITypeDefinition> types = new List<ITypeDefinition>();
						foreach (Expression item in tuple.Items) {
							// Tuple items that are not simple names, or whose type doesn't
							// resolve, are dropped without failing the whole tuple.
							if (item != null && item.Id == SimpleNameId) {
								SimpleName itemName = item as SimpleName;
								if (itemName == null) {
									continue;
								}
								ITypeDefinition itemType = resolver.GetExpressionType(scope, itemName, false);
								// Contains skips repeats, so (A, B, A) collects [A, B].
								if (itemType != null && !types.Contains(itemType)) {
									types.Add(itemType);
								}
							}
						}
						// Two or more distinct types become one composite type, e.g. [A, B]. A
						// single survivor such as A from (A, Unknown) is returned directly, and an
						// empty list falls through to null.
						if (types.Count > 1) {
							return new TypeResolverResult(new CompositeTypeDefinition(TypeDefinitionCollection.Create(types)), null, typeIsInstance);
						}
						if (types.Count == 1) {
							return new TypeResolverResult(types[0], null, typeIsInstance);
						}
					}
					break;
				}
			}
			return null;
		}
		private ITypeResolverResult ResolveParenthesized(ResolverScope scope, ParenthesizedExpression parenthesizedExpression) {
			if (parenthesizedExpression == null) {
				return null;
			}
			Expression childExpression = parenthesizedExpression.ChildExpression;
			if (childExpression == null) {
				return null;
			}
			// Going back through ResolveExpression unwraps nested parentheses one level per call.
			return ResolveExpression(scope, childExpression);
		}
		/// <summary>
		/// Returns null when the whole condition matches none of the recognised narrowing forms.
		/// </summary>
		public ITypeResolverResult Resolve(ResolverScope scope) {
			return ResolveExpression(scope, conditionExpression);
		}
	}
}
