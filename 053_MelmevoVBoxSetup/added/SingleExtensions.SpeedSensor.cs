using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The settings memory's single-precision values compared as the double ones are (the VB3i
    /// speed sensor module, 105, compares its stored serial output mode with it).
    /// </summary>
    public static class SingleExtensions
    {
        public static ValueIs Compare(this float value, double compareTo, double epsilon) => Melmevo.Core.Maths.Compare(value, compareTo, epsilon);
    }
}
