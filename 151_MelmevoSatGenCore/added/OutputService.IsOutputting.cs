namespace Melmevo.SatGen.Core
{
    public partial class OutputService
    {
        /// <summary>
        /// Whether an output runs: one is active from its start until it completes or fails.
        /// </summary>
        public bool IsOutputting => ActiveOutput != null;
    }
}
