// The setup UI's files import namespaces of a later layer of the set-up program that no file of the tree
// declares; the types they use from them are written in them, the rest are declared empty here.
namespace Melmevo.Setup.VBox4 { }
namespace Melmevo.Setup.ModulesBase { }
namespace Melmevo.DataManger { }
namespace Melmevo.UserControls { }
namespace Melmevo.WPF.Controls.Pages { }
namespace Melmevo.VBox.Setup.Controls { }
namespace Melmevo.WPF.Controls.CAN.Controls.Message { }
