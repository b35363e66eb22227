// Namespaces that files of this plug-in import but from which they use no type; declaring them lets
// those using directives resolve.
namespace Melmevo.DataSource.Win { }
namespace Melmevo.SessionManager.Reports.ReportData { }
namespace Melmevo.Utilities.SampleFilters { }
namespace Melmevo.Utillities { }
