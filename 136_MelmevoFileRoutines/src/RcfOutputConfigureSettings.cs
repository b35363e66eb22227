/*
 * Holds output configuration: an analogue scale and offset per channel, frequency output constants
 * with a speed range, and level-trigger settings. The main constructor copies its analogue array
 * and rebuilds the frequency settings, so the stored array is separate from the caller's. The
 * level settings stand alone and mark themselves Configured when constructed.
 */
namespace Melmevo.FileRoutines;
public struct RcfOutputConfigureSettings
{
    public readonly RcfOutputConfigureAnalogueSettings[] AnalogueSettings;
    public readonly RcfOutputConfigureFrequencySettings FrequencySettings;

    public RcfOutputConfigureSettings(RcfOutputConfigureAnalogueSettings[] analogueSettings, RcfOutputConfigureFrequencySettings frequencySettings)
    {
        // All four frequency fields are value types, so this rebuild is the same as a plain copy.
        FrequencySettings = new RcfOutputConfigureFrequencySettings(frequencySettings.Constant1, frequencySettings.Constant2, frequencySettings.MaximumSpeed, frequencySettings.MinimumSpeed);
        AnalogueSettings = new RcfOutputConfigureAnalogueSettings[analogueSettings.Length];
        // The bound is the new array's length, which equals the source length, so every source
        // entry is copied. An empty source gives an empty array.
        for (int i = 0; i < AnalogueSettings.Length; i++)
        {
            AnalogueSettings[i] = new RcfOutputConfigureAnalogueSettings(analogueSettings[i].ChannelNumber, analogueSettings[i].Scale, analogueSettings[i].Offset);
        }
    }
}

public struct RcfOutputConfigureFrequencySettings
{
    public readonly uint Constant1;
    public readonly uint Constant2;
    public readonly ushort MaximumSpeed;
    public readonly ushort MinimumSpeed;


    internal RcfOutputConfigureFrequencySettings(uint constant1, uint constant2, ushort maximumSpeed, ushort minimumSpeed)
    {
        Constant1 = constant1;
        Constant2 = constant2;
        MaximumSpeed = maximumSpeed;
        MinimumSpeed = minimumSpeed;
    }
}

public struct RcfOutputConfigureAnalogueSettings
{
    public readonly int ChannelNumber;
    public readonly float Scale;
    public readonly float Offset;

    internal RcfOutputConfigureAnalogueSettings(int channelNumber, float scale, float offset)
    {
        ChannelNumber = channelNumber;
        Scale = scale;
        Offset = offset;
    }
}

public struct RcfOutputConfigureLevelSettings
{
    public readonly int ChannelNumber;
    public readonly byte Condition;
    public readonly double TriggerValue;
    public readonly double Hyseresis;
    /// <summary>
    /// Only the constructor sets this to true, so default(RcfOutputConfigureLevelSettings) has
    /// Configured false and zero trigger values.
    /// </summary>
    public readonly bool Configured;

    /// <summary>
    /// The hysteresis argument is stored in Hyseresis.
    /// </summary>
    internal RcfOutputConfigureLevelSettings(int channelNumber, byte condition, double triggerValue, double hysteresis)
    {
        ChannelNumber = channelNumber;
        Condition = condition;
        TriggerValue = triggerValue;
        Hyseresis = hysteresis;
        Configured = true;
    }

}
