using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Lexing;
using QuaneniaSoftware.Text.Languages.Python.Ast;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using QuaneniaSoftware.Text.RegularExpressions;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using QuaneniaSoftware.Products.SyntaxEditor.Addons.Python;

namespace QuaneniaSoftware.Text.Languages.Python.Implementation {

	/// <summary>
	/// Provides Python completion.
	/// </summary>
	public class PythonCompletionProvider : CompletionProviderBase, IEditorDocumentTextChangeEventSink {

		private PythonDocstringDisplayMode docstringDisplayMode;

		/// <summary>
		/// Gets or sets how docstrings are displayed in completion items.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Docstring")]
		public PythonDocstringDisplayMode DocstringDisplayMode {
			get { return this.docstringDisplayMode; }
			set { this.docstringDisplayMode = value; }
		}

		/// <summary>
		/// Creates and returns an <see cref="IPythonContext"/> based on the specified <see cref="IEditorView"/>.
		/// </summary>
		/// <param name="view">The <see cref="IEditorView"/> for which to create a context.</param>
		/// <returns>An <see cref="IPythonContext"/> for the specified <see cref="IEditorView"/>.</returns>
		/// <exception cref="ArgumentNullException">
		/// The <paramref name="view"/> parameter is <see langword="null"/>.
		/// </exception>
		protected virtual IPythonContext CreateContext(IEditorView view) {
			if (view == null)
				throw new ArgumentNullException(nameof(view));

			PythonContextFactory factory = new PythonContextFactory();

			return factory.CreateContext(view.Selection.EndSnapshotOffset, PythonContextKind.SelfAndSiblings);
		}

		/// <summary>
		/// Explicit interface members forward to the protected virtual handlers, so subclasses
		/// override OnDocumentTextChanged and OnDocumentTextChanging rather than the interface
		/// itself.
		/// </summary>
		void IEditorDocumentTextChangeEventSink.NotifyDocumentTextChanged(SyntaxEditor editor, EditorSnapshotChangedEventArgs e) {
			this.OnDocumentTextChanged(editor, e);
		}
		void IEditorDocumentTextChangeEventSink.NotifyDocumentTextChanging(SyntaxEditor editor, EditorSnapshotChangingEventArgs e) {
			this.OnDocumentTextChanging(editor, e);
		}

		/// <summary>
		/// Handles a text change that occurred in the editor's document.
		/// </summary>
		/// <param name="editor">The <see cref="SyntaxEditor"/> that raised the event.</param>
		/// <param name="e">An <see cref="EditorSnapshotChangedEventArgs"/> that contains the event data.</param>
		protected virtual void OnDocumentTextChanged(SyntaxEditor editor, EditorSnapshotChangedEventArgs e) {
			// Check if text is being inserted into this editor instance
			if ((editor != null) && (e != null) && (!e.Handled) && (e.TextChange != null) && (e.TextChange.Source == editor.ActiveView)) {
				// Only a typed "." triggers automatic completion. Other typed text is ignored
				// here, and a manual request goes straight to RequestSession.
				if (e.TypedText == ".") {
					var startToken = editor.ActiveView.GetReader().Token;
					// The session opens only when the token at the caret reports lexical state
					// 14000. A dot typed while the reader is in any other state opens nothing.
					if ((startToken != null) && (startToken.LexicalStateId == 14000)) {
						// An automatic session never commits without a popup, so typing a dot
						// cannot silently insert a single matching item.
						this.RequestSession(editor.ActiveView, false);
					}
				}
			}
		}

		/// <summary>
		/// Handles a text change that is about to occur in the editor's document.
		/// </summary>
		/// <param name="editor">The <see cref="SyntaxEditor"/> that raised the event.</param>
		/// <param name="e">An <see cref="EditorSnapshotChangingEventArgs"/> that contains the event data.</param>
		protected virtual void OnDocumentTextChanging(SyntaxEditor editor, EditorSnapshotChangingEventArgs e) {
		}

