namespace Melmevo.Comms.Serial
{
    public sealed class Right<TLeft, TRight> : Either<TLeft, TRight>
    {
        private readonly TRight value;

        public Right(TRight value)
        {
            this.value = value;
        }

        public static implicit operator TRight(Right<TLeft, TRight> right) => right.value;
    }
}
