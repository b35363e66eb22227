using System.Runtime.CompilerServices;

// The VBOX Test Suite program (015) drives the plug-ins' scan hooks (PluginServiceBase's ...Main
// members) from its session records distributor.
[assembly: InternalsVisibleTo("VBOXTestSuite")]
