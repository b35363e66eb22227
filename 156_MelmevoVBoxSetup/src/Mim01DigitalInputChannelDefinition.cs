/*
 * Describes one digital input channel of an external module, adding an edge setting and a mode to
 * the shared channel definition fields. The short constructor forwards to the full one. The full
 * constructor passes name, units, scale, offset and identifiers to the base class and keeps the
 * edge, the mode and the list of allowed modes here. Mode and EdgeDetection call
 * RaisePropertyChanged only when their value actually changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace Melmevo.VBox.Setup
{
    public class Mim01DigitalInputChannelDefinition : ExternalModuleChannelDefinition
    {
        private Edge edgeDetection;
        private Mim01DigitalIoMode mode;

        /// <summary>
        /// Passes false for every read-only flag, so name, units, scale and offset all stay
        /// editable.
        /// </summary>
        public Mim01DigitalInputChannelDefinition(string name, string units, float scale, float offset, uint responseIdentifier, uint requestIdentifier, bool isExtended, Edge edge, Mim01DigitalIoMode mode, List<Mim01DigitalIoMode> availableModes, Dispatcher uiDispatcher, List<string> availableUnits = null)
            : this(name, false, units, false, scale, false, offset, false, responseIdentifier, requestIdentifier, isExtended, edge, mode, availableModes, uiDispatcher, availableUnits)
        { }

        public Mim01DigitalInputChannelDefinition(string name, bool isNameReadonly, string units, bool isUnitsReadonly, float scale, bool isScaleReadonly, float offset, bool isOffsetReadonly, uint responseIdentifier, uint requestIdentifier, bool isExtended, Edge edge, Mim01DigitalIoMode mode, List<Mim01DigitalIoMode> availableModes, Dispatcher uiDispatcher, List<string> availableUnits = null)
            : base(name, isNameReadonly, units, isUnitsReadonly, scale, isScaleReadonly, offset, isOffsetReadonly, responseIdentifier, requestIdentifier, isExtended, uiDispatcher, availableUnits, false)
        {
            this.edgeDetection = edge;
            this.mode = mode;
            // ReadOnlyCollection wraps the caller's list rather than copying it: later changes the
            // caller makes to that list still show through, but users of this property cannot add
            // or remove modes. A null list makes the wrapper throw.
            this.AvailableModes = new ReadOnlyCollection<Mim01DigitalIoMode>(availableModes);
        }
        
        public Mim01DigitalIoMode Mode
        {
            get
            {
                return this.mode;
            }

            set
            {
                // The equality guard keeps a same-value assignment from raising a change
                // notification. Mode is not checked against AvailableModes here.
                if (this.mode != value)
                {
                    this.mode = value;
                    this.RaisePropertyChanged("Mode");
                }
            }
        }

        public Edge EdgeDetection
        {
            get
            {
                return this.edgeDetection;
            }

            set
            {
                if (this.edgeDetection != value)
                {
                    this.edgeDetection = value;
                    this.RaisePropertyChanged("EdgeDetection");
                }
            }
        }

        public ReadOnlyCollection<Mim01DigitalIoMode> AvailableModes
        {
            get;
            // Only the constructor assigns this, so the collection object itself never changes
            // after construction.
            private set;
        }
    }
}
