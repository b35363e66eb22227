using System.Runtime.CompilerServices;

// the tests (tests/Melmevo.Tests) build the display module's wrappers over its API layout
[assembly: InternalsVisibleTo("Melmevo.Tests")]
