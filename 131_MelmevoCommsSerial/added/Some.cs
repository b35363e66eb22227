namespace Melmevo.Comms.Serial
{
    public sealed class Some<T> : Option<T>
    {
        public Some(T value)
        {
            Content = value;
        }

        public T Content { get; }

        public static implicit operator T(Some<T> some) => some.Content;
    }
}
