/*
 * Immutable snapshot of one sample for event consumers, exposed to COM. One constructor fills it
 * from a ChannelData record plus a value array; the other clones an existing snapshot. Both copy
 * the array into a new one and copy every other property, all of which are value types. The
 * snapshot therefore keeps its values when the source record, array or args object changes later.
 */
using System.Runtime.InteropServices;

namespace Melmevo.SetupApi
{
    using System;

    /// <summary>
    /// AutoDual makes COM generate a dual class interface from the public members, so COM clients
    /// can bind to these properties either early or late.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class SampleEventArgs : ISampleEventArgs
    {
        /// <summary>
        /// data is copied into a fresh array, so the caller may reuse its buffer for the next
        /// sample. A null data throws before any property is set.
        /// </summary>
        public SampleEventArgs(ChannelData vboxData, double[] data)
        {
            this.Data = new double[data.Length];
            data.CopyTo(this.Data, 0);
            this.Satellites = vboxData.Satellites;
            this.Dgps = vboxData.Dgps;
            this.BrakeTrigger = vboxData.BrakeTrigger;
            this.DualAntenna = vboxData.DualAntenna;
            this.UtcTime = vboxData.UtcTime;
            this.Latitude = vboxData.Latitude;
            this.Longitude = vboxData.Longitude;
            this.Speed = vboxData.Speed;
            this.Heading = vboxData.Heading;
            this.Height = vboxData.Height;
            this.VerticalVelocity = vboxData.VerticalVelocity;
            this.LongitudinalAcceleration = vboxData.LongitudinalAcceleration;
            this.LateralAcceleration = vboxData.LateralAcceleration;
            this.GlonassSatellites = vboxData.GlonassSatellites;
            this.GpsSatellites = vboxData.GpsSatellites;
            this.SerialNumber = vboxData.SerialNumber;
            this.KalmanFilterCode = vboxData.KalmanFilterCode;
            this.SolutionType = vboxData.SolutionType;
            this.VelocityQuality = vboxData.VelocityQuality;
            this.TriggerEventTime = vboxData.TriggerEventTime;
        }

        /// <summary>
        /// Copy used when passing a sample on: Data is duplicated and every other property is a
        /// value type, so this instance shares nothing with args afterwards.
        /// </summary>
        public SampleEventArgs(SampleEventArgs args)
        {
            this.Data = new double[args.Data.Length];
            args.Data.CopyTo(this.Data, 0);
            this.Satellites = args.Satellites;
            this.Dgps = args.Dgps;
            this.BrakeTrigger = args.BrakeTrigger;
            this.DualAntenna = args.DualAntenna;
            this.UtcTime = args.UtcTime;
            this.Latitude = args.Latitude;
            this.Longitude = args.Longitude;
            this.Speed = args.Speed;
            this.Heading = args.Heading;
            this.Height = args.Height;
            this.VerticalVelocity = args.VerticalVelocity;
            this.LongitudinalAcceleration = args.LongitudinalAcceleration;
            this.LateralAcceleration = args.LateralAcceleration;
            this.GlonassSatellites = args.GlonassSatellites;
            this.GpsSatellites = args.GpsSatellites;
            this.SerialNumber = args.SerialNumber;
            this.KalmanFilterCode = args.KalmanFilterCode;
            this.SolutionType = args.SolutionType;
            this.VelocityQuality = args.VelocityQuality;
            this.TriggerEventTime = args.TriggerEventTime;
        }

        /// <summary>
        /// Get-only, but the returned array is itself writable. Since each instance owns its own
        /// copy, a change made through it is seen only by holders of this instance.
        /// </summary>
        public double[] Data { get;  }

        public byte Satellites { get; }

        public bool Dgps { get;  }

        public bool BrakeTrigger { get;  }

        public bool DualAntenna { get;  }

        public double UtcTime { get; }

        public double Latitude { get; }

        public double Longitude { get;  }

        public double Speed { get; }

        public double Heading { get;  }

        public double Height { get;  }

        public double VerticalVelocity { get;  }

        public double LongitudinalAcceleration { get;  }

        public double LateralAcceleration { get;  }

        public byte GlonassSatellites { get;  }

        public byte GpsSatellites { get;  }

        public short SerialNumber { get;  }

        public int KalmanFilterCode { get;  }

        public int SolutionType { get;  }

        public double VelocityQuality { get;  }

        public double TriggerEventTime { get;  }
    }
}
