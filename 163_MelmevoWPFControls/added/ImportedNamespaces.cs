// Namespaces that files of this library import but from which they use no type; declaring them lets
// those using directives resolve.
namespace Melmevo.WPF.Controls.ProgressIndicator { }
namespace Melmevo.WPF.Controls.RulerControl { }
namespace Melmevo.WPF.Controls.CustomComponents { }
namespace Melmevo.WPF.Controls.ViewModel { }
namespace Melmevo.Core.Win.Model { }
namespace Melmevo.WPF.Utilities.Controls { }
namespace Melmevo.DataSource.Win { }
namespace Melmevo.DataSource.Win.Model.BespokeFile.Class { }
namespace Melmevo.DataSource.Win.View.Helpers { }
namespace Melmevo.UnitConverter { }
namespace Melmevo.LapRecord { }
namespace Melmevo.WPF.ManipulateBitmap { }
namespace Melmevo.Core.Reactive { }
namespace Melmevo.Core.ExtensionMethods { }
namespace Melmevo.Maths.KML { }

// Targets of using aliases that no code of the file reads (DrawingBoard.RotationAndCommands.xaml.cs:
// BitmapExt, Size; MapLayer.xaml.cs: GeoPoint). Declared here as namespaces, in this assembly only: as
// types in Melmevo.Maths/Melmevo.Core they would make Size/Point ambiguous in the many files that import
// those namespaces beside System.Windows.
namespace Melmevo.Maths.BitmapExt { }
namespace Melmevo.Maths.Size { }
namespace Melmevo.Core.Point { }
