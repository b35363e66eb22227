using QuaneniaSoftware.Text.Tagging.Implementation;

namespace Melmevo.SatGen.SyntaxEditor
{
    /// <summary>
    /// The script editor's compilation error indicators, kept by the document's indicator manager.
    /// </summary>
    public class ErrorIndicatorTagger : IndicatorTagger<ErrorIndicatorTag>
    {
    }
}
