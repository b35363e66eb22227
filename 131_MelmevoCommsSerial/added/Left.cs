namespace Melmevo.Comms.Serial
{
    public sealed class Left<TLeft, TRight> : Either<TLeft, TRight>
    {
        private readonly TLeft value;

        public Left(TLeft value)
        {
            this.value = value;
        }

        public static implicit operator TLeft(Left<TLeft, TRight> left) => left.value;
    }
}
