using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The unit's real time clock.
    /// </summary>
    public class RealTimeClock : BasePropertyChanged
    {
        private readonly MelmevoModule module;
        private readonly bool flag;

        /// <summary>
        /// The clock of a unit module (VBOX III, VBOX3i robot). What the second argument selects
        /// is not in the tree (both callers pass false); it is kept with the module.
        /// </summary>
        public RealTimeClock(MelmevoModule module, bool flag)
        {
            this.module = module;
            this.flag = flag;
        }

        /// <summary>
        /// Called when the module is made; like the analogue inputs the clock is read when it is
        /// shown, so nothing is done here.
        /// </summary>
        internal void Create()
        {
        }
    }
}
