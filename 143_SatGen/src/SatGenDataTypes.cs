using System;

internal enum StateFlag : int
{
    Off = 0,
    On = 1
}

internal enum CodeLengthSymbol : int
{
    CodeLength0 = 0,
    CodeLength1 = 1,
    CodeLength2 = 2,
    CodeLength3 = 3,
    CodeLength4 = 4,
    CodeLength5 = 5,
    CodeLength6 = 6,
    CodeLength7 = 7,
    CodeLength8 = 8,
    CodeLength9 = 9,
    CodeLength10 = 10,
    CodeLength11 = 11,
    CodeLength12 = 12,
    CodeLength13 = 13,
    CodeLength14 = 14,
    CodeLength15 = 15,
    CodeLength16 = 16,
    CodeLength17 = 17,
    CodeLength18 = 18,
    CodeLength19 = 19
}

internal enum CompressionLevel : int
{
    Store = 0,
    Fastest = 1,
    Fast = 2,
    Normal = 3,
    Maximum = 4,
    Ultra = 5,

    // The simulation states that SatelliteSimulator and the outputs set (the names they use).
    SatGen_Status_Idle = 6,
    SatGen_Status_Initialising = 7,
    SatGen_Status_Running = 8,
    Channel0 = 9,
    Done = 10,
    Writing = Channel0,
    Idle = Done
}

internal enum ExtraBits : int
{
    None = 0,
    Bits20 = 20,
    Bits21 = 21,
    Bits22 = 22,
    Bits31 = 31,
    Bits32 = 32,
    Bits33 = 33,
    Bits40 = 40,
    Bits41 = 41
}

internal enum PacketType : uint
{
    Type1 = 1u,
    Type2 = 2u,
    Type3 = 3u,
    Type4 = 4u,
    Type5 = 5u,
    Type7 = 7u,
    Type9 = 9u,
    Type10 = 10u,
    Type12 = 12u,
    Type17 = 17u,
    Type18 = 18u,
    Type24 = 24u,
    Type25 = 25u,
    Type26 = 26u,
    Type27 = 27u,
    Type63 = 63u
}

internal enum Opcode : uint
{
    Op0 = 0u,
    Op1 = 1u,
    Op2 = 2u,
    Op3 = 3u,
    Op4 = 4u,
    Op5 = 5u,
    Op6 = 6u,
    Op7 = 7u,
    Op8 = 8u,
    Op9 = 9u,
    Op10 = 10u,
    Op11 = 11u,
    Op12 = 12u,
    Op13 = 13u,
    Op14 = 14u,
    Op15 = 15u,
    Op128 = 128u
}

internal enum Phase : uint
{
    Phase0 = 0u,
    Phase1 = 1u,
    Phase2 = 2u,
    Phase3 = 3u,
    Phase4 = 4u,
    Phase5 = 5u,
    Phase6 = 6u,
    Phase7 = 7u
}

[Flags]
internal enum Options : uint
{
    None = 0u,
    First = 1u,
    Second = 2u,
    Third = 4u,
    Fourth = 8u
}

internal enum ByteOrder : byte
{
    LittleEndian = 0,
    BigEndian = 1
}

internal enum Status : int
{
    Ok = 0,
    Warning = 1,
    Pending = 2,
    Failed = 7
}

internal enum ErrorCode : uint
{
    None = 0u,
    Error10 = 10u,
    Error11 = 11u,
    Error30 = 30u,
    Error33 = 33u
}

internal enum Category : uint
{
    Category0 = 0u,
    Category1 = 1u,
    Category2 = 2u,
    Category3 = 3u,
    Category4 = 4u,
    Category5 = 5u,
    Category6 = 6u,
    Category7 = 7u
}
