using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace QuaneniaSoftware.Internal { [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
		internal class AstModuleLoader { 		private IDictionary<TypeDefinition, IList<Expression>> baseTypeExpressions = new Dictionary<TypeDefinition, IList<Expression>>();
		/// <summary>
		/// Definitions are cached by their AST node for the life of this loader, so loading the
		/// same node again returns the same definition object instead of a new one. Nothing here
		/// ever clears the cache.
		/// </summary>
		private IDictionary<QuaneniaSoftware.Text.Parsing.IAstNode, IReflectionDefinition> sharedDefinitions = new Dictionary<QuaneniaSoftware.Text.Parsing.IAstNode, IReflectionDefinition>();
		/// <summary>
		/// Maps each definition to the expression a later step can infer its type from: a
		/// right-hand side, a return expression, an annotation or a default value. Each key holds a
		/// single expression, so a later write replaces an earlier one.
		/// </summary>
		private IDictionary<IReflectionDefinition, Expression> sharedExpressions = new Dictionary<IReflectionDefinition, Expression>();

		/// <summary>
		/// Extracts the names listed in __all__ from an expression assigned to or appended to __all__.
		/// </summary>
		/// <param name="possibleDunderAttributesBuilder">Names found in __all__.</param>
		/// <param name="expression">The expression to interrogate.</param>
		/// <param name="isInitial">Whether previously found names are discarded.</param>
		/// <param name="importDefinitions">Imports found so far.</param>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private void ExtractDunderAllAttributes(ExportCollector possibleDunderAttributesBuilder, Expression expression, bool isInitial, List<IImportDefinition> importDefinitions) {
			if (possibleDunderAttributesBuilder == null) {
				return;
			}

			// The flag is set before the null check. Any assignment to __all__ therefore makes the
			// module publish its name lists, even when nothing could be extracted and the lists
			// stay empty.
			possibleDunderAttributesBuilder.SetHasAll(true);
			// A plain "__all__ = ..." starts over. An augmented "__all__ += ..." (isInitial false)
			// adds to the names collected so far. Nested calls always pass false so that parts of
			// one expression accumulate.
			if (isInitial) {
				possibleDunderAttributesBuilder.GetImportedNames().Clear();
				possibleDunderAttributesBuilder.GetAllNames().Clear();
			}

			// No expression - could end up as null when receiving an ExpressionListExpression as a result
			if (expression == null) {
				return;
			}

			switch (expression.Id) {
				// Attribute reference expression
				case PythonSyntaxNodeConstants.AttributeReferenceExpression:

					// Make sure we have a target, attribute name, and that the attribute name is "__all__" 
					if (expression is AttributeReferenceExpression attributeRef && (attributeRef.TargetExpression != null) && (attributeRef.TargetExpression.Id == PythonSyntaxNodeConstants.SimpleName) && (attributeRef.Name != null) && (attributeRef.Name.Id == PythonSyntaxNodeConstants.SimpleName)) {

						// Is this __all__ ?
						SimpleName name = attributeRef.Name;
						if (name?.Text == "__all__") {

							// Yes, get the target name
							name = attributeRef.TargetExpression as SimpleName;
							if (name == null) {
								break;
							}

							string text = name.Text;
							if (string.IsNullOrEmpty(text)) {
								break;
							}

							// Matches the target against the alias if the import has one,
							// otherwise against the module text. The first match wins, and the
							// module text is what gets recorded. For "import pkg.mod as m" with
							// "__all__ = m.__all__", "pkg.mod" is added.
							foreach (IImportDefinition item in importDefinitions) {
								if ((item != null) && (item.Source != null)) {
									if ((item.Source.Alias ?? item.Source.Text) == text) {
										possibleDunderAttributesBuilder.GetImportedNames().Add(item.Source.Text);
										return;
									}
								}
							}
						}
					}
					break;

				// Binary operator expression
				case PythonSyntaxNodeConstants.BinaryOperatorExpression:

					// Handle concatenations such as "__all__ = [ "a" ] + [ "b" ]"
					if (expression is BinaryOperatorExpression binaryExpression && binaryExpression.Operator == QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.Addition) {
						ExtractDunderAllAttributes(possibleDunderAttributesBuilder, binaryExpression.LeftExpression, false, importDefinitions);
						ExtractDunderAllAttributes(possibleDunderAttributesBuilder, binaryExpression.RightExpression, false, importDefinitions);
						return;
					}
					break;

				// Invocation expression
				case PythonSyntaxNodeConstants.InvocationExpression:

					// Look for a call of a known function whose arguments may hold names
					if (expression is InvocationExpression invocationExpression && invocationExpression.HasArguments && (invocationExpression.TargetExpression != null) && (invocationExpression.TargetExpression.Id == PythonSyntaxNodeConstants.SimpleName)) {

						SimpleName functionName = invocationExpression.TargetExpression as SimpleName;
						if (functionName == null) {
							break;
						}

						string functionNameText = functionName.Text;
						// Only targets with exactly these names have their arguments searched. Any
						// other call contributes nothing.
						if (functionNameText != "add__" && functionNameText != "radd__") {
							break;
						}

						foreach (Argument argument in invocationExpression.Arguments) {
							if (argument != null) {
								ExtractDunderAllAttributes(possibleDunderAttributesBuilder, argument.Expression, false, importDefinitions);
							}
						}
					}
					break;
				// List expression
				case PythonSyntaxNodeConstants.ListExpression:
					if (!(expression is ListExpression listExpression)) {
						break;
					}

					foreach (Expression item in listExpression.Items) {
						ExtractDunderAllAttributes(possibleDunderAttributesBuilder, item, false, importDefinitions);
					}
					break;
				// Literal expression
				case PythonSyntaxNodeConstants.LiteralExpression:
					if (!(expression is LiteralExpression literalExpression)) {
						break;
					}

					if ((literalExpression.Kind == QuaneniaSoftware.Text.Languages.Python.Ast.LiteralExpressionKind.SingleQuoteString || literalExpression.Kind == QuaneniaSoftware.Text.Languages.Python.Ast.LiteralExpressionKind.DoubleQuoteString || literalExpression.Kind == QuaneniaSoftware.Text.Languages.Python.Ast.LiteralExpressionKind.SingleQuoteLongString || literalExpression.Kind == QuaneniaSoftware.Text.Languages.Python.Ast.LiteralExpressionKind.DoubleQuoteLongString || literalExpression.Kind == QuaneniaSoftware.Text.Languages.Python.Ast.LiteralExpressionKind.ConcatenatedString)) {

						string text = literalExpression.StringValue;
						if (string.IsNullOrEmpty(text)) {
							break;
						}

						// Expression strings need to be trimmed
						if (text.StartsWith("r", StringComparison.OrdinalIgnoreCase)) {
							text = text.Substring(1);
						}

						// Triple quotes must be tested before single quotes. Otherwise """abc"""
						// would lose only one quote on each side and keep "" around the name.
						if (text.StartsWith("\"\"\"", StringComparison.OrdinalIgnoreCase)) {
							text = text.Substring(3);
							// The closing delimiter is only removed when it is present. Unbalanced
							// text keeps its tail as it is.
							if (text.EndsWith("\"\"\"", StringComparison.OrdinalIgnoreCase)) {
								text = text.Substring(0, text.Length - 3);
							}
						} else if (text.StartsWith("'''", StringComparison.OrdinalIgnoreCase)) {
							text = text.Substring(3);
							if (text.EndsWith("'''", StringComparison.OrdinalIgnoreCase)) {
								text = text.Substring(0, text.Length - 3);
							}
						} else if (text.StartsWith("\"", StringComparison.OrdinalIgnoreCase)) {
							text = text.Substring(1);
							if (text.EndsWith("\"", StringComparison.OrdinalIgnoreCase)) {
								text = text.Substring(0, text.Length - 1);
							}
						} else if (text.StartsWith("'", StringComparison.OrdinalIgnoreCase)) {
							text = text.Substring(1);
							if (text.EndsWith("'", StringComparison.OrdinalIgnoreCase)) {
								text = text.Substring(0, text.Length - 1);
							}
						}

						// Duplicates are not filtered, so a name listed twice in __all__ appears
						// twice here.
						possibleDunderAttributesBuilder.GetAllNames().Add(text);
						return;
					}
					break;
				// Parenthesized expression
				case PythonSyntaxNodeConstants.ParenthesizedExpression:

					// Recurse
					if (!(expression is ParenthesizedExpression parenthesizedExpression)) {
						break;
					}

					ExtractDunderAllAttributes(possibleDunderAttributesBuilder, parenthesizedExpression.ChildExpression, false, importDefinitions);
					return;
				// Tuple expression
				case PythonSyntaxNodeConstants.TupleExpression:
					if (!(expression is TupleExpression tupleExpression)) {
						break;
					}

					foreach (Expression item in tupleExpression.Items) {
						ExtractDunderAllAttributes(possibleDunderAttributesBuilder, item, false, importDefinitions);
					}
					break;
			}
		}

		/// <summary>
		/// Extracts variables, attributes, imports and __all__ names by walking the AST of a statement.
		/// </summary>
		/// <param name="module">The module being loaded.</param>
		/// <param name="importDefinitions">Imports found.</param>
		/// <param name="intrinsics">Intrinsics found so far.</param>
		/// <param name="possibleDunderAttributesBuilder">Names found in __all__</param>
		/// <param name="declaringFunction">The function that contains the statement, if any.</param>
		/// <param name="declaringType">The type that contains the statement, if any.</param>
		/// <param name="firstParameterName">Name of the first parameter in the method if this is a method.</param>
		/// <param name="statement">The statement to interrogate.</param>
		[SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private void ExtractDunderAttributesRecursive(
			IModuleReference module,
			List<IImportDefinition> importDefinitions,
			Dictionary<string, IReflectionDefinition> intrinsics,
			ExportCollector possibleDunderAttributesBuilder,
			IFunctionDefinition declaringFunction,
			ITypeDefinition declaringType,
			string firstParameterName,
			QuaneniaSoftware.Text.Parsing.IAstNode statement) {
			// Null branches are common, for example a missing else or finally, so every recursive
			// call may pass null and simply does nothing.
			if (statement != null) {
				switch (statement.Id) {
					// Find variable declarations that may have __all__ methods
					case PythonSyntaxNodeConstants.AssignmentStatement:
						if (!(statement is AssignmentStatement assignmentStatement) || (assignmentStatement.LeftExpression == null)) {
							break;
						}

						List<Expression> assignmentLeftExpressions = new List<Expression>();
						if (assignmentStatement.LeftExpression.Id == PythonSyntaxNodeConstants.TupleExpression) {
							if (assignmentStatement.LeftExpression is TupleExpression leftTupleExpression && leftTupleExpression.HasItems) {
								foreach (Expression item in leftTupleExpression.Items) {
									if (item != null) {
										assignmentLeftExpressions.Add(item);
									}
								}
							}
						} else {
							assignmentLeftExpressions.Add(assignmentStatement.LeftExpression);
						}

						foreach (Expression leftExpression in assignmentLeftExpressions) {
							string intrinsicName = null;

							// firstParameterName is only non-null for methods walked through a
							// class (see the class overload of LoadFunctionDeclaration). In that
							// case only "<first parameter>.<name> = ..." assignments are recorded,
							// and plain local names are ignored.
							if (firstParameterName != null) {
								// Handle left side declarations as attribute declarations of form: self.<name> = <expression>
								if (leftExpression.Id == PythonSyntaxNodeConstants.AttributeReferenceExpression) {
									if (leftExpression is AttributeReferenceExpression attributeRef && (attributeRef.TargetExpression != null) && (attributeRef.TargetExpression.Id == PythonSyntaxNodeConstants.SimpleName)) {

										// Check for the first parameter name (self or otherwise)
										if (attributeRef.TargetExpression is SimpleName firstParamName && firstParamName.Text == firstParameterName && (attributeRef.Name != null) && (attributeRef.Name.Id == PythonSyntaxNodeConstants.SimpleName)) {

											// Get and handle the SimpleName
											SimpleName intrinsicNameNode = attributeRef.Name;
											if (intrinsicNameNode != null) {
												intrinsicName = intrinsicNameNode.Text?.Trim();
												// The first definition recorded under a name wins.
												// For methods, intrinsics is the class's field
												// dictionary. A class-level "x = 1" in the body
												// before the method therefore takes precedence over
												// "self.x = ...", and only the first method
												// assigning self.x defines it.
												if (!string.IsNullOrEmpty(intrinsicName) && !intrinsics.ContainsKey(intrinsicName) && (assignmentStatement.RightExpression != null)) {

													// See if we've already added a definition for this SimpleName...if so, use it
													IReflectionDefinition reflectionDefinitionReference;
													if (!this.sharedDefinitions.TryGetValue(intrinsicNameNode, out reflectionDefinitionReference)) {

														// Otherwise create and save it in the asts
														reflectionDefinitionReference = new FieldDefinition {
															name = intrinsicName,
															moduleReference = module,
															declaringType = declaringType
														};
														// Instance attributes become non-static fields of
														// the declaring type. Class-body assignments are
														// created with isStatic set.
														this.sharedDefinitions[intrinsicNameNode] = reflectionDefinitionReference;
														this.sharedExpressions[reflectionDefinitionReference] = assignmentStatement.RightExpression;
													}
													intrinsics[intrinsicName] = reflectionDefinitionReference;
												}
											}
										}
									}
								}
							} else if (leftExpression.Id == PythonSyntaxNodeConstants.SimpleName) {

								// Handle left side declarations as variable declarations of form: <name> = <expression>
								if (leftExpression is SimpleName simpleName) {
									intrinsicName = simpleName.Text?.Trim();
									// Outside methods every plain-name assignment becomes a
									// variable. Inside module-level functions these land in a
									// throwaway dictionary, but they still enter the shared
									// caches.
									if (!string.IsNullOrEmpty(intrinsicName) && !intrinsics.ContainsKey(intrinsicName) && (assignmentStatement.RightExpression != null)) {

										// See if we've already added a definition for this SimpleName...if so, use it
										IReflectionDefinition reflectionDefinitionReference;
										if (!this.sharedDefinitions.TryGetValue(simpleName, out reflectionDefinitionReference)) {

											// Otherwise create and save it in the asts
											ReflectedVariable variableDefinition = new ReflectedVariable {
												name = intrinsicName,
												declaringModule = module
											};
											if (assignmentStatement.RightExpression != null && assignmentStatement.RightExpression.StartOffset.HasValue && assignmentStatement.RightExpression.EndOffset.HasValue) {
												// The range covers only the right-hand side, which
												// marks the text from which the variable's type is
												// later inferred.
												variableDefinition.typeExpressionRange = new QuaneniaSoftware.Text.TextRange(assignmentStatement.RightExpression.StartOffset.Value, assignmentStatement.RightExpression.EndOffset.Value);
											}
											reflectionDefinitionReference = variableDefinition;

											this.sharedDefinitions[simpleName] = reflectionDefinitionReference;
											this.sharedExpressions[reflectionDefinitionReference] = assignmentStatement.RightExpression;
										}
										intrinsics[intrinsicName] = reflectionDefinitionReference;
									}

									// Extract dunder attributes hints for __all__ use
									if (intrinsicName == "__all__") {
										// Inside function bodies possibleDunderAttributesBuilder
										// is null, and the call returns at once. Only module-level
										// statements feed __all__.
										this.ExtractDunderAllAttributes(possibleDunderAttributesBuilder, assignmentStatement.RightExpression, assignmentStatement.Operator != QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.Addition, importDefinitions);
									}
								}
							}
						}
						break;

					case PythonSyntaxNodeConstants.BlockStatement:

						if (!(statement is BlockStatement blockStatement) || !blockStatement.HasChildStatements) {
							break;
						}

						foreach (Statement childStatement in blockStatement.ChildStatements) {
							this.ExtractDunderAttributesRecursive(module, importDefinitions, intrinsics, possibleDunderAttributesBuilder, declaringFunction, declaringType, firstParameterName, childStatement);
						}
						break;

					case PythonSyntaxNodeConstants.ExpressionStatement:

						// Null inside functions, so __all__.append and __all__.extend are only
						// honoured at module level.
						if (possibleDunderAttributesBuilder != null) {

							// Handle expression of form: __all__.append()	statement and expression
							if (!(statement is ExpressionStatement expressionStatement) || (expressionStatement.Expression == null) || (expressionStatement.Expression.Id != PythonSyntaxNodeConstants.InvocationExpression)) {
								break;
							}

							// Make sure we have an append or extend method with a statement parameter
							InvocationExpression invocationExpression = expressionStatement.Expression as InvocationExpression;
							if (invocationExpression == null || !invocationExpression.HasArguments || (invocationExpression.TargetExpression == null) || (invocationExpression.TargetExpression.Id != PythonSyntaxNodeConstants.AttributeReferenceExpression)) {
								break;
							}

							AttributeReferenceExpression attributeRef = invocationExpression.TargetExpression as AttributeReferenceExpression;
							if (attributeRef == null || (attributeRef.TargetExpression == null) || (attributeRef.TargetExpression.Id != PythonSyntaxNodeConstants.SimpleName) || (attributeRef.Name == null) || (attributeRef.Name.Id != PythonSyntaxNodeConstants.SimpleName)) {
								break;
							}

							// Is this __all__ ?
							SimpleName nameRef = attributeRef.TargetExpression as SimpleName;
							if ((nameRef == null) || (nameRef.Text != "__all__")) {
								break;
							}

							nameRef = attributeRef.Name;
							if (nameRef == null) {
								break;
							}

							string text = nameRef.Text;
							// Only append and extend add names. Other list methods such as remove
							// are not reflected in the collected names.
							if (text != "append" && text != "extend") {
								break;
							}

							foreach (Argument argument in invocationExpression.Arguments) {
								if (argument != null) {
									this.ExtractDunderAllAttributes(possibleDunderAttributesBuilder, argument.Expression, false, importDefinitions);
								}
							}
						}
						break;

					case PythonSyntaxNodeConstants.ForStatement:
						if (!(statement is ForStatement forStatement)) {
							break;
						}

						// Get some variables from the loop statement
						this.ExtractDunderAttributesRecursive(module, importDefinitions, intrinsics, possibleDunderAttributesBuilder, declaringFunction, declaringType, firstParameterName, forStatement.LoopStatement);

						// Get some variables from the else statement
						this.ExtractDunderAttributesRecursive(module, importDefinitions, intrinsics, possibleDunderAttributesBuilder, declaringFunction, declaringType, firstParameterName, forStatement.ElseStatement);
						return;

					case PythonSyntaxNodeConstants.FromImportStatement:

						// Imports are only collected when a list is supplied
						if (importDefinitions == null) {
							break;
						}

						if (!(statement is FromImportStatement fromImportStatement) || (fromImportStatement.ModuleName == null) || string.IsNullOrEmpty(fromImportStatement.ModuleName.Original)) {
							break;
						}

						// By default we bring in all names from a import statement
						ImportDefinition importDefinition = new ImportDefinition { source = new AliasedText(fromImportStatement.ModuleName.Original, null) };
						if (fromImportStatement.HasIdentifiers) {

							List<IAliasedText> imports = new List<IAliasedText>();
							foreach (BoundName boundName in fromImportStatement.Identifiers) {
								if (boundName != null && !string.IsNullOrEmpty(boundName.Original)) {
									imports.Add(new AliasedText(boundName.Original, boundName.Binding));
								}
							}
							// If names were listed but none were usable, the whole import is
							// dropped rather than treated as a wildcard.
							if (imports.Count == 0) {
								break;
							} else {
								importDefinition.mergedNames = AliasedTextCollection.Create(imports);
							}

						} else {
							importDefinition.mergedNames = AliasedTextCollection.Create(new IAliasedText[] { AliasedText.Default });
						}

						importDefinitions.Add(importDefinition);
						return;

					case PythonSyntaxNodeConstants.IfStatement:

						// Get some variables from the if conditions
						if (!(statement is IfStatement ifStatement) || !ifStatement.HasConditions) {
							break;
						}

						foreach (IfStatementCondition condition in ifStatement.Conditions) {
							if (condition != null) {
								this.ExtractDunderAttributesRecursive(module, importDefinitions, intrinsics, possibleDunderAttributesBuilder, declaringFunction, declaringType, firstParameterName, condition.Statement);
							}
						}

						// Get some variables from the else statement
						this.ExtractDunderAttributesRecursive(module, importDefinitions, intrinsics, possibleDunderAttributesBuilder, declaringFunction, declaringType, firstParameterName, ifStatement.ElseStatement);
						return;

					case PythonSyntaxNodeConstants.ImportStatement:

						// Imports are only collected when a list is supplied
						if (importDefinitions == null) {
							break;
						}

						if (!(statement is ImportStatement importStatement2) || !importStatement2.HasModuleNames) {
							break;
						}

						foreach (BoundName boundName in importStatement2.ModuleNames) {
							if (boundName != null && !string.IsNullOrEmpty(boundName.Original)) {
								ImportDefinition importDefinition2 = new ImportDefinition { source = new AliasedText(boundName.Original, boundName.Binding) };
								importDefinitions.Add(importDefinition2);
							}
						}
						break;

					case PythonSyntaxNodeConstants.ReturnStatement:

						// Return expressions are only kept while walking a function body. At
						// module or class level they are ignored.
						if (declaringFunction == null) {
							break;
						}

						if (!(statement is ReturnStatement returnStatement) || (returnStatement.Expression == null)) {
							break;
						}

						// Each return overwrites the previous one, so the last return met in walk
						// order is kept. A return annotation written after the walk replaces it.
						this.sharedExpressions[declaringFunction] = returnStatement.Expression;
						return;

					case PythonSyntaxNodeConstants.TryStatement:
						if (!(statement is TryStatement tryStatement)) {
							break;
						}

						// Get some variables from the executed statement
						this.ExtractDunderAttributesRecursive(module, importDefinitions, intrinsics, possibleDunderAttributesBuilder, declaringFunction, declaringType, firstParameterName, tryStatement.ExecutedStatement);

						// Get some variables from the except statements
						if (tryStatement.HasExceptClauses) {
							foreach (TryStatementExceptClause exceptClause in tryStatement.ExceptClauses) {
								if (exceptClause != null) {
									this.ExtractDunderAttributesRecursive(module, importDefinitions, intrinsics, possibleDunderAttributesBuilder, declaringFunction, declaringType, firstParameterName, exceptClause.Statement);
								}
							}
						}

						// Get some variables from the else statement
						this.ExtractDunderAttributesRecursive(module, importDefinitions, intrinsics, possibleDunderAttributesBuilder, declaringFunction, declaringType, firstParameterName, tryStatement.ElseStatement);

						// Get some variables from the finally statement
						this.ExtractDunderAttributesRecursive(module, importDefinitions, intrinsics, possibleDunderAttributesBuilder, declaringFunction, declaringType, firstParameterName, tryStatement.FinallyStatement);
						return;

					case PythonSyntaxNodeConstants.WhileStatement:
						if (!(statement is WhileStatement whileStatement)) {
							break;
						}

						// Get some variables from the loop statement
						this.ExtractDunderAttributesRecursive(module, importDefinitions, intrinsics, possibleDunderAttributesBuilder, declaringFunction, declaringType, firstParameterName, whileStatement.LoopStatement);

						// Get some variables from the else statement
						this.ExtractDunderAttributesRecursive(module, importDefinitions, intrinsics, possibleDunderAttributesBuilder, declaringFunction, declaringType, firstParameterName, whileStatement.ElseStatement);
						return;

					case PythonSyntaxNodeConstants.WithStatement:
						if (!(statement is WithStatement withStatement)) {
							break;
						}

						// Get some variables from the child statement
						this.ExtractDunderAttributesRecursive(module, importDefinitions, intrinsics, possibleDunderAttributesBuilder, declaringFunction, declaringType, firstParameterName, withStatement.ChildStatement);
						break;
				}
			}
		}

		/// <summary>
		/// Gets a "structured documentation" string from a suite statement.
		/// </summary>
		/// <param name="suiteStatement">The suite statement to interrogate</param>
		/// <returns>The structured documentation string, or a null reference.</returns>
		private static string GetStructuredDocumentation(BlockStatement suiteStatement) {
			if (suiteStatement != null && suiteStatement.HasChildStatements) {

				// See if the first thing in the function's suite is a string literal
				Statement childStatement = suiteStatement.ChildStatements.FirstOrDefault();
				if (childStatement != null && childStatement.Id == PythonSyntaxNodeConstants.ExpressionStatement) {

					ExpressionStatement expressionStatement = childStatement as ExpressionStatement;
					if (expressionStatement != null && expressionStatement.Expression != null && expressionStatement.Expression.Id == PythonSyntaxNodeConstants.LiteralExpression) {

						LiteralExpression expression = expressionStatement.Expression as LiteralExpression;
						if (expression != null && expression.StringValue != null) {

							// Get the text
							string text;
							switch (expression.Kind) {
								case QuaneniaSoftware.Text.Languages.Python.Ast.LiteralExpressionKind.SingleQuoteString: case QuaneniaSoftware.Text.Languages.Python.Ast.LiteralExpressionKind.DoubleQuoteString:
								case QuaneniaSoftware.Text.Languages.Python.Ast.LiteralExpressionKind.SingleQuoteLongString: case QuaneniaSoftware.Text.Languages.Python.Ast.LiteralExpressionKind.DoubleQuoteLongString: case QuaneniaSoftware.Text.Languages.Python.Ast.LiteralExpressionKind.ConcatenatedString:
									text = expression.StringValue;
									break;
								default:
									return null;
							}

							// Expression strings need to be trimmed
							if (!string.IsNullOrEmpty(text)) {
								// Raw docstrings keep their backslashes. The unescaping at the end
								// is skipped for them.
								bool isEscapedDoc = text.StartsWith("r", StringComparison.OrdinalIgnoreCase);
								if (isEscapedDoc) {
									text = text.Substring(1);
								}
								if (text.StartsWith("\"\"\"", StringComparison.OrdinalIgnoreCase)) {
									// The length guard keeps Substring from failing when the text
									// is only the opening delimiter. For example, """ has length
									// 3, and without the guard it would call Substring(3, -3).
									// With the guard it falls through to Substring(3) and yields
									// "".
									if (text.EndsWith("\"\"\"", StringComparison.OrdinalIgnoreCase) && (text.Length >= 6)) {
										text = text.Substring(3, text.Length - 6);
									} else {
										text = text.Substring(3);
									}
								} else if (text.StartsWith("'''", StringComparison.OrdinalIgnoreCase)) {
									if (text.EndsWith("'''", StringComparison.OrdinalIgnoreCase) && (text.Length >= 6)) {
										text = text.Substring(3, text.Length - 6);
									} else {
										text = text.Substring(3);
									}
								} else if (text.StartsWith("\"", StringComparison.OrdinalIgnoreCase)) {
									if (text.EndsWith("\"", StringComparison.OrdinalIgnoreCase) && (text.Length >= 2)) {
										text = text.Substring(1, text.Length - 2);
									} else {
										text = text.Substring(1);
									}
								} else if (text.StartsWith("'", StringComparison.OrdinalIgnoreCase)) {
									if (text.EndsWith("'", StringComparison.OrdinalIgnoreCase) && (text.Length >= 2)) {
										text = text.Substring(1, text.Length - 2);
									} else {
										text = text.Substring(1);
									}
								}

								// Fix leading whitespace only if first thing starts on a new line
								int whitespaceIndex = text.IndexOfAny(new[] { '\r', '\n' });
								if (whitespaceIndex != -1 && string.IsNullOrWhiteSpace(text.Substring(0, whitespaceIndex))) {

									// Skip to the beginning of the next line
									if ((text[whitespaceIndex] == '\r') && ((whitespaceIndex + 1) < text.Length) && (text[whitespaceIndex + 1] == '\n')) {
										++whitespaceIndex;
									}
									text = text.Substring(whitespaceIndex + 1);
								}

								// Fix indentation
								int indent = 0;
								// The indent is taken from the leading spaces and tabs of the
								// first remaining line. It is then removed from every line that
								// starts with exactly that text. Lines indented differently keep
								// their whitespace.
								foreach (char c in text) {
									if (char.IsWhiteSpace(c) && (c != '\r' && c != '\n')) {
										indent++;
									} else {
										break;
									}
								}

								if (indent > 0) {
									string indentText = text.Substring(0, indent);
									text = text.Replace("\n" + indentText, "\n").Replace("\r" + indentText, "\r");
								}

								text = text.Trim();
								if (!string.IsNullOrEmpty(text) && !isEscapedDoc && text.IndexOf('\\') != -1) {
									// Escaped backslashes are parked as \x0 first so that "\\n" is
									// not read as "\n". They are restored as a single backslash at
									// the end. Control escapes are removed, not converted. For
									// example, a\tb becomes ab.
									text = text.
										Replace(@"\\", "\x0").
										Replace(@"\'", "'").
										Replace(@"\""", @"""").
										Replace(@"\a", string.Empty).
										Replace(@"\b", string.Empty).
										Replace(@"\f", string.Empty).
										Replace(@"\n", string.Empty).
										Replace(@"\r", string.Empty).
										Replace(@"\t", string.Empty).
										Replace(@"\v", string.Empty).
										Replace("\x0", @"\");
								}
							}
							// When the StringValue is empty, it is returned as is (an empty
							// string), not null.
							return text;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the name of the function's first parameter.
		/// </summary>
		/// <param name="functionDeclaration"></param>
		/// <returns></returns>
		/// <remarks>
		/// This is usually self but this way we don't have to assume the first parameter will always be named "self"
		/// </remarks>
		private static string GetFirstParameterName(FunctionDeclaration functionDeclaration) {

			if (functionDeclaration != null) {
				if (functionDeclaration.HasParameters) {
					// The first parameter is used whatever the method kind, so for static methods
					// it names an ordinary argument.
					Parameter parameter = functionDeclaration.Parameters[0];
					if (parameter != null) {
						if (parameter.Name != null) {
							if (!string.IsNullOrEmpty(parameter.Name.Text)) {
								return parameter.Name.Text.Trim();
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Extracts information from a function into a FunctionDefinition object.
		/// </summary>
		/// <param name="definition"></param>
		/// <param name="functionDeclaration">Function AST</param>
		private void ExtractFunctionInformation(FunctionDefinition definition, FunctionDeclaration functionDeclaration) {

			// Callers only pass declarations they have already checked for null.
			if (!functionDeclaration.HasParameters) {
				return;
			}

			List<IParameterDefinition> definitions = new List<IParameterDefinition>();
			foreach (Parameter parameter in functionDeclaration.Parameters) {
				if (parameter != null) {
					IParameterDefinition paramDefinition = this.CreateParameter(parameter);
					if (paramDefinition != null) {
						definitions.Add(paramDefinition);
					}
				}
			}

			// With no usable parameters, the parameters property is left unset rather than set to
			// an empty collection.
			if (definitions.Count > 0) {
				definition.parameters = ParameterDefinitionCollection.Create(definitions);
			}
		}

		/// <summary>
		/// Loads the module definition from the specified compilation unit.
		/// </summary>
		/// <param name="path">Path of resource.</param>
		/// <param name="compUnit">Compilation unit for file.</param>
		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
		private IModuleDefinition LoadResourceInternal(string path, CompilationUnit compUnit) {
			List<IImportDefinition> imports = new List<IImportDefinition>();
			List<ITypeDefinition> typeDefinitions = new List<ITypeDefinition>();
			List<IFunctionDefinition> functionDefinitions = new List<IFunctionDefinition>();
			Dictionary<string, IReflectionDefinition> varDefinitions = new Dictionary<string, IReflectionDefinition>();
			ExportCollector possibleDunderAttributesBuilder = new ExportCollector();
			ModuleDefinition moduleDefinition = new ModuleDefinition(path);
			FileModuleReference moduleReference = new FileModuleReference(path);

			// Extract data from the module and its children
			if (compUnit != null) {
				if (compUnit.HasStatements) {
					foreach (Statement statement in compUnit.Statements) {
						if (statement != null)
							switch (statement.Id) {
								case PythonSyntaxNodeConstants.ClassDeclaration:
									ITypeDefinition typeDefinition = this.GetOrSetTypeDefinition(moduleReference, statement as ClassDeclaration);
									if (typeDefinition != null) {
										typeDefinitions.Add(typeDefinition);
									}
									break;
								case PythonSyntaxNodeConstants.FunctionDeclaration:
									IFunctionDefinition functionDefinition = this.LoadFunctionDeclaration(moduleReference, statement as FunctionDeclaration);
									if (functionDefinition != null) {
										functionDefinitions.Add(functionDefinition);
									}
									break;
								default:
									// Class and function declarations are loaded as members. Every
									// other top-level statement is walked for imports, variables
									// and __all__.
									this.ExtractDunderAttributesRecursive(moduleReference, imports, varDefinitions, possibleDunderAttributesBuilder, null, null, null, statement);
									break;
							}
					}
				}
			}

			// Store
			if (imports.Count > 0) {
				moduleDefinition.imports = ImportDefinitionCollection.FromItems(imports);
			}
			if (typeDefinitions.Count > 0) {
				moduleDefinition.types = TypeDefinitionCollection.Create(typeDefinitions);
			}
			if (functionDefinitions.Count > 0) {
				// Module-level functions are stored in the functions field.
				moduleDefinition.functions = FunctionDefinitionCollection.FromItems(functionDefinitions);
			}
			if (varDefinitions.Count > 0) {
				// Module-level walking only ever creates ReflectedVariable entries. OfType keeps
				// the collection limited to variable definitions anyway.
				moduleDefinition.variables = VariableDefinitionCollection.FromEnumerable(varDefinitions.Values.OfType<IVariableDefinition>());
			}
			// A module without any __all__ assignment leaves both name lists unset. This lets
			// consumers tell "no __all__" apart from "empty __all__".
			if (possibleDunderAttributesBuilder.HasAll()) {
				moduleDefinition.externalNameReferences = possibleDunderAttributesBuilder.GetImportedNames();
				moduleDefinition.publicNames = possibleDunderAttributesBuilder.GetAllNames();
			}
			return moduleDefinition;
		}

		/// <summary>
		/// Loads a function from the compilation unit.
		/// </summary>
		/// <param name="module">The module that contains the function.</param>
		/// <param name="functionDeclaration">The declaration</param>
		/// <returns></returns>
		private IFunctionDefinition LoadFunctionDeclaration(IModuleReference module, FunctionDeclaration functionDeclaration) {
			if (functionDeclaration != null && functionDeclaration.Name != null && !string.IsNullOrEmpty(functionDeclaration.Name.Text)) {

				// Look for existing definition
				IReflectionDefinition definition;
				// A cached definition is returned unchanged, even if it was first created by the
				// class overload with a declaring type.
				if (!this.sharedDefinitions.TryGetValue(functionDeclaration, out definition)) {

					// Create new definition
					FunctionDefinition functionDefinition = new FunctionDefinition {
						name = functionDeclaration.Name.Text.Trim(),
						moduleReference = module,
						declaringType = this.GetOrSetTypeDefinition(module, functionDeclaration.DeclaringClass),
						docstring = GetStructuredDocumentation(functionDeclaration.Body),
					};
					// The flags are only read for methods, so a plain function keeps both false.
					if (functionDeclaration.IsMethod) {
						functionDefinition.isClassMethod = functionDeclaration.IsClassMethod;
						functionDefinition.isStaticMethod = functionDeclaration.IsStaticMethod;
					}
					if (functionDeclaration.StartOffset.HasValue && functionDeclaration.EndOffset.HasValue) {
						functionDefinition.textRange = new QuaneniaSoftware.Text.TextRange(functionDeclaration.StartOffset.Value, functionDeclaration.EndOffset.Value);
					}

					this.ExtractFunctionInformation(functionDefinition, functionDeclaration);
					Dictionary<string, IReflectionDefinition> intrinsics = new Dictionary<string, IReflectionDefinition>();
					// No import list, no __all__ collector and no first parameter are passed. Only
					// return expressions and the shared caches are affected, and the locals
					// dictionary is discarded.
					this.ExtractDunderAttributesRecursive(module, null, intrinsics, null, functionDefinition, null, null, functionDeclaration.Body);

					definition = functionDefinition;

					// Cache
					this.sharedDefinitions[functionDeclaration] = definition;
					// The annotation is written after the body walk, so it takes precedence over
					// any return expression recorded for this function.
					if (functionDeclaration.ReturnAnnotationExpression != null) {
						this.sharedExpressions[definition] = functionDeclaration.ReturnAnnotationExpression;
					}
				}

				return definition as IFunctionDefinition;
			}
			return null;
		}

		/// <summary>
		/// Loads a function from the compilation unit.
		/// </summary>
		/// <param name="module">The module that contains the function.</param>
		/// <param name="declaringType">The declaring type.</param>
		/// <param name="functionDeclaration">The declaration</param>
		/// <param name="intrinsics"></param>
		/// <returns></returns>
		private IFunctionDefinition LoadFunctionDeclaration(IModuleReference module, TypeDefinition declaringType, FunctionDeclaration functionDeclaration, Dictionary<string, IReflectionDefinition> intrinsics) {
			if (functionDeclaration != null && functionDeclaration.Name != null && !string.IsNullOrEmpty(functionDeclaration.Name.Text)) {

				// Look for existing definition
				IReflectionDefinition definition;
				if (!this.sharedDefinitions.TryGetValue(functionDeclaration, out definition)) {

					// Create new definition
					FunctionDefinition functionDefinition = new FunctionDefinition {
						name = functionDeclaration.Name.Text.Trim(),
						moduleReference = module,
						declaringType = declaringType,
						docstring = GetStructuredDocumentation(functionDeclaration.Body),
						isClassMethod = functionDeclaration.IsClassMethod,
						isStaticMethod = functionDeclaration.IsStaticMethod,
					};
					if (functionDeclaration.StartOffset.HasValue && functionDeclaration.EndOffset.HasValue) {
						functionDefinition.textRange = new QuaneniaSoftware.Text.TextRange(functionDeclaration.StartOffset.Value, functionDeclaration.EndOffset.Value);
					}
					this.ExtractFunctionInformation(functionDefinition, functionDeclaration);

					string firstParameterName = GetFirstParameterName(functionDeclaration);
					// The class's field dictionary is passed on, so self attributes assigned in
					// this method become fields of declaringType.
					this.ExtractDunderAttributesRecursive(module, null, intrinsics, null, functionDefinition, declaringType, firstParameterName, functionDeclaration.Body);

					definition = functionDefinition;

					// Cache
					this.sharedDefinitions[functionDeclaration] = definition;
					if (functionDeclaration.ReturnAnnotationExpression != null) {
						this.sharedExpressions[definition] = functionDeclaration.ReturnAnnotationExpression;
					}
				}

				return definition as IFunctionDefinition;
			}
			return null;
		}

		/// <summary>
		/// Gets or loads the parameter given the specified node.
		/// </summary>
		/// <param name="parameter"></param>
		/// <returns></returns>
		public IParameterDefinition CreateParameter(Parameter parameter) {
			if (parameter == null) {
				throw new ArgumentNullException("parameter");
			}

			// Look for existing definition
			if (parameter.Name != null && !string.IsNullOrEmpty(parameter.Name.Text)) {
				IReflectionDefinition definition;
				if (!this.sharedDefinitions.TryGetValue(parameter, out definition)) {
					// Determine the kind
					ParameterKind2 kind = ParameterKind2.Positional;
					if (parameter.Kind == QuaneniaSoftware.Text.Languages.Python.Ast.ParameterKind.Tuple) {
						kind = ParameterKind2.ArgumentList;
					} else if (parameter.Kind == QuaneniaSoftware.Text.Languages.Python.Ast.ParameterKind.Dictionary) {
						kind = ParameterKind2.KeywordArgumentList;
					} else if (parameter.InitializerExpression != null) {
						kind = ParameterKind2.Optional;
					}

					// Create new definition
					ParameterDefinition parameterDefinition = new ParameterDefinition(parameter.Name.Text, kind);
					definition = parameterDefinition;

					// Cache
					this.sharedDefinitions[parameter] = definition;

					// Check annotation, else default value
					if (parameter.AnnotationExpression != null) {
						this.sharedExpressions[definition] = parameter.AnnotationExpression;
					} else if (parameter.InitializerExpression != null) {
						this.sharedExpressions[definition] = parameter.InitializerExpression;
					}
				}

				return definition as IParameterDefinition;

			}
			// Unnamed parameters are neither cached nor returned, and ExtractFunctionInformation
			// skips them.
			return null;
		}

		/// <summary>
		/// Gets or loads a type definition given the specified node.
		/// </summary>
		/// <param name="module">The parent module of the specified class declaration.</param>
		/// <param name="classDeclaration">The class declaration to load.</param>
		/// <returns></returns>
		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private ITypeDefinition GetOrSetTypeDefinition(IModuleReference module, ClassDeclaration classDeclaration) {
			// Classes without a name are never cached and yield null.
			if (classDeclaration != null && classDeclaration.Name != null && !string.IsNullOrEmpty(classDeclaration.Name.Text)) {

				// Look for existing definition
				IReflectionDefinition definition;
				if (!this.sharedDefinitions.TryGetValue(classDeclaration, out definition)) {

					TypeDefinition classDefinition = new TypeDefinition {
						// Create new definition
						typeName = classDeclaration.Name.Text.Trim(),
					};
					if (classDeclaration.StartOffset.HasValue && classDeclaration.EndOffset.HasValue) {
						classDefinition.textRange = new QuaneniaSoftware.Text.TextRange(classDeclaration.StartOffset.Value, classDeclaration.EndOffset.Value);
					}

					// Handle inheritance
					if (classDeclaration.HasInheritance && (classDeclaration.Inheritance != null)) {

						// Get ranges for the classes the class inherits from
						List<Expression> expressions = null;
						foreach (Expression typeReference in classDeclaration.Inheritance) {
							if (typeReference != null) {
								if (expressions == null) {
									expressions = new List<Expression>();
								}
								expressions.Add(typeReference);
							}
						}
						if (expressions != null) {
							// Base-class expressions are kept for later resolution. A class with
							// no non-null bases gets no entry at all.
							this.baseTypeExpressions[classDefinition] = expressions;
						}
					}

					// An empty body leaves the docstring, declaringModule and all member
					// collections unset.
					if (classDeclaration.Body != null && classDeclaration.Body.HasChildStatements) {
						// Set current data
						classDefinition.docstring = GetStructuredDocumentation(classDeclaration.Body);
						classDefinition.declaringModule = module;

						Dictionary<string, IReflectionDefinition> varDefinitions = new Dictionary<string, IReflectionDefinition>();
						List<IFunctionDefinition> funcDefinitions = new List<IFunctionDefinition>();
						List<ITypeDefinition> typeDefinitions = new List<ITypeDefinition>();

						// Extract data from the type and its children - Get only the first level of methods and types
						foreach (Statement childStatement in classDeclaration.Body.ChildStatements) {
							if (childStatement != null) {
								switch (childStatement.Id) {
									case PythonSyntaxNodeConstants.AssignmentStatement:

										// Look for class attributes (class properties) declared as Name = <value> or Name1,Name2 = <value>
										if (childStatement is AssignmentStatement assignment && (assignment.LeftExpression != null)) {
											List<Expression> leftExpressions = new List<Expression>();
											if (assignment.LeftExpression.Id == PythonSyntaxNodeConstants.TupleExpression) {
												if (assignment.LeftExpression is TupleExpression leftTupleExpression && leftTupleExpression.HasItems) {
													foreach (Expression item in leftTupleExpression.Items) {
														if (item != null) {
															leftExpressions.Add(item);
														}
													}
												}
											} else {
												leftExpressions.Add(assignment.LeftExpression);
											}

											foreach (Expression leftExpression in leftExpressions) {
												if (leftExpression.Id == PythonSyntaxNodeConstants.SimpleName) {
													if (leftExpression is SimpleName simpleName) {
														string name = simpleName.Text?.Trim();
														// The first assignment to a name wins, and later
														// reassignments in the class body are ignored.
														if (!string.IsNullOrEmpty(name) && !varDefinitions.ContainsKey(name) && (assignment.RightExpression != null)) {

															// See if we've already added a definition for this SimpleName...if so, use it
															if (!this.sharedDefinitions.TryGetValue(simpleName, out definition)) {

																// Otherwise create and save it in the asts
																definition = new FieldDefinition {
																	name = name,
																	isStatic = true,
																	moduleReference = module,
																	declaringType = classDefinition,
																};
																this.sharedDefinitions[simpleName] = definition;
																this.sharedExpressions[definition] = assignment.RightExpression;
															}
															varDefinitions[name] = definition;
														}
													}
												}
											}
										}
										break;

									case PythonSyntaxNodeConstants.ClassDeclaration:
										ITypeDefinition typeDefinition = this.GetOrSetTypeDefinition(module, childStatement as ClassDeclaration);
										if (typeDefinition != null) {
											typeDefinitions.Add(typeDefinition);
										}
										break;

									case PythonSyntaxNodeConstants.FunctionDeclaration:
										// Methods share varDefinitions with the class body, in
										// body order. A field already declared blocks a same-named
										// self attribute in a later method.
										IFunctionDefinition functionDefinition = this.LoadFunctionDeclaration(module, classDefinition, childStatement as FunctionDeclaration, varDefinitions);
										if (functionDefinition != null) {
											funcDefinitions.Add(functionDefinition);
										}
										break;
								}
							}
						}

						// Store
						if (varDefinitions.Count > 0) {
							classDefinition.fields = FieldDefinitionCollection.Create(varDefinitions.Values.OfType<IFieldDefinition>());
						}
						if (funcDefinitions.Count > 0) {
							classDefinition.methods = FunctionDefinitionCollection.FromItems(funcDefinitions);
						}
						if (typeDefinitions.Count > 0) {
							classDefinition.nestedTypes = TypeDefinitionCollection.Create(typeDefinitions);
						}
					}
					definition = classDefinition;

					// Cache
					this.sharedDefinitions[classDeclaration] = definition;
				}

				return definition as ITypeDefinition;
			}
			return null;
		}

		/// <summary>
		/// Loads the specified function declaration, returning a reflection definition.
		/// </summary>
		/// <param name="path">The full path and filename of the module to load.</param>
		/// <param name="functionDeclaration">The function declaration to load.</param>
		/// <returns></returns>
		public IFunctionDefinition LoadFunction(string path, FunctionDeclaration functionDeclaration) {
			// An empty path gives definitions with no module reference rather than an error.
			IModuleReference module = string.IsNullOrEmpty(path) ? null : new FileModuleReference(path);
			return this.LoadFunctionDeclaration(module, functionDeclaration);
		}

		/// <summary>
		/// Loads the specified class from the compilation unit.
		/// </summary>
		/// <param name="moduleFilePath">Parent module path of the specified class declaration.</param>
		/// <param name="typeDeclaration">Type declaration to load.</param>
		public ITypeDefinition LoadClass(string moduleFilePath, ClassDeclaration typeDeclaration) {
			IModuleReference module = string.IsNullOrEmpty(moduleFilePath) ? null : new FileModuleReference(moduleFilePath);
			return this.GetOrSetTypeDefinition(module, typeDeclaration);
		}

		/// <summary>
		/// Loads a local reference given the specified node. 
		/// </summary>
		/// <param name="path">Path of the source code.</param>
		/// <param name="node"></param>
		/// <returns></returns>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public IVariableDefinition CreateVariable(string path, SimpleName node) {
			if (node == null) {
				throw new ArgumentNullException("node");
			}
			if (string.IsNullOrEmpty(node.Text)) {
				return null;
			}

			ReflectedVariable variableDefinition = new ReflectedVariable {
				name = node.Text.Trim(),
			};
			if (node.StartOffset.HasValue && node.EndOffset.HasValue) {
				variableDefinition.typeExpressionRange = new QuaneniaSoftware.Text.TextRange(node.StartOffset.Value, node.EndOffset.Value);
			}
			// The module reference is set from path without a check, unlike Load, which rejects an
			// empty path.
			variableDefinition.declaringModule = new FileModuleReference(path);

			return variableDefinition;
		}

		/// <summary>
		/// Loads the module given the path and compiled representation of the module.
		/// </summary>
		/// <param name="path">The physical path of the module.</param>
		/// <param name="compUnit"></param>
		/// <returns></returns>
		public Tuple<IModuleDefinition, IDictionary<TypeDefinition, IList<Expression>>, IDictionary<IReflectionDefinition, Expression>> Load(string path, CompilationUnit compUnit) {
			// Both arguments are required here, while LoadResourceInternal would also accept a
			// null compilation unit.
			if (string.IsNullOrEmpty(path)) {
				throw new ArgumentNullException("path");
			}
			if (compUnit == null) {
				throw new ArgumentNullException("compUnit");
			}

			// The second and third items are this loader's own dictionaries, not copies. They keep
			// collecting entries over every Load and LoadClass call made on the same instance.
			return Tuple.Create(this.LoadResourceInternal(path, compUnit), this.baseTypeExpressions, this.sharedExpressions);
		}

		#region ExportCollector Class

		/// <summary>
		/// Represents a builder for collecting possible __all__ objects
		/// </summary>
		private class ExportCollector {

			/// <summary>
			/// importedNames holds the module texts whose __all__ is re-exported. allNames holds
			/// literal names. Both are handed out by reference and filled in place.
			/// </summary>
			private List<string> importedNames = new List<string>();
			private List<string> allNames = new List<string>();
			private bool hasAll;

			/// <summary>
			/// Returns the found __all__ objects
			/// </summary>
			public IList<string> GetImportedNames() {
				return this.importedNames;
			}

			public bool HasAll() {
				return this.hasAll;
			}

			public void SetHasAll(bool value) {
				this.hasAll = value;
			}

			/// <summary>
			/// Returns the found __all__ strings
			/// </summary>
			public IList<string> GetAllNames() {
				return this.allNames;
			}
		}

		#endregion
	}
}