		/// <summary>
		/// Handles when a session is beginning to open.
		/// </summary>
		/// <param name="session">The session that is beginning to open.</param>
		/// <returns>
		/// <see langword="true"/> if the session should open; otherwise, <see langword="false"/>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// The <paramref name="session"/> parameter is <see langword="null"/>.
		/// </exception>
		protected virtual bool OnSessionOpening(ICompletionSession session) {
			// The session must be non-null because SortItems is called on it unconditionally.
			if (session == null)
				throw new ArgumentNullException(nameof(session));

			// Sort items
			session.SortItems();

			// Returning false here stops RequestSession from opening the session even when it has
			// items. Overrides can use this to veto a session after adjusting it.
			return true;
		}

		/// <summary>
		/// Adds resolved fields as completion items to be shown.
		/// </summary>
		/// <param name="completionItems">The collection of completion items being built.</param>
		/// <param name="highlightingStyleRegistry">The <see cref="IHighlightingStyleRegistry"/> for styling display text.</param>
		/// <param name="result">The result.</param>
		private bool AddResult(Dictionary<string, ICompletionItem> completionItems, IHighlightingStyleRegistry highlightingStyleRegistry, IFieldResolverResult result) {
			// Results without a resolved field are dropped, and the false return keeps the
			// matching filter button from being counted.
			if (result.Field == null)
				return false;

			var name = result.Name;
			if (string.IsNullOrEmpty(name))
				return false;

			// Keying by name means a later result with the same name replaces an earlier one of
			// any kind. For example, a variable "x" resolved after a field "x" leaves only the
			// variable item.
			completionItems[name] = new CompletionItem(name, new CommonImageSourceProvider(CommonImageKind.Property), new FieldToDisplayTextContentProvider(highlightingStyleRegistry, result, false, DocstringDisplayMode), name, null, result);
			return true;
		}

		/// <summary>
		/// Adds resolved functions as completion items to be shown.
		/// </summary>
		/// <param name="completionItems">The collection of completion items being built.</param>
		/// <param name="highlightingStyleRegistry">The <see cref="IHighlightingStyleRegistry"/> for styling display text.</param>
		/// <param name="result">The result.</param>
		private bool AddResult(Dictionary<string, ICompletionItem> completionItems, IHighlightingStyleRegistry highlightingStyleRegistry, IFunctionResolverResult result) {
			if (result.Function == null)
				return false;

			var name = result.Name;
			if (string.IsNullOrEmpty(name))
				return false;

			// Non-public functions get the internal method icon so they can be told apart in the
			// list.
			completionItems[name] = new CompletionItem(name, new CommonImageSourceProvider(result.Function.IsPublic ? CommonImageKind.Method : CommonImageKind.MethodInternal), new FunctionToDisplayTextContentProvider(highlightingStyleRegistry, result, false, DocstringDisplayMode), name, null, result);
			return true;
		}

		/// <summary>
		/// Adds a keyword completion item.
		/// </summary>
		/// <param name="completionItems">The collection of completion items being built.</param>
		/// <param name="keyword">The keyword.</param>
		private static void AddResult(Dictionary<string, ICompletionItem> completionItems, string keyword) {
			// Keyword items carry no description provider and no tag. The Keywords filter
			// therefore tests the image kind instead of the tag.
			completionItems[keyword] = new CompletionItem(keyword, new CommonImageSourceProvider(CommonImageKind.Keyword), null, keyword, null, null);
		}

