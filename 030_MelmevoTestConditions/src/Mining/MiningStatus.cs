/*
 * Bit flags for loading and dumping states; values combine, e.g. IsLoaded | IsDumping = 6.
 */
namespace Melmevo.TestConditions.Mining
{
    [System.Flags]
    public enum MiningStatus
    {
        None       = 0,
        IsLoading  = 1,
        IsLoaded   = 2,
        IsDumping  = 4,
        HasDumped  = 8,
    }
}
