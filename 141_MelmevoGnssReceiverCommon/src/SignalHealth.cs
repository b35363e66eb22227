using System.Linq;

namespace Melmevo.Gnss.Receiver.Common
{
    /// <summary>
    /// Codes 0 to 31 fit in five bits and there are no gaps; anything above 31 has no named member.
    /// </summary>
    enum SignalHealth : int
    {
        ///<summary>All signals from the SV are OK</summary>
        AllSignalsOK = 0,
        ///<summary>All signals from the SV are Weak</summary>
        AllSignalsWeak = 1,
        ///<summary>All signals from the SV are Dead</summary>
        AllSignalsDead = 2,
        ///<summary>All signals the the SV have No Data Modulation</summary>
        AllSignalsHaveNoDataModulation = 3,
        ///<summary>L1P signal is Weak</summary>
        L1PSignalWeak = 4,
        ///<summary>L1P signal is Dead</summary>
        L1PSignalDead = 5,
        ///<summary>L1P signal has No Data Modulation</summary>
        L1PSignalHasNoDataModulation = 6,
        ///<summary>L2P signal is Weak</summary>
        L2PSignalWeak = 7,
        ///<summary>L2P signal is Dead</summary>
        L2PSignalDead = 8,
        ///<summary>L2P signal has No Data Modulation</summary>
        L2PSignalHasNoDataModulation = 9,
        ///<summary>L1C signal is Weak</summary>
        L1CSignalWeak = 10,
        ///<summary>L1C signal is Dead</summary>
        L1CSignalDead = 11,
        ///<summary>L1C signal has No Data Modulation</summary>
        L1CSignalHasNoDataModulation = 12,
        ///<summary>L2C signal is Weak</summary>
        L2CSignalWeak = 13,
        ///<summary>L2C signal is Dead</summary>
        L2CSignalDead = 14,
        ///<summary>L2C signal has No Data Modulation</summary>
        L2CSignalHasNoDataModulation = 15,
        ///<summary>L1 P and L2 P signals are Weak</summary>
        L1L2PSignalWeak = 16,
        ///<summary>L1 P and L2 P signals are Dead</summary>
        L1L2PSignalDead = 17,
        ///<summary>L1 P and L2 P signals have No Data Modulation</summary>
        L1L2PSignalHasNoDataModulation = 18,
        ///<summary>L1 C and L2 C signals are Weak</summary>
        L1L2CSignalWeak = 19,
        ///<summary>L1 C and L2 C signals are Dead</summary>
        L1L2CSignalDead = 20,
        ///<summary>L1 C and L2 C signals have No Data Modulation</summary>
        L1L2CSignalHasNoDataModulation = 21,
        ///<summary>Both L1 P and L1 C signals are Weak</summary>
        L1SignalWeak = 22,
        ///<summary>Both L1 P and L1 C signals are Dead</summary>
        L1SignalDead = 23,
        ///<summary>Both L1 P and L1 C signals have No Data Modulation</summary>
        L1SignalHasNoDataModulation = 24,
        ///<summary>Both L2 P and L2 C signals are Weak</summary>
        L2SignalWeak = 25,
        ///<summary>Both L2 P and L2 C signals are Dead</summary>
        L2SignalDead = 26,
        ///<summary>Both L2 P and L2 C signals have No Data Modulation</summary>
        L2SignalHasNoDataModulation = 27,
        ///<summary>SV is Temporarily Out</summary>
        SVIsTemporarilyOut = 28,
        ///<summary>SV will be Temporarily Out</summary>
        SVWillBeTemporarilyOut = 29,
        ///<summary>One or more signals are deformed</summary>
        OneOrMoreSignalsAreDeformed = 30,
        ///<summary>More than one combination would be required to describe the anomalies</summary>
        MoreThanOneCombinationWouldBeRequiredToDescribeAnomalies = 31
    }
}
