using Melmevo.Utilities;

namespace Melmevo.DataSource
{
    // A split that views show and edit tells them of its changes (the set-up modules' gates, e.g.
    // 117's VirtualGateDefinition, raise their width and validity through it).
    public partial class SplitPoint : BasePropertyChanged
    {
    }
}
