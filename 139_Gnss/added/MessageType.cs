/// <summary>
/// The kinds of packet on the device's TCP link (Packet): each kind has its own header text.
/// </summary>
internal enum MessageType
{
    Data,
    Event,
    State,
    Option,
    SetCallBackPort,
    POSTION_SUBSCRIPTION,
    EXE,
    EXE_RESP,
    EXE_RESP_SUBSCRIPTION,
    Notify,
    Command,
    Query,
    Sync,
}
