// Namespaces that files of this plug-in import but from which they use no type; declaring them lets
// those using directives resolve.
namespace Melmevo.FileRoutines.ChannelProcessors { }
namespace Melmevo.FileRoutines.MapChannelNames { }
namespace Melmevo.WPF.Controls.Editors.SteppboxPicker { }
