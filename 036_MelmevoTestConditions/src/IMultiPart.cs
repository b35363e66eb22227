/*
 * Exposes the current part number for implementers split into parts.
 */
namespace Melmevo.TestConditions
{
    public interface IMultiPart
    {
        int CurrentPart { get; }
    }
}
