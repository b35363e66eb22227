using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Melmevo.FileRoutines;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// What the VBOX 3i v2 setup UI (052) asks of an API module while its channels are edited:
    /// the channels left unconfigured, the reset's confirmation text and two channels swapped.
    /// </summary>
    public abstract partial class VBoxApiModuleBase
    {
        /// <summary>
        /// Channels that are not configured (and were not just chosen) are no longer logged or
        /// sent; the module's channels are then written to the unit.
        /// </summary>
        public void CheckForNonConfiguredChannels(IEnumerable<IVBoxApiChannel> chosen, Dispatcher dispatcher)
        {
            var kept = new HashSet<IVBoxApiChannel>(chosen ?? Enumerable.Empty<IVBoxApiChannel>());
            void Clear()
            {
                foreach (var channel in Channels.Where(c => !c.IsConfiguredOk && !kept.Contains(c)))
                {
                    if (!ChannelsAreAlwaysLogged)
                    {
                        channel.IsBeingLogged = false;
                    }
                    channel.IsBeingSentOverCan = false;
                    channel.IsBeingSentOverSerial = false;
                }
            }

            if (dispatcher != null)
            {
                dispatcher.Invoke(Clear);
            }
            else
            {
                Clear();
            }
            WriteSettings();
        }

        /// <summary>The confirmation text of the module's reset.</summary>
        public string ResetMessage() => $"The channels of {VbbId.GetDescription(UnitType)} will be set back to their defaults.";

        /// <summary>The two channels exchange their places (and indexes) in the module; the channels are written to the unit.</summary>
        public void SwapChannels(VBoxApiCan02Channel first, VBoxApiCan02Channel second)
        {
            int i = Channels.IndexOf(first);
            int j = Channels.IndexOf(second);
            if (i < 0 || j < 0)
            {
                return;
            }

            byte index = first.Index;
            first.Index = second.Index;
            second.Index = index;
            Channels[i] = second;
            Channels[j] = first;
            WriteSettings();
        }
    }
}
