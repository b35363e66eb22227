using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Melmevo.Tests")]
