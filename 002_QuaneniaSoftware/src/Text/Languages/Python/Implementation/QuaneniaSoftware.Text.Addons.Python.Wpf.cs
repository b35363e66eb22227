/*
 * Builds Python syntax trees for an LL parser: look-ahead predicates decide which grammar branch
 * to take, error handlers skip tokens after a syntax error, semantic checks report unclosed
 * strings and missing method parameters, and nested tree-construction nodes turn each rule's child
 * matches into AST nodes. Every method receives the parser state and works through its token
 * reader or its matched AST nodes. The predicates wrap any forward scan in Push and Pop, so the
 * reader position is unchanged afterwards. The error handlers and IncompleteDeclarationCheck
 * advance the reader on purpose and leave it at the resync point. The define makes the compiler
 * keep the SuppressMessage attributes below, because those attributes are conditional on
 * CODE_ANALYSIS.
 */
#define CODE_ANALYSIS

using System.Linq;

namespace QuaneniaSoftware.Text.Languages.Python.Implementation {
	
	// Disabled code analysis warnings
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
	public class PythonGrammar : QuaneniaSoftware.Text.Parsing.LLParser.Implementation.Grammar {
		/// <summary>
		/// Speculative scan that answers whether the group opened by look-ahead token 14007 is
		/// followed, at its own top level, by token 14010 before anything that ends the decision.
		/// Token 14007 raises depth and token 14008 lowers it. Tokens 14003/14004 and 14005/14006
		/// are counted separately, so a 14009 or 14010 inside those pairs is ignored. The reader
		/// position is always restored.
		/// </summary>
		private bool CanMatchParenthesizedGroup(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
			QuaneniaSoftware.Text.Parsing.LLParser.ITokenReader tokenReader = state.TokenReader;
			// This test runs before Push, so a non-matching look-ahead returns at once and the
			// reader is never touched.
			if (tokenReader.LookAheadToken.Id != 14007)
				return false;
			// Every return inside the try block passes through the finally block, so the Pop
			// always matches this Push.
			tokenReader.Push();
			try {
				// Steps past the opening 14007 itself; depth below already counts it.
				tokenReader.Advance();
				if (!tokenReader.IsAtEnd) {
					int firstTokenId = tokenReader.LookAheadToken.Id;
					// A 14008 or 14020 right after the opener decides true without scanning the
					// rest.
					if ((firstTokenId == 14008) || (firstTokenId == 14020))
						return true;
				}
				// Depth 1 means the scan is directly inside the group opened above, and not inside
				// a nested 14007.
				int depth = 1;
				int bracketDepth = 0;
				int braceDepth = 0;
				// Running out of tokens without a deciding token falls through to the final false.
				while (!tokenReader.IsAtEnd) {
					switch (tokenReader.LookAheadToken.Id) {
						case 14003:
							bracketDepth++;
							break;
						case 14004:
							// Clamped at zero, so a stray 14004 with no earlier 14003 cannot push
							// the counter negative and keep later top-level tests from firing; the
							// same holds for braceDepth below.
							bracketDepth = System.Math.Max(0, bracketDepth - 1);
							break;
						case 14005:
							braceDepth++;
							break;
						case 14006:
							braceDepth = System.Math.Max(0, braceDepth - 1);
							break;
						case 14007:
							depth++;
							break;
						case 14008:
							// The test uses the value before the decrement. At depth 1 this closer
							// ends the outer group and the answer is false; at depth 3 depth
							// becomes 2 and the scan goes on.
							if (depth-- <= 1)
								return false;
							break;
						case 14009:
							// A 14009 counts only at the outer group level with no 14003 or 14005
							// pair open; for example, depth 1, bracketDepth 1 skips it.
							if ((depth <= 1) && (bracketDepth + braceDepth == 0))
								return false;
							break;
						case 14010:
							// The only positive result of the scan: a top-level 14010 seen before
							// the group closes.
							if ((depth <= 1) && (bracketDepth + braceDepth == 0))
								return true;
							break;
						case 14001:
						case 14099:
						case 14100:
							// These ids stop the scan with false at any nesting depth.
							return false;
					}
					// Advance happens after classification, so the deciding token is the one
					// inspected, not the one after it.
					tokenReader.Advance();
				}
			} finally {
				tokenReader.Pop();
			}
			// Reached only when the reader ends before any deciding token.
			return false;
		}
		
		/// <summary>
		/// Returns true only when the look-ahead is tokenId and nonTerminal.CanMatch succeeds from
		/// the token after it. The reader is stepped over tokenId inside Push/Pop, so the caller
		/// still sees tokenId as look-ahead afterwards. NonTerminalPredicates uses this with 14009
		/// or 14012 as the separator.
		/// </summary>
		private static bool CanMatchAfterToken(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state, int tokenId, QuaneniaSoftware.Text.Parsing.LLParser.Implementation.NonTerminal nonTerminal) {
			QuaneniaSoftware.Text.Parsing.LLParser.ITokenReader tokenReader = state.TokenReader;
			// When the look-ahead differs, the method returns false without saving or moving the
			// reader.
			if (tokenReader.LookAheadToken.Id == tokenId) {
				tokenReader.Push();
				try {
					tokenReader.Advance();
					// CanMatch is evaluated while the reader sits just past the separator; the
					// finally block rewinds it even if CanMatch throws.
					return nonTerminal.CanMatch(state);
				} finally {
					tokenReader.Pop();
				}
			}
			return false;
		}
		
		/// <summary>
		/// Semantic check that reports an error for each function declaration, inside the block
		/// matched most recently under one string-table label, that is not static, has a name with
		/// an end offset and has no parameters. Nothing is returned; zero, one or several errors
		/// may be reported. Each error is one character wide and sits after the name.
		/// </summary>
		private void MissingMethodParameterCheck(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
			TextPositionRange s;
			// LastOrDefault picks the latest match with this label, so earlier matches of the same
			// label are never examined.
			var funcDecl = state.AstNodeBuilder.Matches.LastOrDefault(m => m.Label == QuaneniaSoftware.Internal.StringTable.v5O(72996));
			// The node must carry id 14007 and also be a BlockStatement with child statements;
			// either condition alone is not enough.
			if ((funcDecl != null) && (funcDecl.Node != null) && (funcDecl.Node.Id == 14007))
				if (funcDecl.Node is QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BlockStatement block && block.HasChildStatements)
					foreach (QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Statement statement in block.ChildStatements)
						if ((statement != null) && (statement.Id == 14027))
							if (statement is QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.FunctionDeclaration functionDecl && !functionDecl.IsStaticMethod && (functionDecl.Name != null))
								if (functionDecl.Name.EndOffset.HasValue)
									if (!functionDecl.HasParameters)
										if (state.Snapshot != null) {
											// When the character at the name's end offset is '('
											// the marker moves one character further. For example,
											// with the name ending at offset 10 and snapshot[10]
											// == '(', the error is placed at offset 11; otherwise
											// it is placed at offset 10.
											int charOffset = (state.Snapshot[functionDecl.Name.EndOffset.Value] == '(') ? 1 : 0;
											// The snapshot converts the chosen character offset
											// into a line and character position for the range
											// below.
											var pos = state.Snapshot.OffsetToPosition(functionDecl.Name.EndOffset.Value + charOffset);
											// The range covers a single character on one line; the
											// end character is the start plus one.
											s = new TextPositionRange(pos.Line, pos.Character, pos.Line, pos.Character + 1);
											// The formatted message takes one of two string-table
											// values, depending on whether the declaration is a
											// class method.
											state.ReportError(new QuaneniaSoftware.Text.Parsing.Implementation.ParseError(QuaneniaSoftware.Text.Parsing.ParseErrorLevel.Error, QuaneniaSoftware.Products.Text.Addons.Python.StringResources.GetString(QuaneniaSoftware.Products.Text.Addons.Python.SRName.ParseErrorMissingMethodParameter, functionDecl.IsClassMethod ? QuaneniaSoftware.Internal.StringTable.v5O(17314) : QuaneniaSoftware.Internal.StringTable.v5O(65074)), s));
										}
		}
		
