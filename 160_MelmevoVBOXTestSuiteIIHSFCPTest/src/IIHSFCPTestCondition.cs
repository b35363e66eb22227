/*
 * Defines the trigger conditions for an IIHS FCP test run, built from recorded channels and from
 * the settings and session data passed to the base class. The start, pre-start and end properties
 * build nested AND/OR trees of channel comparisons. The end condition depends on the configured
 * test mode. The pre-defined lines add threshold markers for the FCW channel, the longitudinal and
 * lateral channels, and the filtered acceleration and yaw rate channels.
 */
using System.Collections.Generic;

using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.IIHSFCPTest;

/// <summary>
/// Supplies the condition set for one test type; every property builds new condition objects on
/// each read rather than caching them.
/// </summary>
public class IIHSFCPTestCondition : TestConditionBase<IIHSFCPSettings, IIHSFCPSessionData>
{
    /// <summary>
    /// The start and pre-start conditions use this TTC threshold in seconds.
    /// </summary>
    private const double ApproachTTC = 5.4;
    /// <summary>
    /// The TTC threshold that ends an "FCW Only" run when no FCW channel triggers first.
    /// </summary>
    private const double FCWOnlyTTCThreshold = 1.75;
    /// <summary>
    /// The speed that must be exceeded, while rising, for the run to start.
    /// </summary>
    private const double MinimumStartSpeedKmh = 20.0;

    public IIHSFCPTestCondition(IIHSFCPSettings settings, IIHSFCPSessionData sessionData)
        : base(settings, sessionData)
    {
    }

