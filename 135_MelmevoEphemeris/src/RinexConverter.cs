/*
 * Converts between in-memory GNSS ephemerides and RINEX 4 navigation messages, in both directions.
 * ToRinexMessage builds the header and then routes each ephemeris through ToRinexRecord, which
 * only turns GPS entries into LNAV records. EphemeridesFromRinexMessage goes the other way: it
 * checks the major version and message type, then sends each record through
 * EphemerisFromRinexRecord. GPS LNAV fields map one-to-one, except for a few fixed header and
 * record values.
 */
using System.Collections.Generic;
using System.Linq;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.Receiver.Common.Data;
using Melmevo.Gnss.Rinex;
using Melmevo.Gnss.Rinex.V4;
using Melmevo.Gnss.Rinex.V4.GPS;
using NavigationMessage = Melmevo.Gnss.Rinex.V4.NavigationMessage;

namespace Melmevo.Ephemeris;

internal class RinexConverter
{
    public static RinexMessage ToRinexMessage(IEnumerable<GnssEphemeris> ephemerides)
    {
        var rinex = new NavigationMessage {FileType = FileType.NAVIGATION};
        
        // If setting any header field throws, the method returns null instead of a message, so
        // callers must allow for a null result.
        try
        {
            rinex.FormatVersion = 4.0;
            rinex.CreatingProgram = System.AppDomain.CurrentDomain.FriendlyName;
            rinex.CreationDate = System.DateTime.Now;
            rinex.CreatingOrganisation = "Melmevo Ltd.";

            // Leap seconds are a fixed constant here, not taken from the ephemerides.
            rinex.LeapSeconds = 18;
        }
        catch
        {
            return null;
        }

        // Null ephemerides and those that produce no record, which is any non-GPS constellation,
        // are skipped silently, so the output can hold fewer records than the input.
        foreach (var rinexRecord in ephemerides
                     .Where(e => e != null)
                     .Select(ToRinexRecord)
                     .Where(r => r != null))
        {
            rinex.NavigationMessageRecords.Add(rinexRecord);
        }

        // This is set to GPS_ONLY whatever records were added, even when none were.
        rinex.SatelliteSystem = SatelliteSystem.GPS_ONLY;

        return rinex;
    }
    
    private static NavigationMessageRecord ToRinexRecord(GnssEphemeris ephemeris)
    {
        // The cast assumes an ephemeris that reports Gps is a GpsEphemeris; any other type would
        // throw InvalidCastException.
        return ephemeris?.ConstellationType switch
        {
            ConstellationType.Gps => ToGpsLnavRecord((GpsEphemeris) ephemeris),
            _ => null
        };
    }

    private static GpsLNavNavigationMessageRecord ToGpsLnavRecord(GpsEphemeris ephemeris)
    {
        // TimeOfClock and TimeOfEphemeris both come from TimeOfApplicability, so clock and
        // ephemeris reference epochs are always the same. Items such as CodesOnL2, L2PDataFlag,
        // SvAccuracy, TransmissionTime and FitInterval are constants, not values taken from the
        // source.
        var rinexEphemeris = new GpsLNavNavigationMessageRecord
        {
            NavigationDataRecordType = NavigationDataRecordType.Ephemeris,
            SatellitePRN = ephemeris.Id,
            NavigationMessageType = NavigationMessageType.LNAV,
            
            TimeOfClock = GnssTime.FromGps(ephemeris.WeekOfApplicability, ephemeris.TimeOfApplicability).UtcTime(),
            SvClockBias = ephemeris.Af0,
            SvClockDrift = ephemeris.Af1,
            SvClockDriftRate = ephemeris.Af2,
            IssueOfDataEphemeris = ephemeris.IssueOfDataEphemeris,
            
            C_rs = ephemeris.Crs,
            Delta_n = ephemeris.MeanMotionCorrection,
            M0 = ephemeris.MeanAnomaly,
            C_uc = ephemeris.Cuc,
            E_Eccentricity = ephemeris.Eccentricity,
            C_us = ephemeris.Cus,
            SquareRootA = ephemeris.SqrtA,
            TimeOfEphemeris = ephemeris.TimeOfApplicability,
            C_ic = ephemeris.Cic,
            BigOmega0 = ephemeris.LongitudeOfAscendingNode,
            C_is = ephemeris.Cis,
            I0 = ephemeris.Inclination,
            C_rc = ephemeris.Crc,
            Omega = ephemeris.ArgumentOfPerigee,
            BigOmegaDot = ephemeris.RateOfLongitudeOfAscendingNode,
            IDOT = ephemeris.RateOfInclination,
            CodesOnL2 = 2,
            GpsWeekNumberContinuous = ephemeris.WeekOfApplicability,
            L2PDataFlag = 1,
            SvAccuracy = 0, // Accurate to 2 metres
            SvHealth = ephemeris.Health,
            TGD = ephemeris.TGD,
            IssueOfDataClock = ephemeris.IssueOfDataClock,
            TransmissionTime =  9.999e+8, // Seconds not known, so set to invalid value
            FitInterval = 4.0 // Hours, assume 4
        };

        return rinexEphemeris;
    }
    
