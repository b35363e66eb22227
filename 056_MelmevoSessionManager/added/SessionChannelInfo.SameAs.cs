using Melmevo.FileRoutines.MelmevoDataFile;

namespace Melmevo.SessionManager
{
    public partial class SessionChannelInfo
    {
        /// <summary>The file's channel definition stands for this channel.</summary>
        public bool SameAs(VbbFile.ChannelDefinition definition) => definition.SameAs(this.ToMelmevoChannel());
    }
}
