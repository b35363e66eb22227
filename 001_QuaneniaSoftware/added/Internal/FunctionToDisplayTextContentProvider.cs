// The popup text of a function in the completion list: def, name and parameters (with * and ** as written), docstring and module path.
using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Languages.Python;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

namespace QuaneniaSoftware.Internal
{
    internal class FunctionToDisplayTextContentProvider : ContentProviderBase
    {
        private PythonDocstringDisplayMode docstringDisplayMode;
        private bool showSlots;
        private IFunctionResolverResult functionResult;

        public FunctionToDisplayTextContentProvider(IHighlightingStyleRegistry highlightingStyleRegistry, IFunctionResolverResult functionResult, bool showSlots, PythonDocstringDisplayMode docstringDisplayMode) : base(highlightingStyleRegistry)
        {
            if (functionResult == null)
                throw new ArgumentNullException("functionResult");
            this.functionResult = functionResult;
            this.showSlots = showSlots;
            this.docstringDisplayMode = docstringDisplayMode;
        }

        public override string GetHtmlSnippet()
        {
            IFunctionDefinition function = this.functionResult.Function;
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            if (this.showSlots)
            {
                ContentProviderBase.AppendLabel(builder, function.IsMethod ? "Method" : "Function");
                builder.Append(@"<br>");
            }
            builder.Append(@"<font color=""" + HtmlContentProvider.GetKeywordForegroundColor(this.GetStyleRegistry()).ToWebColor() + @""">def</font> ");
            builder.Append(HtmlContentProvider.Escape(function.Name));
            builder.Append("(");
            if (function.Parameters != null)
            {
                bool first = true;
                foreach (IParameterDefinition parameter in function.Parameters)
                {
                    if ((parameter == null) || string.IsNullOrEmpty(parameter.Name))
                        continue;
                    if (!first)
                        builder.Append(", ");
                    first = false;
                    if (parameter.IsDictionary)
                        builder.Append("**");
                    else if (parameter.IsTuple)
                        builder.Append("*");
                    builder.Append(HtmlContentProvider.Escape(parameter.Name));
                    if (parameter.IsOptional)
                        builder.Append("=...");
                }
            }
            builder.Append(")");
            base.AppendDocstring(builder, function.Docstring, this.docstringDisplayMode);
            base.AppendModulePath(builder, function.DeclaringModule);
            return builder.ToString();
        }
    }
}
