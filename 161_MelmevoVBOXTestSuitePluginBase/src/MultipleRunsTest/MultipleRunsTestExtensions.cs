/*
 * Describes one channel's value at the start or end line of a test run, with its minimum, maximum,
 * average and standard deviation from the start of the test. One constructor reads the value from
 * the run's line result and fetches the statistics lazily from the run on first read. The other
 * copies them from a stored channel result and patches the value from the session when it falls
 * outside the stored range. ColumnGroup only carries a column group name.
 */
using Melmevo.Maths.UoM;
using Melmevo.MathsChannel;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using System.Collections.Generic;

public class ChannelInfoOnLine
{
    private MelmevoChannel channel;
    private IResultRegion testResult;
    private bool aggregateValuesCalculated = false;
    private bool standardDeviationCalculated = false;
    private double startTimeIncludingDay;
    private double endTimeIncludingDay;
    private double minimumFromStartOfTest;
    private double maximumFromStartOfTest;
    private double standardDeviationFromStartOfTest;
    private double averageFromStartOfTest;

    /// <summary>
    /// startOrEndLine true picks the start line and false the end line; a missing channel value
    /// becomes 0.
    /// </summary>
    internal ChannelInfoOnLine(IResultRegion testRun, MelmevoChannel channel, bool startOrEndLine, MultipleRunsTestViewModel plugin, SessionBase session, double startTime, double endTime)
    {
        this.testResult = testRun;
        this.channel = channel;
        this.startTimeIncludingDay = startTime;
        this.endTimeIncludingDay = endTime;
        LineResult line = startOrEndLine ? testRun.TestConditionResult.StartOfTest : testRun.TestConditionResult.EndOfTest;
        this.Value = line.GetChannelValue(this.channel, session, plugin) ?? default(double);
    }

    public ChannelInfoOnLine(MelmevoChannelResult result, TestRunResultBase testRun, bool startOrEndLine, double startTime, double endTime)
    {
        this.testResult = testRun;
        if (result is not null)
        {
            minimumFromStartOfTest = result.MinimumFromStartOfTest;
            maximumFromStartOfTest = result.MaximumFromStartOfTest;
            averageFromStartOfTest = result.AverageFromStartOfTest;
            standardDeviationFromStartOfTest = result.StandardDeviationFromStartOfTest;
            this.Value = result.Value;
            // A stored value outside its own min–max range is re-read from the session at the
            // line's time. For example, a value of 105 with a range of 0..100 triggers a lookup,
            // and no record gives 0.
            if (this.Value > result.MaximumFromStartOfTest || this.Value < result.MinimumFromStartOfTest)
            {
                var channel = new MelmevoChannel(result.Name, 0, result.StandardChannel, result.Units);
                this.Value = testRun.Session.GetRecordAt(startOrEndLine ? startTime : endTime, new List<MelmevoChannel>() { channel })?.GetChannelValue(channel) ?? 0;
            }

            // For the Timer channel the value is the line time itself, e.g. 12.5 on a start line
            // at 12.5, and the statistics are zeroed. This runs after the range check, so it
            // overrides any re-read.
            if (result.StandardChannel == VBoxChannel.Timer)
            {
                this.Value = startOrEndLine ? startTime : endTime;
                minimumFromStartOfTest = 0;
                maximumFromStartOfTest = 0;
                averageFromStartOfTest = 0;
                standardDeviationFromStartOfTest = 0;
            }

            // Min, max and average now count as known but standard deviation does not, so its
            // first read goes back to the run for just that figure.
            aggregateValuesCalculated = true;
            standardDeviationCalculated = false;
            // The kept channel uses the second channel kind when one is set, otherwise the first,
            // and drops the units.
            if (result.StandardChannel2 == VBoxChannel2.None)
            {
                this.channel = new MelmevoChannel(result.Name, 0, result.StandardChannel);
            }
            else
            {
                this.channel = new MelmevoChannel(result.Name, 0, result.StandardChannel2);
            }
        }

        this.startTimeIncludingDay = startTime;
        this.endTimeIncludingDay = endTime;
    }

    /// <summary>
    /// Fills only the figures not yet known. If the run returns null, both flags stay false, the
    /// fields keep 0 and the next read tries again.
    /// </summary>
    private void CalculateAggregateValues()
    {
        var maxMinAvg = this.testResult.GetMaxMinAvgStdDevValueFromStartOfTest(channel);
        if (maxMinAvg is not null)
        {
            if (!aggregateValuesCalculated)
            {
                aggregateValuesCalculated = true;
                minimumFromStartOfTest = maxMinAvg.Value.Min;
                maximumFromStartOfTest = maxMinAvg.Value.Max;
                averageFromStartOfTest = maxMinAvg.Value.Avg;
            }
            if (!standardDeviationCalculated)
            {
                standardDeviationCalculated = true;
                standardDeviationFromStartOfTest = maxMinAvg.Value.StdDev;
            }
        }
    }

    public bool HasChannel => channel != null;

    public double MinimumFromStartOfTest
    {
        get
        {
            if (!aggregateValuesCalculated)
            {
                CalculateAggregateValues();
            }
            return minimumFromStartOfTest;
        }
    }

    public double MaximumFromStartOfTest
    {
        get
        {
            if (!aggregateValuesCalculated)
            {
                CalculateAggregateValues();
            }
            return maximumFromStartOfTest;
        }
    }

    public double StandardDeviationFromStartOfTest
    {
        get
        {
            if (!standardDeviationCalculated)
            {
                CalculateAggregateValues();
            }
            return standardDeviationFromStartOfTest;
        }
    }

    public double AverageFromStartOfTest
    {
        get
        {
            if (!aggregateValuesCalculated)
            {
                CalculateAggregateValues();
            }
            return averageFromStartOfTest;
        }
    }

    public double Value { get; set; }
    public VBoxChannel StandardChannel => channel?.StandardChannel ?? VBoxChannel.None;
    public string Name => channel?.Name;

    public string UniqueIdIncludingGroup => channel.GetUniqueChannelKeyIncludingGroupId();
}

public class ColumnGroup
{
    private string groupName;

    public ColumnGroup(string groupName)
    {
        this.groupName = groupName;
    }

    public string GroupName
    {
        get
        {
            return groupName;
        }
    }
}
