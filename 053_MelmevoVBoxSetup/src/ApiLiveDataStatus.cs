namespace Melmevo.VBox.Setup
{
    using System;

    /// <summary>
    /// Determines the Live Data Status.
    /// </summary>
    [Flags]
    public enum ApiLiveDataStatus
    {
        /// <summary>
        /// Link Time Established.
        /// </summary>
        LinkTimeEstablished = 1,

        /// <summary>
        /// Subject has Rtk fix.
        /// </summary>
        SubjectHasRtkFix = 2,

        /// <summary>
        /// Target has Rtk fix.
        /// </summary>
        TargetHasRtkFix = 4,

        /// <summary>
        /// All three status bits set, value 7 (1 + 2 + 4). Compare with equality, since any missing
        /// bit means the live link is not fully ready.
        /// </summary>
        AllOk = LinkTimeEstablished + SubjectHasRtkFix + TargetHasRtkFix,
        // the VBOX 4 setup UI's (098) names: the same flags
        SubjectFixed = SubjectHasRtkFix,
        TargetFixed = TargetHasRtkFix,
    }
}
