/*
 * When wraps a value in Some only if its predicate holds, and Map transforms a Some while passing
 * None through. Reduce takes the value or a fallback, and the Func form calls the fallback only
 * for None. Flatten maps a sequence and keeps only the Some results.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.Comms.Serial
{
    public static class OptionAdapters
    {
        public static Option<TResult> Map<T, TResult>(this Option<T> option, Func<T, TResult> Map) =>
            option is Some<T> some ? (Option<TResult>)Map(some) : None.Value;

        public static Option<T> When<T>(this T value, Func<T, bool> predicate) =>
            predicate(value) ? (Option<T>)value : None.Value;

        public static T Reduce<T>(this Option<T> option, T whenNone) =>
            option is Some<T> some ? some : whenNone;

        public static T Reduce<T>(this Option<T> option, Func<T> whenNone) =>
            option is Some<T> some ? some : whenNone();
    }

    public static class EnumerationExtensions
    {
        public static IEnumerable<TResult> Flatten<T, TResult>(this IEnumerable<T> sequence, Func<T, Option<TResult>> map) =>
                    sequence
                   .Select(map)
                   .OfType<Some<TResult>>()
                   .Select(x => (TResult)x);

    }
}
