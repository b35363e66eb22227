namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class PluginServiceBase
    {
    }
}
