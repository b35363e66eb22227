/*
 * Adds three read-write numeric limits for centreline deviation to the calibration settings
 * contract, whose Save persists changes and whose PropertyChanged reports edits.
 */
using Melmevo.DataSource;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Melmevo.TestConditions
{
    public interface ICentrelineDeviationSettings : ICalibrationSettings, INotifyPropertyChanged
    {
        double FullPeriodDurationSeconds { get; set; }
        double StdDevThresholdWarning { get; set; }
        double FullPeriodStdDevMax { get; set; }
    }
}
