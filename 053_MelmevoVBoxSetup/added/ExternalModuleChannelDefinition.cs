using System.Collections.Generic;
using System.Windows.Threading;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A channel of a module reached over CAN by request and response identifiers (IMU, FIM,
    /// ADC, ...): its name, units, scale and offset, each of which may be read-only or hidden, the
    /// identifiers and whether they are extended, and the units the user may choose from.
    /// </summary>
    public class ExternalModuleChannelDefinition : BasePropertyChanged
    {
        private string name;
        private string units;
        private float scale;
        private float offset;
        private bool isLogged;
        private bool isScaleVisible = true;
        private bool isOffsetVisible = true;
        private List<string> availableUnits;

        public ExternalModuleChannelDefinition(string name, string units, float scale, float offset, uint? responseIdentifier, uint? requestIdentifier, bool isExtended, Dispatcher uiDispatcher)
            : this(name, false, units, false, scale, false, offset, false, responseIdentifier, requestIdentifier, isExtended, uiDispatcher, null, false)
        {
        }

        public ExternalModuleChannelDefinition(string name, bool isNameReadonly, string units, bool isUnitsReadonly, float scale, bool isScaleReadonly, float offset, bool isOffsetReadonly, uint? responseIdentifier, uint? requestIdentifier, bool isExtended, Dispatcher uiDispatcher, List<string> availableUnits, bool isLogged)
        {
            this.name = name;
            this.units = units;
            this.scale = scale;
            this.offset = offset;
            IsNameReadonly = isNameReadonly;
            IsUnitsReadonly = isUnitsReadonly;
            IsScaleReadonly = isScaleReadonly;
            IsOffsetReadonly = isOffsetReadonly;
            ResponseIdentifier = responseIdentifier;
            RequestIdentifier = requestIdentifier;
            IsExtended = isExtended;
            UiDispatcher = uiDispatcher;
            this.availableUnits = availableUnits;
            this.isLogged = isLogged;
        }

        public string Name
        {
            get => name;
            set
            {
                name = value;
                RaisePropertyChanged();
            }
        }

        public string Units
        {
            get => units;
            set
            {
                units = value;
                RaisePropertyChanged();
            }
        }

        public float Scale
        {
            get => scale;
            set
            {
                scale = value;
                RaisePropertyChanged();
            }
        }

        public float Offset
        {
            get => offset;
            set
            {
                offset = value;
                RaisePropertyChanged();
            }
        }

        public bool IsLogged
        {
            get => isLogged;
            set
            {
                isLogged = value;
                RaisePropertyChanged();
            }
        }

        public bool IsNameReadonly { get; protected set; }

        public bool IsUnitsReadonly { get; protected set; }

        public virtual bool IsScaleReadonly { get; protected set; }

        public virtual bool IsOffsetReadonly { get; protected set; }

        public virtual bool IsScaleVisible
        {
            get => isScaleVisible;
            set
            {
                isScaleVisible = value;
                RaisePropertyChanged();
            }
        }

        public virtual bool IsOffsetVisible
        {
            get => isOffsetVisible;
            set
            {
                isOffsetVisible = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>The identifier the module answers on, and the one it is asked on (null: not polled).</summary>
        public uint? ResponseIdentifier { get; }

        public uint? RequestIdentifier { get; }

        public bool IsExtended { get; set; }

        protected Dispatcher UiDispatcher { get; }

        /// <summary>The units the user may choose from (null: the units are typed).</summary>
        public List<string> AvailableUnits => availableUnits;

        protected void SetAvailableUnits(List<string> units)
        {
            availableUnits = units;
            RaisePropertyChanged(nameof(AvailableUnits));
        }
    }
}