    public static List<GnssEphemeris> EphemeridesFromRinexMessage(RinexMessage rinexMessage)
    {
        var ephemerides = new List<GnssEphemeris>();

        // Only the major version is checked. For example, 4.02 floors to 4 and is accepted, while
        // 3.05 floors to 3 and gives an empty list. rinexMessage must not be null, because
        // FormatVersion is read before any type check.
        if (System.Math.Floor(rinexMessage.FormatVersion) != 4)
        {
            return ephemerides;
        }

        // A wrong version or a non-navigation message gives an empty list, never null.
        if (rinexMessage is not NavigationMessage message)
        {
            return ephemerides;
        }

        message.NavigationMessageRecords
            .Select(EphemerisFromRinexRecord)
            .Where(e => e != null)
            .ToList()
            .ForEach(e => ephemerides.Add(e));

        return ephemerides;
    }

    private static GnssEphemeris EphemerisFromRinexRecord(NavigationMessageRecord record)
    {
        // A null entry (a record kind the parser does not read) or a GPS record that is not a
        // GpsLNavNavigationMessageRecord maps to null and is skipped.
        return record?.SatelliteSystem switch
        {
            SatelliteSystem.GPS_ONLY when record is GpsLNavNavigationMessageRecord lnavRecord => GpsEphemerisFromGpsLnavRecord(lnavRecord),
            _ => null
        };
    }

    private static GpsEphemeris GpsEphemerisFromGpsLnavRecord(GpsLNavNavigationMessageRecord ephemeris)
    {
        // The (int) casts truncate toward zero, so a TimeOfEphemeris of 7199.9 becomes 7199.
        // Record fields with no counterpart here, such as accuracy, fit interval and transmission
        // time, are dropped, so a round trip replaces them with the constants from
        // ToGpsLnavRecord.
        var gpsEphemeris = new GpsEphemeris
        {
            Id = ephemeris.SatellitePRN,
            Af0 = ephemeris.SvClockBias,
            Af1 = ephemeris.SvClockDrift,
            Af2 = ephemeris.SvClockDriftRate,
            IssueOfDataEphemeris = (int)ephemeris.IssueOfDataEphemeris,
            Crs = ephemeris.C_rs,
            MeanMotionCorrection = ephemeris.Delta_n,
            MeanAnomaly = ephemeris.M0,
            Cuc = ephemeris.C_uc,
            Eccentricity = ephemeris.E_Eccentricity,
            Cus = ephemeris.C_us,
            SqrtA = ephemeris.SquareRootA,
            TimeOfApplicability = (int)ephemeris.TimeOfEphemeris,
            Cic = ephemeris.C_ic,
            LongitudeOfAscendingNode = ephemeris.BigOmega0,
            Cis = ephemeris.C_is,
            Inclination = ephemeris.I0,
            Crc = ephemeris.C_rc,
            ArgumentOfPerigee = ephemeris.Omega,
            RateOfLongitudeOfAscendingNode = ephemeris.BigOmegaDot,
            RateOfInclination = ephemeris.IDOT,
            WeekOfApplicability = (int)ephemeris.GpsWeekNumberContinuous,
            Health = (int)ephemeris.SvHealth,
            TGD = ephemeris.TGD,
            IssueOfDataClock = (int)ephemeris.IssueOfDataClock
        };

        return gpsEphemeris;
    }
}