		/// <summary>
		/// Adds resolved keywords as completion items to be shown.
		/// </summary>
		/// <param name="completionItems">The collection of completion items being built.</param>
		/// <param name="context">The context.</param>
		/// <returns>
		/// <see langword="true"/> if keywords were added; otherwise, <see langword="false"/>.
		/// </returns>
		private static bool AddKeywordResults(Dictionary<string, ICompletionItem> completionItems, IPythonContext context) {
			// The context and its location must not be null when this method runs.
			var resultSet = false;
			var isValid = false;
			var detected = false;

			// Provide basic keywords
			if ((context == null) || (context.Location == null)) {
				resultSet = true;
			}
			// isValid is never set, so the literal keywords False, None and True follow exactly
			// the same condition as resultSet.
			if (resultSet || isValid) {
				AddResult(completionItems, KeywordLists.Python33.False);
				AddResult(completionItems, KeywordLists.Python33.None);
				AddResult(completionItems, KeywordLists.Python33.True);
				detected = true;
			}

			if (resultSet) {
				AddResult(completionItems, KeywordLists.Python33.And);
				AddResult(completionItems, KeywordLists.Python33.As);
				AddResult(completionItems, KeywordLists.Python33.Assert);
				AddResult(completionItems, KeywordLists.Python33.Break);
				AddResult(completionItems, KeywordLists.Python33.Class);
				AddResult(completionItems, KeywordLists.Python33.Continue);
				AddResult(completionItems, KeywordLists.Python33.Def);
				AddResult(completionItems, KeywordLists.Python33.Del);
				AddResult(completionItems, KeywordLists.Python33.Elif);
				AddResult(completionItems, KeywordLists.Python33.Else);
				AddResult(completionItems, KeywordLists.Python33.Except);
				AddResult(completionItems, KeywordLists.Python33.Finally);
				AddResult(completionItems, KeywordLists.Python33.For);
				AddResult(completionItems, KeywordLists.Python33.From);
				AddResult(completionItems, KeywordLists.Python33.Global);
				AddResult(completionItems, KeywordLists.Python33.If);
				AddResult(completionItems, KeywordLists.Python33.Import);
				AddResult(completionItems, KeywordLists.Python33.In);
				AddResult(completionItems, KeywordLists.Python33.Is);
				AddResult(completionItems, KeywordLists.Python33.Lambda);
				AddResult(completionItems, KeywordLists.Python33.Nonlocal);
				AddResult(completionItems, KeywordLists.Python33.Not);
				AddResult(completionItems, KeywordLists.Python33.Or);
				AddResult(completionItems, KeywordLists.Python33.Pass);
				AddResult(completionItems, KeywordLists.Python33.Raise);
				AddResult(completionItems, KeywordLists.Python33.Return);
				AddResult(completionItems, KeywordLists.Python33.Try);
				AddResult(completionItems, KeywordLists.Python33.While);
				AddResult(completionItems, KeywordLists.Python33.Yield);
				detected = true;
			}

			// The return value is true only when at least one keyword was written into the
			// dictionary. It decides whether the Keywords filter button appears.
			return detected;
		}

		/// <summary>
		/// Adds resolved modules as completion items to be shown.
		/// </summary>
		/// <param name="completionItems">The collection of completion items being built.</param>
		/// <param name="highlightingStyleRegistry">The <see cref="IHighlightingStyleRegistry"/> for styling display text.</param>
		/// <param name="result">The result.</param>
		private static bool AddResult(Dictionary<string, ICompletionItem> completionItems, IHighlightingStyleRegistry highlightingStyleRegistry, IModuleResolverResult result) {
			if (result.Module == null)
				return false;

			var name = result.Name;
			if (string.IsNullOrEmpty(name))
				return false;

			completionItems[name] = new CompletionItem(name, new CommonImageSourceProvider(CommonImageKind.Module), new ModuleToDisplayTextContentProvider(highlightingStyleRegistry, result, false), name, null, result);
			return true;
		}

		/// <summary>
		/// Adds resolved packages as completion items to be shown.
		/// </summary>
		/// <param name="completionItems">The collection of completion items being built.</param>
		/// <param name="highlightingStyleRegistry">The <see cref="IHighlightingStyleRegistry"/> for styling display text.</param>
		/// <param name="result">The result.</param>
		private static bool AddResult(Dictionary<string, ICompletionItem> completionItems, IHighlightingStyleRegistry highlightingStyleRegistry, IPackageResolverResult result) {
			if (result.Package == null)
				return false;

			var name = result.Name;
			if (string.IsNullOrEmpty(name))
				return false;

			completionItems[name] = new CompletionItem(name, new CommonImageSourceProvider(CommonImageKind.Namespace), new PackageToDisplayTextContentProvider(highlightingStyleRegistry, result, false), name, null, result);
			return true;
		}

