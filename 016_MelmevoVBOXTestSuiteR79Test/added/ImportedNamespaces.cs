// Namespaces that files of this plug-in import but from which they use no type; declaring them lets
// those using directives resolve.
namespace Melmevo.TestConditions.Columns { }
namespace Melmevo.Utilities.WPF { }
namespace Melmevo.Windows.Presentation { }
namespace Melmevo.VBOXTestSuite.PluginBase2 { }