		/// <summary>
		/// Error-recovery helper that always returns Continue. It does nothing when tokenIds is
		/// null or empty, when there is no look-ahead, or when the look-ahead is already one of
		/// tokenIds. Otherwise it skips tokens to the first one in tokenIds, nodeId or -1. If it
		/// stopped on nodeId, that token is consumed as well, so parsing resumes after it; a stop
		/// on one of tokenIds leaves that token to be parsed.
		/// </summary>
		private static QuaneniaSoftware.Text.Parsing.LLParser.IParserErrorResult ResyncLookAheadToNode(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state, int? nodeId, params int[] tokenIds) {
			// Array.IndexOf returning -1 means the look-ahead is not already a resync token, which
			// is the only case that moves the reader.
			if ((tokenIds != null) && (tokenIds.Length != 0) && (state.TokenReader.LookAheadToken != null) && (System.Array.IndexOf(tokenIds, state.TokenReader.LookAheadToken.Id) == -1)) {
				System.Collections.Generic.List<int> m = new System.Collections.Generic.List<int>(tokenIds);
				if (nodeId != null)
					m.Add(nodeId.Value);
				// -1 is appended to every stop list, after tokenIds and any nodeId.
				m.Add(-1);
				// The extra Advance needs three things: AdvanceTo reported success, a nodeId was
				// given, and the look-ahead equals nodeId. For example, after AdvanceTo stops on
				// 14010 in ResyncAfterFunctionDef, that 14010 is consumed.
				if (state.TokenReader.AdvanceTo(m.ToArray()) && (nodeId != null) && (state.TokenReader.LookAheadToken != null) && state.TokenReader.LookAheadToken.Id == nodeId.Value)
					state.TokenReader.Advance();
			}
			// Continue is returned whether or not any token was skipped.
			return QuaneniaSoftware.Text.Parsing.LLParser.ParserErrorResults.Continue;
		}
		
		/// <summary>
		/// Recovery after a class clause: tokens are consumed until one of the two non-terminals
		/// named by the string-table keys can match, or until the reader ends. The bool result of
		/// the check is discarded, and the handler always returns Continue.
		/// </summary>
		private QuaneniaSoftware.Text.Parsing.LLParser.IParserErrorResult ResyncAfterClassClause(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
			PythonGrammar.IncompleteDeclarationCheck(state, QuaneniaSoftware.Internal.StringTable.v5O(71254), QuaneniaSoftware.Internal.StringTable.v5O(72154));
			return QuaneniaSoftware.Text.Parsing.LLParser.ParserErrorResults.Continue;
		}
		
		private QuaneniaSoftware.Text.Parsing.LLParser.IParserErrorResult ResyncAfterFunctionDef(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
			// nodeId 14010 and stop token 14001. A look-ahead of 14001 leaves the reader where it
			// is; otherwise tokens are skipped, and a 14010 found on the way is also consumed.
			return PythonGrammar.ResyncLookAheadToNode(state, 14010, 14001);
		}
		
		private QuaneniaSoftware.Text.Parsing.LLParser.IParserErrorResult ResyncAfterParameterList(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
			// The first int binds to nodeId, so nodeId is 14003 and the stop tokens are 14004,
			// 14010 and 14001. For example, a look-ahead of 14010 changes nothing, while skipping
			// that stops on 14003 also consumes that 14003.
			return PythonGrammar.ResyncLookAheadToNode(state, 14003, 14004, 14010, 14001);
		}
		
		/// <summary>
		/// Checks the token just consumed (Token, not LookAheadToken). For four string token ids,
		/// it tests whether the token is long enough and ends with the closing text stored in the
		/// string table. When that test fails, it reports a missing closing quote at the token's
		/// end.
		/// </summary>
		private void UnclosedStringCheck(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
			TextPositionRange r;
			// The consumed token may be null, and then no check is made.
			QuaneniaSoftware.Text.Lexing.IToken token = state.TokenReader.Token;
			if (token != null) {
				// Despite its name, charOffset is a flag meaning "report an error". It stays false
				// for empty text and for any token id outside the four cases.
				bool charOffset = false;
				// The text comes from the token reader, so the suffix tests below work on the
				// token's source characters.
				string text = state.TokenReader.GetTokenText(token);
				if (!System.String.IsNullOrEmpty(text))
					switch (token.Id) {
						case 14055:
							// For id 14055 the last three characters are compared, and any token
							// shorter than 6 characters is flagged even if its last three match.
							// For example, a 5-character token is always reported.
							charOffset = (token.Length < 6) || (text.Substring(text.Length - 3, 3) != QuaneniaSoftware.Internal.StringTable.v5O(64334));
							break;
						case 14054:
							// The single-character cases (14054 here and 14060 below) compare only
							// the last character and flag any token shorter than 2 characters, so
							// a 1-character token is always reported.
							charOffset = (token.Length < 2) || (text.Substring(text.Length - 1, 1) != QuaneniaSoftware.Internal.StringTable.v5O(64354));
							break;
						case 14061:
							charOffset = (token.Length < 6) || (text.Substring(text.Length - 3, 3) != QuaneniaSoftware.Internal.StringTable.v5O(64344));
							break;
						case 14060:
							charOffset = (token.Length < 2) || (text.Substring(text.Length - 1, 1) != QuaneniaSoftware.Internal.StringTable.v5O(64360));
							break;
					}
				if (charOffset) {
					// The error starts at the token's end position and spans one character on that
					// line.
					var pos = state.TokenReader.Token.EndPosition;
					// The range is built from the end position only, so a multi-line token is
					// marked on its last line.
					r = new TextPositionRange(pos.Line, pos.Character, pos.Line, pos.Character + 1);
					state.ReportError(new QuaneniaSoftware.Text.Parsing.Implementation.ParseError(QuaneniaSoftware.Text.Parsing.ParseErrorLevel.Error, QuaneniaSoftware.Products.Text.Addons.Python.StringResources.GetString(QuaneniaSoftware.Products.Text.Addons.Python.SRName.ParseErrorMissingClosingQuote), r));
				}
			}
		}
		
		/// <summary>
		/// Unlike the Push/Pop predicates, this consumes tokens. At each position it tries the
		/// resolved non-terminals in key order, and returns true as soon as one can match, leaving
		/// the reader there. Otherwise it advances one token and tries again. It returns false with
		/// the reader at the end. If no key resolves, the reader runs to the end.
		/// </summary>
		private static bool IncompleteDeclarationCheck(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state, params string[] keys) {
			// Keys missing from the grammar are silently dropped here, so a wrong key only narrows
			// the set of resync points.
			QuaneniaSoftware.Text.Parsing.LLParser.Implementation.NonTerminal[] nonTerminals = PythonGrammar.GetNonTerminals(state, keys);
			// The non-terminals are tested before the first Advance, so a match at the current
			// position consumes nothing.
			while (!state.TokenReader.IsAtEnd) {
				foreach (QuaneniaSoftware.Text.Parsing.LLParser.Implementation.NonTerminal nonTerminal in nonTerminals)
					if (nonTerminal.CanMatch(state))
						return true;
				// Only one token is skipped per round, so no possible start position is passed
				// over.
				state.TokenReader.Advance();
			}
			// Reaching the end of the tokens without any match gives false.
			return false;
		}
		
		/// <summary>
		/// Returns a value indicating whether the two nodes are binary operator expressions whose operators are both among the specified operators.
		/// </summary>
		internal static bool HasOperatorsIn(QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BinaryOperatorExpression left, QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BinaryOperatorExpression right, params QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind[] operators) {
			// Each operator is tested for membership on its own, so mixing two different kinds
			// from the same set still counts. A null or empty operators array always gives false.
			return (left != null) && (right != null) && (operators != null) && (operators.Contains(left.Operator) && operators.Contains(right.Operator));
		}
		
