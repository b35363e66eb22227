/*
 * Exposes an integer CurrentDirection for implementers that track direction.
 */
namespace Melmevo.TestConditions
{
    public interface IBiDirectional
    {
        int CurrentDirection { get; }
    }
}
