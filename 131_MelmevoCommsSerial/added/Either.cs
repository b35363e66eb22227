namespace Melmevo.Comms.Serial
{
    /// <summary>
    /// Either a failure (<see cref="Left{TLeft,TRight}"/>) or a result (<see cref="Right{TLeft,TRight}"/>).
    /// </summary>
    public abstract class Either<TLeft, TRight>
    {
        public static implicit operator Either<TLeft, TRight>(TLeft value) => new Left<TLeft, TRight>(value);

        public static implicit operator Either<TLeft, TRight>(TRight value) => new Right<TLeft, TRight>(value);
    }
}
