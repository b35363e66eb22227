namespace Melmevo.TestConditions.Mining
{
    using System;

    /// <summary>
    /// The various mining site states.
    /// </summary>
    [Flags]
    public enum MiningStatus
    {
        /// <summary>
        /// Flag values can be combined. Single states are cleared with &amp;= ~flag.
        /// </summary>
        None = 0,

        IsLoading = 1,

        IsLoaded =  2,

        IsDumping = 4,

        HasDumped = 8,
    }
}
