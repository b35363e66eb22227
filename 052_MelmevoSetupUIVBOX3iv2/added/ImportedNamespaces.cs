// The setup UI's files import namespaces of a later layer of the set-up program that no file of the tree
// declares; the types they use from them are written in them, the rest are declared empty here.
namespace Melmevo.Windows { }
namespace Melmevo.VBox.Setup.Views { }
namespace Melmevo.DataSource.Win { }
namespace Melmevo.Core.DeviceProperties { }
namespace Melmevo.Core.Imu { }
namespace Melmevo.Controls { }
namespace Melmevo.Core.Win.Utilities.Extensions { }
namespace Melmevo.VBox { }
namespace FileRoutines { }
