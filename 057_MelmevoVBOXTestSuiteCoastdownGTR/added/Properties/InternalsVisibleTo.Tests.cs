using System.Runtime.CompilerServices;

// The tests split a coastdown speed range into its timed bands as the plug-in does (SpeedRange.BuildSpeedBreaks).
[assembly: InternalsVisibleTo("Melmevo.Tests")]
