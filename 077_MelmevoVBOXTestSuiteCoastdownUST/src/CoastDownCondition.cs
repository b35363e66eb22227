/*
 * Describes one coastdown speed band by its start and end speeds, which are the only fields
 * serialised and the only fields compared for equality. Each instance carries a generated string
 * Id, created both on construction and after data-contract deserialisation. Setting either speed
 * raises PropertyChanged for that property. Two derived strings name the band: one invariant key
 * and one display label in the user's speed units.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.CoastdownUSTest
{
    [DataContract]
    public class CoastdownCondition : INotifyPropertyChanged
    {
        private string id;

        public CoastdownCondition()
        {
            Initialise();
        }

        #region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Serialisation

        [OnDeserialized]
        void OnDataContractDeserialized(StreamingContext context)
        {
            Initialise();
        }

        private void Initialise()
        {
            // Id is not a data member, so it is null after deserialisation; a deserialised object
            // therefore gets a fresh Id rather than the one it had when saved.
            if (string.IsNullOrEmpty(id)) id = Guid.NewGuid().ToString();
        }
        #endregion

        #region Properties

        public string Id
        {
            get
            {
                return id;
            }
        }

        public string CategoryID
        {
            get 
            {
                // Invariant culture keeps the key the same across locales, so startSpeed 80.5 and
                // endSpeed 20 always give "80.5-20".
                return startSpeed.ToString(CultureInfo.InvariantCulture) + "-" + endSpeed.ToString(CultureInfo.InvariantCulture);
            }
        }

        [DataMember]
        private Double startSpeed;
        public Double StartSpeed
        {
            get
            {
                return startSpeed;
            }
            set
            {
                startSpeed = value;
                PropertyChanged.Raise(this, "StartSpeed");
            }
        }

        [DataMember]
        private Double endSpeed;
        public Double EndSpeed
        {
            get
            {
                return endSpeed;
            }
            set
            {
                endSpeed = value;
                PropertyChanged.Raise(this, "EndSpeed");
            }
        }

        public string CategoryDisplay
        {
            get
            {
                // Each stored speed is converted from the default unit into the currently
                // configured unit and rounded to the configured decimal places before being joined
                // with " - ".
                return Math.Round(SpeedConstants.ConvertFromDefaultSpeedUnit(startSpeed, FormatOptions.Instance.Speed.Units), (int)((GpsDataTypeOptions)FormatOptions.Instance.Speed).DecimalPlaces) + " - " + Math.Round(SpeedConstants.ConvertFromDefaultSpeedUnit(endSpeed, FormatOptions.Instance.Speed.Units), (int)((GpsDataTypeOptions)FormatOptions.Instance.Speed).DecimalPlaces);
            }
        }
        #endregion

        #region Overrides
        public override bool Equals(object obj)
        {
            var c = obj as CoastdownCondition;
            if (c == null) return false;
            // Id is ignored here, so two conditions with different Ids but the same speeds are
            // equal.
            return this.startSpeed == c.startSpeed && this.endSpeed == c.endSpeed;
        }

        public override int GetHashCode()
        {
            // Equal speeds produce identical strings, so equal conditions always hash alike.
            return (startSpeed.ToString()+endSpeed.ToString()).GetHashCode();
        }
        #endregion
    }
}
