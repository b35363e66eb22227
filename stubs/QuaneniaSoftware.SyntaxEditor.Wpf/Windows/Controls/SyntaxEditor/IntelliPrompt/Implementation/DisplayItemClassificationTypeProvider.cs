// Stand-in for the QuaneniaSoftware SyntaxEditor's DisplayItemClassificationTypeProvider: the classification types that
// popups use to colour their text (keywords, identifiers, comments and the like), registered in the ambient registry.
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public class DisplayItemClassificationTypeProvider
    {
        private static readonly string[] Keys =
        {
            "DisplayItemComment", "DisplayItemIdentifier", "DisplayItemKeyword", "DisplayItemNumber",
            "DisplayItemOperator", "DisplayItemPunctuation", "DisplayItemString", "DisplayItemTypeName"
        };

        /// <summary>Registers each display item type that the registry does not hold yet.</summary>
        public void RegisterAll()
        {
            IHighlightingStyleRegistry registry = AmbientHighlightingStyleRegistry.Instance;
            foreach (string key in Keys)
            {
                if (registry.GetClassificationType(key) == null)
                {
                    registry.Register(new QuaneniaSoftware.Text.Implementation.ClassificationType(key), new HighlightingStyle());
                }
            }
        }
    }
}
