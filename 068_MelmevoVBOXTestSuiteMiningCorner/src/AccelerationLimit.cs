using System.Runtime.Serialization;
using System.ComponentModel;
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.MiningCornerAnalysis.Properties;
using Infralution.Localization.Wpf;
using System;

namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
    /// <summary>
    /// Represents the limit condition for the time taken by the vehicle
    /// to achieve given  acceleration for a given duration .
    /// </summary>
    [DataContract]
    public class AccelerationLimit : INotifyPropertyChanged
    {
        /// <summary>
        /// Value of acceleration to be achieved by the vehicle.
        /// </summary>
        [DataMember]
        private double acceleration;

        /// <summary>
        /// Value of duration
        /// </summary>
        [DataMember]
        private double duration;

        /// <summary>
        /// The key corresponding to acceleration value.
        /// </summary>
        [DataMember]
        private string key;

        /// <summary>
        /// The caption corresponding to the limit.
        /// </summary>
        private string caption;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties
        /// <summary>
        /// Gets or sets the value of acceleration to be achieved by the vehicle.
        /// </summary>
        /// <value>The acceleration.</value>
        public double Acceleration
        {
            get
            {
                return this.acceleration;
            }

            set
            {
                // Changes within 1e-11 are ignored. Clearing caption makes the next read rebuild
                // it. The key is not rebuilt and keeps the acceleration it was built from.
                if (Maths.Compare(value, this.acceleration, 1e-11) is ValueIs.Equal)
                {
                    return;
                }

                this.acceleration = value;
                caption = string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>The Key.</value>
        public string Key
        {
            get
            {
                // A null or empty key, from the default constructor or the setter, is rebuilt from
                // the caption on read.
                if (string.IsNullOrEmpty(this.key))
                {
                    this.SetKeyValue();
                }

                return this.key;
            }

            set
            {
                if (string.Equals(value, this.key))
                {
                    return;
                }

                this.key = value;
            }
        }
        /// <summary>
        /// Gets the caption for the condition. The string has acceleration value appended to it.
        /// </summary>
        /// <value>The Caption.</value>
        public string Caption
        {
            get
            {
                if (string.IsNullOrEmpty(this.caption))
                {
                    // Localised text plus the acceleration to two decimals in the current culture,
                    // so 0.25 is appended as "0.25".
                    this.caption = string.Format("{0} {1:0.00}", Resources.Column_AccelerationLimitCaption, acceleration);
                }

                return this.caption;
            }
        }

        /// <summary>
        /// Gets the caption mapper.
        /// </summary>
        /// <value>The caption mapper.</value>
        internal ResourceMapper CaptionMapper => new ResourceMapper(
                    typeof(Resources), "Column_AccelerationLimitCaption", acceleration.ToString("0.00"));

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="AccelerationLimit"/> class.
        /// </summary>
        public AccelerationLimit()
        {
            this.Initialise();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccelerationLimit"/> class
        /// using given values.
        /// </summary>
        /// <param name="acceleration">The acceleration value.</param>
        /// <param name="duration">The duration value.</param>
        public AccelerationLimit(double acceleration, double duration)
        {
            // Both fields must be set before SetKeyValue, since the key is built from the caption,
            // which reads acceleration.
            this.acceleration = acceleration;
            this.duration = duration;
            this.SetKeyValue();
            this.Initialise();
        }
        #endregion

        #region Other Methods
        private void SetKeyValue()
        {
            // Spaces are dropped and "." becomes "_", so a caption ending " 0.25" gives a key
            // ending "0_25". The key depends on the culture when it is built and is serialized as
            // it stands.
            this.key = Caption.Replace(" ", string.Empty).Replace(".", "_");
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Called after the object has been deserialized.
        /// </summary>
        /// <param name="context">Streaming Context instance.</param>
        [OnDeserialized]
        private void OnDataContractDeserialized(StreamingContext context)
        {
            // DataContract deserialization runs no constructor, so the culture subscription is
            // made here. Caption is not a data member and is rebuilt on first read.
            Initialise();
        }

        private void Initialise()
        {
            // On a UI culture change only the caption is cleared; the key keeps its earlier text.
            CultureManager.UICultureChanged += (o, e) =>
            {
                // this needs to update the caption now
                this.caption = null; // set this such that it is refreshed
                PropertyChanged.Raise(this, "Caption");
            };
        }
        #endregion
    }
}