		/// <summary>
		/// Adds resolved parameters as completion items to be shown.
		/// </summary>
		/// <param name="completionItems">The collection of completion items being built.</param>
		/// <param name="highlightingStyleRegistry">The <see cref="IHighlightingStyleRegistry"/> for styling display text.</param>
		/// <param name="result">The result.</param>
		private static bool AddResult(Dictionary<string, ICompletionItem> completionItems, IHighlightingStyleRegistry highlightingStyleRegistry, IParameterResolverResult result) {
			if (result.Parameter == null)
				return false;

			var name = result.Name;
			if (string.IsNullOrEmpty(name))
				return false;

			completionItems[name] = new CompletionItem(name, new CommonImageSourceProvider(CommonImageKind.MembersGroup), new ParameterContentProvider(highlightingStyleRegistry, result, false), name, null, result);
			return true;
		}

		/// <summary>
		/// Adds resolved types as completion items to be shown.
		/// </summary>
		/// <param name="completionItems">The collection of completion items being built.</param>
		/// <param name="highlightingStyleRegistry">The <see cref="IHighlightingStyleRegistry"/> for styling display text.</param>
		/// <param name="result">The result.</param>
		private bool AddResult(Dictionary<string, ICompletionItem> completionItems, IHighlightingStyleRegistry highlightingStyleRegistry, ITypeResolverResult result) {
			if (result.Type == null)
				return false;

			var name = result.Name;
			if (string.IsNullOrEmpty(name))
				return false;

			// Non-public types get the internal class icon, mirroring the icon choice for
			// functions.
			completionItems[name] = new CompletionItem(name, new CommonImageSourceProvider(result.Type.IsPublic ? CommonImageKind.Class : CommonImageKind.ClassInternal), new TypeContentProvider(highlightingStyleRegistry, result, false, DocstringDisplayMode), name, null, result);
			return true;
		}

		/// <summary>
		/// Adds resolved variables as completion items to be shown.
		/// </summary>
		/// <param name="completionItems">The collection of completion items being built.</param>
		/// <param name="highlightingStyleRegistry">The <see cref="IHighlightingStyleRegistry"/> for styling display text.</param>
		/// <param name="result">The result.</param>
		private static bool AddResult(Dictionary<string, ICompletionItem> completionItems, IHighlightingStyleRegistry highlightingStyleRegistry, IVariableResolverResult result) {
			if (result.Variable == null)
				return false;

			var name = result.Name;
			if (string.IsNullOrEmpty(name))
				return false;

			// Constant variables get a distinct icon. All other variables share the property icon
			// used for fields.
			completionItems[name] = new CompletionItem(name, new CommonImageSourceProvider(result.Variable.IsConstant ? CommonImageKind.Constant : CommonImageKind.Property), new VariableContentProvider(highlightingStyleRegistry, result, false), name, null, result);
			return true;
		}

