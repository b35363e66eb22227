// The popup text of a module in the completion list: its name and path.
using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

namespace QuaneniaSoftware.Internal
{
    internal class ModuleToDisplayTextContentProvider : ContentProviderBase
    {
        private bool showSlots;
        private IModuleResolverResult moduleResult;

        public ModuleToDisplayTextContentProvider(IHighlightingStyleRegistry highlightingStyleRegistry, IModuleResolverResult moduleResult, bool showSlots) : base(highlightingStyleRegistry)
        {
            if (moduleResult == null)
                throw new ArgumentNullException("moduleResult");
            this.moduleResult = moduleResult;
            this.showSlots = showSlots;
        }

        public override string GetHtmlSnippet()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            if (this.showSlots)
            {
                ContentProviderBase.AppendLabel(builder, "Module");
                builder.Append(@"<br>");
            }
            builder.Append(@"<font color=""" + HtmlContentProvider.GetKeywordForegroundColor(this.GetStyleRegistry()).ToWebColor() + @""">module</font> ");
            builder.Append(HtmlContentProvider.Escape(this.moduleResult.Name ?? this.moduleResult.Module.Name));
            base.AppendModulePath(builder, this.moduleResult.Module);
            return builder.ToString();
        }
    }
}
