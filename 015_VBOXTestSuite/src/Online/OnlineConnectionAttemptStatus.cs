/*
 * Result of an online connection attempt; None is the enum's default value, since it comes first.
 */
namespace VBOXTestSuite.Online
{
    public enum OnlineConnectionAttemptStatus
    {
        None,
        Success,
        Cancelled,
        ComPortNotReady,
        VBOXStatusWasBusyForLongTime,
        CouldntAwakeVBOXFromSleep
    }
}
