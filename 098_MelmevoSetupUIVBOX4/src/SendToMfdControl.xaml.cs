/*
 * Holds shared static state for the send-to-MFD view: the selected expander and a flag that lets
 * the channel-limit prompt show only once. Setting a non-default expander re-checks the count
 * against View.VBox, which can raise the prompt through the MVVM Light messenger.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBox.Setup;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for SendToMfdControl.xaml
    /// </summary>
    public partial class SendToMfdControl : UserControl
    {
        static (VbbFile.RecordId, int, ushort) selectedExpander = (default(VbbFile.RecordId), 0, 0);

        internal static (VbbFile.RecordId, int, ushort) SelectedExpander
        {
            get => selectedExpander;
            set
            {
                selectedExpander = (value.Item1, value.Item2, value.Item3);
                if (selectedExpander.Item1 != default(VbbFile.RecordId))
                {
                    CheckSendToMFdChannelCount(View.VBox);
                }
            }
        }

        internal static bool MfdLimitReached = false;

        internal static void CheckSendToMFdChannelCount(IVBoxApi api)
        {
            // The limit is counted in channels, which is twice the pair maximum. For example, a
            // maximum of 5 pairs prompts once 10 channels are being sent.
            if (api.NumberOfChannelsBeingSentToDsp03 >= api.MaximumNumberOfChannelPairsThatCanBeSentToDsp03 * 2)
            {
                ShowMfdLimitPrompt();
            }
            else if (!IsSelectedExpanderCanInput(SelectedExpander.Item1, SelectedExpander.Item3))
            {
                // For expanders that are not CAN inputs, the prompt fires once fewer than two
                // channel slots remain. With a maximum of 5 pairs, that happens at 9 channels.
                if (api.NumberOfChannelsBeingSentToDsp03 > api.MaximumNumberOfChannelPairsThatCanBeSentToDsp03 * 2 - 2)
                {
                    ShowMfdLimitPrompt();
                }
            }

            // The channel count is rounded up to pairs. With a maximum of 5, 8 channels give 4
            // pairs and clear the flag, while 9 give 5 pairs and keep it set.
            if (((api.NumberOfChannelsBeingSentToDsp03 + 1) / 2) < api.MaximumNumberOfChannelPairsThatCanBeSentToDsp03)
                MfdLimitReached = false;
        }

        private static bool IsSelectedExpanderCanInput(VbbFile.RecordId id, ushort unitType)
        {
            return id.IsInternalCanInput() || id.IsExternalCan02(unitType);
        }

        internal static void ShowMfdLimitPrompt()
        {
            // Later calls do nothing until the count check clears the flag again.
            if (!MfdLimitReached)
            {
                MfdLimitReached = true;
                Messenger.Default.Send(ShowUserPromptMessage.Create(Melmevo.SetupUI.VBOX4.Properties.Resources.Information, BaseModulesResources.SendToMfdChannelLimitReached,
                    ShowUserPromptMessage.UserPromptButtons.OK, ShowUserPromptMessage.UserPromptImage.Information));
            }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="SendToMfdControl"/> class.
        /// </summary>
        public SendToMfdControl()
        {
            InitializeComponent();
        }
    }
}
