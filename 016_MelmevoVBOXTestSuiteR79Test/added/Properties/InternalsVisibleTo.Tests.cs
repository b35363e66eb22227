using System.Runtime.CompilerServices;

// The tests drive the lateral jerk smoother as the test service does (R79TestServiceBase).
[assembly: InternalsVisibleTo("Melmevo.Tests")]