		/// <summary>
		/// Maps grammar keys to non-terminals through the parser's grammar dictionary, in key
		/// order. Unknown keys are skipped, and duplicate keys yield duplicate entries. Only a null
		/// keys array throws.
		/// </summary>
		private static QuaneniaSoftware.Text.Parsing.LLParser.Implementation.NonTerminal[] GetNonTerminals(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state, params string[] keys) {
			// The exception's parameter name also comes from the string table.
			if (keys == null)
				throw new System.ArgumentNullException(QuaneniaSoftware.Internal.StringTable.v5O(62156));
			System.Collections.Generic.List<QuaneniaSoftware.Text.Parsing.LLParser.Implementation.NonTerminal> results = new System.Collections.Generic.List<QuaneniaSoftware.Text.Parsing.LLParser.Implementation.NonTerminal>();
			QuaneniaSoftware.Text.Parsing.LLParser.Implementation.NonTerminal nonTerminal;
			// TryGetValue keeps lookups from throwing, so an unknown key only shortens the result
			// array.
			foreach (string key in keys)
				if (state.Parser.Grammar.NonTerminals.TryGetValue(key, out nonTerminal))
					results.Add(nonTerminal);
			// An empty array is returned when no key resolves.
			return results.ToArray();
		}
		
		
		/// <summary>
		///  This class acts as the parent node of the AST node
		///  for an async-based FunctionDeclaration, ForStatement or WithStatement.
		/// </summary>
		private class AsyncMarkerNode : QuaneniaSoftware.Text.Parsing.LLParser.Implementation.ParentTreeConstructionNodeBase {
			/// <summary>Creates an AST node for this grammar node using the specified child match nodes.</summary>
			/// <param name="childMatches">A collection of child syntax nodes making up this node.</param>
			/// <returns>An AST node for the construction node; otherwise, <c>null</c>.</returns>
			public override QuaneniaSoftware.Text.Parsing.IAstNode CreateNode(QuaneniaSoftware.Text.Parsing.LLParser.IAstNodeMatchCollection childMatches) {
				// Only the first child construction node builds the AST node; any further children
				// are ignored.
				QuaneniaSoftware.Text.Parsing.LLParser.ITreeConstructionNode node = this.Children.FirstOrDefault();
				if (node != null) {
					// The three cases below set IsAsync on the node they match and then return
					// that same instance.
					QuaneniaSoftware.Text.Parsing.IAstNode result = node.CreateNode(childMatches);
					switch (result) {
						case QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.FunctionDeclaration decl:
							decl.IsAsync = true;
							return decl;
						case QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.ForStatement stmt:
							stmt.IsAsync = true;
							return stmt;
						case QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.WithStatement stmt:
							stmt.IsAsync = true;
							return stmt;
						// Any other node type is returned without change. A null result also lands
						// here, since type patterns never match null.
						default:
							return result;
					}
				}
				// Returning null when there is no child construction node lets the parent treat
				// this rule as having produced nothing.
				return null;
			}
		}
		
		/// <summary>
		///  This class acts as the parent node of the AST node
		///  for an InvocationExpression that may actually represent a GeneratorExpression.
		///  We must do so, because we don't know whether or not an InvocationExpression's
		///  Arguments consist of solely an ArgumentComprehension at the time they're being parsed,
		///  but only after such stuff is parsed does that confirmation occur.
		/// </summary>
		private class GeneratorArgumentNode : QuaneniaSoftware.Text.Parsing.LLParser.Implementation.ParentTreeConstructionNodeBase {
			/// <summary>Creates an AST node for this grammar node using the specified child match nodes.</summary>
			/// <param name="childMatches">A collection of child syntax nodes making up this node.</param>
			/// <returns>An AST node for the construction node; otherwise, <c>null</c>.</returns>
			public override QuaneniaSoftware.Text.Parsing.IAstNode CreateNode(QuaneniaSoftware.Text.Parsing.LLParser.IAstNodeMatchCollection childMatches) {
				// Only the first child builds the node, and only an InvocationExpression result is
				// kept; any other type falls through to the final null.
				QuaneniaSoftware.Text.Parsing.LLParser.ITreeConstructionNode node = this.Children.FirstOrDefault();
				if (node != null) {
					// The rewrite below happens only with exactly one argument and a labeled match
					// whose node is a ComprehensionFor.
					if (node.CreateNode(childMatches) is QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.InvocationExpression invocationExpression) {
						// Null matches skip the rewrite but still return the invocation unchanged.
						if (childMatches != null)
							if (invocationExpression.HasArguments && (invocationExpression.Arguments.Count == 1)) {
								// Determine if we need to convert the invocation expression to a generator expression...
								var comprehensionMatch = childMatches.FirstOrDefault(m => m.Label == QuaneniaSoftware.Internal.StringTable.v5O(67524));
								// The lookup is by label, so the comprehension match can sit at
								// any position among the child matches.
								if ((comprehensionMatch != null) && (comprehensionMatch.Node != null)) {
									// Only argument 0 is rewritten. The GeneratorExpression and
									// the ComprehensionExpression it wraps both take the span of
									// all child matches, and the argument's old expression becomes
									// the comprehension's child.
									QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Argument argument = invocationExpression.Arguments[0];
									if (argument != null)
										if (comprehensionMatch.Node is QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.ComprehensionFor clause) {
											// Wrap argument in a GeneratorExpression...
											argument.Expression = new QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.GeneratorExpression() {
												StartOffset = childMatches.StartOffset,
												EndOffset = childMatches.EndOffset,
												ChildExpression = new QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.ComprehensionExpression() {
													StartOffset = childMatches.StartOffset,
													EndOffset = childMatches.EndOffset,
													ChildExpression = argument.Expression,
													Clause = clause,
												},
											};
										}
								}
							}
						
						// The invocation is returned whether or not its argument was wrapped.
						return invocationExpression;
					}
				}
				// A first child that builds anything other than an InvocationExpression, or no
				// first child at all, gives null.
				return null;
			}
		}
		
		/// <summary>
		///  This class creates a node that holds the expressions
		///  of the arguments of a call.
		/// </summary>
		private class CallArgumentsNode : QuaneniaSoftware.Text.Parsing.LLParser.Implementation.TreeConstructionNodeBase {
			/// <summary>Creates an AST node for this grammar node using the specified child match nodes.</summary>
			/// <param name="childMatches">A collection of child syntax nodes making up this node.</param>
			/// <returns>An AST node for the construction node; otherwise, <c>null</c>.</returns>
			public override QuaneniaSoftware.Text.Parsing.IAstNode CreateNode(QuaneniaSoftware.Text.Parsing.LLParser.IAstNodeMatchCollection childMatches) {
				// Builds a generic node that flattens call arguments to their expressions. It
				// returns null unless a labeled match with child nodes exists.
				if (childMatches != null) {
					// The arguments are found by label rather than position, so the order of the
					// child matches does not matter.
					var argumentsMatch = childMatches.FirstOrDefault(m => m.Label == QuaneniaSoftware.Internal.StringTable.v5O(2362));
					// An argument list without children gives null rather than an empty node.
					if ((argumentsMatch != null) && (argumentsMatch.Node != null) && argumentsMatch.Node.HasChildren) {
						// The node takes the span of the arguments match; its Value is a fixed
						// string-table entry.
						var argumentsNode = new QuaneniaSoftware.Text.Parsing.Implementation.DefaultAstNode() {
							StartOffset = argumentsMatch.Node.StartOffset,
							EndOffset = argumentsMatch.Node.EndOffset,
							Value = QuaneniaSoftware.Internal.StringTable.v5O(75690)
						};
						// Children keep the order of the arguments.
						foreach (var childNode in argumentsMatch.Node.Children) {
							// Only the Expression of each Argument is added; non-Argument children
							// and arguments with a null expression are skipped.
							if ((childNode is QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Argument argument) && (argument.Expression != null))
								argumentsNode.Children.Add(argument.Expression);
						}
						// The list may end up empty when no child passes the filter.
						return argumentsNode;
					}
				}
				return null;
			}
		}
		
