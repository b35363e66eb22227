using System.Runtime.CompilerServices;

// The program (Plugin) hands each plug-in the way to reach another plug-in (GetOtherPlugin).
[assembly: InternalsVisibleTo("VBOXFileProcessor")]