    protected override Condition StartCondition
    {
        get
        {
            // All four parts must hold at once: TTC at or below 5.4 and falling, speed above 20
            // and rising, and Yawdif-st1 strictly between -10 and 10.
            return new AndCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>
                    {
                        this.GetTTCCondition(TriggerCondition.ValueLessThanOrEqualAndDecreasing, ApproachTTC),
                        new TestCondition(new MelmevoChannel("Speed", 0.0, VBoxChannel.Speed), TriggerCondition.ValueGreaterThanAndIncreasing, MinimumStartSpeedKmh),
                        new TestCondition(new MelmevoChannel("Yawdif-st1"), TriggerCondition.GreaterThan, -10.0),
                        new TestCondition(new MelmevoChannel("Yawdif-st1"), TriggerCondition.LessThan, 10.0)
                    });
        }
    }

    protected override Condition PreStartCondition
    {
        get
        {
            return new AndCondition(
                        new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>
                        {
                            this.GetTTCCondition(TriggerCondition.LessThan, ApproachTTC),
                            new TestCondition(new MelmevoChannel("Speed", 0.0, VBoxChannel.Speed), TriggerCondition.LessThan, 0.0)
                        });
        }
    }

    protected override Condition EndCondition
    {
        get
        {
            // The mode is matched exactly and is case-sensitive, so any other text, including a
            // different casing, selects the AEB end condition.
            if (this.MySettings.TestMode == "FCW Only")
            {
                return this.GetFCWOnlyEndCondition();
            }

            return this.GetAEBEndCondition();
        }
    }

    private Condition GetAEBEndCondition()
    {
        // Ends when either speed or LngRtg-st1 falls below zero while decreasing.
        return new OrCondition(
                new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>
                {
                    new TestCondition(new MelmevoChannel("Speed", 0.0, VBoxChannel.Speed), TriggerCondition.ValueLessThanAndDecreasing, 0.0),
                    new TestCondition(new MelmevoChannel("LngRtg-st1", 0.0, "m"), TriggerCondition.ValueLessThanAndDecreasing, 0.0)
                });
    }

    private Condition GetFCWOnlyEndCondition()
    {
        var conditions = new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>();

        // The FCW check is left out if either FCWChannel or its Channel is null, so the run then
        // ends only on the TTC branch.
        var fcwChannel = this.MySettings.FCWChannel?.Channel;
        if (fcwChannel != null)
        {
            conditions.Add(new TestCondition(fcwChannel, TriggerCondition.LessThan, 0.0));
        }

        // This branch is always added, so the OR always holds at least one condition.
        conditions.Add(this.GetTTCCondition(TriggerCondition.ValueLessThanAndDecreasing, FCWOnlyTTCThreshold));

        if (conditions.Count == 0)
        {
            return null;
        }

        return new OrCondition(conditions);
    }

    // Creates a boolean OR condition over the TTC channel in each of its possible units
    // (Used for Start, PreStart, and End conditions)
    private Condition GetTTCCondition(TriggerCondition trigger, double value)
    {
        // The trigger and value are passed unchanged to each unit variant. For example, LessThan
        // with 5.4 gives three "T2Csv-st1 < 5.4" checks that differ only in unit text.
        return new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>
               {
                   new TestCondition(new MelmevoChannel("T2Csv-st1", 0.0, "Seconds"), trigger, value),
                   new TestCondition(new MelmevoChannel("T2Csv-st1", 0.0, "seconds"), trigger, value),
                   new TestCondition(new MelmevoChannel("T2Csv-st1", 0.0, "s"), trigger, value),
               });
    }

    /// <summary>
    /// The remaining hooks return no condition for this test.
    /// </summary>
    protected override Condition PreEndCondition => null;

    protected override Condition ResetCondition => null;

    protected override Melmevo.TestConditions.Condition TestEndSampleValidationCondition => null;

    protected override Melmevo.TestConditions.Condition TestRegionSamplesValidationCondition => null;

    protected override IEnumerable<PreDefinedLineCondition> PreDefinedLineConditions
    {
        get
        {
            // Unlike the FCW end condition, this also skips a channel that reports IsEmpty.
            if (this.MySettings.FCWChannel != null && !this.MySettings.FCWChannel.IsEmpty)
            {
                yield return new PreDefinedLineCondition(null, new TestCondition(this.MySettings.FCWChannel.Channel, 1.0, false, true), true);
            }

            // The channel name is matched case-insensitively. The null-conditional makes a missing
            // channel list behave like a channel that was not found.
            var lngRtg = this.MySettings.AvailableCommonChannels?.Find(c => string.Compare(c.ChannelName, "LngRtg-st1", true) == 0);
            if (lngRtg != null)
            {
                yield return new PreDefinedLineCondition(null, new TestCondition(lngRtg.Channel, 0.0, false, true), true);
            }

            var filteredLngChnl = new MelmevoChannel("IIHS_FilteredLngAccel", 0.0, "g");
            // The -0.5 g limit is converted into the default acceleration unit before it is used
            // as the threshold.
            var threshold = AccelerationConstants.ConvertToDefaultAccelerationUnit(-0.5, AccelerationUnit.G);
            var filteredLngCondition = new TestCondition(filteredLngChnl, threshold, false, true)
            {
                SourceDescription = "IIHSAeb"
            };
            yield return new PreDefinedLineCondition(null, filteredLngCondition, true);

            var filteredYawRateChnl = new MelmevoChannel("IIHS_FilteredYawRate", 0.0, "deg/s");

            var yawRateFilterPositiveCondition = new TestCondition(filteredYawRateChnl, this.MySettings.YawRateThreshold, false, true)
            {
                SourceDescription = "IIHSAes"
            };
            yield return new PreDefinedLineCondition(null, yawRateFilterPositiveCondition, true);

            // Mirrors the positive line so the yaw rate is marked at both signs. A threshold of 3
            // gives lines at +3 and -3 deg/s.
            var yawRateFilterNegativeCondition = new TestCondition(filteredYawRateChnl, -this.MySettings.YawRateThreshold, false, true)
            {
                SourceDescription = "IIHSAes"
            };
            yield return new PreDefinedLineCondition(null, yawRateFilterNegativeCondition, true);

            // The lateral lines appear only when the setting is on and LatRtg-st1 is among the
            // available channels. They are drawn at plus and minus LateralDeviationMax.
            if (this.MySettings.EnableLateralDeviationConfirmation)
            {
                var latDevChannel = this.MySettings.AvailableCommonChannels?.Find(c => string.Compare(c.ChannelName, "LatRtg-st1", true) == 0);
                if (latDevChannel != null)
                {
                    var latDevPositiveCondition = new TestCondition(latDevChannel.Channel, this.MySettings.LateralDeviationMax, false, true)
                    {
                        SourceDescription = "IIHSAesLatDev"
                    };
                    yield return new PreDefinedLineCondition(null, latDevPositiveCondition, true);

                    var latDevNegativeCondition = new TestCondition(latDevChannel.Channel, -this.MySettings.LateralDeviationMax, false, true)
                    {
                        SourceDescription = "IIHSAesLatDev"
                    };
                    yield return new PreDefinedLineCondition(null, latDevNegativeCondition, true);
                }
            }
        }
    }
}
