using System.Runtime.CompilerServices;

// The tests hand a run the test setup's result as the grid does (TestRunResultBase.GotResult).
[assembly: InternalsVisibleTo("Melmevo.Tests")]
