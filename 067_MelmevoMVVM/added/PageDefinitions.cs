using System.Collections.ObjectModel;

namespace Melmevo.MVVM
{
    /// <summary>The pages of a <see cref="GenericEditControl"/>, in navigation order.</summary>
    public class PageDefinitions : ObservableCollection<PageDefinition>
    {
    }
}
