using System.Linq;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Helper class to group up multi-channel External Module channels, ie AdBlue
    /// </summary>
    public class MuiltChannelRequestResponseIdentifier : BasePropertyChanged
    {
        private uint requestIdentifier, responseIdentifier;

        /// <summary>
        /// Create a new MuiltChannelRequestResponseIdentifier from one or two channel definitions
        /// </summary>
        /// <param name="channel1">The first channel defintion</param>
        /// <param name="channel2">The second channel definition</param>
        /// <param name="responseIdentifier">The Response Identifier for this channel group</param>
        /// <param name="requestIdentifier">The Request Identifier for this channel grouo</param>
        public MuiltChannelRequestResponseIdentifier(ExternalModuleChannelDefinition channel1, ExternalModuleChannelDefinition channel2, uint responseIdentifier, uint requestIdentifier)
        {
            // Either channel may be stored as null here, but Description reads Channel1.Name
            // without a check, so only Channel2 may be left empty.
            Channel1 = channel1;
            Channel2 = channel2;
            this.requestIdentifier = requestIdentifier;
            this.responseIdentifier = responseIdentifier;
        }

        /// <summary>
        /// Get the description text for display ie "Channel1 and Channel2"
        /// </summary>
        public string Description
        {
            get
            {
                string description = Channel1.Name;
                // A null Channel2 marks a group of one channel, and then only the first name is
                // shown.
                if (Channel2 != null)
                {
                    description += " " + BaseModulesResources.And + " " + Channel2.Name;
                }
                return description;
            }
        }

        /// <summary>
        /// Get or set the Request Identifier
        /// </summary>
        public uint RequestIdentifier
        {
            get { return requestIdentifier; }
            set
            {
                // An equal value raises no PropertyChanged, so bindings are not refreshed for a
                // no-op assignment.
                if (requestIdentifier != value)
                {
                    requestIdentifier = value;
                    RaisePropertyChanged("RequestIdentifier");
                }
            }
        }

        /// <summary>
        /// Get or set the Response Identifier
        /// </summary>
        public uint ResponseIdentifier
        {
            get { return responseIdentifier; }
            set
            {
                if (responseIdentifier != value)
                {
                    responseIdentifier = value;
                    RaisePropertyChanged("ResponseIdentifier");
                }
            }
        }

        /// <summary>
        /// Both channels are fixed at construction and are only read by Description; the
        /// identifiers are the only settable state.
        /// </summary>
        private ExternalModuleChannelDefinition Channel1 { get; set; }
        private ExternalModuleChannelDefinition Channel2 { get; set; }
    }
}