		/// <summary>
		///  This class acts as the parent node of the AST node
		///  for a QualifiedIdentifier.
		/// </summary>
		private class ImportNameNode : QuaneniaSoftware.Text.Parsing.LLParser.Implementation.TreeConstructionNodeBase {
			/// <summary>Creates an AST node for this grammar node using the specified child match nodes.</summary>
			/// <param name="childMatches">A collection of child syntax nodes making up this node.</param>
			/// <returns>An AST node for the construction node; otherwise, <c>null</c>.</returns>
			public override QuaneniaSoftware.Text.Parsing.IAstNode CreateNode(QuaneniaSoftware.Text.Parsing.LLParser.IAstNodeMatchCollection childMatches) {
				// Builds a BoundName for an import. The name's start is always reset to the start
				// of all matches, and the name gets one '.' prefix character per unit of the outer
				// match's Length.
				if (childMatches != null) {
					// Both matches are found by label; either one may be missing.
					var outsideExpressionMatch = childMatches.FirstOrDefault(m => m.Label == QuaneniaSoftware.Internal.StringTable.v5O(72820));
					var boundNameMatch = childMatches.FirstOrDefault(m => m.Label == QuaneniaSoftware.Internal.StringTable.v5O(3494));
					QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BoundName boundName = null;
					if ((boundNameMatch != null) && (boundNameMatch.Node != null))
						boundName = boundNameMatch.Node as QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BoundName;
					// Without a matched BoundName a new one is created. It ends where the matches
					// end, and its Original is left unset.
					if (boundName == null) {
						boundName = new QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BoundName();
						boundName.EndOffset = childMatches.EndOffset;
					}
					// The start is overwritten even for a matched BoundName, so the leading part
					// covered by the outer match is included in the span.
					boundName.StartOffset = childMatches.StartOffset;
					// For example, an outer node of Length 2 and an Original of "pkg" produce
					// "..pkg"; a Length of 0 adds nothing.
					if ((outsideExpressionMatch != null) && (outsideExpressionMatch.Node != null) && (outsideExpressionMatch.Node.Length > 0))
						boundName.Original = new string('.', outsideExpressionMatch.Node.Length) + boundName.Original;
					// The same BoundName instance taken from the match is returned, so these
					// changes affect that node too.
					return boundName;
				}
				return null;
			}
		}

		/// <summary>
		///  This class acts as the parent node of the AST node
		///  for a DictionaryExpression.
		/// </summary>
		private class DictionaryDisplayNode : QuaneniaSoftware.Text.Parsing.LLParser.Implementation.TreeConstructionNodeBase {
			/// <summary>Creates an AST node for this grammar node using the specified child match nodes.</summary>
			/// <param name="childMatches">A collection of child syntax nodes making up this node.</param>
			/// <returns>An AST node for the construction node; otherwise, <c>null</c>.</returns>
			public override QuaneniaSoftware.Text.Parsing.IAstNode CreateNode(QuaneniaSoftware.Text.Parsing.LLParser.IAstNodeMatchCollection childMatches) {
				// Builds a DictionaryExpression spanning all matches; only the last match is
				// examined. Null matches give null, while a missing or childless last match gives
				// an empty dictionary.
				if (childMatches != null) {
					// The span is set before the children are checked, so even an empty dictionary
					// covers all matched text.
					var dictionaryExpression = new QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.DictionaryExpression() {
							StartOffset = childMatches.StartOffset,
							EndOffset = childMatches.EndOffset
						};
					
					// Items come only from the last child match; earlier matches are not read.
					var match = childMatches.LastOrDefault();
					if ((match != null) && (match.Node != null) && match.Node.HasChildren) {
						// Comprehension check...
						if ((match.Node.Children.Count == 2) && (match.Node.Children[1] is QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.ComprehensionClauseBase)) {
							// Exactly two children, the second a ComprehensionClauseBase, become a
							// single ComprehensionExpression item spanning the whole display. A
							// first child that is not an Expression becomes a null
							// ChildExpression.
							dictionaryExpression.Items.Add(
								new QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.ComprehensionExpression() {
									StartOffset = childMatches.StartOffset,
									EndOffset = childMatches.EndOffset,
									ChildExpression = match.Node.Children[0] as QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression,
									Clause = match.Node.Children[1] as QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.ComprehensionClauseBase,
								}
							);
							// Returning here keeps the loop below from also adding the two
							// children as separate items.
							return dictionaryExpression;
						}
						
						// Children that are not an Expression are skipped, so the item count can
						// be less than the child count.
						foreach (var childNode in match.Node.Children) {
							if (childNode is QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression expr)
								dictionaryExpression.Items.Add(expr);
						}
					}
					// Returned even when no items were added.
					return dictionaryExpression;
				}
				return null;
			}
		}
		
		/// <summary>
		///  This class acts as the parent node of the AST node
		///  for a ListExpression.
		/// </summary>
		private class ListDisplayNode : QuaneniaSoftware.Text.Parsing.LLParser.Implementation.TreeConstructionNodeBase {
			/// <summary>Creates an AST node for this grammar node using the specified child match nodes.</summary>
			/// <param name="childMatches">A collection of child syntax nodes making up this node.</param>
			/// <returns>An AST node for the construction node; otherwise, <c>null</c>.</returns>
			public override QuaneniaSoftware.Text.Parsing.IAstNode CreateNode(QuaneniaSoftware.Text.Parsing.LLParser.IAstNodeMatchCollection childMatches) {
				// Same shape as the dictionary builder but produces a ListExpression: a two-child
				// match ending in a comprehension clause becomes one ComprehensionExpression item,
				// and otherwise every Expression child becomes an item.
				if (childMatches != null) {
					var listExpression = new QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.ListExpression() {
							StartOffset = childMatches.StartOffset,
							EndOffset = childMatches.EndOffset
						};
					// Only the last child match supplies items.
					var node = childMatches.LastOrDefault();
					if ((node != null) && (node.Node != null))
						if (node.Node.HasChildren) {
							
							// Comprehension check...
							if (node.Node.Children.Count == 2) {
								// A two-child match whose second child is not a clause falls
								// through and becomes two plain items, for example a two-element
								// list.
								if (node.Node.Children[1] is QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.ComprehensionClauseBase) {
									listExpression.Items.Add(
										new QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.ComprehensionExpression() {
											StartOffset = childMatches.StartOffset,
											EndOffset = childMatches.EndOffset,
											ChildExpression = node.Node.Children[0] as QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression,
											Clause = node.Node.Children[1] as QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.ComprehensionClauseBase,
										}
									);
									// The early return keeps the comprehension from also being
									// added as plain items.
									return listExpression;
								}
							}
							
							// Normal behavior...
							foreach (var childNode in node.Node.Children) {
								if (childNode is QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression expr)
									listExpression.Items.Add(expr);
							}
						}
					return listExpression;
				}
				return null;
			}
		}

		/// <summary>
		///  This class acts as the parent node of the AST node
		///  for a GeneratorExpression, TupleExpression or ParenthesizedExpression.
		/// </summary>
		private class ParenthesizedNode : QuaneniaSoftware.Text.Parsing.LLParser.Implementation.TreeConstructionNodeBase {
			/// <summary>Creates an AST node for this grammar node using the specified child match nodes.</summary>
			/// <param name="childMatches">A collection of child syntax nodes making up this node.</param>
			/// <returns>An AST node for the construction node; otherwise, <c>null</c>.</returns>
			public override QuaneniaSoftware.Text.Parsing.IAstNode CreateNode(QuaneniaSoftware.Text.Parsing.LLParser.IAstNodeMatchCollection childMatches) {
				// Chooses among three node kinds from the shape of the last match. Two children
				// ending in a comprehension clause give a GeneratorExpression. Any other shape
				// with more than one child gives a TupleExpression of its Expression children.
				// Anything else gives a ParenthesizedExpression, whose child may be null.
				if (childMatches != null) {
					// A single match is taken as the parentheses alone, with no content match.
					if (childMatches.Count == 1)
						// This is an empty TupleExpression (like `()` or `(   )`)...
						return new QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.TupleExpression() {
								StartOffset = childMatches.StartOffset,
								EndOffset = childMatches.EndOffset
							};
					
					// The expression stays null when the last match or its node is missing or has
					// no children, so the result is an empty ParenthesizedExpression.
					QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression expression = null;
					
					// Only the last match supplies content.
					var match = childMatches.LastOrDefault();
					if ((match != null) && (match.Node != null))
						if (match.Node.HasChildren) {
							
							// Check for GeneratorExpression...
							if ((match.Node.Children.Count == 2) && (match.Node.Children[1] is QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.ComprehensionClauseBase))
								return new QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.GeneratorExpression() {
									StartOffset = childMatches.StartOffset,
									EndOffset = childMatches.EndOffset,
									ChildExpression = new QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.ComprehensionExpression() {
										StartOffset = childMatches.StartOffset,
										EndOffset = childMatches.EndOffset,
										ChildExpression = match.Node.Children[0] as QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression,
										Clause = match.Node.Children[1] as QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.ComprehensionClauseBase,
									},
								};
							
							// The generator test comes first because a generator also has two
							// children. For example, two plain expressions give a two-item tuple.
							if (match.Node.Children.Count > 1) {
								// Normal behavior...
								var tupleExpression = new QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.TupleExpression() {
										StartOffset = childMatches.StartOffset,
										EndOffset = childMatches.EndOffset
									};
								// Non-Expression children are skipped, so the tuple can hold fewer
								// items than the node has children.
								foreach (var childNode in match.Node.Children) {
									if (childNode is QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression expr)
										tupleExpression.Items.Add(expr);
								}
								return tupleExpression;
							}

							// Exactly one child: the parentheses simply group that expression, and
							// `as` turns a non-Expression child into null.
							expression = match.Node.Children[0] as QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression;
						}
					
					// The span covers all matches, so the parentheses are included in the node's
					// extent.
					return new QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.ParenthesizedExpression() {
							StartOffset = childMatches.StartOffset,
							EndOffset = childMatches.EndOffset,
							ChildExpression = expression
						};
				}
				return null;
			}
		}

