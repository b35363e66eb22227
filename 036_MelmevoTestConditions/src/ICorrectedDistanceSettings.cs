/*
 * Extends calibration settings with the target for distance correction: a CorrectedDistanceType
 * choice and a user-entered start speed in user units.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Melmevo.TestConditions
{
    public interface ICorrectedDistanceSettings : ICalibrationSettings, INotifyPropertyChanged
    {
        double UserCorrectedStartSpeedUserUnits { get; set; }
        CorrectedDistanceType CorrectDistanceTo { get; set; }
    }
}