		/// <summary>
		/// Requests that an <see cref="ICompletionSession"/> be opened showing a set of items matching the specified criteria.
		/// </summary>
		/// <param name="view">The <see cref="IEditorView"/> on which to base the completion session.</param>
		/// <param name="canCommitWithoutPopup">
		/// <see langword="true"/> if the completion session can be committed without being displayed to the user if
		/// there is only one item in the session; otherwise <see langword="false"/>.
		/// </param>
		/// <returns>
		/// <see langword="true"/> if the completion session was opened; otherwise <see langword="false"/>.
		/// </returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
		public override bool RequestSession(IEditorView view, bool canCommitWithoutPopup) {
			// With no view, there is nothing to anchor a session to, so the request fails quietly
			// instead of throwing.
			if (view == null)
				return false;

			// Create the context
			var context = this.CreateContext(view);
			// A derived CreateContext may return null, which also suppresses the session.
			if (context == null) return false;

			// Ignore if context indicates comment/literal string
			if (context.Location != null) {
				// No completion is offered inside comments or string literals, even when
				// completion is requested explicitly.
				if ((context.Location == PythonContextLocations.Comment) || (context.Location == PythonContextLocations.LiteralString)) return false;
			}

			// Add items
			var completionItems = new Dictionary<string, ICompletionItem>();
			// This second check covers a dot typed after a string literal, such as "abc". in
			// Python. String kinds return early, while any other literal kind falls through to
			// resolution.
			var textTargetExpression = context.TargetExpression as LiteralExpression;
			if (textTargetExpression != null) {
				switch (textTargetExpression.Kind) {
					case LiteralExpressionKind.Bytes:
					case LiteralExpressionKind.SingleQuoteLongString:
					case LiteralExpressionKind.SingleQuoteString:
					case LiteralExpressionKind.ConcatenatedString:
					case LiteralExpressionKind.DoubleQuoteLongString:
					case LiteralExpressionKind.DoubleQuoteString:
						return false;
				}
			}

#pragma warning disable 618

			// Resolution uses a member marked obsolete, which is why warning 618 is disabled
			// around this block.
			var resolverResultSet = context.Resolve();
			if ((resolverResultSet == null) || (resolverResultSet.Results == null))
				return false;

			var isPackageDetected = false;
			var isModuleDetected = false;
			var isTypeDetected = false;
			var isFunctionDetected = false;
			var isFunctionResultDetected = false;
			var isParameterDetected = false;
			var isVariableDetected = false;

			var highlightingStyleRegistry = view.HighlightingStyleRegistry;
			var shouldSkipPrimitives = false;
			foreach (var result in resolverResultSet.Results) {
				if (!shouldSkipPrimitives) {
					// A single result named with the "System." prefix is enough to add the Public
					// and All tabs later. Once the flag is set, the check is skipped for the rest
					// of the results.
					if ((result != null) && (result.Name != null) && result.Name.StartsWith("System.", StringComparison.Ordinal))
						shouldSkipPrimitives = true;
				}

				// Each result is matched against one kind at most, tested in this order, with
				// continue preventing a second match. Reordering the checks matters only if a
				// result implements more than one interface.
				var packageResult = result as IPackageResolverResult;
				if (packageResult != null) {
					isPackageDetected |= AddResult(completionItems, highlightingStyleRegistry, packageResult);
					continue;
				}

				var moduleResult = result as IModuleResolverResult;
				if (moduleResult != null) {
					isModuleDetected |= AddResult(completionItems, highlightingStyleRegistry, moduleResult);
					continue;
				}

				var typeResult = result as ITypeResolverResult;
				if (typeResult != null) {
					isTypeDetected |= AddResult(completionItems, highlightingStyleRegistry, typeResult);
					continue;
				}

				var fieldResult = result as IFieldResolverResult;
				if (fieldResult != null) {
					// Fields set the flag that drives the Variables filter, because that filter
					// keeps fields, parameters and variables together.
					isFunctionResultDetected |= AddResult(completionItems, highlightingStyleRegistry, fieldResult);
					continue;
				}

				var functionResult = result as IFunctionResolverResult;
				if (functionResult != null) {
					isFunctionDetected |= AddResult(completionItems, highlightingStyleRegistry, functionResult);
					continue;
				}

				var parameterResult = result as IParameterResolverResult;
				if (parameterResult != null) {
					isParameterDetected |= AddResult(completionItems, highlightingStyleRegistry, parameterResult);
					continue;
				}

				var variableResult = result as IVariableResolverResult;
				if (variableResult != null) {
					isVariableDetected |= AddResult(completionItems, highlightingStyleRegistry, variableResult);
					continue;
				}
			}

			var isKeywordDetected = false;
			// Keywords are offered only when there is no target expression. After a dot, only
			// members of the target are listed.
			if (context.TargetExpression == null) {
				isKeywordDetected |= AddKeywordResults(completionItems, context);
			}

			var completionSession = new CompletionSession();
			completionSession.CanCommitWithoutPopup = canCommitWithoutPopup;
			completionSession.CanFilterUnmatchedItems = true;
			// Typing "." commits the selected item and then continues, so a chain such as a.b. can
			// be completed step by step.
			completionSession.CommitCharacters = new CharClass(@".");
			completionSession.Context = context;
			completionSession.MatchOptions = CompletionMatchOptions.UseAcronyms | CompletionMatchOptions.UseShorthand;

			// Every filter shortcut uses Alt plus a letter: V, F, C, M, P, K, B and A.
			var ctrlKeyModifier = ModifierKeys.Alt;
			if (isVariableDetected || isParameterDetected || isFunctionResultDetected) {
				completionSession.Filters.Add(new CompletionFilter("Variables", delegate (ICompletionSession mysession, ICompletionItem item) {
					// The tag of each item is the resolver result passed to its CompletionItem, so
					// type tests on the tag select items by kind.
					if ((item.Tag is IFieldResolverResult) || (item.Tag is IParameterResolverResult) || (item.Tag is IVariableResolverResult)) return CompletionFilterResult.Keep; else return CompletionFilterResult.Remove;
				}) {
					DisplayMode = CompletionFilterDisplayMode.ToggleButton,
					GroupName = "Default",
					ToolTip = SR.GetString(SRName.IntelliPromptCompletionFilterButtonVariablesToolTip),
					Content = new CommonImageSourceProvider(CommonImageKind.MembersGroup).GetImageSource(),
					KeyGesture = new KeyGesture(Key.V, ctrlKeyModifier),
				});
			}

			if (isFunctionDetected) {
				completionSession.Filters.Add(new CompletionFilter("Functions", delegate (ICompletionSession mysession, ICompletionItem item) {
					if (item.Tag is IFunctionResolverResult) return CompletionFilterResult.Keep; else return CompletionFilterResult.Remove;
				}) {
					DisplayMode = CompletionFilterDisplayMode.ToggleButton,
					GroupName = "Default",
					ToolTip = SR.GetString(SRName.IntelliPromptCompletionFilterButtonFunctionsToolTip),
					Content = new CommonImageSourceProvider(CommonImageKind.Method).GetImageSource(),
					KeyGesture = new KeyGesture(Key.F, ctrlKeyModifier),
				});
			}

			if (isTypeDetected) {
				completionSession.Filters.Add(new CompletionFilter("Types", delegate (ICompletionSession mysession, ICompletionItem item) {
					if (item.Tag is ITypeResolverResult) return CompletionFilterResult.Keep; else return CompletionFilterResult.Remove;
				}) {
					DisplayMode = CompletionFilterDisplayMode.ToggleButton,
					GroupName = "Default",
					ToolTip = SR.GetString(SRName.IntelliPromptCompletionFilterButtonClassesToolTip),
					Content = new CommonImageSourceProvider(CommonImageKind.Class).GetImageSource(),
					KeyGesture = new KeyGesture(Key.C, ctrlKeyModifier),
				});
			}

			if (isModuleDetected) {
				completionSession.Filters.Add(new CompletionFilter("Modules", delegate (ICompletionSession mysession, ICompletionItem item) {
					if (item.Tag is IModuleResolverResult) return CompletionFilterResult.Keep; else return CompletionFilterResult.Remove;
				}) {
					DisplayMode = CompletionFilterDisplayMode.ToggleButton,
					GroupName = "Default",
					ToolTip = SR.GetString(SRName.IntelliPromptCompletionFilterButtonModulesToolTip),
					Content = new CommonImageSourceProvider(CommonImageKind.Module).GetImageSource(),
					KeyGesture = new KeyGesture(Key.M, ctrlKeyModifier),
				});
			}

			if (isPackageDetected) {
				completionSession.Filters.Add(new CompletionFilter("Packages", delegate (ICompletionSession mysession, ICompletionItem item) {
					if (item.Tag is IPackageResolverResult) return CompletionFilterResult.Keep; else return CompletionFilterResult.Remove;
				}) {
					DisplayMode = CompletionFilterDisplayMode.ToggleButton,
					GroupName = "Default",
					ToolTip = SR.GetString(SRName.IntelliPromptCompletionFilterButtonPackagesToolTip),
					Content = new CommonImageSourceProvider(CommonImageKind.Namespace).GetImageSource(),
					KeyGesture = new KeyGesture(Key.P, ctrlKeyModifier),
				});
			}

			if (isKeywordDetected) {
				completionSession.Filters.Add(new CompletionFilter("Keywords", delegate (ICompletionSession mysession, ICompletionItem item) {
					// This cast assumes every item's image provider is a
					// CommonImageSourceProvider, which holds for all items built in this class.
					if (((CommonImageSourceProvider)item.ImageSourceProvider).ImageKind == CommonImageKind.Keyword) return CompletionFilterResult.Keep; else return CompletionFilterResult.Remove;
				}) {
					DisplayMode = CompletionFilterDisplayMode.ToggleButton,
					GroupName = "Default",
					ToolTip = SR.GetString(SRName.IntelliPromptCompletionFilterButtonKeywordsToolTip),
					Content = new CommonImageSourceProvider(CommonImageKind.Keyword).GetImageSource(),
					KeyGesture = new KeyGesture(Key.K, ctrlKeyModifier),
				});
			}

			// A single kind filter would toggle the whole list on and off, so it is removed. The
			// buttons appear only when there are at least two kinds to choose between.
			if (completionSession.Filters.Count == 1)
				completionSession.Filters.Clear();

			// These tabs are added after the single-filter check, so they are never cleared by it.
			if (shouldSkipPrimitives) {
				completionSession.Filters.Add(new CompletionFilter("Public", delegate (ICompletionSession mysession, ICompletionItem item) {
					// The Public tab filters on the item text. Items with null text are kept.
					if ((item.Text == null) || !item.Text.StartsWith("System.", StringComparison.Ordinal))
						return CompletionFilterResult.Keep;
					else
						return CompletionFilterResult.Remove;
				}) {
					DisplayMode = CompletionFilterDisplayMode.Tab,
					ToolTip = SR.GetString(SRName.IntelliPromptCompletionFilterTabPublicText),
					Content = SR.GetString(SRName.IntelliPromptCompletionFilterTabPublicText),
					KeyGesture = new KeyGesture(Key.B, ctrlKeyModifier),
				});
				completionSession.Filters.Add(new CompletionFilter("All", delegate (ICompletionSession mysession, ICompletionItem item) {
					return CompletionFilterResult.Keep;
				}) {
					// All is the tab selected at open, so every item is visible until the user
					// switches to Public.
					DisplayMode = CompletionFilterDisplayMode.TabSelected,
					ToolTip = SR.GetString(SRName.IntelliPromptCompletionFilterTabAllText),
					Content = SR.GetString(SRName.IntelliPromptCompletionFilterTabAllText),
					KeyGesture = new KeyGesture(Key.A, ctrlKeyModifier),
				});
			}

			// Add items
			using (var batch = completionSession.Items.CreateBatch())
				completionSession.Items.AddRange(from i in completionItems.Values where i != null select i);
			// OnSessionOpening runs, and sorts the items, before the count check. An empty session
			// is never opened, and the method then reports false.
			if ((this.OnSessionOpening(completionSession)) && (completionSession.Items.Count > 0)) {
				view.Scroller.ScrollToCaret();
				// When the context starts at a different offset than the caret, the session opens
				// over that range. This lets text already typed before the caret act as the
				// filter, for example the "pri" in "pri|".
				if ((context.InitializationSnapshotRange.HasValue) && (context.InitializationSnapshotRange.Value.StartOffset != context.SnapshotOffset.Offset)) {
					completionSession.Open(view, context.InitializationSnapshotRange.Value.TextRange);
				}
				else
					completionSession.Open(view);
				return true;
			}

			return false;
#pragma warning restore 618
		}
	}
}
