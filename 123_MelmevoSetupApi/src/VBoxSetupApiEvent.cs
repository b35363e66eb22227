/*
 * Defines the sample callback delegate and the args object that carries one sample: a Data array
 * of channel values plus GNSS and vehicle fields. One constructor builds it from separate values;
 * the other copies an existing instance. Both give the new object its own Data array, so changes
 * to one instance's array do not reach another. Every property has a private setter, so values
 * cannot be reassigned after construction.
 */
using System;
using System.Runtime.InteropServices;

namespace Melmevo.SetupApi
{
    /// <summary>
    /// The user function.
    /// </summary>
    public delegate void SampleEventHandler(object obj, ISampleEventArgs e);


    /// <summary>
    /// Sample event data.
    /// </summary>
    [ComVisible(true)]
    public class SampleEventArgs : EventArgs, ISampleEventArgs
    {
        /// <summary>
        /// Each argument is stored in the property of the same name; data must not be null, since
        /// its Length is read.
        /// </summary>
        internal SampleEventArgs(double[] data, byte satellites, bool dgps, bool brakeTrigger, bool dualAntenna, double utcTime,
                        double latitude, double longitude, double speed, double heading, double height, double verticalVelocity,
                        double longitudinalAcceleration, double lateralAcceleration, byte glonassSatellites, byte gpsSatellites,
                        short serialNumber, int kalmanFilterCode, int solutionType, double velocityQuality, double triggerEventTime)
        {
            // The copy starts empty and grows by one element per pass, so it ends with data's
            // length. For example, data {1.5, 2.0} resizes to length 1 and stores 1.5, then
            // resizes to 2 and stores 2.0; an empty data gives an empty array.
            double[] copy = new double[0];

            for (int i = 0; i < data.Length; i++)
            {
                Array.Resize(ref copy, copy.Length + 1);
                copy[i] = data[i];
            }

            // Data never refers to the caller's array, so later writes to data do not change this
            // sample.
            this.Data = copy;

            this.Satellites = satellites;
            this.Dgps = dgps;
            this.BrakeTrigger = brakeTrigger;
            this.DualAntenna = dualAntenna;
            this.UtcTime = utcTime;
            this.Latitude = latitude;
            this.Longitude = longitude;
            this.Speed = speed;
            this.Heading = heading;
            this.Height = height;
            this.VerticalVelocity = verticalVelocity;
            this.LongitudinalAcceleration = longitudinalAcceleration;
            this.LateralAcceleration = lateralAcceleration;
            this.GlonassSatellites = glonassSatellites;
            this.GpsSatellites = gpsSatellites;
            this.SerialNumber = serialNumber;
            this.KalmanFilterCode = kalmanFilterCode;
            this.SolutionType = solutionType;
            this.VelocityQuality = velocityQuality;
            this.TriggerEventTime = triggerEventTime;
        }

        /// <summary>
        /// VBoxSetupApi uses this before handing a sample to the managed callback; scalar fields
        /// are copied by value and Data element by element.
        /// </summary>
        internal SampleEventArgs(SampleEventArgs e)
        {
            double[] copy = new double[0];

            // e.Data must not be null; the array grows one element at a time as in the other
            // constructor.
            for (int i = 0; i < e.Data.Length; i++)
            {
                Array.Resize(ref copy, copy.Length + 1);
                copy[i] = e.Data[i];
            }

            this.Data = copy;

            this.Satellites = e.Satellites;
            this.Dgps = e.Dgps;
            this.BrakeTrigger = e.BrakeTrigger;
            this.DualAntenna = e.DualAntenna;
            this.UtcTime = e.UtcTime;
            this.Latitude = e.Latitude;
            this.Longitude = e.Longitude;
            this.Speed = e.Speed;
            this.Heading = e.Heading;
            this.Height = e.Height;
            this.VerticalVelocity = e.VerticalVelocity;
            this.LongitudinalAcceleration = e.LongitudinalAcceleration;
            this.LateralAcceleration = e.LateralAcceleration;
            this.GlonassSatellites = e.GlonassSatellites;
            this.GpsSatellites = e.GpsSatellites;
            this.SerialNumber = e.SerialNumber;
            this.KalmanFilterCode = e.KalmanFilterCode;
            this.SolutionType = e.SolutionType;
            this.VelocityQuality = e.VelocityQuality;
            this.TriggerEventTime = e.TriggerEventTime;
        }

        /// <summary>
        /// Readers get the stored array itself, not a copy, so its elements can still be changed
        /// even though the property cannot be reassigned.
        /// </summary>
        public double[] Data { get; private set; }
        public byte Satellites { get; private set; }
        public bool Dgps { get; private set; }
        public bool BrakeTrigger { get; private set; }
        public bool DualAntenna { get; private set; }
        public double UtcTime { get; private set; }
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
        public double Speed { get; private set; }
        public double Heading { get; private set; }
        public double Height { get; private set; }
        public double VerticalVelocity { get; private set; }
        public double LongitudinalAcceleration { get; private set; }
        public double LateralAcceleration { get; private set; }
        public byte GlonassSatellites { get; private set; }
        public byte GpsSatellites { get; private set; }
        public short SerialNumber { get; private set; }
        public int KalmanFilterCode { get; private set; }
        public int SolutionType { get; private set; }
        public double VelocityQuality { get; private set; }
        public double TriggerEventTime { get; private set; }
    }
}
