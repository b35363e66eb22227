// Namespaces that files of this plug-in import but from which they use no type; declaring them lets
// those using directives resolve.
namespace Melmevo.FileRoutines.Data { }
namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis.Converters { }
namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis.ViewsModels { }
namespace Melmevo.WPF.Controls.Dialogs { }
namespace QuaneniaSoftware.Windows.Controls.Grids { }
