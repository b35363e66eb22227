/*
 * Declares a read-only contract for rows that carry a run number, category, integer direction,
 * selection state and a flag marking aggregate rows rather than single runs.
 */
using System.Windows;
using System.Windows.Media.Media3D;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.CoastdownUSTest
{
    interface IPairableRun
    {
        int Run { get; }
        string Category { get; }
        int Direction { get; }
        bool IsSelected { get; }
        bool IsAggregateRow { get; }
    }
}