		/// <summary>
		///  This class acts as the parent node of the AST node
		///  for a SetExpression.
		/// </summary>
		private class SetDisplayNode : QuaneniaSoftware.Text.Parsing.LLParser.Implementation.TreeConstructionNodeBase {
			/// <summary>Creates an AST node for this grammar node using the specified child match nodes.</summary>
			/// <param name="childMatches">A collection of child syntax nodes making up this node.</param>
			/// <returns>An AST node for the construction node; otherwise, <c>null</c>.</returns>
			public override QuaneniaSoftware.Text.Parsing.IAstNode CreateNode(QuaneniaSoftware.Text.Parsing.LLParser.IAstNodeMatchCollection childMatches) {
				// Same shape as the list builder but produces a SetExpression.
				if (childMatches != null) {
					var setExpression = new QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.SetExpression() {
							StartOffset = childMatches.StartOffset,
							EndOffset = childMatches.EndOffset
						};
					// Only the last child match supplies items.
					var node = childMatches.LastOrDefault();
					if ((node != null) && (node.Node != null))
						if (node.Node.HasChildren) {
							// Comprehension check...
							if (node.Node.Children.Count == 2) {
								// A two-child match whose second child is a
								// ComprehensionClauseBase becomes one ComprehensionExpression item
								// spanning the whole display.
								if (node.Node.Children[1] is QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.ComprehensionClauseBase) {
									setExpression.Items.Add(
										new QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.ComprehensionExpression() {
											StartOffset = childMatches.StartOffset,
											EndOffset = childMatches.EndOffset,
											ChildExpression = node.Node.Children[0] as QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression,
											Clause = node.Node.Children[1] as QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.ComprehensionClauseBase,
										}
									);
									// The early return keeps the clause from also being treated as
									// plain items.
									return setExpression;
								}
							}
							
							// Normal behavior...
							foreach (var childNode in node.Node.Children) {
								// Children that are not an Expression are skipped.
								if (childNode is QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression expr)
									setExpression.Items.Add(expr);
							}
						}
					// Returned even with no items.
					return setExpression;
				}
				return null;
			}
		}

		/// <summary>
		///  This class acts as the parent node of the AST node
		///  for an Expression followed by attribute references, invocations and/or slicings.
		/// </summary>
		private class PostfixChainNode : QuaneniaSoftware.Text.Parsing.LLParser.Implementation.TreeConstructionNodeBase {
			/// <summary>Creates an AST node for this grammar node using the specified child match nodes.</summary>
			/// <param name="childMatches">A collection of child syntax nodes making up this node.</param>
			/// <returns>An AST node for the construction node; otherwise, <c>null</c>.</returns>
			public override QuaneniaSoftware.Text.Parsing.IAstNode CreateNode(QuaneniaSoftware.Text.Parsing.LLParser.IAstNodeMatchCollection childMatches) {
				// Needs exactly two matches: the base expression and a node whose children are the
				// postfix operations in source order. Any other count gives null.
				if ((childMatches != null) && (childMatches.Count == 2)) {
					// A first match that is not an Expression also gives null.
					if (childMatches[0].Node is QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression expr) {
						QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.AttributeReferenceExpression attributeReferenceExpression;
						QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.InvocationExpression invocationExpression;
						QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.SliceExpression sliceExpression;

						// With no postfix children the base expression is returned unchanged.
						if (childMatches[1].Node.HasChildren) {
							// Each recognised node becomes the new expr with the previous expr as
							// its target, so the chain nests left to right. For example, base a
							// with children .b and () ends as an invocation whose target is the
							// attribute reference whose target is a. Node types not handled here
							// are passed over.
							foreach (QuaneniaSoftware.Text.Parsing.IAstNode node in childMatches[1].Node.Children) {
								// The three type tests are tried in order, and each node takes the
								// first branch it fits.
								attributeReferenceExpression = node as QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.AttributeReferenceExpression;
								if (attributeReferenceExpression != null) {
									// Chain qualifier...
									attributeReferenceExpression.TargetExpression = expr;
									if (expr != null)
										if (expr.StartOffset.HasValue)
											if (attributeReferenceExpression.StartOffset.HasValue)
												attributeReferenceExpression.StartOffset = System.Math.Min(attributeReferenceExpression.StartOffset.Value, expr.StartOffset.Value);
											else
												attributeReferenceExpression.StartOffset = expr.StartOffset.Value;
									// The start is pulled back to the earlier of the node's own
									// start and the target's start, so the reference covers its
									// whole target.
									expr = attributeReferenceExpression;
									
								} else {
									// Invocations get the same start widening as attribute
									// references.
									invocationExpression = node as QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.InvocationExpression;
									if (invocationExpression != null) {
										invocationExpression.TargetExpression = expr;
										if (expr != null)
											if (expr.StartOffset.HasValue)
												if (invocationExpression.StartOffset.HasValue)
													invocationExpression.StartOffset = System.Math.Min(invocationExpression.StartOffset.Value, expr.StartOffset.Value);
												else
													invocationExpression.StartOffset = expr.StartOffset.Value;
										// The invocation becomes the target of the next postfix
										// node.
										expr = invocationExpression;
									
									} else {
										// Slices get no start widening here; a subscription built
										// from them takes the slice's own offsets.
										sliceExpression = node as QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.SliceExpression;
										if (sliceExpression != null) {
											// The target is set before the index check, so a
											// subscription built below can read it back from the
											// slice.
											sliceExpression.TargetExpression = expr;
											expr = sliceExpression;
											
											// A slice without items stays a SliceExpression.
											if (sliceExpression.HasItems) {
												// A slicing made only of indexes becomes a subscription...
												bool onlyIndexes = true;
												// Counts items that have a lower bound; this count
												// decides between a bare index and a tuple index.
												int itemsWithIndexCount = 0;
												// The loop stops at the first item that keeps the
												// node a slicing.
												foreach (QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.SliceItem item in sliceExpression.Items) {
													// One item with a first colon and either no lower bound
													// or a lower bound whose id is not 14021 keeps this a
													// slicing. Every other item with a lower bound counts
													// as an index.
													if ((item != null) && item.HasFirstColon && ((item.LowerBoundExpression == null) || (item.LowerBoundExpression.Id != 14021))) {
														onlyIndexes = false;
														break;
													} else if (item.LowerBoundExpression != null)
														itemsWithIndexCount++;
												}

												// Example: items a and b, both with lower bounds and
												// no first colon, give itemsWithIndexCount 2 and a
												// tuple index (a, b). A single such item gives that
												// expression as the index directly, and the unused
												// tuple is dropped. Items with no lower bound give
												// an empty tuple index.
												if (onlyIndexes) {
													// The tuple is created up front and is replaced as
													// IndexExpression when there is only one index.
													var tupleExpr = new QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.TupleExpression();
													var indexExpr = new QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.SubscriptionExpression() {
														StartOffset = sliceExpression.StartOffset,
														EndOffset = sliceExpression.EndOffset,
														TargetExpression = sliceExpression.TargetExpression,
														IndexExpression = tupleExpr,
													};

													// Items are added in source order, and items without
													// a lower bound are skipped.
													foreach (QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.SliceItem item in sliceExpression.Items)
														if ((item != null) && (item.LowerBoundExpression != null))
															if (itemsWithIndexCount == 1)
																indexExpr.IndexExpression = item.LowerBoundExpression;
															else
																tupleExpr.Items.Add(item.LowerBoundExpression);

													return indexExpr;
												}
											}
										}
									}
								}
							}
						}
						return expr; // Return the Expression as is...
					}
				}
				return null;
			}
		}
		
