/*
 * Builds the HTML shown in IntelliPrompt popups for resolved Python parameters, types and
 * variables. Each concrete provider keeps its resolver result and flags from its constructor and
 * overrides GetHtmlSnippet. That override writes font-tagged, Escape-passed text into a
 * StringBuilder, using the shared helpers AppendLabel, AppendDocstring and AppendModulePath.
 * Colors come from HtmlContentProvider lookups against the style registry passed to the base
 * constructor. GetContent is the entry point: it calls the override and wraps a non-empty snippet
 * in an HtmlContentProvider, together with any background color hint set beforehand.
 */
#define CODE_ANALYSIS

namespace QuaneniaSoftware.Internal
{
    using System;

    /// <summary>
    /// Popup content for a parameter: an optional localized prefix, an optional label line, then
    /// the parameter name, with no docstring or module path.
    /// </summary>
    internal class ParameterContentProvider : ContentProviderBase
    {
        /// <summary>
        /// When true, a label line followed by a break is written ahead of the name.
        /// </summary>
        private bool showSlots;
        private QuaneniaSoftware.Text.Languages.Python.Resolution.IParameterResolverResult parameterResult;

        public ParameterContentProvider(QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting.IHighlightingStyleRegistry highlightingStyleRegistry, QuaneniaSoftware.Text.Languages.Python.Resolution.IParameterResolverResult parameterResult, bool showSlots) : base(highlightingStyleRegistry)
        {
            // The result is required up front because GetHtmlSnippet reads its Parameter without
            // any further check.
            if (parameterResult == null)
            {
                throw new ArgumentNullException("parameterResult");
            }
            this.parameterResult = parameterResult;
            this.showSlots = showSlots;
        }

