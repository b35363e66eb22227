// Namespaces that files of this plug-in import but from which they use no type; declaring them lets
// those using directives resolve.
namespace Melmevo.VBOXTestSuite.PluginBase.Collections { }
namespace Melmevo.SessionManager.ViewModel { }
namespace Melmevo.Maths.Win.Converters { }
namespace Melmevo.WPF.Utilities.Controls.Report { }
namespace Melmevo.TestConditions.Win { }
namespace Melmevo.VBOXTestSuite.PluginBase.Share { }
namespace Melmevo.VBOXTestSuite.PluginBase.Abstractions { }
namespace Melmevo.DataSource.Win { }
namespace Melmevo.VBOXTestSuite.PluginBase.Events { }
namespace Melmevo.DataSource.VehicleChannels { }
namespace Melmevo.Geographic { }
namespace Melmevo.Maths.Win { }