		/// <summary>
		/// Turns a left expression plus a list of AssignmentStatement fragments into one statement.
		/// The first fragment becomes the result. Later plain fragments chain: the previous right
		/// side joins a tuple of targets, and the newest right side becomes the value. Fragments of
		/// the other kind (plain versus augmented) are skipped. With no usable fragment the left
		/// expression is wrapped in an ExpressionStatement.
		/// </summary>
		private class AssignmentNode : QuaneniaSoftware.Text.Parsing.LLParser.Implementation.TreeConstructionNodeBase {
			/// <summary>Creates an AST node for this grammar node using the specified child match nodes.</summary>
			/// <param name="childMatches">A collection of child syntax nodes making up this node.</param>
			/// <returns>An AST node for the construction node; otherwise, <c>null</c>.</returns>
			public override QuaneniaSoftware.Text.Parsing.IAstNode CreateNode(QuaneniaSoftware.Text.Parsing.LLParser.IAstNodeMatchCollection childMatches) {
				// Needs exactly the left-hand match and the fragment-list match; any other count
				// gives null.
				if ((childMatches != null) && (childMatches.Count == 2)) {
					// A left match that is not an Expression gives null, since every branch below
					// needs it.
					QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression leftExpr = childMatches[0].Node as QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression;
					if (leftExpr != null) {
						// Without fragments the code goes straight to the ExpressionStatement
						// fallback.
						if (childMatches[1].Node.HasChildren) {
							// Holds the first accepted fragment; later fragments only change its
							// sides and offsets.
							QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.AssignmentStatement resultStatement = null;
							QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression rightExpr = null;
							QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.TupleExpression tupleContainer = null;
							// Records the kind of the first accepted fragment: None for a plain
							// assignment, or an augmented operator. Fragments of the other kind
							// are skipped after that.
							System.Nullable<QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind> lastAssignOperator = null;
							// Set once the left side has been turned into a tuple of targets, so
							// the tuple is built only once.
							bool hasTupleTarget = false;
							// Fragments are visited in source order, and nodes that are not
							// AssignmentStatement are skipped.
							foreach (QuaneniaSoftware.Text.Parsing.IAstNode node in childMatches[1].Node.Children) {
								QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.AssignmentStatement assignmentStatement = node as QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.AssignmentStatement;
								if (assignmentStatement == null)
									continue;
								
								// Only plain assignments are chained with each other
								if (assignmentStatement.Operator == QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.None) {
									// After a plain fragment has been accepted, an augmented
									// fragment is skipped here.
									if (lastAssignOperator.HasValue && (lastAssignOperator.Value != QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.None))
										continue;
									lastAssignOperator = QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.None;
								} else {
									// After an augmented fragment has been accepted, a plain one
									// would be skipped; in practice the early return below ends
									// the loop first.
									if (lastAssignOperator.HasValue && (lastAssignOperator.Value == QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.None))
										continue;
									lastAssignOperator = assignmentStatement.Operator;
								}

								// The first accepted fragment gets the real left expression and a
								// start widened to cover it.
								if (resultStatement == null) {
									resultStatement = assignmentStatement;
									resultStatement.LeftExpression = leftExpr;
									if (leftExpr.StartOffset.HasValue) {
										if (resultStatement.StartOffset.HasValue)
											resultStatement.StartOffset = System.Math.Min(resultStatement.StartOffset.Value, leftExpr.StartOffset.Value);
										else
											resultStatement.StartOffset = leftExpr.StartOffset.Value;
									}
								} else {
									// The previous value becomes another target. Example: for `a =
									// b = c` the second fragment makes the targets tuple (a, b)
									// and the value c.
									rightExpr = resultStatement.RightExpression;
									// A fragment that arrives while the current value is null adds
									// nothing.
									if (rightExpr != null) {
										if (!hasTupleTarget) {
											// The tuple starts with the original left expression
											// and takes its offsets, then grows to its right
											// below.
											resultStatement.LeftExpression = new QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.TupleExpression() {
												StartOffset = leftExpr.StartOffset,
												EndOffset = leftExpr.EndOffset, 
												Items = { leftExpr }
											};
											hasTupleTarget = true;
										}
										// LeftExpression was set to a TupleExpression on the first
										// chained fragment, and only this code sets it afterwards.
										tupleContainer = (QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.TupleExpression)resultStatement.LeftExpression;
										tupleContainer.Items.Add(rightExpr);
										// The tuple's end grows to cover each added target, and
										// never shrinks.
										if (rightExpr.EndOffset.HasValue) {
											if (tupleContainer.EndOffset.HasValue)
												tupleContainer.EndOffset = System.Math.Max(tupleContainer.EndOffset.Value, rightExpr.EndOffset.Value);
											else
												tupleContainer.EndOffset = rightExpr.EndOffset.Value;
										}

										// The newest fragment's value replaces the statement's
										// value, and the statement's end grows to cover it.
										rightExpr = assignmentStatement.RightExpression;
										resultStatement.RightExpression = rightExpr;
										if ((rightExpr != null) && rightExpr.EndOffset.HasValue) {
											if (resultStatement.EndOffset.HasValue)
												resultStatement.EndOffset = System.Math.Max(resultStatement.EndOffset.Value, rightExpr.EndOffset.Value);
											else
												resultStatement.EndOffset = rightExpr.EndOffset.Value;
										}
									}
								}

								// An augmented assignment ends the statement
								if (lastAssignOperator.Value != QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.None)
									return resultStatement;
							}

							// Reached when every fragment was plain, or when none was an
							// AssignmentStatement.
							if (resultStatement != null)
								return resultStatement;
						}

						// The fallback statement has exactly the left expression's span.
						return new QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.ExpressionStatement() {
								StartOffset = leftExpr.StartOffset,
								EndOffset = leftExpr.EndOffset,
								Expression = leftExpr
							};
					}
				}
				return null;
			}
		}
		
		private class BlockStatementNode : QuaneniaSoftware.Text.Parsing.LLParser.Implementation.TreeConstructionNodeBase {
			/// <summary>Creates an AST node for this grammar node using the specified child match nodes.</summary>
			/// <param name="childMatches">A collection of child syntax nodes making up this node.</param>
			/// <returns>An AST node for the construction node; otherwise, <c>null</c>.</returns>
			public override QuaneniaSoftware.Text.Parsing.IAstNode CreateNode(QuaneniaSoftware.Text.Parsing.LLParser.IAstNodeMatchCollection childMatches) {
				// Builds a block from two labeled matches. When the first-expression match has an
				// end offset, the result starts there: either the expression match's node with its
				// start moved, or an empty zero-width BlockStatement. Otherwise the expression
				// match's node, or null, is returned unchanged.
				if (childMatches != null) {
					// Both matches are looked up by label, so their positions among the child
					// matches do not matter.
					var expressionMatch = childMatches.FirstOrDefault(m => m.Label == QuaneniaSoftware.Internal.StringTable.v5O(72582));
					var firstExpressionMatch = childMatches.FirstOrDefault(m => m.Label == QuaneniaSoftware.Internal.StringTable.v5O(72568));
					// The end offset of the first match is the anchor for the block's start.
					if ((firstExpressionMatch != null) && (firstExpressionMatch.Node != null))
						if (firstExpressionMatch.Node.EndOffset.HasValue) {
							if ((expressionMatch != null) && (expressionMatch.Node != null)) {
								// The matched node is changed in place. For example, if the first
								// match ends at 40, the returned node starts at 40.
								expressionMatch.Node.StartOffset = firstExpressionMatch.Node.EndOffset;
								return expressionMatch.Node;
							} else
								return new QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BlockStatement() {
										StartOffset = firstExpressionMatch.Node.EndOffset.Value,
										EndOffset = firstExpressionMatch.Node.EndOffset.Value 
									};
						}
					// Without a usable first match, the expression node is returned with its
					// offsets untouched; it may be null.
					if (expressionMatch != null)
						return expressionMatch.Node;
				}
				return null;
			}
		}
		
