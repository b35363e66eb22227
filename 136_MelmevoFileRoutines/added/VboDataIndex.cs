namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Column indexes of the standard channels in a data file (see vboDataIndex), with the
    /// multiplier that converts the speed quality channel's units.
    /// </summary>
    internal class VboDataIndex : vboDataIndex
    {
        internal double speedQualityMultiplier = 1.0;
    }
}
