// The popup text of a field in the completion list, built like the parameter, type and variable popups beside it.
using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Languages.Python;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

namespace QuaneniaSoftware.Internal
{
    internal class FieldToDisplayTextContentProvider : ContentProviderBase
    {
        private PythonDocstringDisplayMode docstringDisplayMode;
        private bool showSlots;
        private IFieldResolverResult fieldResult;

        public FieldToDisplayTextContentProvider(IHighlightingStyleRegistry highlightingStyleRegistry, IFieldResolverResult fieldResult, bool showSlots, PythonDocstringDisplayMode docstringDisplayMode) : base(highlightingStyleRegistry)
        {
            if (fieldResult == null)
                throw new ArgumentNullException("fieldResult");
            this.fieldResult = fieldResult;
            this.showSlots = showSlots;
            this.docstringDisplayMode = docstringDisplayMode;
        }

        /// <summary>The field's declaring type and name, then its docstring and module path.</summary>
        public override string GetHtmlSnippet()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            if (this.showSlots)
            {
                ContentProviderBase.AppendLabel(builder, "Field");
                builder.Append(@"<br>");
            }
            if ((this.fieldResult.Field.DeclaringType != null) && !string.IsNullOrEmpty(this.fieldResult.Field.DeclaringType.Name))
            {
                builder.Append(@"<font color=""" + HtmlContentProvider.GetTypeNameForegroundColor(this.GetStyleRegistry()).ToWebColor() + @""">");
                builder.Append(HtmlContentProvider.Escape(this.fieldResult.Field.DeclaringType.Name));
                builder.Append(@"</font>.");
            }
            builder.Append(HtmlContentProvider.Escape(this.fieldResult.Field.Name));
            base.AppendDocstring(builder, this.fieldResult.Field.Docstring, this.docstringDisplayMode);
            base.AppendModulePath(builder, this.fieldResult.Field.DeclaringModule);
            return builder.ToString();
        }
    }
}
