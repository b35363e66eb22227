/*
 * Supplies the values one report row binds to for an R51 multiple-runs noise test. Captions come
 * from the resource strings or from the result's column captions with units. Session and settings
 * values are cast to unit types and formatted with a localised unit name. Per-run results are read
 * from TestResult. Session-wide figures (LWOT, LCRS, LUrban, PartialPowerFactor, LASEP) are worked
 * out from the sibling rows in Header.ChildrenReportDataRowList, grouped by ResultCategory.
 * Nothing is cached, so each read of an aggregate scans the sibling list again. Colour names and
 * visibility flags steer the report layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.R51Test.Properties;

namespace Melmevo.VBOXTestSuite.R51Test {
  public class R51ReportData
      : MultipleRunsReportDataBase<R51SessionData, R51Settings, R51TestResult, R51LineResult> {

    /// <summary>
    /// Header, Session, Settings and TestResult are inherited rather than declared here. Every
    /// property below reads them on each access.
    /// </summary>
    public R51ReportData(ReportHeaderBase<R51SessionData, R51Settings> header, R51TestResult testResult, R51LineResult lineResult)
      : base(header, testResult, lineResult) { }

    /// <summary>
    /// Column captions ask TestResult for a caption with its unit by column key. The plain captions
    /// further down return resource strings unchanged.
    /// </summary>
    public string Caption_AccelColumn => TestResult.GetColumnCaptionWithUnit("Accel");

    public string Caption_AccelPpBb => TestResult.GetColumnCaptionWithUnit("AccelerationPpBb");

    public string Caption_Avg => Resources.Caption_Avg;

    public string Caption_BackgroundNoise => Resources.Caption_BackgroundNoise;

    public string Caption_CalculatedParameters => Resources.Caption_CalculatedParameters;

    public string Caption_Capacity => Resources.Caption_Capacity;

    public string Caption_DetailsOfSession => Resources.Caption_DetailsOfSession;

    public string Caption_ElectricVehicle => Resources.Caption_ElectricVehicle;

    public string Caption_VelocityAtEndColumn => TestResult.GetColumnCaptionWithUnit("VelocityEnd");

    public string Caption_EndRpmColumn => TestResult.GetColumnCaptionWithUnit("RPMEnd");

    public string Caption_Engine => Resources.Caption_Engine;

    public string Caption_Exhaust => Resources.Caption_Exhaust;

    public string Caption_FrontOffset => Resources.Caption_FrontOffset;

    public string Caption_Gear => Resources.Caption_Gear;

    public string Caption_IdleRpm => Resources.Caption_IdleRpm;

    public string Caption_KerbMass => Resources.Caption_KerbMass;

    public string Caption_Length => Resources.Caption_Length;

    public string Caption_Make => Resources.Caption_Make;

    public string Caption_MaximalAllowedAwotRef => Resources.Caption_MaximalAllowedAwotRef;

    public string Caption_MaximumRpmAtEnd => Resources.Caption_MaximumRpmAtEnd;

    public string Caption_Mic1MaxSplColumn => TestResult.GetColumnCaptionWithUnit("Mic1Max");

    public string Caption_Mic2MaxSplColumn => TestResult.GetColumnCaptionWithUnit("Mic2Max");

    public string Caption_VelocityAtMidColumn => TestResult.GetColumnCaptionWithUnit("VelocityLine");

    public string Caption_MidRpmColumn => TestResult.GetColumnCaptionWithUnit("RPMLine");

    public string Caption_MinimalAllowedAwotRef => Resources.Caption_MinimalAllowedAwotRef;

    public string Caption_MinimumRpmAtStart => Resources.Caption_MinimumRpmAtStart;

    public string Caption_ModelNumber => Resources.Caption_ModelNumber;

    public string Caption_Power => Resources.Caption_Power;

    public string Caption_PowerToMassRatio => Resources.Caption_PowerToMassRatio;

    public string Caption_RatedRpm => Resources.Caption_RatedRpm;

    public string Caption_RearOffset => Resources.Caption_RearOffset;

    public string Caption_ReferenceWotAcceleration => Resources.Caption_ReferenceWotAcceleration;

    public string Caption_VelocityAtStartColumn => TestResult.GetColumnCaptionWithUnit("VelocityStart");

    public string Caption_StartlineOffset => Resources.Caption_StartlineOffset;

    public string Caption_StartRpmColumn => TestResult.GetColumnCaptionWithUnit("RPMStart");

    public string Caption_TargetVehicleSpeed => Resources.Caption_TargetVehicleSpeed;

    public string Caption_TargetWotAcceleration => Resources.Caption_TargetWotAcceleration;

    public string Caption_ReferencePoint => Resources.Caption_ReferencePoint;

    /// <summary>
    /// Casts the raw number to a unit type, formats it in the current culture and appends the
    /// localised unit name in brackets. Example: "45.2 (dB)". The distance, pressure, mass and
    /// temperature strings below follow the same pattern.
    /// </summary>
    public string BackgroundNoise => $"{((SoundDb)Session.BackgroundNoise).ToString(System.Globalization.CultureInfo.CurrentCulture)} ({FormatOptions.Instance.Sound.Units.LocalisedString()})";

    public string Comments => Session.Comments;

    public string DriverName => Session.DriverName;

    public string EngineCapacity => Session.EngineCapacity;

    public string EngineModel => Session.EngineModel;

    public string EngineNumber => Session.EngineNumber;

    public string ExhaustModel => Session.ExhaustModel;

    /// <summary>
    /// Only false gives "N". The RPM properties below test this "Y" string rather than the session
    /// flag.
    /// </summary>
    public string ElectricVehicle => Session.ElectricVehicle == false ? "N" : "Y";

    public string FrontOffset => $"{((DistanceMetres)Session.FrontOffset).ToString(System.Globalization.CultureInfo.CurrentCulture)} ({FormatOptions.Instance.Distance.Units.LocalisedString()})";

    /// <summary>
    /// The length is the sum of both offsets before formatting. Example: 1.5 + 2.5 gives 4.0.
    /// </summary>
    public string VehicleLength =>
      $"{((DistanceMetres)(Session.FrontOffset + Session.RearOffset)).ToString(System.Globalization.CultureInfo.CurrentCulture)} ({FormatOptions.Instance.Distance.Units.LocalisedString()})";

    public string FrontTyreDimensions => Session.FrontTyreDimensions;

    public string FrontTyreMake => Session.FrontTyreMake;

    public string FrontTyreModel => Session.FrontTyreModel;

    public string FrontTyrePressure => $"{((PressurePsi)Session.FrontTyrePressure).ToString(System.Globalization.CultureInfo.CurrentCulture)} ({FormatOptions.Instance.Pressure.Units.LocalisedString()})";

    public string FrontWheelDimensions => Session.FrontWheelDimensions;

    /// <summary>
    /// Always two decimals. Example: 45.5 gives "45.50%".
    /// </summary>
    public string Humidity => $"{Session.Humidity:0.00}%";

    /// <summary>
    /// Electric vehicles show "N/A" in place of an engine speed.
    /// </summary>
    public string IdleRPM => ElectricVehicle == "Y" ? "N/A" : Session.IdleRPM.ToString();

    public string KerbMass => $"{((MassKilogram)Session.KerbMass).ToString(System.Globalization.CultureInfo.CurrentCulture)} ({FormatOptions.Instance.Mass.Units.LocalisedString()})";

    /// <summary>
    /// Brackets and letters in the custom format are literal text. Example: 12.345 gives "12.35
    /// (W/kg)". A null PMR gives an empty string.
    /// </summary>
    public string PMR => Session.PMR?.ToString("0.00 (W/kg)") ?? string.Empty;

    public string Power => Session.Power.ToString("0.000 kW");

    public string RatedEngineRPM => ElectricVehicle == "Y" ? "N/A" : Session.RatedEngineRPM.ToString();

    public string RearOffset => $"{((DistanceMetres)Session.RearOffset).ToString(System.Globalization.CultureInfo.CurrentCulture)} ({FormatOptions.Instance.Distance.Units.LocalisedString()})";

    /// <summary>
    /// The 50 is fixed here and is not read from the session. LASEP measures speed against the same
    /// 50.
    /// </summary>
    public string TargetVehicleSpeed => $"{((SpeedKilometresPerHour)50d).ToString(System.Globalization.CultureInfo.CurrentCulture)} ({FormatOptions.Instance.Speed.Units.LocalisedString()})";

    public string MinRPMAtStart => this.ElectricVehicle == "Y" ? "N/A" : this.Session.MinRPMAtStart?.ToString("0") ?? string.Empty;

    public string MaxRPMAtEnd => this.ElectricVehicle == "Y" ? "N/A" : this.Session.MaxRPMAtEnd?.ToString("0") ?? string.Empty;

    /// <summary>
    /// Each of these four acceleration strings is empty when its session value is unset.
    /// </summary>
    public string ReferenceAcceleration =>
      !Session.ReferenceAcceleration.HasValue
        ? string.Empty
        : $"{Session.ReferenceAcceleration.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)} ({FormatOptions.Instance.Acceleration.Units.LocalisedString()})";

    public string ReferenceAccelerationMax =>
      !Session.ReferenceAccelerationMax.HasValue
        ? string.Empty
        : $"{Session.ReferenceAccelerationMax.Value.ToString(System.Globalization.CultureInfo.CurrentCulture)} ({FormatOptions.Instance.Acceleration.Units.LocalisedString()})";

    public string ReferenceAccelerationMin =>
      !Session.ReferenceAccelerationMin.HasValue
        ? string.Empty
        : $"{Session.ReferenceAccelerationMin.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)} ({FormatOptions.Instance.Acceleration.Units.LocalisedString()})";

    /// <summary>
    /// Despite the name, this shows the session's TargetAcceleration, the same value that AUrban
    /// and PartialPowerFactor use.
    /// </summary>
    public string ReferenceAccelerationUrban =>
      !Session.TargetAcceleration.HasValue
        ? string.Empty
        : $"{Session.TargetAcceleration.Value.ToString(System.Globalization.CultureInfo.CurrentCulture)} ({FormatOptions.Instance.Acceleration.Units.LocalisedString()})";

    /// <summary>
    /// This one comes from Settings, not Session.
    /// </summary>
    public string StartLineOffset => $"{((DistanceMetres)Settings.StartLineOffset).ToString(System.Globalization.CultureInfo.CurrentCulture)} ({FormatOptions.Instance.Distance.Units.LocalisedString()})";

    public string RearTyreDimensions => Session.RearTyreDimensions;

    public string RearTyreMake => Session.RearTyreMake;

    public string RearTyreModel => Session.RearTyreModel;

    public string RearTyrePressure => $"{((PressurePsi)Session.RearTyrePressure).ToString(System.Globalization.CultureInfo.CurrentCulture)} ({FormatOptions.Instance.Pressure.Units.LocalisedString()})";

    public string RearWheelDimensions => Session.RearWheelDimensions;

    public string Temperature => $"{((TemperatureDegreeC)Session.Temperature).ToString(System.Globalization.CultureInfo.CurrentCulture)} ({FormatOptions.Instance.Temperature.Units.LocalisedString()})";

    /// <summary>
    /// TestDate and TestStartTime are the date and time parts of the same session value. Both are
    /// empty when it is unset.
    /// </summary>
    public string TestDate => Session.TestDate?.ToString("dd/MM/yyyy") ?? string.Empty;

    public string TestStartTime => Session.TestDate?.ToString("HH:mm") ?? string.Empty;

    public string TestFacility => Session.TestFacility;

    public string TestTrack => Session.TestTrack;

    public string TrackTemperature => $"{((TemperatureDegreeC)Session.TrackTemperature).ToString(System.Globalization.CultureInfo.CurrentCulture)} ({FormatOptions.Instance.Temperature.Units.LocalisedString()})";

    public string VehicleModel => Session.VehicleModel;

    public string VehicleNumber => Session.VehicleNumber;

    public string Weather => Session.Weather;

    /// <summary>
    /// Casting through object lets the compile-time check pass. A header of any other type throws
    /// InvalidCastException. Unlike StartLineOffset, no unit name is appended.
    /// </summary>
    public string AADistance => ((DistanceMetres)((R51ReportHeader)(object)Header).Settings.StartLineOffset).ToString(System.Globalization.CultureInfo.CurrentCulture);

    /// <summary>
    /// Truncated, not rounded. Example: 3.456 gives "3.45 (m/s)".
    /// </summary>
    public string WindSpeed => $"{this.TruncateToDp(this.Session.WindSpeed, 2)} (m/s)";

    public string Gear => TestResult.gear;

    /// <summary>
    /// A missing value formats as zero rather than as an empty string.
    /// </summary>
    public string VelocityAtStart => ((SpeedKilometresPerHour)TestResult.velocityAtStart.GetValueOrDefault()).ToString(System.Globalization.CultureInfo.CurrentCulture);

    public string Acceleration => ((AccelerationG)TestResult.acceleration.GetValueOrDefault()).ToString(System.Globalization.CultureInfo.CurrentCulture);

    public string AccelerationPpBb => ((AccelerationG)TestResult.accelerationPpBb.GetValueOrDefault()).ToString(System.Globalization.CultureInfo.CurrentCulture);

    public string NoiseStatus => TestResult.noise;

    public string ReferencePoint => Session.EngineLocation.ToString();

    public string VelocityAtLine => ((SpeedKilometresPerHour)TestResult.velocityAtLine.GetValueOrDefault()).ToString(System.Globalization.CultureInfo.CurrentCulture);

    public string VelocityAtEnd => ((SpeedKilometresPerHour)TestResult.velocityAtEnd.GetValueOrDefault()).ToString(System.Globalization.CultureInfo.InvariantCulture);

    public double? Microphone1AtLine => (double?)TestResult.microphone1AtLine;

    public double? Microphone2AtLine => (double?)TestResult.microphone2AtLine;

    public double? Mic1Max => (double?)TestResult.Mic1Max;

    public double? Mic2Max => (double?)TestResult.Mic2Max;

    /// <summary>
    /// For an electric vehicle these three give 0, not null. Otherwise a missing run value stays
    /// null.
    /// </summary>
    public int? RPMAtStart => this.ElectricVehicle == "Y" ? 0 : (int?)this.TestResult.rpmAtStart;

    public int? RPMAtLine => this.ElectricVehicle == "Y" ? 0 : (int?)this.TestResult.rpmAtLine;

    public int? RPMAtEnd => this.ElectricVehicle == "Y" ? 0 : (int?)this.TestResult.rpmAtEnd;

    public double[] Mic1Series => TestResult.Spl1;

    public double[] Mic2Series => TestResult.Spl2;

    public double[] SpeedSeries => TestResult.Speed;

    public double[] DistanceSeries => TestResult.Distance;

    /// <summary>
    /// These conversions keep null as null. A present value goes from the default unit into the
    /// user's chosen display unit.
    /// </summary>
    public double? AccelerationInUserUnit => TestResult.acceleration == null ? (double?)null :
      AccelerationConstants.ConvertFromDefaultAccelerationUnit(TestResult.acceleration.Value, FormatOptions.Instance.Acceleration.Units);

    public double? AccelerationPpBbInUserUnit => TestResult.accelerationPpBb == null ? (double?)null :
      AccelerationConstants.ConvertFromDefaultAccelerationUnit(TestResult.accelerationPpBb.Value, FormatOptions.Instance.Acceleration.Units);

    public double? VelocityAtStartValueInUserUnit => TestResult.velocityAtStart == null ? (double?)null :
      SpeedConstants.ConvertFromDefaultSpeedUnit(TestResult.velocityAtStart.Value, FormatOptions.Instance.Speed.Units);

    public double? VelocityAtLineValueInUserUnit => TestResult.velocityAtLine == null ? (double?)null :
      SpeedConstants.ConvertFromDefaultSpeedUnit(TestResult.velocityAtLine.Value, FormatOptions.Instance.Speed.Units);

    public double? VelocityAtEndValueInUserUnit => TestResult.velocityAtEnd == null ? (double?)null :
      SpeedConstants.ConvertFromDefaultSpeedUnit(TestResult.velocityAtEnd.Value, FormatOptions.Instance.Speed.Units);

    public string ResultCategory => TestResult.Category;

    /// <summary>
    /// Partial power factor for the session, from the urban target acceleration and the mean
    /// full-throttle acceleration. Example: target 1.00 m/s² and mean 2.00 m/s² give 1 - 1.00 /
    /// 2.00 = 0.50. It is null when no target acceleration is set or there is no WOT run.
    /// </summary>
    public double? PartialPowerFactor {
      get {
        if (Session.TargetAcceleration.HasValue) {
          // The target goes from the default unit into m/s². This matches the SI figure that
          // ToSiUnits gives for the WOT mean.
          var target = AccelerationConstants.ConvertFromDefaultAccelerationUnit((double)Session.TargetAcceleration.Value, AccelerationUnit.MetresPerSecondSquared);
          // Only non-aggregate WOT siblings count. Distinct compares the anonymous objects member
          // by member, on id and acceleration. A run with no acceleration counts as 0.
          var wOTRows = Header.ChildrenReportDataRowList.Cast<R51ReportData>()
            .Where(c => c.ResultCategory == "WOT" && !c.IsAggregate)
            .Select(r => new { id = r.TestResult.Id, acceleration = new AccelerationG(r.TestResult.acceleration ?? 0d) })
            .Distinct().ToList();
          // The mean is truncated, not rounded, before the ratio is taken; 1.987 becomes 1.98.
          // With no WOT row there is no factor.
          if (wOTRows.Count == 0) {
            return null;
          }

          var W = TruncateToDp(wOTRows.Average(x => x.acceleration.ToSiUnits()), 2);

          // When the mean is below the target the factor is 0. Example: target 1.20 and mean 1.80
          // give 1 - 0.667, truncated to 0.33.
          return W < target ? 0 : TruncateToDp(1 - target / W, 2);
        }

        return null;
      }
    }

    /// <summary>
    /// Averages Mic1Max and Mic2Max separately over the distinct non-aggregate WOT runs. Each
    /// average is rounded to one decimal, halves away from zero, and the larger one is returned. A
    /// missing microphone value counts as 0 dB. Example: mic1 70.24 and 70.36 give 70.3, mic2 72.0
    /// and 72.2 give 72.1, so the result is 72.1.
    /// </summary>
    public double? LWOT {
      get {
        var wOTRows = Header.ChildrenReportDataRowList.Cast<R51ReportData>()
          .Where(c => c.ResultCategory == "WOT" && !c.IsAggregate)
          .Select(r => new { id = r.TestResult.Id, mic1 = r.TestResult.Mic1Max, mic2 = r.TestResult.Mic2Max })
          .Distinct().ToList();

        if (wOTRows.Count == 0) {
          return null;
        }

        return Math.Max(
          Math.Round(wOTRows.Average(x => (double)(x.mic1 ?? (SoundDb)0d)), 1, MidpointRounding.AwayFromZero),
          Math.Round(wOTRows.Average(x => (double)(x.mic2 ?? (SoundDb)0d)), 1, MidpointRounding.AwayFromZero));
      }
    }

    /// <summary>
    /// Cruise (SteadySpeed) noise level, worked out the same way as LWOT but over the steady-speed
    /// runs. It is null when there is no such run.
    /// </summary>
    public double? LCRS {
      get {
        var cRSRows = Header.ChildrenReportDataRowList.Cast<R51ReportData>()
          .Where(c => c.ResultCategory == "SteadySpeed" && !c.IsAggregate)
          .Select(r => new { id = r.TestResult.Id, mic1 = r.TestResult.Mic1Max, mic2 = r.TestResult.Mic2Max })
          .Distinct().ToList();

        if (cRSRows.Count == 0) {
          return null;
        }

        return Math.Max(
          Math.Round(cRSRows.Average(x => (double)(x.mic1 ?? (SoundDb)0d)), 1, MidpointRounding.AwayFromZero),
          Math.Round(cRSRows.Average(x => (double)(x.mic2 ?? (SoundDb)0d)), 1, MidpointRounding.AwayFromZero));
      }
    }

    /// <summary>
    /// Averages the mid-line RPM of WOT siblings in this row's gear that have one, then truncates.
    /// Example: 3120 and 3145 give 3132. It is null when no such sibling exists. Unlike LWOT,
    /// aggregate rows are not excluded and nothing is de-duplicated.
    /// </summary>
    public double? AverageWOTRPMAtMid =>
      Header.ChildrenReportDataRowList
        .Cast<R51ReportData>().Any(c => c.ResultCategory == "WOT" && c.Gear == Gear && c.TestResult.rpmAtLine.HasValue) ? Math.Truncate(Header.ChildrenReportDataRowList
        .Cast<R51ReportData>().Where(c => c.ResultCategory == "WOT" && c.Gear == Gear && c.TestResult.rpmAtLine.HasValue)
        .Average(d => d.TestResult.rpmAtLine.GetValueOrDefault())) : (double?)null;

    /// <summary>
    /// The same calculation for ASEP siblings in this row's gear.
    /// </summary>
    public double? AverageAsepRPMAtMid =>
      Header.ChildrenReportDataRowList
        .Cast<R51ReportData>().Any(c => c.ResultCategory == "ASEP" && c.Gear == Gear && c.TestResult.rpmAtLine.HasValue) ? Math.Truncate(Header.ChildrenReportDataRowList
        .Cast<R51ReportData>().Where(c => c.ResultCategory == "ASEP" && c.Gear == Gear && c.TestResult.rpmAtLine.HasValue)
        .Average(d => d.TestResult.rpmAtLine.GetValueOrDefault())) : (double?)null;

    /// <summary>
    /// Fixed at 3. GroupValue1Colour compares LASEP against it and GroupValue2 prints it.
    /// </summary>
    public double? LAsepLimit => 3;

    /// <summary>
    /// The session target acceleration in SI units, or null when unset.
    /// </summary>
    public double? AUrban {
      get {
        var targetAcceleration = Session.TargetAcceleration;
        return targetAcceleration?.ToSiUnits();
      }
    }

    /// <summary>
    /// Uses this row's own acceleration and end speed, unlike LUrban, which uses the session-wide
    /// factor. It is null if any input is missing, if the acceleration is zero, or if the
    /// acceleration is below AUrban.
    /// </summary>
    public double? LASEP {
      get {
        if (AUrban == null || TestResult.acceleration == null || TestResult.acceleration.Value.Equals(0) || LUrban == null || LWOT == null || LCRS == null || TestResult.velocityAtEnd == null) {
          return null;
        }
        else {
          var actualAcceleration = TestResult.acceleration.ToSiUnits();
          if (actualAcceleration < AUrban) {
            return null;
          }

          var actualSpeed = TestResult.velocityAtEnd.Value;
          var PulsedSteadySpeed = 1 - AUrban.Value / actualAcceleration;
          // Example: LWOT 72.0, LCRS 66.0, LUrban 69, AUrban 1.0, row acceleration 2.5 and end
          // speed 52. The factor is 1 - 1.0/2.5 = 0.6. The result is 72 - 6 × 0.6 - 69 - 0.15 × 2
          // = -0.9.
          return LWOT - (LWOT.Value - LCRS.Value) * PulsedSteadySpeed - LUrban.Value - 0.15 * (actualSpeed - 50);
        }
      }
    }

    /// <summary>
    /// Also needs Session.ReferenceAcceleration, although that value is not used in the sum.
    /// </summary>
    public double? LUrban {
      get {
        if (LWOT == null || LCRS == null || AUrban == null || Session.ReferenceAcceleration == null) {
          return null;
        }
        else {
          double WOT = TruncateToDp(LWOT.GetValueOrDefault(), 1);
          double CRS = TruncateToDp(LCRS.GetValueOrDefault(), 1);
          // A null factor becomes 0, which makes LUrban equal to LWOT.
          var factor = PartialPowerFactor.GetValueOrDefault();
          // Rounded to a whole decibel, halves away from zero. Example: WOT 72.0, CRS 66.0 and
          // factor 0.5 give 72 - 3 = 69.
          return Math.Round(WOT - factor * (WOT - CRS), MidpointRounding.AwayFromZero);
        }
      }
    }

    /// <summary>
    /// Truncates toward zero to the given number of decimals. The fraction is scaled in decimal, so
    /// double error does not drop a digit. Example: 3.456 to 2 places is 3 + trunc(45.6)/100 =
    /// 3.45, and -1.237 gives -1.23. A NaN or infinite input makes Convert.ToDecimal throw
    /// OverflowException.
    /// </summary>
    private double TruncateToDp(double value, int decimalPlaces) {
      var realValue = Math.Truncate(value);
      var factor = (decimal)Math.Pow(10, decimalPlaces);
      var rawValue = Convert.ToDecimal(value - realValue);
      return realValue + (double)(Math.Truncate(rawValue * factor) / factor);
    }

    /// <summary>
    /// A value equal to the limit still counts as green. SteadySpeed rows are judged on LUrban, not
    /// on LCRS. It is null for other categories or when the value is missing.
    /// </summary>
    public string NoiseAverageColor {
      get {
        switch (ResultCategory) {
          case "WOT":
            return !LWOT.HasValue ? null : LWOT.Value <= Settings.WotMaxNoise ? "PaleGreen" : "LightCoral";
          case "SteadySpeed":
            return !LUrban.HasValue ? null : LUrban.Value <= Settings.SteadySpeedMaxNoise ? "PaleGreen" : "LightCoral";
          default:
            return null;
        }
      }
    }

    /// <summary>
    /// Sort key for the report: WOT, then SteadySpeed, then ASEP, then everything else.
    /// </summary>
    public int CategoryOrder {
      get {
        switch (ResultCategory) {
          case "WOT":
            return 1;
          case "SteadySpeed":
            return 2;
          case "ASEP":
            return 3;

          default:
            return 4;
        }
      }
    }

    public bool IsSection1Hidden => false;

    /// <summary>
    /// A number within 0.001 of zero is treated as not entered. The section is hidden only when the
    /// weather text is also empty.
    /// </summary>
    public bool IsSection2Hidden =>
      (string.IsNullOrEmpty(Weather) && Math.Abs(Session.Temperature) <= 0.001 && Math.Abs(Session.TrackTemperature) <= 0.001 && Math.Abs(Session.WindSpeed) <= 0.001 && Math.Abs(Session.Humidity) <= 0.001 && Math.Abs(Session.BackgroundNoise) <= 0.001);

    public int AccelDecimalPlaces => FormatOptions.Instance.Acceleration.DecimalPlaces;

    public int SpeedDecimalPlaces => FormatOptions.Instance.Speed.DecimalPlaces;

    /// <summary>
    /// Picks the label for the averaged noise figure by run category. Other categories get an empty
    /// caption.
    /// </summary>
    public string AverageNoiseMaxCaption {
      get {
        switch (ResultCategory) {
          case "SteadySpeed":
            return Resources.LCRS;
          case "WOT":
            return Resources.LWOT;
          case "ASEP":
            return Resources.LASEP;
          default:
            return string.Empty;
        }
      }
    }

    public string GroupCaption1 {
      get {
        switch (ResultCategory) {
          case "SteadySpeed":
            return Resources.Kp;
          case "ASEP":
            return Resources.LASEP;
          default:
            return null;
        }
      }
    }

    /// <summary>
    /// SteadySpeed rows show the partial power factor and ASEP rows show LASEP. A null value gives
    /// an empty string.
    /// </summary>
    public string GroupValue1 {
      get {
        switch (ResultCategory) {
          case "SteadySpeed":
            return PartialPowerFactor?.ToString("0.00") ?? string.Empty;
          case "ASEP":
            return LASEP?.ToString("0.0 dBA") ?? string.Empty;
          default:
            return string.Empty;
        }
      }
    }

    /// <summary>
    /// Green only for 0 &lt; LASEP &lt; 3, both ends exclusive. A null or zero value is red.
    /// Example: -0.9 is red. Rows other than ASEP use a neutral colour.
    /// </summary>
    public string GroupValue1Colour {
      get {
        if (ResultCategory != "ASEP")
          return "WhiteSmoke";

        return LASEP != null && LAsepLimit != null && LASEP.Value > 0 && LASEP.Value < LAsepLimit.Value ?
          "PaleGreen" : "LightCoral";
      }
    }

    public string GroupCaption2 {
      get {
        switch (ResultCategory) {
          case "SteadySpeed":
            return Resources.LUrban;
          case "ASEP":
            return Resources.LAsepLimit;
          default:
            return null;
        }
      }
    }

    /// <summary>
    /// A null LUrban interpolates as empty text, giving " dBA".
    /// </summary>
    public string GroupValue2 {
      get {
        switch (ResultCategory) {
          case "SteadySpeed":
            return $"{LUrban:0} dBA";
          case "ASEP":
            return $"{LAsepLimit:0.0} dBA";
          default:
            return string.Empty;
        }
      }
    }

    /// <summary>
    /// Hidden only when every tyre text is empty and both pressures are within 0.001 of zero.
    /// </summary>
    public bool IsSection3Hidden =>
      (string.IsNullOrEmpty(FrontTyreMake) && Math.Abs(Session.FrontTyrePressure) <= 0.001 && string.IsNullOrEmpty(FrontTyreDimensions) && string.IsNullOrEmpty(FrontTyreModel) &&
       string.IsNullOrEmpty(RearTyreMake) && Math.Abs(Session.RearTyrePressure) <= 0.001 && string.IsNullOrEmpty(RearTyreDimensions) && string.IsNullOrEmpty(RearTyreModel));

    /// <summary>
    /// ASEP rows carry no averaged noise figure of their own, so it is hidden for them.
    /// </summary>
    public bool IsAverageNoiseHidden => ResultCategory == "ASEP";
  }
}
