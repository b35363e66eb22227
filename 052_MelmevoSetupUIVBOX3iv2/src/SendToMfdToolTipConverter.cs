/*
 * Builds the tooltip that explains why a pair's Send-to-MFD option is disabled. It takes the same
 * four bound values as SendToMfdIsEnabledConverter and calls its IsSendToMfdEnabled, so the
 * tooltip appears under the same rule that disables the option. When the option is enabled or the
 * inputs don't match, no reason lines are added. Otherwise a heading is followed by one line per
 * reason.
 */
using Melmevo.VBox.Setup;
using Melmevo.FileRoutines;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;
using Melmevo.SetupUI.VBOX3iv2.Properties;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.SetupUI.VBOX3iv2
{
    class SendToMfdToolTipConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {

            var error = new StringBuilder();
            if (values[0] is ModuleSetup moduleSetup && moduleSetup.Module is IVBoxApi module
                && values[1] is bool isBeingSentOverCan && values[2] is VBoxApiChannelPair pair && values[3] is VBoxApiModuleBase channelModule)
            {
                if (!SendToMfdIsEnabledConverter.IsSendToMfdEnabled(pair, module.Modules, module.MaximumNumberOfChannelPairsThatCanBeSentToDsp03
                    , channelModule.ChannelsAreAlwaysLogged, channelModule.NotFound))
                {
                    // For a pair that is already being sent, the reasons are each channel's other
                    // uses, with one line per channel.
                    if (pair.IsBeingSentOverCan)
                    {
                        // Appends to the shared builder; a null channel, or one with no listed
                        // use, adds nothing. For example, channel 2 with a log condition and an
                        // output gives the line "<Channel> 2 <LogCondition>, <Output>".
                        void AddChannelErrors(VBoxApiChannelBase channel, int index)
                        {
                            if (channel != null)
                            {
                                var errorList = new List<string>();

                                if (channel.IsBeingSentOverSerial)
                                    errorList.Add(BaseModulesResources.SendOverSerial ?? "");
                                if (channel.AdvancedLoggingUsage != AdvancedLoggingUsage.None)
                                    errorList.Add(Resources.LogCondition ?? "");
                                if (channel.CanPassThroughUsage != CanPassThroughUsage.None)
                                    errorList.Add(Resources.CanPassThrough ?? "");
                                if (channel.OutputConfigureUsage != OutputConfigureUsage.None)
                                    errorList.Add(Resources.Output ?? "");
                                if (errorList.Count > 0)
                                {
                                    error.AppendLine(string.Format("{0} {1} {2}", Resources.Channel, index, string.Join(", ", errorList)));
                                }

                            }
                        }
                        AddChannelErrors(pair.Channel1, 1);
                        AddChannelErrors(pair.Channel2, 2);
                    }
                    else
                    {
                        // Uses the same count as IsSendToMfdEnabled. At the limit, only the limit
                        // message is shown; otherwise each channel that isn't configured adds a
                        // line. A null channel counts as not configured, because the
                        // null-conditional yields null, which is not true.
                        if (module.Modules.Sum(m => m.PairedChannels?.Sum(pc => pc.IsBeingSentOverCan ? 1 : 0) ?? 0) >= module.MaximumNumberOfChannelPairsThatCanBeSentToDsp03)
                            error.AppendLine(Resources.SendToMfdLimitReached);
                        else
                        {
                            if (pair.Channel1?.IsConfiguredOk != true)
                                error.AppendLine(Resources.Channel + " 1 " + Resources.NameCannotBeEmpty);
                            if (pair.Channel2?.IsConfiguredOk != true)
                                error.AppendLine(Resources.Channel + " 2 " + Resources.NameCannotBeEmpty);
                        }
                    }
                }
            }
            // An empty builder gives null, so no tooltip is shown; the cast lets both branches
            // share the object type.
            return error.Length == 0 ? (object)null : string.Format("{0}{1}{2}", Resources.SendToMfdDisabledDueToTheFollowing, Environment.NewLine, error);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
