// Namespaces that files of this plug-in import but from which they use no type; declaring them lets
// those using directives resolve.
namespace Melmevo.Core.LinkStatus { }
namespace Melmevo.Library.Common { }
namespace Melmevo.SessionManager.AbortableBackgroundWorker { }
namespace Melmevo.TestConditions.ExpressionBuilder { }
namespace Melmevo.VBOXTestSuite.DisplayOptions { }
namespace Melmevo.VBOXTestSuite.PluginBase.ResultModuleChannelName { }
