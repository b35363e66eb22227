/*
 * Holds the start and end gates chosen for a lane change test and checks them. Both gate fields
 * are DataMembers, so they are part of the settings' DataContract serialization.
 * ValidateOnConfigurationChange returns a message when either gate is missing or empty, or when
 * both share a key; otherwise it defers to the base. The heading shows both gate captions only
 * when both gates are set. LaneChangeCondition reads StartGate and EndGate to build its start,
 * reset and end conditions.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Media;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.LaneChangeTest
{
    [DataContract]
    public class LineChangeTestSettings:SettingsBase
    {
        /// <summary>
        /// Key of the one gate definition yielded by GatesToBeCaptured.
        /// </summary>
        private const string Gate1Key = "Gate";
        [DataMember]
        private GateSettings startGate;
        [DataMember]
        private GateSettings endGate;

        /// <summary>
        /// Gets the heading with parameters.
        /// </summary>
        /// <value>The heading with parameters.</value>
        protected override HeadingTitle HeadingWithParameters
        {
            get
            {
                // Needs both gates present and non-empty; otherwise null is returned, so a
                // half-configured test gets no heading.
                if (this.startGate != null && !this.startGate.IsEmpty && endGate != null && !endGate.IsEmpty)
                {
                    return new HeadingTitle(Properties.Resources.Header, new List<HeadingTitle.TitleElemment>
                    {
                        new HeadingTitle.TitleElemment
                        {
                            // Captions are listed in start, then end order.
                            Text = this.startGate.Caption
                        },
                        new HeadingTitle.TitleElemment
                        {
                            Text = this.endGate.Caption
                        }
                    });
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the gates to be captured.
        /// </summary>
        /// <value>The gates to be captured.</value>
        protected override IEnumerable<GateInfo> GatesToBeCaptured
        {
            get
            {
                // Only one point gate definition is offered, under Gate1Key; the other arguments
                // are passed as they stand.
                yield return new GateInfo(Gate1Key, Properties.Resources.Gate, true, Colors.Green, false, GateInfo.GateType.Point, 20);
            }
        }

        protected override string ValidateOnConfigurationChange()
        {

            // The null and empty checks come first, so the Key comparison below never reads a null
            // gate. Example: start set and end null returns the both-gates-required message.
            if (this.startGate == null || this.startGate.IsEmpty || this.endGate == null || this.endGate.IsEmpty)
            {
                return Properties.Resources.SettingsValidationBothGatesRequired;
            }
            else if (this.startGate.Key == this.endGate.Key)
            {
                return Properties.Resources.SettingsValidationBothGatesCantBeSame;
            }

            // Base validation runs only after both gate checks pass, so a gate problem hides any
            // base message.
            return base.ValidateOnConfigurationChange();
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the Start gate.
        /// </summary>
        /// <value>The Start gate.</value>
        public GateSettings StartGate
        {
            get
            {
                return this.startGate;
            }

            set
            {
                // Assigning the value already held raises no notification.
                if (this.startGate != value)
                {
                    this.startGate = value;
                    RaisePropertyChanged(nameof(StartGate));
                }
            }
        }
        /// <summary>
        /// Gets or sets the End gate.
        /// </summary>
        /// <value>The End gate.</value>
        public GateSettings EndGate
        {
            get
            {
                return this.endGate;
            }

            set
            {
                // Same rule as StartGate: only a different value notifies.
                if (this.endGate != value)
                {
                    this.endGate = value;
                    RaisePropertyChanged(nameof(EndGate));
                }
            }
        }
        #endregion Public Properties

    }

}
