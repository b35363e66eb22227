/*
 * Holds a chosen target number and a total target count, and raises change notifications so the
 * list of selectable target numbers and the formatted summary refresh whenever either value is
 * set. UpdateOldSettings snapshots both values so HasChanged can compare them against the last
 * saved state.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Melmevo.Utilities.Win;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    public class TargetSettings : BasePropertyChanged
    {
        public ReadOnlyCollection<byte> AvailableTargets
        {
            get
            {
                // Rebuilds the list 1..TotalNumberOfTargets on every read. A total of 3 yields 1,
                // 2, 3, and a total of 0 yields an empty collection.
                var availableTargetsList = new List<byte>(TotalNumberOfTargets);

                for (int i = 0; i < TotalNumberOfTargets; i++)
                {
                    availableTargetsList.Add((byte)(i + 1));
                }

                return new ReadOnlyCollection<byte>(availableTargetsList);
            }
        }

        public int MaximumTargetsAllowed => VBoxTargetSettings.TotalNumberOfVboxTargetsAllowed;

        public byte TargetNumber
        {
            get => targetNumber;

            set
            {
                targetNumber = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(Summary));
            }
        }

        public byte TotalNumberOfTargets
        {
            get => totalNumberOfTargets;

            set
            {
                totalNumberOfTargets = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(AvailableTargets));
                RaisePropertyChanged(nameof(Summary));
            }
        }

        public string Summary => string.Format(BaseModulesResources.AdasTargetModeSummary, TargetNumber, TotalNumberOfTargets);

        /// <summary>
        /// Before any UpdateOldSettings call the old fields are 0 while the live values start at 1,
        /// so this reads true.
        /// </summary>
        internal bool HasChanged => OldTotalNumberOfTargets != TotalNumberOfTargets || OldTargetNumber != TargetNumber;

        internal void UpdateOldSettings()
        {
            OldTargetNumber = TargetNumber;
            OldTotalNumberOfTargets = TotalNumberOfTargets;
        }

        private byte targetNumber = 1;

        private byte totalNumberOfTargets = 1;

        private byte OldTargetNumber;

        private byte OldTotalNumberOfTargets;
    }
}
