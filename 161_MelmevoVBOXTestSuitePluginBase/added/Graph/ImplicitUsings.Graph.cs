// Namespaces that the graph files use (LINQ, Monitor) without importing them: the project's implicit
// usings of the SDK, given here as global usings so that the files stay as they are.
global using System.Linq;
global using System.Threading;
