// Stand-in for the QuaneniaSoftware SyntaxEditor's IndicatorQuickInfoProvider: hovering over an indicator (an error mark,
// say) shows the indicator's content.
using System;
using System.Collections.Generic;
using System.Linq;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Tagging;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public class IndicatorQuickInfoProvider : QuickInfoProviderBase
    {
        protected override IEnumerable<Type> ContextTypes => new[] { typeof(TagSnapshotRange<IIndicatorTag>) };

        public override object GetContext(IEditorView view, int offset)
        {
            IEditorDocument document = view?.SyntaxEditor?.Document;
            return document?.IndicatorManager.GetIndicatorsAt(view.CurrentSnapshot, offset).FirstOrDefault(r => r.Tag.ContentProvider != null);
        }

        protected override bool RequestSession(IEditorView view, object context)
        {
            if (!(context is TagSnapshotRange<IIndicatorTag> range))
            {
                return false;
            }

            var session = new QuickInfoSession { Context = context, Content = range.Tag.ContentProvider.GetContent() };
            session.Open(view, range.SnapshotRange.TextRange);
            return true;
        }
    }
}
