// Namespaces that files of this plug-in import but from which they use no type; declaring them lets
// those using directives resolve.
namespace Melmevo.VBOXTestSuite.PluginBase.Charts { }
namespace Melmevo.VBOXTestSuite.PluginBase.MapControl { }
