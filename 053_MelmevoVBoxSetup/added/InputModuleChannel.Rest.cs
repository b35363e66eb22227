using System;

namespace Melmevo.VBox.Setup
{
    public partial class InputModuleChannel
    {
        /// <summary>
        /// A channel of an input module, made as the module's other channels are (by index and
        /// the module's logging callback).
        /// </summary>
        public InputModuleChannel(int channelIndex, Func<CanModuleChannel, bool> isLoggingEnabled)
            : base(channelIndex, ModuleStatus.Detected, isLoggingEnabled, null)
        {
        }
    }
}
