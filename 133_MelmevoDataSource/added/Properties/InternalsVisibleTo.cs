using System.Runtime.CompilerServices;

// These libraries and plug-ins name this library's Resources (captions and units of the calculated channels, channel and
// compass texts), which are internal here.
[assembly: InternalsVisibleTo("Melmevo.FileRoutines")]
[assembly: InternalsVisibleTo("Melmevo.NetworkComms")]
[assembly: InternalsVisibleTo("Melmevo.Libraries.Adas")]
[assembly: InternalsVisibleTo("Melmevo.WPF.Controls.CAN")]
[assembly: InternalsVisibleTo("Melmevo.VBOXTestSuite.PluginBase")]
[assembly: InternalsVisibleTo("Melmevo.VBoxFileProcessor.LaneDeparturePlugin")]
[assembly: InternalsVisibleTo("Melmevo.VBox.Setup.VBox05_100HzSpeedSensor")]
[assembly: InternalsVisibleTo("Melmevo.VBox.Setup.VB3iSpeedSensor")]
[assembly: InternalsVisibleTo("Melmevo.VBOXTestSuite.R139Test")]
[assembly: InternalsVisibleTo("Melmevo.VBOXTestSuite.BrakeTest")]
