namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The default CAN identifiers of the ADAS outputs, in the order of the default ADAS outputs
    /// (<see cref="DefaultAdasCanOutput"/>): the channel sets from 0x30A (0x313 and 0x314 are the
    /// GNSS sensor outputs), then the target data, then the targets' range pairs (chosen; README).
    /// </summary>
    public enum DefaultAdasChannelsIdentifiers : uint
    {
        FirstSet = 0x30A,
        SecondSet = 0x30B,
        ThirdSet = 0x30C,
        FourthSet = 0x30D,
        FifthSet = 0x30E,
        SixthSet = 0x30F,
        SeventhSet = 0x310,
        EighthSet = 0x311,
        NinthSet = 0x312,
        TenthSet = 0x315,
        EleventhSet = 0x316,
        TwelfthSet = 0x317,
        ThirteenthSet = 0x318,
        FourteenthSet = 0x319,
        FirstTargetData = 0x31A,
        SecondTargetData = 0x31B,
        ThirdTargetData = 0x31C,
        FourthTargetData = 0x31D,
        FifthTargetData = 0x31E,
        SixthTargetData = 0x31F,
        SeventhTargetData = 0x320,
        EighthTargetData = 0x321,
        SecondTargetDataLatRangeLngRange = 0x325,
        ThirdTargetDataLatRangeLngRange = 0x326,
        TargetThreeData = ThirdTargetData,
        TargetThreeDataLatRangeLngRange = ThirdTargetDataLatRangeLngRange,
    }
}
