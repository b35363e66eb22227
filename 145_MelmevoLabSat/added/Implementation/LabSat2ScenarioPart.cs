namespace Melmevo.LabSat.Implementation
{
    /// <summary>
    /// A part of a LabSat 2 partitioned scenario. Its samples are stored as a LabSat 1 part's; the
    /// recorder's identity and settings are those of the LabSat 2 it was opened with.
    /// </summary>
    internal class LabSat2ScenarioPart : LabSat1ScenarioPart, ILabSat2Scenario
    {
        public LabSat2ScenarioPart(ILabSat labSat, string filename, string lastScenarioName)
            : base(labSat, filename, lastScenarioName)
        {
        }

        private ILabSat2 LabSat2
        {
            get { return (ILabSat2)_labSat; }
        }

        public string Description { get; set; }

        public ChannelMode ChannelMode
        {
            get { return LabSat2.ChannelMode; }
        }

        public ChannelMode[] ChannelModeOptions
        {
            get { return LabSat2.ChannelModeOptions; }
        }

        public IUnitIdentification RecorderIdentification
        {
            get { return LabSat2.Identification; }
        }

        public IUnitConfiguration RecorderConfiguration
        {
            get { return LabSat2.UnitConfiguration; }
        }

        public IUserConfiguration RecorderUserConfiguration
        {
            get { return LabSat2.UserConfiguration; }
        }
    }
}
