// The popup text of a package in the completion list: its name and directory.
using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

namespace QuaneniaSoftware.Internal
{
    internal class PackageToDisplayTextContentProvider : ContentProviderBase
    {
        private bool showSlots;
        private IPackageResolverResult packageResult;

        public PackageToDisplayTextContentProvider(IHighlightingStyleRegistry highlightingStyleRegistry, IPackageResolverResult packageResult, bool showSlots) : base(highlightingStyleRegistry)
        {
            if (packageResult == null)
                throw new ArgumentNullException("packageResult");
            this.packageResult = packageResult;
            this.showSlots = showSlots;
        }

        public override string GetHtmlSnippet()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            if (this.showSlots)
            {
                ContentProviderBase.AppendLabel(builder, "Package");
                builder.Append(@"<br>");
            }
            builder.Append(@"<font color=""" + HtmlContentProvider.GetKeywordForegroundColor(this.GetStyleRegistry()).ToWebColor() + @""">package</font> ");
            builder.Append(HtmlContentProvider.Escape(this.packageResult.Name ?? this.packageResult.Package.Name));
            if (!string.IsNullOrEmpty(this.packageResult.Package.Path))
                builder.Append(@"<br><font color=""" + HtmlContentProvider.GetNeutralForegroundColor(this.GetStyleRegistry()).ToWebColor() + @""">" + HtmlContentProvider.Escape(this.packageResult.Package.Path) + @"</font>");
            return builder.ToString();
        }
    }
}
