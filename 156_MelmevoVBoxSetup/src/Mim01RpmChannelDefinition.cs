/*
 * Describes an RPM channel of an external module, adding an edge setting and a
 * pulses-per-revolution count to the shared channel definition fields. The short constructor
 * forwards to the full one with every read-only flag false. The full constructor hands the common
 * values to the base class. Each property setter calls RaisePropertyChanged only when the stored
 * value really changes.
 */
using System.Collections.Generic;
using System.Windows.Threading;

namespace Melmevo.VBox.Setup
{
    public class Mim01RpmChannelDefinition : ExternalModuleChannelDefinition
    {
        private Edge edgeDetection;
        private ushort pulsesPerRevolution;

        public Mim01RpmChannelDefinition(string name, string units, float scale, float offset, uint responseIdentifier, uint requestIdentifier, bool isExtended, Edge edge, ushort ppr, Dispatcher uiDispatcher, List<string> availableUnits = null)
            : this(name, false, units, false, scale, false, offset, false, responseIdentifier, requestIdentifier, isExtended, edge, ppr, uiDispatcher, availableUnits)
        { }

        public Mim01RpmChannelDefinition(string name, bool isNameReadonly, string units, bool isUnitsReadonly, float scale, bool isScaleReadonly, float offset, bool isOffsetReadonly, uint responseIdentifier, uint requestIdentifier, bool isExtended, Edge edge, ushort ppr, Dispatcher uiDispatcher, List<string> availableUnits = null)
            : base(name, isNameReadonly, units, isUnitsReadonly, scale, isScaleReadonly, offset, isOffsetReadonly, responseIdentifier, requestIdentifier, isExtended, uiDispatcher, availableUnits, false)
        {
            this.edgeDetection = edge;
            // The count is stored as given, and zero is not rejected. Its range is limited only by
            // ushort, 0 to 65535.
            this.pulsesPerRevolution = ppr;
        }

        public Edge EdgeDetection
        {
            get
            {
                return this.edgeDetection;
            }

            set
            {
                // Skipping equal values means setting the same edge twice raises only one
                // notification.
                if (this.edgeDetection != value)
                {
                    this.edgeDetection = value;
                    this.RaisePropertyChanged("EdgeDetection");
                }
            }
        }

        public ushort PulsesPerRevolution
        {
            get
            {
                return this.pulsesPerRevolution;
            }

            set
            {
                // The same guard as EdgeDetection applies, so only a real change such as 1 to 2
                // notifies listeners.
                if (this.pulsesPerRevolution != value)
                {
                    this.pulsesPerRevolution = value;
                    this.RaisePropertyChanged("PulsesPerRevolution");
                }
            }
        }
    }
}
