namespace Melmevo.VBOXTestSuite.R41Test
{
    public partial class R41TestViewModel
    {
        /// <summary>
        /// Heading at the start of the last completed run, which the service compares the next
        /// run's records with; null until a run completes in the current scan.
        /// </summary>
        internal double? LastHeading
        {
            get { return this.lastHeading; }
            set { this.lastHeading = value; }
        }
    }
}
