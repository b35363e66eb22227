/*
 * Lists calibration modes; SteadySpeed is the only member and has value zero.
 */
using Melmevo.Core;

namespace Melmevo.TestConditions
{
    public enum CalibrationMode
    {
        SteadySpeed
    }
}
