/*
 * Holds the ADAS CAN output settings for a speed sensor module and turns them into frame layouts
 * and CAN signals. The constructor decodes a numeric mode code into a mode and a target sub mode.
 * It then unpacks twelve raw identifier words into a fixed list of channels kept in AllCanOutput.
 * Changing CurrentMode or CurrentSubMode rebuilds CanOutput by calling SetChannels on those same
 * shared channel objects, so the one-target and three-target layouts overwrite each other's
 * sub-channel lists. GetCanSignals reads CanOutput and copies the matching default signals,
 * stamping each with the configured identifier and extended flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using Melmevo.DataSource;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Every notification goes through RaisePropertyChanged from BasePropertyChanged. An edit
    /// inside a single channel is reported as CanOutput_ followed by that channel's index in
    /// AllCanOutput.
    /// </summary>
    public class AdasSettings : BasePropertyChanged
    {
        #region Fields

        /// <summary>
        /// Number of raw identifier words the constructor expects: 9 primary frames, 2 second-group
        /// frames and 1 final frame. An array of any other length leaves AllCanOutput empty.
        /// </summary>
        private const uint ADAS_CAN_ID_LENGTH = 12;

        /// <summary>
        /// Size of the second group, taken from array slots 9 and 10; 12 − 2 − 1 = 9 is their first
        /// index.
        /// </summary>
        private const uint NUMBER_OF_2ND_ADAS_CAN_ID = 2;

        /// <summary>
        /// Default identifier of the first primary frame, so the nine primary frames get 778 to 786
        /// in array order. The layout switches key on these defaults, never on the configured
        /// identifiers.
        /// </summary>
        private const uint DEFAULT_ADAS_CAN_ID = 778;

        /// <summary>
        /// The second group gets default identifiers 789 and 790.
        /// </summary>
        private const uint DEFAULT_2ND_ADAS_CAN_ID = 789;

        /// <summary>
        /// Default identifier for the frame built from the last array slot, index 11.
        /// </summary>
        private const uint DEFAULT_VERSION_NUMBER_CAN_ID = 805;

        /// <summary>
        /// Clears bits 29 and 30 of a raw word to give the identifier. For example, 0x20000123
        /// &amp; 0x9FFFFFFF gives 0x123.
        /// </summary>
        private const uint MASK_VALUE = 0x9FFFFFFF;

        /// <summary>
        /// Bit 29 of the raw word sets the channel's extended flag. In the example above it is set,
        /// so the flag is true.
        /// </summary>
        private const uint MASK_IS_EXTENDED = 0x20000000;

        private readonly SpeedSensorModule VBox;

        private AdasMode currentMode;

        /// <summary>
        /// Starts as an empty collection, so CanOutput has a value before GetCanOutput first runs.
        /// </summary>
        private ObservableCollection<StandardCanOutputChannel> canOutput = new ObservableCollection<StandardCanOutputChannel>();

        /// <summary>
        /// Null whenever the mode has no sub modes, which covers None, OneTarget and any unknown
        /// mode code.
        /// </summary>
        private string currentSubMode;

        /// <summary>
        /// When true, GetCanOutput uses the one-target layout whatever CurrentMode is.
        /// </summary>
        private readonly bool IsNonRtkAbdPedestrianTarget;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AdasSettings"/> class with the specified settings.
        /// </summary>
        internal AdasSettings(SpeedSensorModule vbox, int adasMode, uint[] adasCanId, bool isNonRtkAbdPedestrianTarget)
        {
            VBox = vbox;
            // The field defaults to false, so copying only a true value ends the same as assigning
            // the argument directly.
            if (isNonRtkAbdPedestrianTarget)
            {
                IsNonRtkAbdPedestrianTarget = isNonRtkAbdPedestrianTarget;
            }
            var modes = new List<AdasMode>() {
                AdasMode.None,
                AdasMode.OneTarget,
                AdasMode.ThreeTargets_OneTargetStatus,
                AdasMode.ThreeTargets_TwoTargetStatus };
            AvailableModes = new ReadOnlyCollection<AdasMode>(modes);

            // Maps the mode code: 2 is one target, 4 and 5 are one-status three-target with
            // Target1 or Target2, and 7 to 9 are two-status three-target with Target1 to Target3.
            // Fields are written directly, so no change events fire during construction.
            switch (adasMode)
            {
                case 2:
                    currentMode = AdasMode.OneTarget;
                    break;

                case 4:
                    currentMode = AdasMode.ThreeTargets_OneTargetStatus;
                    currentSubMode = Properties.BaseModulesResources.Target1;
                    break;

                case 5:
                    currentMode = AdasMode.ThreeTargets_OneTargetStatus;
                    currentSubMode = Properties.BaseModulesResources.Target2;
                    break;

                case 7:
                    currentMode = AdasMode.ThreeTargets_TwoTargetStatus;
                    currentSubMode = Properties.BaseModulesResources.Target1;
                    break;

                case 8:
                    currentMode = AdasMode.ThreeTargets_TwoTargetStatus;
                    currentSubMode = Properties.BaseModulesResources.Target2;
                    break;

                case 9:
                    currentMode = AdasMode.ThreeTargets_TwoTargetStatus;
                    currentSubMode = Properties.BaseModulesResources.Target3;
                    break;

                // Any other code, such as 0, 3 or 6, gives None and leaves the sub mode null.
                default:
                    currentMode = AdasMode.None;
                    break;
            }

            // AllCanOutput must be built before GetCanOutput runs, because GetCanOutput reads it
            // to lay out the decoded mode.
            AllCanOutput = GetAllCanOutput(vbox, adasCanId);
            GetCanOutput();
        }

        /// <summary>
        /// Builds the channels in a fixed order: slots 0–8 become defaults 778–786, slots 9–10
        /// become 789–790, and slot 11 becomes 805. Each raw word is split into an identifier and
        /// an extended flag with the two masks. Channels start with no sub-channels; their layouts
        /// are added later by SetChannels.
        /// </summary>
        private List<StandardCanOutputChannel> GetAllCanOutput(SpeedSensorModule vbox, uint[] adasCanId)
        {
            var output = new List<StandardCanOutputChannel>();
            // An array of the wrong length returns an empty list, so every layout built later is
            // empty and GetCanSignals returns no signals.
            if (adasCanId.Length == ADAS_CAN_ID_LENGTH)
            {
                // The loop bound is 12 − 2 − 1 = 9, covering slots 0 to 8.
                for (var i = 0u; i < ADAS_CAN_ID_LENGTH - NUMBER_OF_2ND_ADAS_CAN_ID - 1; i++)
                {
                    output.Add(new StandardCanOutputChannel(vbox.UnitType, vbox.Version, DEFAULT_ADAS_CAN_ID + i, adasCanId[i] & MASK_VALUE, (adasCanId[i] & MASK_IS_EXTENDED) == MASK_IS_EXTENDED, null, CanBusType.Primary, new ChannelNameAndLength[0], ByteOrder.MSB_First));
                }
                for (var i = 0u; i < NUMBER_OF_2ND_ADAS_CAN_ID; i++)
                {
                    // The index i + 9 reads slots 9 and 10.
                    output.Add(new StandardCanOutputChannel(vbox.UnitType, vbox.Version, DEFAULT_2ND_ADAS_CAN_ID + i, adasCanId[i + ADAS_CAN_ID_LENGTH - NUMBER_OF_2ND_ADAS_CAN_ID - 1] & MASK_VALUE, (adasCanId[i + ADAS_CAN_ID_LENGTH - NUMBER_OF_2ND_ADAS_CAN_ID - 1] & MASK_IS_EXTENDED) == MASK_IS_EXTENDED, null, CanBusType.Primary, new ChannelNameAndLength[0], ByteOrder.MSB_First));
                }
                // Slot 11 is the last word of the array.
                output.Add(new StandardCanOutputChannel(vbox.UnitType, vbox.Version, DEFAULT_VERSION_NUMBER_CAN_ID, adasCanId[ADAS_CAN_ID_LENGTH - 1] & MASK_VALUE, (adasCanId[ADAS_CAN_ID_LENGTH - 1] & MASK_IS_EXTENDED) == MASK_IS_EXTENDED, null, CanBusType.Primary, new ChannelNameAndLength[0], ByteOrder.MSB_First));

                // Re-raises each channel's change as CanOutput_N, where N is the channel's index
                // in this list; for example, a change on the 789 channel raises CanOutput_9. The
                // lambda captures this list, which is the same object later stored in
                // AllCanOutput.
                for (var i = 0; i < output.Count; i++)
                {
                    output[i].PropertyChanged += (s, e) =>
                    {
                        this.RaisePropertyChanged(string.Format("CanOutput_{0}", output.IndexOf((StandardCanOutputChannel)s)));
                    };
                }
            }
            return output;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Holds every channel in constructor order. The layout methods put these same instances
        /// into CanOutput rather than copies.
        /// </summary>
        public List<StandardCanOutputChannel> AllCanOutput { get; private set; }

        public ReadOnlyCollection<AdasMode> AvailableModes { get; private set; }
        /// <summary>
        /// Builds a new list on each read: null for None and OneTarget, Target1–Target2 for the
        /// one-status three-target mode, and Target1–Target3 for the two-status three-target mode.
        /// </summary>
        public ReadOnlyCollection<string> AvailableSubModes
        {
            get
            {
                List<string> modes = null;
                switch (currentMode)
                {
                    case AdasMode.None:
                        return null;

                    case AdasMode.OneTarget:
                        return null;

                    case AdasMode.ThreeTargets_OneTargetStatus:
                        modes = new List<string>() { Properties.BaseModulesResources.Target1, Properties.BaseModulesResources.Target2 };
                        break;

                    case AdasMode.ThreeTargets_TwoTargetStatus:
                        modes = new List<string>() { Properties.BaseModulesResources.Target1, Properties.BaseModulesResources.Target2, Properties.BaseModulesResources.Target3 };
                        break;
                }

                return new ReadOnlyCollection<string>(modes);
            }
        }

        /// <summary>
        /// Gets the CAN output that would be output that the currently
        /// selected ADAS mode.
        /// </summary>
        public ObservableCollection<StandardCanOutputChannel> CanOutput
        {
            get
            {
                // Recreates an empty collection if the field is null, so readers never receive
                // null.
                return canOutput ?? (canOutput = new ObservableCollection<StandardCanOutputChannel>());
            }

            private set
            {
                // Raises CanOutput on every assignment, even when the same collection is assigned
                // again.
                canOutput = value;
                this.RaisePropertyChanged("CanOutput");
            }
        }

        /// <summary>
        /// Gets or sets the the selected ADAS mode
        /// </summary>
        public AdasMode CurrentMode
        {
            get
            {
                return currentMode;
            }

            set
            {
                // An unchanged mode does nothing, which keeps the current sub mode.
                if (value != currentMode)
                {
                    // currentMode must be stored before AvailableSubModes is read, because that
                    // getter switches on it.
                    currentMode = value;
                    this.RaisePropertyChanged("CurrentMode");
                    var availableSubModes = AvailableSubModes;
                    this.RaisePropertyChanged("AvailableSubModes");
                    // Resets the sub mode to the first option, or to null when there are none. The
                    // CurrentSubMode setter rebuilds CanOutput, so a mode change always ends with
                    // a layout for the new mode.
                    CurrentSubMode = availableSubModes == null ? null : availableSubModes[0];
                    this.RaisePropertyChanged("CanOutput");
                }
            }
        }

        public string CurrentSubMode
        {
            get
            {
                return currentSubMode;
            }
            set
            {
                // There is no equality check, so every set, even with the same value, raises the
                // event and reruns SetChannels on the shared channels.
                currentSubMode = value;
                this.RaisePropertyChanged("CurrentSubMode");
                GetCanOutput();
            }
        }

        #endregion Properties

        /// <summary>
        /// Gets the signals that are require to be output for the currently selected
        /// ADAS mode.
        /// </summary>
        /// <returns>Collection of CAN signals</returns>
        internal Collection<CanFullSignal> GetCanSignals()
        {
            // Only channels flagged IsInUse contribute. For each of their named sub-channels,
            // default signals for the frame's default identifier and the current mode are matched
            // by display name. A sub-channel with no matching default adds nothing.
            var signalCollection = new Collection<CanFullSignal>();

            foreach (var standardCanOutputChannel in CanOutput.Where(o => o.IsInUse))
            {
                foreach (var channel in standardCanOutputChannel.Channels)
                {
                    // Looked up by DefaultIdentifier, so the default definition is found whatever
                    // Identifier the channel is configured with.
                    var signals = DefaultAdasCanOutput.GetDefault((int)standardCanOutputChannel.DefaultIdentifier, CurrentMode).Signals.Where(s => string.Equals(s.DisplayName, channel.Name));
                    foreach (var signal in signals)
                    {
                        // Cloned so that the overrides below leave the default definition
                        // unchanged. The identifier and extended flag come from the configured
                        // channel.
                        var canSignal = (CanFullSignal)signal.Signal.Clone();
                        canSignal.IsExtended = standardCanOutputChannel.IsExtended;
                        canSignal.Identifier = (int)standardCanOutputChannel.Identifier;
                        // In the three-target frame at 778+5, the sub-channels are LaneR (32
                        // bits), Status_sv (8), a first status (8) and a second status (8), so the
                        // second status slot begins after 32 + 8 + 8 = 48 bits. Status_tg2 sits in
                        // that slot for Target3, whose slots hold targets 1 and 2. Status_tg3 sits
                        // there for Target1 (2 and 3) and Target2 (1 and 3). Each of these signals
                        // is moved to bit 48.
                        if (CurrentMode == AdasMode.ThreeTargets_TwoTargetStatus)
                        {
                            if (string.Equals(canSignal.Name, DefaultAdasChannelsDisplayNames.Status_tg2)
                                && string.Equals(CurrentSubMode, Properties.BaseModulesResources.Target3))
                            {
                                canSignal.StartBit = 48;
                            }
                            else if (string.Equals(canSignal.Name, DefaultAdasChannelsDisplayNames.Status_tg3)
                                && (string.Equals(CurrentSubMode, Properties.BaseModulesResources.Target2)
                                || string.Equals(CurrentSubMode, Properties.BaseModulesResources.Target1)))
                            {
                                canSignal.StartBit = 48;
                            }
                        }
                        signalCollection.Add(canSignal);
                    }
                }
            }
            return signalCollection;
        }

        /// <summary>
        /// Sets the CAN output relating to the selected ADAS mode
        /// </summary>
        private void GetCanOutput()
        {
            // This flag takes priority over the mode, giving the one-target layout even for None
            // or the three-target modes.
            if (IsNonRtkAbdPedestrianTarget)
            {
                CanOutput = CanOutput = GetCanOutputOneTarget();
                return;
            }
            switch (CurrentMode)
            {
                case AdasMode.None:
                    // None gives an empty collection. The channels in AllCanOutput keep whatever
                    // sub-channels an earlier layout set on them.
                    CanOutput = new ObservableCollection<StandardCanOutputChannel>();
                    break;

                case AdasMode.OneTarget:
                    CanOutput = CanOutput = GetCanOutputOneTarget();
                    break;

                // Three targets with one target status uses the same three-target channel layout.
                case AdasMode.ThreeTargets_OneTargetStatus:
                    CanOutput = GetCanOutputThreeTarget(CurrentSubMode);
                    break;

                case AdasMode.ThreeTargets_TwoTargetStatus:
                    CanOutput = GetCanOutputThreeTarget(CurrentSubMode);
                    break;
            }
        }

        /// <summary>
        /// Builds the three-target layout for one selected target. The sub mode picks the target
        /// number used in the sub-channel names; for example, Target2 gives Range_tg2 and
        /// LngRsv_tg2. The two status slots in frame 778+5 carry the other two targets: Target1
        /// gives 2 and 3, Target2 gives 1 and 3, Target3 gives 1 and 2. A null or unknown sub mode
        /// traces as target 1 with status slots 1 and 2.
        /// </summary>
        private ObservableCollection<StandardCanOutputChannel> GetCanOutputThreeTarget(string currentSubMode)
        {
            var output = new List<StandardCanOutputChannel>();
            var targetNumber = string.Equals(currentSubMode, Properties.BaseModulesResources.Target3) ? 3 : (string.Equals(currentSubMode, Properties.BaseModulesResources.Target2) ? 2 : 1);
            var status1 = string.Equals(currentSubMode, Properties.BaseModulesResources.Target1) ? 2 : (string.Equals(currentSubMode, Properties.BaseModulesResources.Target2) ? 1 : 1);
            var status2 = string.Equals(currentSubMode, Properties.BaseModulesResources.Target1) ? 3 : (string.Equals(currentSubMode, Properties.BaseModulesResources.Target2) ? 3 : 2);
            // Only defaults 778 to 784 are included. Frames 785, 786, 789, 790 and 805 stay out of
            // CanOutput but keep their last sub-channels.
            foreach (var channel in AllCanOutput.Where(i => i.DefaultIdentifier <= (DEFAULT_ADAS_CAN_ID + 6)))
            {
                // The channel is added before its layout is set. Because the collection holds the
                // same object, it still sees the new sub-channels.
                output.Add(channel);
                switch (channel.DefaultIdentifier)
                {
                    case DEFAULT_ADAS_CAN_ID:
                        channel.SetChannels(new List<ChannelNameAndLength>{
                            new ChannelNameAndLength(
                                string.Format("Range_tg{0}", targetNumber),
                                32,
                                Properties.AdasCanOutput.Range_tg1),
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.Unused,
                                32,
                                Properties.VBoxCan.Unused)
                        });
                        break;

                    case DEFAULT_ADAS_CAN_ID + 1:
                        channel.SetChannels(new List<ChannelNameAndLength>{
                            new ChannelNameAndLength(
                                string.Format("LngRsv_tg{0}", targetNumber),
                                32,
                                Properties.AdasCanOutput.LngRsv_tg1),
                            new ChannelNameAndLength(
                                string.Format("LatRsv_tg{0}", targetNumber),
                                32,
                                Properties.AdasCanOutput.LatRsv_tg1)
                        });
                        break;

                    case DEFAULT_ADAS_CAN_ID + 2:
                        channel.SetChannels(new List<ChannelNameAndLength>{
                            new ChannelNameAndLength(
                                string.Format("LngRef_tg{0}", targetNumber),
                                32,
                                Properties.AdasCanOutput.LngRngWrtRefLineHeading),
                            new ChannelNameAndLength(
                                string.Format("LatRef_tg{0}", targetNumber),
                                32,
                                Properties.AdasCanOutput.LatRngWrtRefLineHeading)
                        });
                        break;

                    case DEFAULT_ADAS_CAN_ID + 3:
                        channel.SetChannels(new List<ChannelNameAndLength>{
                            new ChannelNameAndLength(
                                string.Format("Angle_tg{0}", targetNumber),
                                32,
                                Properties.AdasCanOutput.Angle_tg1),
                            new ChannelNameAndLength(
                                string.Format("Status_tg{0}", targetNumber),
                                8,
                                Properties.AdasCanOutput.Status_tg),
                            new ChannelNameAndLength(
                                string.Format("LKTime_tg{0}", targetNumber),
                                24,
                                Properties.AdasCanOutput.LkTime_tg1)
                        });
                        break;

                    case DEFAULT_ADAS_CAN_ID + 4:
                        channel.SetChannels(new List<ChannelNameAndLength>{
                            new ChannelNameAndLength(
                                string.Format("LnRtg1_tg{0}", targetNumber),
                                32,
                                Properties.AdasCanOutput.LnRtg1_tg),
                            new ChannelNameAndLength(
                                string.Format("LaRtg1_tg{0}", targetNumber),
                                32,
                                Properties.AdasCanOutput.LaRtg1_tg)
                        });
                        break;

                    case DEFAULT_ADAS_CAN_ID + 5:
                        string status1Text;
                        string status2Text;
                        // The description texts follow the same pairing as status1 and status2
                        // above, keyed by target number.
                        switch (targetNumber)
                        {
                            case 2:
                                status1Text = Properties.AdasCanOutput.Status_tg1;
                                status2Text = Properties.AdasCanOutput.Status_tg3;
                                break;

                            case 3:
                                status1Text = Properties.AdasCanOutput.Status_tg1;
                                status2Text = Properties.AdasCanOutput.Status_tg2;
                                break;

                            default:
                                status1Text = Properties.AdasCanOutput.Status_tg2;
                                status2Text = Properties.AdasCanOutput.Status_tg3;
                                break;
                        }
                        // The lengths 32 + 8 + 8 + 8 + 8 add up to 64 bits, and the last byte is
                        // marked unused.
                        channel.SetChannels(new List<ChannelNameAndLength>{
                            new ChannelNameAndLength(
                                string.Format("LaneR_tg{0}", targetNumber),
                                32,
                                Properties.AdasCanOutput.LaneRange_tg),
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.Status_sv,
                                8,
                                Properties.AdasCanOutput.Status_sv),
                            new ChannelNameAndLength(
                                string.Format("Status_tg{0}", status1),
                                8,
                                status1Text),
                            new ChannelNameAndLength(
                                string.Format("Status_tg{0}", status2),
                                8,
                                status2Text),
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.Unused,
                                8,
                                Properties.VBoxCan.Unused)});
                        break;

                    case DEFAULT_ADAS_CAN_ID + 6:
                        channel.SetChannels(new List<ChannelNameAndLength>{
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.Spd_sv,
                                32,
                                Properties.AdasCanOutput.Spd_sv),
                            targetNumber == 3
                            ? new ChannelNameAndLength(
                                "TTC1_tg3",
                                32,
                                Properties.AdasCanOutput.TTC1_tg3)
                            : new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.Unused,
                                32,
                                Properties.VBoxCan.Unused)
                        });
                        break;
                }
            }
            return new ObservableCollection<StandardCanOutputChannel>(output);
        }

        /// <summary>
        /// Sets the fixed one-target layout on every channel in AllCanOutput, including the second
        /// group and frame 805, and returns them all. The names do not depend on the sub mode. Each
        /// layout's lengths add up to 64 bits; for example, 778+3 is 32 + 8 + 24 and 790 is 32 + 8
        /// + 8 + 16.
        /// </summary>
        private ObservableCollection<StandardCanOutputChannel> GetCanOutputOneTarget()
        {
            var output = new List<StandardCanOutputChannel>();
            // An empty AllCanOutput, which comes from a wrong-length identifier array, gives an
            // empty result.
            foreach (var channel in AllCanOutput)
            {
                output.Add(channel);
                switch (channel.DefaultIdentifier)
                {
                    case DEFAULT_ADAS_CAN_ID:
                        channel.SetChannels(new List<ChannelNameAndLength>{
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.Range_tg1,
                                32,
                                Properties.AdasCanOutput.Range_tg1),
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.RelSpd_tg1_kmh,
                                32,
                                Properties.AdasCanOutput.RelSpd_tg1_kmh)
                        });
                        break;

                    case DEFAULT_ADAS_CAN_ID + 1:
                        channel.SetChannels(new List<ChannelNameAndLength>{
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.LngRsv_tg1,
                                32,
                                Properties.AdasCanOutput.LngRsv_tg1),
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.LatRsv_tg1,
                                32,
                                Properties.AdasCanOutput.LatRsv_tg1)
                        });
                        break;

                    case DEFAULT_ADAS_CAN_ID + 2:
                        channel.SetChannels(new List<ChannelNameAndLength>{
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.LngSsv_tg1_kmh,
                                32,
                                Properties.AdasCanOutput.LngSsv_tg1_kmh),
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.LatSsv_tg1_kmh,
                                32,
                                Properties.AdasCanOutput.LatSsv_tg1_kmh)
                        });
                        break;

                    case DEFAULT_ADAS_CAN_ID + 3:
                        channel.SetChannels(new List<ChannelNameAndLength>{
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.Angle_tg1,
                                32,
                                Properties.AdasCanOutput.Angle_tg1),
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.Status_tg1,
                                8,
                                Properties.AdasCanOutput.Status_tg),
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.LkTime_sv,
                                24,
                                Properties.AdasCanOutput.LkTime_tg1)
                        });
                        break;

                    case DEFAULT_ADAS_CAN_ID + 4:
                        channel.SetChannels(new List<ChannelNameAndLength>{
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.LngRtg_tg1,
                                32,
                                Properties.AdasCanOutput.LngRtg_tg1),
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.LatRtg_tg1,
                                32,
                                Properties.AdasCanOutput.LatRtg_tg1)
                        });
                        break;

                    case DEFAULT_ADAS_CAN_ID + 5:
                        channel.SetChannels(new List<ChannelNameAndLength>{
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.T2Csv_tg1,
                                32,
                                Properties.AdasCanOutput.T2Csv_tg1),
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.Status_sv,
                                8,
                                Properties.AdasCanOutput.Status_sv),
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.Unused,
                                8,
                                Properties.VBoxCan.Unused),
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.Yawdif_tg1,
                                16,
                                Properties.AdasCanOutput.Yawdif_tg1)
                        });
                        break;

                    case DEFAULT_ADAS_CAN_ID + 6:
                        channel.SetChannels(new List<ChannelNameAndLength>{
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.Spd_sv,
                                32,
                                Properties.AdasCanOutput.Spd_sv),
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.T2C2sv_tg1,
                                32,
                                Properties.AdasCanOutput.T2C2sv_tg1)
                        });
                        break;

                    // Frames 778+7 and 778+8 get sub-channels only in this layout, because the
                    // three-target layout filters them out.
                    case DEFAULT_ADAS_CAN_ID + 7:
                        channel.SetChannels(new List<ChannelNameAndLength>{
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.LatRref_tg1,
                                32,
                                Properties.AdasCanOutput.LatRref_tg1),
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.Accel_tg1,
                                32,
                                Properties.AdasCanOutput.Accel_tg1)
                        });
                        break;

                    case DEFAULT_ADAS_CAN_ID + 8:
                        channel.SetChannels(new List<ChannelNameAndLength>{
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.SepTim_tg1,
                                32,
                                Properties.AdasCanOutput.SepTim_tg1),
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.T2Ctg_tg1,
                                32,
                                Properties.AdasCanOutput.T2Ctg_tg1)
                        });
                        break;

                    // The second-group frames, 789 and 790, are laid out only here.
                    case DEFAULT_2ND_ADAS_CAN_ID:
                        channel.SetChannels(new List<ChannelNameAndLength>{
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.LatDif_tg1,
                                32,
                                Properties.AdasCanOutput.Latdif_tg1),
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.LngDif_tg1,
                                32,
                                Properties.AdasCanOutput.Lngdiff_tg1)
                        });
                        break;

                    case DEFAULT_2ND_ADAS_CAN_ID + 1:
                        channel.SetChannels(new List<ChannelNameAndLength>{
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.YawRat_sv,
                                32,
                                Properties.AdasCanOutput.YawRat_sv),
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.PntSv_tg1,
                                8,
                                Properties.AdasCanOutput.PntSv_tg1),
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.PntTg1_sv,
                                8,
                                Properties.AdasCanOutput.PntTg_sv),
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.Unused,
                                16,
                                Properties.VBoxCan.Unused)
                        });
                        break;

                    // The frame from array slot 11 carries one 32-bit sub-channel followed by 32
                    // unused bits.
                    case DEFAULT_VERSION_NUMBER_CAN_ID:
                        channel.SetChannels(new List<ChannelNameAndLength>{
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.LngRreftg1,
                                32,
                                Properties.AdasCanOutput.LngRngWrtRefHeading),
                            new ChannelNameAndLength(
                                DefaultAdasChannelsDisplayNames.Unused,
                                32,
                                Properties.VBoxCan.Unused)
                        });
                        break;
                }
            }
            return new ObservableCollection<StandardCanOutputChannel>(output);
        }
    }
}
