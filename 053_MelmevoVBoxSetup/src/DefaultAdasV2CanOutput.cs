/*
 * Builds one flat array of CAN output channels by appending five channel groups in a fixed order:
 * lines, subject-to-target remote channels, target-to-subject remote channels, sign posts, then
 * static targets. Group sizes come from the maximum counts in the settings classes.
 */
using Melmevo.Libraries.Adas;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.VBox.Setup
{
    public static partial class DefaultAdasV2CanOutput
    {
        #region Public Static Properties

        /// <summary>
        /// Every read reruns all five enumerations and builds a new array, so cache the result if
        /// it is read often.
        /// </summary>
        public static VBoxCanChannel[] AllCan
        {
            get
            {
                List<VBoxCanChannel> all = new List<VBoxCanChannel>();
                // Each count passed here is a maximum from the settings classes.
                foreach (var channel in Lines(LineSettings.MaximumNumberOfLines, SubjectVehicleSettings.MaximumLinePointsAllowed, VBoxTargetSettings.TotalNumberOfVboxTargetsAllowed))
                {
                    all.Add(channel);
                }
                foreach (var channel in RemoteVBoxSubjectToTargets)
                {
                    all.Add(channel);
                }
                foreach (var channel in RemoteVBoxTargetToSubject(VBoxTargetSettings.TotalNumberOfVboxTargetsAllowed))
                {
                    all.Add(channel);
                }
                foreach (var channel in SignPosts)
                {
                    all.Add(channel);
                }
                foreach (var channel in StaticTargets(StaticTargetSettings.TotalNumberOfStaticTargetsAllowed, VBoxTargetSettings.TotalNumberOfVboxTargetsAllowed))
                {
                    all.Add(channel);
                }

                // ToArray gives each caller its own array.
                return all.ToArray();
            }
        }

        #endregion
    }
}
