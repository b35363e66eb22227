/*
 * Declares an internal class that has no fields or methods.
 */
using Melmevo.DataTypes;
using Melmevo.DataTypes.CAN;


namespace Melmevo.FileRoutines.Melmevo_Data_Files
{
    internal class SaveMelmevoDataFile
    {
    }
}
