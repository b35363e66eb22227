namespace Melmevo.FileRoutines.MelmevoDataFile
{
    public partial class MelmevoDataFile
    {
        /// <summary>The name a centreline deviation channel gets in a sample when none is set.</summary>
        public const string CentrelineDeviationChannelDefaultName = "Centreline Deviation";
    }
}
