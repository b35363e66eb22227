// Namespaces that files of this plug-in import but from which they use no type; declaring them lets
// those using directives resolve.
namespace Melmevo.VBOXTestSuite.PluginBase.Report { }
namespace Melmevo.VBOXTestSuite.PluginBase.Utilities { }
namespace Melmevo.VBOXTestSuite.PluginBase.WPFConverters { }
namespace Melmevo.VBOXTestSuite.PluginBase.CalibrationSupportEnums { }
namespace Melmevo.Maths.Unit { }
namespace Melmevo.Maths.Graphing { }
