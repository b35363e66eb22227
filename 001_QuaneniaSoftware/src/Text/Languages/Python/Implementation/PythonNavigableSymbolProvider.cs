namespace QuaneniaSoftware.Text.Languages.Python.Implementation {
	using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
	using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Text;
	using AST = QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
	
	/// <summary>
	/// Provides navigable symbol support for Python source code.
	/// </summary>
	public class PythonNavigableSymbolProvider : INavigableSymbolProvider {
		
		/// <summary>
		/// Builds navigable symbol nodes using the specified AST node.
		/// </summary>
		/// <param name="symbols">The <see cref="IList{INavigableSymbol}" /> of symbols to add results to.</param>
		/// <param name="snapshot">The <see cref="ITextSnapshot" /> containing the AST node.</param>
		/// <param name="node">The <see cref="IAstNode" /> to build a symbol node for.</param>
		/// <param name="level">The nesting level.</param>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private void BuildNodes(IList<INavigableSymbol> symbols, QuaneniaSoftware.Text.ITextSnapshot snapshot, QuaneniaSoftware.Text.Parsing.IAstNode node, Int32 level) {
			// Statements lists can hold null entries; they add nothing.
			if (node == null) return;
			
			IList<AST.Statement> statements = null;
			
			// Based on AST node type...
			switch (node.Id) {
				
				// CompilationUnit
				case (Int32)PythonAstNodeId.CompilationUnit: {
					AST.CompilationUnit declaration = node as AST.CompilationUnit;
					// At the top level only the statements are visited; the unit gets no symbol of
					// its own.
					if ((declaration != null) && (declaration.HasStatements)) statements = declaration.Statements;
					break;
				}
				
				// ClassDeclaration
				case (Int32)PythonAstNodeId.ClassDeclaration: {
					AST.ClassDeclaration classDeclaration = node as AST.ClassDeclaration;
					// Classes with no name text or no body are skipped along with all their
					// members.
					if ((classDeclaration != null) && (classDeclaration.Name != null) && (!String.IsNullOrEmpty(classDeclaration.Name.Text)) && (classDeclaration.Body != null)) {
						// Without both offsets there is no range to navigate to, so the node and
						// its children are dropped.
						if ((classDeclaration.StartOffset.HasValue) && (classDeclaration.EndOffset.HasValue)) {
							// Names that start with a double underscore get the special style key.
							StringBuilder htmlBuilder = new StringBuilder(String.Format(CultureInfo.InvariantCulture, "<span class=\"{0}\">", (classDeclaration.Name.Text.StartsWith("__", StringComparison.Ordinal) ? ProtectedNavigableSymbolColorizer.ElementKeySpecial : ProtectedNavigableSymbolColorizer.ElementKey)));
							htmlBuilder.Append(HtmlContentProvider.Escape(classDeclaration.Name.Text));
							htmlBuilder.Append("</span>");
							
							NavigableSymbol navigableSymbol = new NavigableSymbol() {
								ContentProvider = new HtmlContentProvider(htmlBuilder.ToString()),
								HierarchyLevel = level,
								SnapshotRange = new QuaneniaSoftware.Text.TextSnapshotRange(snapshot, classDeclaration.StartOffset.Value, classDeclaration.EndOffset.Value),
							};
							symbols.Add(navigableSymbol);
	
							// If this declaration has child statements whose nodes can be added...
							if (classDeclaration.Body.HasChildStatements) statements = classDeclaration.Body.ChildStatements;
						}
					}
					break;
				}
				
				// FunctionDeclaration
				case (Int32)PythonAstNodeId.FunctionDeclaration: {
					AST.FunctionDeclaration functionDeclaration = node as AST.FunctionDeclaration;
					if ((functionDeclaration != null) && (functionDeclaration.Name != null) && (!String.IsNullOrEmpty(functionDeclaration.Name.Text)) && (functionDeclaration.Body != null)) {
						if ((functionDeclaration.StartOffset.HasValue) && (functionDeclaration.EndOffset.HasValue)) {
							StringBuilder htmlBuilder = new StringBuilder(String.Format(CultureInfo.InvariantCulture, "<span class=\"{0}\">", (functionDeclaration.Name.Text.StartsWith("__", StringComparison.Ordinal) ? ProtectedNavigableSymbolColorizer.ElementKeySpecialMethod : ProtectedNavigableSymbolColorizer.ElementKeyMethod)));
							htmlBuilder.Append(HtmlContentProvider.Escape(functionDeclaration.Name.Text));
							htmlBuilder.Append("(");
							
							// Add parameter information (familiar C style rather than Python definition style)
							if (functionDeclaration.HasParameters) {
								// Starts true so no separator goes before the first written
								// parameter; skipped parameters never add a separator.
								Boolean hasAddedOne = true; // Prevent initial space
								foreach (AST.Parameter parameter in functionDeclaration.Parameters) {
									if ((parameter != null) && (parameter.Name != null) && (!String.IsNullOrEmpty(parameter.Name.Text))) {
										if (!hasAddedOne) htmlBuilder.Append(", ");
										hasAddedOne = false;
									
										switch (parameter.Kind) {
											
											case QuaneniaSoftware.Text.Languages.Python.Ast.ParameterKind.KeywordParameter:
												// Keyword and list parameters keep their ** and *
												// prefixes; other kinds get no prefix.
												htmlBuilder.Append("**");
												break;
											
											case QuaneniaSoftware.Text.Languages.Python.Ast.ParameterKind.ListParameter:
												htmlBuilder.Append("*");
												break;
										}
										
										htmlBuilder.Append(HtmlContentProvider.Escape(parameter.Name.Text));
									}
								}
							}
							
							htmlBuilder.Append(")</span>");
							NavigableSymbol navigableSymbol = new NavigableSymbol() {
								ContentProvider = new HtmlContentProvider(htmlBuilder.ToString()),
								HierarchyLevel = level,
								SnapshotRange = new QuaneniaSoftware.Text.TextSnapshotRange(snapshot, functionDeclaration.StartOffset.Value, functionDeclaration.EndOffset.Value),
							};
							symbols.Add(navigableSymbol);
							
							// If this declaration has child statements whose nodes can be added...
							if (functionDeclaration.Body.HasChildStatements) statements = functionDeclaration.Body.ChildStatements;
						}
					}
					break;
				}
			}
			
			if (statements != null) {
				// Children are one level deeper, so nested functions show under their class or
				// function.
				foreach (AST.Statement statement in statements) BuildNodes(symbols, snapshot, statement, level + 1);
			}
		}
	
		/// <summary>
		/// Returns a set of navigable symbols that should belong to the specified parent symbol.
		/// </summary>
		/// <param name="context">The <see cref="INavigableRequestContext" /> indicating the context in which the symbols are used.</param>
		/// <param name="snapshotOffset">The <see cref="TextSnapshotOffset" /> where the symbols are being requested.</param>
		/// <param name="parentSymbol">The <see cref="INavigableSymbol" /> to retrieve children for; or <c>null</c> to retrieve top level symbols.</param>
		/// <returns>A <see cref="INavigableSymbolSet" /> containing <see cref="INavigableSymbol" /> objects.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="context" /> is <c>null</c>.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="snapshotOffset" /> is deleted.</exception>
		public virtual INavigableSymbolSet GetSymbols(INavigableRequestContext context, QuaneniaSoftware.Text.TextSnapshotOffset snapshotOffset, INavigableSymbol parentSymbol) {
			if (context == null) throw new ArgumentNullException("context");
			if (snapshotOffset.IsDeleted) throw new ArgumentOutOfRangeException("snapshotOffset");
			
			if (context == NavigableRequestContexts.NavigableSymbolSelector) {
				
				QuaneniaSoftware.Text.ICodeDocument document = snapshotOffset.Snapshot.Document as QuaneniaSoftware.Text.ICodeDocument;
				if (document != null) {
					
					QuaneniaSoftware.Text.Languages.Python.IPythonParseData parseData = (document.ParseData) as QuaneniaSoftware.Text.Languages.Python.IPythonParseData;
					if (parseData != null) {
						if (parseData.Ast != null) {
							
							List<INavigableSymbol> symbols = new List<INavigableSymbol>();
							// Only top level requests build symbols; a child request gets an empty
							// set because the whole tree comes back flat with hierarchy levels.
							if (parentSymbol == null) {
								BuildNodes(symbols, parseData.Snapshot, parseData.Ast, 0);
							}
							
							return new NavigableSymbolSet(symbols);
						}
					}
				}
			}
			
			// Other contexts, or a document with no Python parse data or AST, get an empty set.
			return new NavigableSymbolSet(null);
		}
	}
}
