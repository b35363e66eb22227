/*
 * Defines two contracts for multiple-runs test results. A result region reports start and end
 * channel values, speeds and times, together with its session, plug-in and test-condition result.
 * A grid row yields a cell value for each GridColumnInfo and tells whether it is selected or an
 * aggregate row.
 */
using System;
using System.Linq.Expressions;
using System.Xml.Serialization;
using System.Windows;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    #region constants

    public interface IResultRegion
    {
        ChannelInfoOnLine GetStartOfTestChannelInfo(MelmevoChannel chnl);
        ChannelInfoOnLine GetEndOfTestChannelInfo(MelmevoChannel chnl);
        SpeedKilometresPerHour GetStartSpeed();
        SpeedKilometresPerHour GetEndSpeed();
        ITestResult TestConditionResult { get; }
        TimeSeconds StartTime { get; }
        TimeSeconds EndTime { get; }
        SessionBase Session { get; }
        MultipleRunsTestViewModel Plugin { get; }
    }

    public interface IGridResultRow
    {
        object GetPropertyValue(GridColumnInfo column);
        Guid Id { get; }
        bool IsSelected { get; }
        bool IsAggregateRow { get; }
    }

    #endregion
}
