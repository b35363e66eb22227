/*
 * Declares an internal class with no fields, methods or tests.
 */
namespace Melmevo.FileRoutines.Melmevo_Data_File.Vbb_File.Tests
{
    internal class VbbFileTests
    {
    }
}
