// Namespaces that files of this plug-in import but from which they use no type; declaring them lets
// those using directives resolve.
namespace Melmevo.Core.ISO8855 { }
namespace Melmevo.WPF.xaml.DashBoard { }
namespace Melmevo.WPF.xaml.Themes { }
