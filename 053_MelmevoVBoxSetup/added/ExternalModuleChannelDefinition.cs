using System.Collections.Generic;
using System.Windows.Threading;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A channel of a module reached over CAN by request and response identifiers: name, units,
    /// scale and offset, each of which may be read-only.
    /// </summary>
    public class ExternalModuleChannelDefinition : BasePropertyChanged
    {
        public ExternalModuleChannelDefinition(string name, bool isNameReadonly, string units, bool isUnitsReadonly, float scale, bool isScaleReadonly, float offset, bool isOffsetReadonly, uint? responseIdentifier, uint? requestIdentifier, bool isExtended, Dispatcher uiDispatcher, List<string> availableUnits, bool isLogged)
        {
        }
    }
}
