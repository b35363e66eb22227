/*
 * Holds a single reference position in minutes of latitude and longitude, and converts other
 * positions into flat local metres or feet relative to it, and back. Calculate stores the
 * position, derives the longitude scale ratio and rebuilds every virtual gate from the global
 * split list. It then also builds the UTM object and runs its earth-centred and east-north-up
 * steps. The conversions and the public gate overload read the shared static state, so they depend
 * on Calculate having run since the last Clear.
 */
using System;

namespace Melmevo.LapTiming
{
  public static class BasePoint
  {
    public const double MetresPerMinute = 1853.3404;
    public const double FeetPerMinute = 6080.5131;

    private static bool calculated;
    private static Melmevo.DataSource.LatitudeMinutes latitude;
    private static Melmevo.DataSource.LongitudeMinutes longitude;
    private static Melmevo.DataSource.DistanceMetres altitude;
    private static double ratio;

    private static double metresPerMinuteLongitude;

    private static double feetPerMinuteLongitude;

    private static UniversalTransverseMercator utm;

    /// <summary>
    /// Places two points one degree of longitude apart on the same latitude circle of a sphere,
    /// takes their chord, and recovers the arc length through the law of cosines. Dividing by
    /// 111.2004, which is one degree at the equator for this radius, gives roughly the cosine of
    /// the latitude; at 3600 minutes (60°) the ratio is about 0.5. It also rebuilds
    /// VirtualGates.Info as a side effect.
    /// </summary>
    private static double CalculateRatio(double latitudeNow, double longitudeNow)
    {
      double a = 6371.315; //radius of earth in kms at the Arc
      double temp = latitudeNow;
      // Minutes become degrees, then a fraction of pi.
      temp /= 60;
      temp /= 180;
      var arc = Math.PI * temp;
      temp = -longitudeNow;
      temp /= 60;
      temp /= 180;
      double arg1 = Math.PI * temp;
      temp = -longitudeNow;
      temp /= 60;
      // Adds one degree, giving the second point one degree further round.
      temp++;
      temp /= 180;
      double arg2 = Math.PI * temp;

      // Turns latitude into the polar angle from the pole used by the spherical-to-Cartesian
      // formulas.
      arc = Math.PI / 2 - arc;
      arg1 = Math.PI * 2 - arg1;
      arg2 = Math.PI * 2 - arg2;
      double x1 = a * Math.Cos(arg1) * Math.Sin(arc);
      double y1 = a * Math.Sin(arg1) * Math.Sin(arc);
      double z1 = a * Math.Cos(arc);
      double x2 = a * Math.Cos(arg2) * Math.Sin(arc);
      double y2 = a * Math.Sin(arg2) * Math.Sin(arc);
      double z2 = a * Math.Cos(arc);
      double dist = Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2) + (z1 - z2) * (z1 - z2));
      temp = Math.Acos(((a * a) + (a * a) - (dist * dist)) / 2 / a / a);
      dist = temp * a; //kms at longitude change of 1 minute
      VirtualGates.Info = new VirtualGate[DataSource.Global.Instance.Splits.Count];
      for (int counter = 0; counter < DataSource.Global.Instance.Splits.Count; counter++)
      {
        VirtualGates.Info[counter] = new VirtualGate(
                                     DataSource.Global.Instance.Splits[counter].Type,
                                     DataSource.Global.Instance.Splits[counter].Name,
                                     DataSource.Global.Instance.Splits[counter].LongitudeMinutes,
                                     DataSource.Global.Instance.Splits[counter].LatitudeMinutes,
                                     DataSource.Global.Instance.Splits[counter].LongitudeMinutesMinus10,
                                     DataSource.Global.Instance.Splits[counter].LatitudeMinutesMinus10);
        // The ratio is passed explicitly because the Ratio property is only set after this method
        // returns.
        CalculateVirtualGateInformation(DataSource.Global.Instance.Splits[counter], VirtualGates.Info[counter], dist / 111.20042443169142); //at latitude
      }
      return dist / 111.20042443169142; //at latitude
    }// CalculateRatio()  
 
    internal static void CalculateVirtualGateInformation(DataSource.SplitPoint split, VirtualGate gate)
    {
      CalculateVirtualGateInformation(split, gate, Ratio);
    }//CalculateVirtualGateInformation()

    /// <summary>
    /// Maps the split point and its companion point into local metres. It then computes the slope M
    /// through them and the line of slope M2 perpendicular to it through the split point, stored as
    /// M2 and C2.
    /// </summary>
    private static void CalculateVirtualGateInformation(DataSource.SplitPoint split, VirtualGate gate, double ratio)
    {
      double temp = MetresPerMinute * ratio;
      gate.X1 = split.LongitudeMinutesMinus10 - longitude;
      gate.X1 = gate.X1 * temp;
      gate.X2 = split.LongitudeMinutes - longitude;
      gate.X2 = gate.X2 * temp;
      // Nudges X1 when both x values match, so that M stays finite for a north-south pair.
      if (gate.X1 == gate.X2)
        gate.X1 += 0.000001;
      gate.Y1 = split.LatitudeMinutesMinus10 - latitude;
      gate.Y1 = gate.Y1 * MetresPerMinute;
      gate.Y2 = split.LatitudeMinutes - latitude;
      gate.Y2 = gate.Y2 * MetresPerMinute;

      gate.M = (gate.Y1 - gate.Y2) / (gate.X1 - gate.X2);
      // A zero slope would make -1/M infinite, so it is nudged instead.
      if (gate.M == 0.0)
        gate.M = 0.000001;
      gate.M2 = (-1.0 / gate.M);
      gate.C2 = gate.Y2 - (gate.M2 * gate.X2);
      // Clears the timing state, so the next crossing is treated as the first one.
      gate.LastGateTime = 0.0;
      gate.FirstTimeRound = true;
    }//CalculateVirtualGateInformation()

    public static double Ratio 
    {
      get { return ratio; } 
      // Keeps both longitude scale factors in step with the ratio. At a ratio of 0.5, a minute of
      // longitude is about 926.67 m.
      private set
      {
        ratio = value;
        metresPerMinuteLongitude = MetresPerMinute * value;
        feetPerMinuteLongitude = FeetPerMinute * value;
      } 
    }

    public static double MetresPerMinuteLongitude 
    { 
      get { return metresPerMinuteLongitude; }
    }

    public static double FeetPerMinuteLongitude 
    {
      get { return feetPerMinuteLongitude; }
    }

    /// <summary>
    /// Longitude uses the latitude-dependent scale, while latitude uses the fixed one. The returned
    /// Point takes x from longitude and y from latitude.
    /// </summary>
    public static Maths.Point ConvertLatLongToMetres(double latt, double longg)
    {
      return new Maths.Point((longg - Longitude) * MetresPerMinuteLongitude, (latt - Latitude) * MetresPerMinute);
    }//ConvertLatLongToMetres()

    public static Maths.Point ConvertLatLongToFeet(double latt, double longg)
    {
      return new Maths.Point((longg - Longitude) * FeetPerMinuteLongitude, (latt - Latitude) * FeetPerMinute);
    }//ConvertLatLongToFeet()

    /// <summary>
    /// Division by MetresPerMinuteLongitude means the ratio must be non-zero, as it is after
    /// Calculate.
    /// </summary>
    public static Maths.Point ConvertMetresToLatLong(double latitudeMetres, double longitudeMetres)
    {
      return new Maths.Point(longitudeMetres / MetresPerMinuteLongitude + Longitude, latitudeMetres / MetresPerMinute + Latitude);
    }//ConvertMetresToLatLong()

    public static Maths.Point ConvertFeetToLatLong(double latitudeFeet, double longitudeFeet)
    {
      return new Maths.Point(longitudeFeet / FeetPerMinuteLongitude + Longitude, latitudeFeet / FeetPerMinute + Latitude);
    }//ConvertFeetToLatLong()

    public static DataSource.LongitudeMinutes Longitude 
    { 
      get { return longitude; }
      private set { longitude = value; }
    }

    public static DataSource.LatitudeMinutes Latitude 
    {
      get { return latitude; }
      private set { latitude = value; }
    }

    public static DataSource.DistanceMetres Altitude 
    {
      get { return altitude; }
      private set { altitude = value; }
    }

    public static UniversalTransverseMercator Utm 
    {
      get { return utm; }
      private set { utm = value; }
    }

    public static bool Calculated 
    { 
      get { return calculated; } 
      private set { calculated = value; }
    }

    /// <summary>
    /// Resets the position, ratio and gate list; Altitude and Utm keep their last values.
    /// </summary>
    public static void Clear()
    {
      Calculated = false;
      Ratio = 0;
      Latitude = (DataSource.LatitudeMinutes)0d;
      Longitude = (DataSource.LongitudeMinutes)0d;
      Melmevo.LapTiming.VirtualGates.Info = new VirtualGate[0];
    }

    public static void Calculate(double latitudeNow, double longitudeNow)
    {
      Calculate(latitudeNow, longitudeNow, 0);
    }

    public static void Calculate(double latitudeNow, double longitudeNow, double altitudeNow)
    {
      // A fix where both coordinates are within 1e-11 of zero is ignored, leaving all state and
      // Calculated unchanged.
      if ((Core.Maths.Compare(latitudeNow, 0, 0.00000000001) != Core.ValueIs.Equal) || (Core.Maths.Compare(longitudeNow, 0, 0.00000000001) != Core.ValueIs.Equal))
      {
        // Stored before CalculateRatio, because the gate calculation subtracts these fields from
        // each split.
        Latitude = (DataSource.LatitudeMinutes)latitudeNow;
        Longitude = (DataSource.LongitudeMinutes)longitudeNow;
        Ratio = CalculateRatio(latitudeNow, longitudeNow);
        Altitude = (DataSource.DistanceMetres)altitudeNow;

        Utm = new UniversalTransverseMercator(1);
        Utm.LatitudeRadians = Core.Maths.MinutesToRadians(latitudeNow);
        Utm.LongitudeRadians = Core.Maths.MinutesToRadians(longitudeNow);
        utm.Altitude = altitudeNow;

        // The east-north-up step follows the earth-centred conversion, so this order is kept.
        Utm.RadiansToEarthCenteredEarthFixed();
        Utm.EarthCenteredEarthFixedToEastNorthUp();

        Calculated = true;
      }
    }//Calculate()

    /// <summary>
    /// Restarts timing on every existing gate without recomputing gate geometry.
    /// </summary>
    public static void ResetOldGateTimes()
    {
      foreach (VirtualGate virtualGate in Melmevo.LapTiming.VirtualGates.Info)
      {
        virtualGate.LastGateTime = 0.0;
        virtualGate.FirstTimeRound = true;
      }
    }
  }//class
}//namespace
