// The tests reach the program's internal classes (its route applicator timer).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Melmevo.Tests")]
