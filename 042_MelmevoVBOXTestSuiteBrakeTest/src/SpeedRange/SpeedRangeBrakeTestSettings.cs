/*
 * Serializable settings for the speed-range brake test, holding the start speed and the accuracy
 * threshold, with end speed and MFDD limits coming from the base. Changing the start speed raises
 * change notices for itself and MaxMfddStart, then re-checks whether the MFDD window is still
 * valid. The test heading is built from the start and end speeds.
 */
using Melmevo.Core;
using Melmevo.DataSource;

using MelmevoResources = Melmevo.VBOXTestSuite.BrakeTest.Properties.Resources;

using System.Collections.Generic;
using System.Runtime.Serialization;

using PluginBase = Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.BrakeTest.SpeedRange
{
    [DataContract]
    public class SpeedRangeBrakeTestSettings : BrakeTestSettingsBase
    {
        #region 'Fields'

        [DataMember]
        double startSpeed;

        [DataMember]
        double accuracy = 3.0d;
        #endregion
        #region 'Constructor'
        public SpeedRangeBrakeTestSettings()
        {
            // Sets a default range of 100 to 0. DataContractSerializer skips constructors and
            // field initializers, so these defaults apply only to instances created in code.
            this.startSpeed = 100d;
            this.endSpeed = 0.0;
        }
        #endregion

        #region 'Properties'
        public double Accuracy
        {
            get
            {
                return this.accuracy;
            }

            set
            {
                if (this.accuracy != value)
                {
                    this.accuracy = value;
                    this.OnPropertyChanged("Accuracy");
                }
            }
        }

        public double StartSpeed
        {
            get
            {
                return this.startSpeed;
            }

            set
            {
                if (this.startSpeed != value)
                {
                    this.startSpeed = value;
                    this.OnPropertyChanged("StartSpeed");
                    this.OnPropertyChanged("MaxMfddStart");
                    this.CheckMFDD();
                }
            }
        }
        #endregion




        #region Internal Methods
        protected override void CheckMFDD()
        {
            // With MfddSpeedType set, the MFDD end value is an absolute speed; otherwise it is a
            // percentage of the start speed. For example, a start of 100 with 10 gives 10, and a
            // start of 80 with 10 gives 8. The settings are flagged invalid when the end speed is
            // above that value.
            var mfddEndSpeed = MfddSpeedType ? MfddEndWithoutUnitConversion : this.startSpeed * MfddEndWithoutUnitConversion / 100;
            MfddInvalid = this.endSpeed > mfddEndSpeed;
        }
        protected override PluginBase.HeadingTitle HeadingWithParameters
          => new PluginBase.HeadingTitle(Properties.Resources.SpeedRangeBrakeTestHeaderText,

              new List<PluginBase.HeadingTitle.TitleElemment>
              {
                  new PluginBase.HeadingTitle.TitleElemment
                  {
                      UnitType = ParameterUnitType.Speed,
                      Value = this.startSpeed
                  },

                    new PluginBase.HeadingTitle.TitleElemment
                  {
                      UnitType = ParameterUnitType.Speed,
                      Value = this.endSpeed
                  }
              }
          );
        #endregion
    }
}