		/// <summary>
		///  This class acts as the parent node of a construction node
		///  whose end offset is limited to the end of its last matched child.
		/// </summary>
		private class SpanExtentNode : QuaneniaSoftware.Text.Parsing.LLParser.Implementation.ParentTreeConstructionNodeBase {
			private bool useLastChildEnd;

			/// <summary>Creates an AST node for this grammar node using the specified child match nodes.</summary>
			/// <param name="childMatches">A collection of child syntax nodes making up this node.</param>
			/// <returns>An AST node for the construction node; otherwise, <c>null</c>.</returns>
			public override QuaneniaSoftware.Text.Parsing.IAstNode CreateNode(QuaneniaSoftware.Text.Parsing.LLParser.IAstNodeMatchCollection childMatches) {
				// Builds the node from the first child construction node, then only ever lowers
				// its end offset. It scans the matches from last to first and can stop early. The
				// useLastChildEnd field picks whether the end comes from a match's last child or
				// from the match node itself.
				QuaneniaSoftware.Text.Parsing.LLParser.ITreeConstructionNode node = this.Children.FirstOrDefault();
				// No child construction node means no AST node.
				if (node == null)
					return null;
				
				// The child receives the same matches, so this node only adjusts what the child
				// builds.
				QuaneniaSoftware.Text.Parsing.IAstNode resultNode = node.CreateNode(childMatches);
				// The trimming is skipped when the built node has no end offset or there are no
				// matches.
				if ((resultNode != null) && resultNode.EndOffset.HasValue && (childMatches != null) && (childMatches.Count > 0)) {
					// Going backwards lets trailing matches count first. Example with
					// useLastChildEnd false and a result end of 50: a last match with id 0, no
					// children and end 48 trims the end to 48 and the scan goes on; an earlier
					// match with id 5 and end 45 trims it to 45 and stops the scan.
					for (int index = childMatches.Count - 1; index >= 0; index--) {
						QuaneniaSoftware.Text.Parsing.LLParser.IAstNodeMatch match = childMatches[index];
						if ((match == null) || (match.Node == null))
							continue;
						
						// In this mode only a match with children counts: its last child's end is
						// used if smaller, and the scan then stops.
						if (useLastChildEnd) {
							if (match.Node.HasChildren) {
								QuaneniaSoftware.Text.Parsing.IAstNode lastChild = match.Node.Children.LastOrDefault();
								if ((lastChild != null) && lastChild.EndOffset.HasValue && (lastChild.EndOffset.Value < resultNode.EndOffset.Value))
									resultNode.EndOffset = lastChild.EndOffset;
								// The scan stops even when the last child's end was not smaller.
								break;
							}
						} else if (match.Node.EndOffset.HasValue && (match.Node.EndOffset.Value < resultNode.EndOffset.Value))
							resultNode.EndOffset = match.Node.EndOffset;
						
						// A node with a positive id or with children ends the scan; other nodes
						// let the scan continue to earlier matches.
						if ((match.Node.Id > 0) || match.Node.HasChildren)
							break;
					}
				}
				// The end offset is never raised above the value the child set.
				return resultNode;
			}
		}
		
		/// <summary>
		///  This class acts as the parent node of the AST node
		///  for a WithStatement.
		/// </summary>
		private class WithStatementChainNode : QuaneniaSoftware.Text.Parsing.LLParser.Implementation.TreeConstructionNodeBase {
			/// <summary>Creates an AST node for this grammar node using the specified child match nodes.</summary>
			/// <param name="childMatches">A collection of child syntax nodes making up this node.</param>
			/// <returns>An AST node for the construction node; otherwise, <c>null</c>.</returns>
			public override QuaneniaSoftware.Text.Parsing.IAstNode CreateNode(QuaneniaSoftware.Text.Parsing.LLParser.IAstNodeMatchCollection childMatches) {
				// Builds nested WithStatement nodes. The with items, taken in reverse, wrap one
				// another around the body statement, so the first item ends up outermost. The
				// with-clause statement then wraps the whole chain. Ends grow to cover children,
				// and the clause's start moves back to the start of the matches.
				if (childMatches != null) {
					QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.WithStatement result = null;
					QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Statement childResult = null;
					
					// The body is looked up by the same string-table label that
					// MissingMethodParameterCheck uses, and is kept only if it is a Statement.
					var statementBodyMatch = childMatches.FirstOrDefault(m => m.Label == QuaneniaSoftware.Internal.StringTable.v5O(72996));
					if ((statementBodyMatch != null) && (statementBodyMatch.Node != null))
						childResult = statementBodyMatch.Node as QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Statement;

					// Example: items A and B, with the body S, give B wrapping S and A wrapping B.
					// Children that are not WithStatement are skipped.
					var withItemMatches = childMatches.FirstOrDefault(m => m.Label == QuaneniaSoftware.Internal.StringTable.v5O(72974));
					if ((withItemMatches != null) && (withItemMatches.Node != null) && withItemMatches.Node.HasChildren)
						// Process matches in reverse order to build the nesting...
						for (int i = withItemMatches.Node.Children.Count - 1; i >= 0; i--)
							if (withItemMatches.Node.Children[i] is QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.WithStatement childWithStatement) {
								// The innermost item gets the body, and each earlier item gets the
								// statement built so far.
								childWithStatement.ChildStatement = (result != null) ? result : childResult;
								result = childWithStatement;
								
								// A parent's end is raised to its child's end when the child ends
								// later, so each level covers everything it contains.
								if (result.EndOffset.HasValue && (result.ChildStatement != null) && result.ChildStatement.EndOffset.HasValue)
									if (result.EndOffset.Value < result.ChildStatement.EndOffset.Value)
										result.EndOffset = result.ChildStatement.EndOffset.Value;
							}
					
					
					// The clause, when present, becomes the outermost statement around the items
					// chain, or around the body when there are no items.
					var withClauseMatches = childMatches.FirstOrDefault(m => m.Label == QuaneniaSoftware.Internal.StringTable.v5O(19232));
					if ((withClauseMatches != null) && (withClauseMatches.Node != null))
						if (withClauseMatches.Node is QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.WithStatement withClauseStatement) {
							// The clause wraps the chain built above, or the body if no item
							// produced a statement.
							withClauseStatement.ChildStatement = (result != null) ? result : childResult;
							result = withClauseStatement;
							
							// The start only moves earlier, and only when the clause already has a
							// start.
							if (result.StartOffset.HasValue)
								if (result.StartOffset.Value > childMatches.StartOffset)
									result.StartOffset = childMatches.StartOffset;
							
							// As for the items, the clause's end is raised to cover its child.
							if (result.EndOffset.HasValue && (result.ChildStatement != null) && result.ChildStatement.EndOffset.HasValue)
								if (result.EndOffset.Value < result.ChildStatement.EndOffset.Value)
									result.EndOffset = result.ChildStatement.EndOffset.Value;
						}
					
					// Null when neither the items nor the clause produced a WithStatement, even if
					// a body was matched.
					return result;
				}

				return null;
			}
		}
		
