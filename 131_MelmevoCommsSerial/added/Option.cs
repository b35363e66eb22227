namespace Melmevo.Comms.Serial
{
    /// <summary>
    /// A value that may be absent: a <see cref="Some{T}"/> holding it, or a <see cref="None{T}"/>.
    /// </summary>
    public abstract class Option<T>
    {
        public static implicit operator Option<T>(T value) => new Some<T>(value);

        public static implicit operator Option<T>(None none) => new None<T>();
    }
}
