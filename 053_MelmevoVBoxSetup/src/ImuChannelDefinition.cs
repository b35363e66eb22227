/*
 * Defines an IMU channel by passing every setting straight to the external-module base definition,
 * always with false as the final base argument. The shorter internal constructor marks name,
 * units, scale and offset as editable. The two setter methods let scale and offset be locked or
 * unlocked after construction.
 */
using System.Collections.Generic;
using System.Windows.Threading;

namespace Melmevo.VBox.Setup
{
    public class ImuChannelDefinition : ExternalModuleChannelDefinition
    {
        /// <summary>
        /// Forwards to the full constructor with all four readonly flags set to false.
        /// </summary>
        internal ImuChannelDefinition(string name, string units, float scale, float offset, uint? responseIdentifier, uint? requestIdentifier, bool isExtended, Dispatcher uiDispatcher, List<string> availableUnits = null) : this(name, false, units, false, scale, false, offset, false, responseIdentifier, requestIdentifier, isExtended, uiDispatcher, availableUnits)
        {
        }

        public ImuChannelDefinition(string name, bool isNameReadonly, string units, bool isUnitsReadonly, float scale, bool isScaleReadonly, float offset, bool isOffsetReadonly, uint? responseIdentifier, uint? requestIdentifier, bool isExtended, Dispatcher uiDispatcher, List<string> availableUnits = null) : base(name, isNameReadonly, units, isUnitsReadonly, scale, isScaleReadonly, offset, isOffsetReadonly, responseIdentifier, requestIdentifier, isExtended, uiDispatcher, availableUnits, false)
        {
        }

        public void SetIsOffsetReadonly(bool isReadonly)
        {
            IsOffsetReadonly = isReadonly;
        }

        public void SetIsScaleReadonly(bool isReadonly)
        {
            IsScaleReadonly = isReadonly;
        }
    }
}