		/// <summary>
		///  Look-ahead checks that test whether a non-terminal can match after a separator token.
		/// </summary>
		private sealed class NonTerminalPredicates {
			/// <summary>
			/// Rule fields are set from outside this class; each field must hold a non-terminal
			/// before its predicate can be true. Every predicate below steps over token 14009 and
			/// asks whether its rule can match next, except CanMatchSuite, which uses 14012.
			/// </summary>
			public QuaneniaSoftware.Text.Parsing.LLParser.Implementation.NonTerminal ExpressionListRule;
			public QuaneniaSoftware.Text.Parsing.LLParser.Implementation.NonTerminal ParameterListRule;
			public QuaneniaSoftware.Text.Parsing.LLParser.Implementation.NonTerminal ArgumentRule;
			public QuaneniaSoftware.Text.Parsing.LLParser.Implementation.NonTerminal DecoratorRule;
			public QuaneniaSoftware.Text.Parsing.LLParser.Implementation.NonTerminal SubscriptRule;
			public QuaneniaSoftware.Text.Parsing.LLParser.Implementation.NonTerminal SliceRule;
			public QuaneniaSoftware.Text.Parsing.LLParser.Implementation.NonTerminal TargetListRule;
			public QuaneniaSoftware.Text.Parsing.LLParser.Implementation.NonTerminal DictItemRule;
			public QuaneniaSoftware.Text.Parsing.LLParser.Implementation.NonTerminal KeywordRule;
			public QuaneniaSoftware.Text.Parsing.LLParser.Implementation.NonTerminal StarArgumentRule;
			public QuaneniaSoftware.Text.Parsing.LLParser.Implementation.NonTerminal LambdaRule;
			public QuaneniaSoftware.Text.Parsing.LLParser.Implementation.NonTerminal ComprehensionRule;
			public QuaneniaSoftware.Text.Parsing.LLParser.Implementation.NonTerminal SuiteRule;
			
			/// <summary>
			/// The reader is back at 14009 after the call, so the parser can still consume the
			/// separator itself.
			/// </summary>
			internal bool CanMatchExpressionList(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
				return PythonGrammar.CanMatchAfterToken(state, 14009, ExpressionListRule);
			}
			
			internal bool CanMatchParameterList(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
				return PythonGrammar.CanMatchAfterToken(state, 14009, ParameterListRule);
			}
			
			internal bool CanMatchArgument(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
				return PythonGrammar.CanMatchAfterToken(state, 14009, ArgumentRule);
			}
			
			internal bool CanMatchDecorator(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
				return PythonGrammar.CanMatchAfterToken(state, 14009, DecoratorRule);
			}
			
			internal bool CanMatchSubscript(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
				return PythonGrammar.CanMatchAfterToken(state, 14009, SubscriptRule);
			}
			
			internal bool CanMatchSlice(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
				return PythonGrammar.CanMatchAfterToken(state, 14009, SliceRule);
			}
			
			internal bool CanMatchTargetList(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
				return PythonGrammar.CanMatchAfterToken(state, 14009, TargetListRule);
			}
			
			internal bool CanMatchDictItem(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
				return PythonGrammar.CanMatchAfterToken(state, 14009, DictItemRule);
			}
			
			internal bool CanMatchKeyword(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
				return PythonGrammar.CanMatchAfterToken(state, 14009, KeywordRule);
			}
			
			internal bool CanMatchStarArgument(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
				return PythonGrammar.CanMatchAfterToken(state, 14009, StarArgumentRule);
			}
			
			internal bool CanMatchLambda(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
				return PythonGrammar.CanMatchAfterToken(state, 14009, LambdaRule);
			}
			
			internal bool CanMatchComprehension(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
				return PythonGrammar.CanMatchAfterToken(state, 14009, ComprehensionRule);
			}
			
			/// <summary>
			/// The only predicate that uses separator 14012 instead of 14009.
			/// </summary>
			internal bool CanMatchSuite(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
				return PythonGrammar.CanMatchAfterToken(state, 14012, SuiteRule);
			}
		}
		
		/// <summary>
		///  Look-ahead checks on token sequences and binary operator pairs.
		/// </summary>
		private sealed class LookaheadPredicates {
			/// <summary>
			/// The class keeps no state, so this single shared instance serves every parse.
			/// </summary>
			public static readonly LookaheadPredicates Shared = new LookaheadPredicates();
			
			/// <summary>
			/// The token-sequence predicates pass a fixed list of ids to AreNext; for example, this
			/// one checks 14085 followed by 14089.
			/// </summary>
			internal bool IsEllipsisPairNext(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
				return state.TokenReader.AreNext(new int[] {14085, 14089});
			}
			
			/// <summary>
			/// Three 14011 ids in a row.
			/// </summary>
			internal bool IsTripleNext(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
				return state.TokenReader.AreNext(new int[] {14011, 14011, 14011});
			}
			
			internal bool IsImportPairNext(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
				return state.TokenReader.AreNext(new int[] {14003, 14098});
			}
			
			internal bool IsStarPairNext(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
				// Either 14062 or 14063 may start the pair, and 14036 must follow it; the two
				// sequences are checked one after the other.
				if (state.TokenReader.AreNext(new int[] {14062, 14036}))
					return true;
				return state.TokenReader.AreNext(new int[] {14063, 14036});
			}
			
			internal bool IsInPairNext(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
				// Same two lead ids as IsStarPairNext, followed by 14050 instead of 14036.
				return (state.TokenReader.AreNext(new int[] {14062, 14050}) || state.TokenReader.AreNext(new int[] {14063, 14050}));
			}
			
			internal bool IsKeywordPairNext(QuaneniaSoftware.Text.Parsing.LLParser.IParserState state) {
				// 14018 followed by either 14009 or 14004.
				return state.TokenReader.AreNext(new int[] {14018, 14009}) || state.TokenReader.AreNext(new int[] {14018, 14004});
			}
			
			/// <summary>
			/// The operator-pair predicates below require both nodes to be non-null and both
			/// operators to be in one set. This one uses only ConditionalOr, so both sides must be
			/// or-expressions.
			/// </summary>
			internal bool IsOrPair(QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BinaryOperatorExpression n1, QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BinaryOperatorExpression n2) {
				return PythonGrammar.HasOperatorsIn(n1, n2, QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.ConditionalOr);
			}
			
			internal bool IsAndPair(QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BinaryOperatorExpression n1, QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BinaryOperatorExpression n2) {
				return PythonGrammar.HasOperatorsIn(n1, n2, QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.ConditionalAnd);
			}
			
			internal bool IsComparisonPair(QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BinaryOperatorExpression n1, QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BinaryOperatorExpression n2) {
				// Each side is checked on its own, so LessThan on one side and In on the other
				// still gives true.
				return PythonGrammar.HasOperatorsIn(n1, n2, QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.LessThan, QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.GreaterThan, QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.ValueEquality, QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.GreaterThanOrEqual, QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.LessThanOrEqual, QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.ValueInequality, QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.ReferenceEquality, QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.ReferenceInequality, QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.In, QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.NotIn);
			}
			
			internal bool IsBitwiseOrPair(QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BinaryOperatorExpression n1, QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BinaryOperatorExpression n2) {
				return PythonGrammar.HasOperatorsIn(n1, n2, QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.BitwiseOr);
			}
			
			internal bool IsExclusiveOrPair(QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BinaryOperatorExpression n1, QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BinaryOperatorExpression n2) {
				return PythonGrammar.HasOperatorsIn(n1, n2, QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.ExclusiveOr);
			}
			
			internal bool IsBitwiseAndPair(QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BinaryOperatorExpression n1, QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BinaryOperatorExpression n2) {
				return PythonGrammar.HasOperatorsIn(n1, n2, QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.BitwiseAnd);
			}
			
			/// <summary>
			/// LeftShift and RightShift may be mixed, for example a left shift on one side and a
			/// right shift on the other gives true.
			/// </summary>
			internal bool IsShiftPair(QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BinaryOperatorExpression n1, QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BinaryOperatorExpression n2) {
				return PythonGrammar.HasOperatorsIn(n1, n2, QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.LeftShift, QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.RightShift);
			}
			
			internal bool IsAdditivePair(QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BinaryOperatorExpression n1, QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BinaryOperatorExpression n2) {
				return PythonGrammar.HasOperatorsIn(n1, n2, QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.Addition, QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.Subtraction);
			}
			
			internal bool IsMultiplicativePair(QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BinaryOperatorExpression n1, QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.BinaryOperatorExpression n2) {
				// Any two of the four multiplicative operators give true; Multiplication paired
				// with Addition gives false.
				return PythonGrammar.HasOperatorsIn(n1, n2, QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.Multiplication, QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.FloorDivision, QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.Division, QuaneniaSoftware.Text.Languages.Python.Ast.OperatorKind.Modulus);
			}
		}
	}
}
