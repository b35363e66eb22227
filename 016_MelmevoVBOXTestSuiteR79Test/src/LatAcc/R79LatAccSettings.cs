/*
 * Holds the lateral-acceleration test settings: two captured gates and three limits, AYsmax, Vsmin
 * and Vsmax. Each limit falls back to a default when its field is null. Each setter returns early
 * when the new value compares equal to the current one and raises PropertyChanged only on a real
 * change. Only aysmax is marked DataMember, so DataContract serialization stores it but not vsmin
 * or vsmax. This is why their getters also fall back to 10 and 60 when the field is null.
 * Initialise fills AYsmax only if it is unset, but always resets both speed limits.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.R79Test.Properties;

namespace Melmevo.VBOXTestSuite.R79Test.LatAcc
{
    [DataContract]
    public class R79LatAccSettings : R79SettingsBase
    {
        #region Constants

        internal const string StartGateKey = "StartGate";
        internal const string FinishGateKey = "FinishGate";
        private const double DefaultVsmin = 10;
        private const double DefaultVsmax = 60;
        private const double DefaultAysmax = 0.30591486389337846;

        protected override IEnumerable<GateInfo> GatesToBeCaptured
        {
            get
            {
                // Two gates are captured, start and finish. The start gate uses the sounder-on
                // gate type, while the finish gate uses GateType's default value.
                yield return new GateInfo(StartGateKey, Resources.Settings_StartGateCaption, true, System.Windows.Media.Colors.Green, true, GateInfo.GateType.WithTurnedOnSounder, 10);
                yield return new GateInfo(FinishGateKey, Resources.Settings_FinishGateCaption, true, System.Windows.Media.Colors.Red, true, default(GateInfo.GateType), 10);
            }
        }

        #endregion

        #region Member Variables

        [DataMember]
        private double? aysmax;
        /// <summary>
        /// These initialisers hold km/h values that match DefaultVsmin and DefaultVsmax.
        /// </summary>
        private SpeedKilometresPerHour? vsmin = (SpeedKilometresPerHour)10;
        private SpeedKilometresPerHour? vsmax = (SpeedKilometresPerHour)60;

        #endregion

        #region Public Properties

        public double? AYsmax
        {
            get
            {
                // Reading the property writes the default into the field, so after the first read
                // the field is no longer null.
                return aysmax ?? (aysmax = DefaultAysmax);
            }

            set
            {
                // Nothing changes if both values are null. A null incoming value is compared as 0,
                // so when the current value is 0, setting null is ignored.
                if (!value.HasValue && !aysmax.HasValue || Maths.Compare(value.GetValueOrDefault(), aysmax ?? DefaultAysmax) == ValueIs.Equal)
                {
                    return;
                }

                aysmax = value;
                OnPropertyChanged();
            }
        }

        public double Vsmin
        {
            // The stored value is a SpeedKilometresPerHour. The getter passes it, or 10 when
            // unset, through ConvertFromDefaultSpeedUnit with km/h as the unit.
            get { return SpeedConstants.ConvertFromDefaultSpeedUnit((double)(vsmin ?? (SpeedKilometresPerHour)10), SpeedUnit.KilometresPerHour); }

            set
            {
                // The comparison uses the raw stored number against the incoming value, with no
                // unit conversion.
                if (Maths.Compare((double)(vsmin ?? (SpeedKilometresPerHour)10), value) == ValueIs.Equal)
                {
                    return;
                }
                
                vsmin = (SpeedKilometresPerHour)value;
                OnPropertyChanged();
            }
        }

        public double Vsmax
        {
            get => SpeedConstants.ConvertFromDefaultSpeedUnit((double)(vsmax ?? (SpeedKilometresPerHour)DefaultVsmax), SpeedUnit.KilometresPerHour);

            set
            {
                if (Maths.Compare((double)(vsmax ?? (SpeedKilometresPerHour)DefaultVsmax), value) == ValueIs.Equal)
                {
                    return;
                }

                vsmax = (SpeedKilometresPerHour)value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Protected Properties

        protected override HeadingTitle HeadingWithParameters { get; }

        #endregion

        #region Public Methods

        protected override void Initialise()
        {
            base.Initialise();

            if (!AYsmax.HasValue)
            {
                AYsmax = DefaultAysmax;
            }

            // These run through the setters, so PropertyChanged fires only if a limit differs from
            // 10 or 60.
            Vsmin = 10;
            Vsmax = DefaultVsmax;

            // Raising PropertyChanged for Lanes refreshes anything bound to it after
            // initialisation.
            RaisePropertyChanged(nameof(Lanes));
        }

        #endregion
    }
}
