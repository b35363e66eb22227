using System.Runtime.CompilerServices;

// The tests read and write the module's settings image through its model and section classes.
[assembly: InternalsVisibleTo("Melmevo.Tests")]
