/*
 * Declares an internal solver contract. Solve writes its solution to an out array from samples and
 * channels, and Filter takes those constants and returns samples. HasError, LastError and
 * ClearError track failures.
 */
using System.Collections.Generic;
using Melmevo.DataSource;
using Sample = Melmevo.FileRoutines.Sample;

namespace Melmevo.TestConditions
{
    interface ISolver
    {
        void Solve(IEnumerable<Sample> samples, MelmevoChannel windSpeedKmh, MelmevoChannel yaw, MelmevoChannel force, double rollingWeightPounds, double CdAp, out double[] solution, bool legacyMode);
        IEnumerable<Sample> Filter(IEnumerable<Sample> samples, MelmevoChannel windSpeedKmh, MelmevoChannel yaw, MelmevoChannel force, double CdAp, double[] constants);
        bool HasError { get; }
        string LastError { get; }
        void ClearError();
    }
}
