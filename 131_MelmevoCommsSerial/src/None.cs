/*
 * Stands for an absent Option value; the private constructor leaves Value as the only None
 * instance.
 */
namespace Melmevo.Comms.Serial
{
    public class None<T> : Option<T> { }

    public class None
    {
        None() { }
        public static None Value { get; } = new None();
    }
}
