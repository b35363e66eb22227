// Types that a using alias or a using static of the host window's view model names and from which
// it uses nothing (its .2 and .3 parts); declared here, in this assembly only, so that those
// directives resolve.
namespace Melmevo.ScreenCapture.DirectX
{
    internal static class DirectXScreenCapture
    {
    }
}

namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    internal class Message
    {
    }
}
