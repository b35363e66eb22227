/*
 * Holds a read-only pair of CAN request and response identifiers together with a flag for the
 * extended format. The private check methods clamp an identifier to the largest value its format
 * allows: 2047 for 11-bit standard identifiers and 536870911 for 29-bit extended ones.
 */
namespace Melmevo.VBox.Setup
{
    using Melmevo.Utilities;
    using System.Windows.Threading;

    public class RequestResponseIdentifier : BasePropertyChanged
    {
        private uint requestIdentifier;
        private uint responseIdentifier;
        private bool isExtended;
        private Dispatcher UiDispatcher;

        internal RequestResponseIdentifier(uint requestIdentifier, uint responseIdentifier, bool isExtended, Dispatcher uiDispatcher)
        {
            this.requestIdentifier = requestIdentifier;
            this.responseIdentifier = responseIdentifier;
            this.isExtended = isExtended;
            UiDispatcher = uiDispatcher;
        }

        public uint RequestIdentifier
        {
            get { return this.requestIdentifier; }
        }

        public uint ResponseIdentifier
        {
            get { return this.responseIdentifier; }
        }
        public bool IsExtended
        {
            get { return this.isExtended; }
        }

        private delegate void CheckValueDelegate();
        private void CheckRequestIdentifier()
        {
            // For example, with isExtended false a request identifier of 3000 exceeds 2047 and
            // becomes 2047, while 2000 is left unchanged.
            if (this.requestIdentifier > (this.isExtended ? 536870911 : 2047))
            {
                this.requestIdentifier = this.isExtended ? 536870911u : 2047u;
            }
        }

        private void CheckResponseIdentifier()
        {
            if (this.responseIdentifier > (this.isExtended ? 536870911 : 2047))
            {
                this.responseIdentifier = this.isExtended ? 536870911u : 2047u;
            }
        }

        private void CheckValues()
        {
            // Applies the same clamp to both identifiers, each handled on its own, so one can be
            // clamped while the other stays as it was.
            if (this.responseIdentifier > (this.isExtended ? 536870911 : 2047))
            {
                this.responseIdentifier = this.isExtended ? 536870911u : 2047u;
            }

            if (this.requestIdentifier > (this.isExtended ? 536870911 : 2047))
            {
                this.requestIdentifier = this.isExtended ? 536870911u : 2047u;
            }
        }
    }
}
