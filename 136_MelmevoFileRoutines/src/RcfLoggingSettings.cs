/*
 * Holds logging configuration together with a copied array of advanced log conditions. Only the
 * constructor sets Configured to true, so default(RcfLoggingSettings) reads as unconfigured, with
 * zero values and a null AdvancedConditions array.
 */
namespace Melmevo.FileRoutines;
public struct RcfLoggingSettings
{
    public readonly RcfAdvancedLogConditionsSettings[] AdvancedConditions;
    public readonly int LogContinuous;
    public readonly int Logging1;
    public readonly int LogSpeed;
    public readonly byte SerialSpeed;
    public readonly byte StopLogDelay;
    public readonly int Telemetry1;
    public readonly bool Configured;

    /// <summary>
    /// The telementry argument is stored as Telemetry1 and logging as Logging1. A null
    /// advancedConditions throws NullReferenceException.
    /// </summary>
    internal RcfLoggingSettings(int logging, int telementry, int logSpeed, byte serialSpeed, byte stopLogDelay, int logContinuous, RcfAdvancedLogConditionsSettings[] advancedConditions)
    {
        Logging1 = logging;
        Telemetry1 = telementry;
        LogSpeed = logSpeed;
        SerialSpeed = serialSpeed;
        StopLogDelay = stopLogDelay;
        LogContinuous = logContinuous;
        // Each condition is rebuilt into a new array, so later changes to the caller's array do
        // not reach this one.
        AdvancedConditions = new RcfAdvancedLogConditionsSettings[advancedConditions.Length];
        for (int i = 0; i < advancedConditions.Length; i++)
        {
            AdvancedConditions[i] = new RcfAdvancedLogConditionsSettings(advancedConditions[i].Channel, advancedConditions[i].Condition, advancedConditions[i].Value);
        }
        Configured = true;
    }
}

public struct RcfAdvancedLogConditionsSettings
{
    public readonly int Channel;
    public readonly byte Condition;
    public readonly float Value;

    internal RcfAdvancedLogConditionsSettings(int channel, byte condition, float value)
    {
        Channel = channel;
        Condition = condition;
        Value = value;
    }
}
