namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// A satellite of a scenario (its PRN) and whether the user selected it; saved with the scenario.
    /// </summary>
    public class SatelliteData
    {
        public SatelliteData(int prn, bool selected = false)
        {
            Prn = prn;
            Selected = selected;
        }

        public int Prn { get; }

        public bool Selected { get; set; }
    }
}