        public override string GetHtmlSnippet()
        {
            // The prefix is a localized resource string looked up through SR; when it is null or
            // empty, the whole colored prefix is skipped.
            string str = Products.SyntaxEditor.Addons.Python.SR.GetString(Products.SyntaxEditor.Addons.Python.SRName.IntelliPromptPopupContentParameterPrefix);
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            if (!string.IsNullOrEmpty(str))
            {
                // The prefix is drawn in the registry's neutral foreground color, converted by
                // ToWebColor into the font tag's color attribute.
                builder.Append(@"<font color=""" + Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider.GetNeutralForegroundColor(this.GetStyleRegistry()).ToWebColor() + @""">");
                builder.Append(Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider.Escape(str));
                builder.Append(@"</font>");
            }
            if (this.showSlots)
            {
                // AppendLabel writes the escaped "- " inside a font tag with a trailing space, and
                // the break puts the name on its own line.
                ContentProviderBase.AppendLabel(builder, @"- ");
                builder.Append(@"<br>");
            }
            builder.Append(Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider.Escape(this.parameterResult.Parameter.Name));
            return builder.ToString();
        }
    }

    /// <summary>
    /// Shared base for the popup providers: it holds the style registry and an optional background
    /// hint, and supplies the HTML helpers that subclasses call from GetHtmlSnippet.
    /// </summary>
    internal abstract class ContentProviderBase : Windows.Controls.SyntaxEditor.IntelliPrompt.IContentProvider
    {
        /// <summary>
        /// Null means no hint; the value is handed as is to the HtmlContentProvider built in
        /// GetContent.
        /// </summary>
        private Nullable<System.Windows.Media.Color> backgroundColorHint;
        private Windows.Controls.SyntaxEditor.Highlighting.IHighlightingStyleRegistry highlightingStyleRegistry;

        /// <summary>
        /// The registry is stored without a null check; every color lookup in the helpers and
        /// subclasses reads it back through GetStyleRegistry.
        /// </summary>
        protected ContentProviderBase(Windows.Controls.SyntaxEditor.Highlighting.IHighlightingStyleRegistry highlightingStyleRegistry)
        {
            this.SetStyleRegistry(highlightingStyleRegistry);
        }

        /// <summary>
        /// Appends a docstring below the current content as comment-colored text, with one escaped,
        /// trimmed line per source line and breaks between them; a null or empty docstring writes
        /// nothing.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId="QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider.Escape(System.String)")]
        protected void AppendDocstring(System.Text.StringBuilder builder, string docstring, Text.Languages.Python.PythonDocstringDisplayMode docstringDisplayMode)
        {
            if (string.IsNullOrEmpty(docstring))
            {
                return;
            }
            // Trimming first drops leading and trailing blank lines, and mapping CRLF and lone CR
            // to LF lets a single split on '\n' find every line ending.
            docstring = docstring.Trim().Replace("\r\n", "\n").Replace('\r', '\n');
            // A docstring made only of whitespace is empty after trimming and writes nothing, not
            // even the leading break.
            if (string.IsNullOrEmpty(docstring))
            {
                return;
            }
            string[] strArray = docstring.Split(new char[] { '\n' });
            if ((strArray == null) || (strArray.Length == 0))
            {
                return;
            }
            builder.Append(@"<br>");
            builder.Append(@"<font color=""" + Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider.GetCommentForegroundColor(this.GetStyleRegistry()).ToWebColor() + @""">");
            for (int index = 0; index < strArray.Length; index++)
            {
                string str2 = strArray[index].Trim();
                // In the default display mode the loop stops at the first blank line, so only the
                // opening paragraph shows, while other modes keep going. For the lines "Summary.",
                // "" and "Details", the default mode writes only Summary.; another mode writes
                // Summary., a break, the empty line, a break, then Details.
                if ((docstringDisplayMode == default(Text.Languages.Python.PythonDocstringDisplayMode)) && string.IsNullOrEmpty(str2))
                {
                    break;
                }
                // Breaks go between lines rather than before the first, because one break was
                // already written ahead of the font tag.
                if (index > 0)
                {
                    builder.Append(@"<br>");
                }
                builder.Append(Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider.Escape(str2));
            }
            builder.Append(@"</font>");
        }

        /// <summary>
        /// Writes the module path on a new line in the neutral color; a null module or an empty
        /// path writes nothing.
        /// </summary>
        protected void AppendModulePath(System.Text.StringBuilder builder, Text.Languages.Python.Reflection.IModuleReference module)
        {
            if ((module != null) && !string.IsNullOrEmpty(module.Path))
            {
                builder.Append(@"<br><font color=""" + Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider.GetNeutralForegroundColor(this.GetStyleRegistry()).ToWebColor() + @""">" + Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider.Escape(module.Path) + @"</font>");
            }
        }

        /// <summary>
        /// Empty or null text writes nothing; otherwise the text is escaped inside a font tag and
        /// followed by a space after the closing tag.
        /// </summary>
        protected static void AppendLabel(System.Text.StringBuilder builder, string text)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }
            if (!string.IsNullOrEmpty(text))
            {
                builder.Append(@"<font>");
                builder.Append(Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider.Escape(text));
                builder.Append(@"</font> ");
            }
        }

        public Nullable<System.Windows.Media.Color> GetBackgroundColorHint()
        {
            return this.backgroundColorHint;
        }

        public void SetBackgroundColorHint(Nullable<System.Windows.Media.Color> value)
        {
            this.backgroundColorHint = value;
        }

        /// <summary>
        /// Returns null when the snippet is null or empty; otherwise a new HtmlContentProvider is
        /// built from the snippet with the current background hint, and its content is returned.
        /// </summary>
        public object GetContent()
        {
            string htmlSnippet = this.GetHtmlSnippet();
            if (!string.IsNullOrEmpty(htmlSnippet))
            {
                return new Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider(htmlSnippet) { BackgroundColorHint = this.GetBackgroundColorHint() }.GetContent();
            }
            return null;
        }

        /// <summary>
        /// Each subclass builds its full HTML here, and GetContent calls it anew on each call, so
        /// the output follows the current result and registry.
        /// </summary>
        public abstract string GetHtmlSnippet();

        public Windows.Controls.SyntaxEditor.Highlighting.IHighlightingStyleRegistry GetStyleRegistry()
        {
            return this.highlightingStyleRegistry;
        }

        private void SetStyleRegistry(Windows.Controls.SyntaxEditor.Highlighting.IHighlightingStyleRegistry value)
        {
            this.highlightingStyleRegistry = value;
        }
    }

    /// <summary>
    /// Popup content for a type: an optional label line, then the escaped type name in the
    /// type-name color, followed by its docstring and declaring module path.
    /// </summary>
    internal class TypeContentProvider : ContentProviderBase
    {
        /// <summary>
        /// Passed to AppendDocstring, where the default value shows only the first paragraph and
        /// any other value shows the full text.
        /// </summary>
        private Text.Languages.Python.PythonDocstringDisplayMode docstringDisplayMode;
        private bool showSlots;
        private QuaneniaSoftware.Text.Languages.Python.Resolution.ITypeResolverResult typeResult;

        public TypeContentProvider(Windows.Controls.SyntaxEditor.Highlighting.IHighlightingStyleRegistry highlightingStyleRegistry, QuaneniaSoftware.Text.Languages.Python.Resolution.ITypeResolverResult typeResult, bool showSlots, Text.Languages.Python.PythonDocstringDisplayMode docstringDisplayMode) : base(highlightingStyleRegistry)
        {
            if (typeResult == null)
            {
                throw new ArgumentNullException("typeResult");
            }
            this.typeResult = typeResult;
            this.showSlots = showSlots;
            this.docstringDisplayMode = docstringDisplayMode;
        }

        public override string GetHtmlSnippet()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            if (this.showSlots)
            {
                // The label reads lowercase "class" for a public type and "Class" otherwise,
                // including when the result carries no Type.
                bool flag = (this.typeResult.Type != null) ? this.typeResult.Type.IsPublic : false;
                ContentProviderBase.AppendLabel(builder, flag ? "class" : "Class");
                builder.Append(@"<br>");
            }
            builder.Append(@"<font color=""" + Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider.GetKeywordForegroundColor(this.GetStyleRegistry()).ToWebColor() + "\">");
            builder.Append(@"<font color=""" + Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider.GetTypeNameForegroundColor(this.GetStyleRegistry()).ToWebColor() + @""">");
            // Type is checked here as in the label above, so a result with a null Type writes an
            // empty name and no docstring or module path.
            builder.Append(Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider.Escape((this.typeResult.Type != null) ? this.typeResult.Type.Name : string.Empty));
            builder.Append("</font>");
            base.AppendDocstring(builder, (this.typeResult.Type != null) ? this.typeResult.Type.Docstring : null, this.docstringDisplayMode);
            base.AppendModulePath(builder, (this.typeResult.Type != null) ? this.typeResult.Type.DeclaringModule : null);
            return builder.ToString();
        }
    }

    /// <summary>
    /// Popup content for a variable or constant: a localized prefix, an optional label line, then
    /// the escaped name and its declaring module path.
    /// </summary>
    internal class VariableContentProvider : ContentProviderBase
    {
        private bool showSlots;
        private QuaneniaSoftware.Text.Languages.Python.Resolution.IVariableResolverResult variableResult;

        public VariableContentProvider(Windows.Controls.SyntaxEditor.Highlighting.IHighlightingStyleRegistry highlightingStyleRegistry, QuaneniaSoftware.Text.Languages.Python.Resolution.IVariableResolverResult variableResult, bool showSlots) : base(highlightingStyleRegistry)
        {
            if (variableResult == null)
            {
                throw new ArgumentNullException("variableResult");
            }
            this.variableResult = variableResult;
            this.showSlots = showSlots;
        }

        public override string GetHtmlSnippet()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            // IsConstant picks both the prefix resource here and the label text below, so a
            // constant gets the constant prefix and the label Constant.
            string str = this.variableResult.Variable.IsConstant ? Products.SyntaxEditor.Addons.Python.SR.GetString(Products.SyntaxEditor.Addons.Python.SRName.IntelliPromptPopupContentConstantPrefix) : Products.SyntaxEditor.Addons.Python.SR.GetString(Products.SyntaxEditor.Addons.Python.SRName.IntelliPromptPopupContentVariablePrefix);
            if (!string.IsNullOrEmpty(str))
            {
                builder.Append(@"<font color=""" + Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider.GetNeutralForegroundColor(this.GetStyleRegistry()).ToWebColor() + @""">");
                builder.Append(Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider.Escape(str));
                builder.Append(@"</font>");
            }
            if (this.showSlots)
            {
                ContentProviderBase.AppendLabel(builder, this.variableResult.Variable.IsConstant ? "Constant" : "Variable");
                builder.Append(@"<br>");
            }
            builder.Append(Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider.Escape(this.variableResult.Variable.Name));
            // No docstring is written for variables; only the module path follows the name, and
            // only when the module has a non-empty path.
            base.AppendModulePath(builder, this.variableResult.Variable.DeclaringModule);
            return builder.ToString();
        }
    }
}
