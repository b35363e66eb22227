using System.Runtime.CompilerServices;

// The set-up program's module base names this library's Resources (its file filters and settings
// file messages), which are internal here.
[assembly: InternalsVisibleTo("Melmevo.VBox.Setup")]

// The 5-100 Hz speed sensor module names its "all files" filter.
[assembly: InternalsVisibleTo("Melmevo.VBox.Setup.VBox05_100HzSpeedSensor")]
