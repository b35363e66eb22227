using Melmevo.DataSource;
using Melmevo.FileRoutines.MelmevoDataFile.AscFile;

namespace Melmevo.SessionManager
{
    public partial class SessionChannelInfo
    {
        /// <summary>The logged property this channel reads, when it is a property of a log kept beside the file.</summary>
        internal AscPropertyDefinition AscPropertyDefinition { get; set; }

        /// <summary>Whether the channel reads a logged property (see <see cref="AscPropertyDefinition"/>).</summary>
        internal bool IsAscChannel => this.AscPropertyDefinition != null;

        internal SessionChannelInfo ToAscChannel() => this;

        /// <summary>
        /// The CAN signal the channel reads from the logs kept beside the file, with the bus it is
        /// logged on.
        /// </summary>
        internal CanFullSignal ToSignal()
        {
            if (this.AscSignal != null && this.AscSignal.Message == null)
            {
                this.AscSignal.Message = new CanSignalMessage(this.BusId);
            }

            return this.AscSignal;
        }
    }
}
