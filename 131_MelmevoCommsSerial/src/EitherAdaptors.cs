/*
 * Map applies a function only to a Right, either returning a plain value or a new Either for
 * chaining, and passes a Left through unchanged by converting it to the new Either type; Reduce
 * collapses to TRight by mapping a Left.
 */
using System;

namespace Melmevo.Comms.Serial
{
    public static class EitherAdaptors
    {
        public static Either<TLeft, TNewRight> Map<TLeft, TRight, TNewRight>(this Either<TLeft, TRight> either, Func<TRight, TNewRight> map) =>
            either is Right<TLeft, TRight> right ? (Either<TLeft, TNewRight>)(map(right)) : (Either<TLeft, TNewRight>)(TLeft)(Left<TLeft, TRight>)either;

        public static Either<TLeft, TNewRight> Map<TLeft, TRight, TNewRight>(this Either<TLeft, TRight> either, Func<TRight, Either<TLeft, TNewRight>> map) =>
            either is Right<TLeft, TRight> right ? map(right) : (Either<TLeft, TNewRight>)(TLeft)(Left<TLeft, TRight>)either;
        public static TRight Reduce<TLeft, TRight>(this Either<TLeft, TRight> either, Func<TLeft, TRight> map) =>
            either is Left<TLeft, TRight> left ? map(left) : (TRight)(Right<TLeft, TRight>)either;

    }
}
