using System;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Useful helper functions for deadling with IDisposable.
    /// </summary>
    public static class Disposable
    {
        /// <summary>
        /// Use the Disposable as a resource to execute a function.
        /// </summary>
        public static TResult Using<TDisposable, TResult>(Func<TDisposable> factory, Func<TDisposable, TResult> fn) where TDisposable : IDisposable
        {
            // The resource is disposed when fn returns or throws. Whatever fn returns must not
            // rely on the resource afterwards.
            using (var result = factory())
            {
                return fn(result);
            }
        }

        /// <summary>
        /// Use the Disposable as a resource to execute an Action.
        /// </summary>
        public static void Using<TDisposable>(Func<TDisposable> factory, Action<TDisposable> action) where TDisposable : IDisposable
        {
            // The resource is disposed after the action ends, whether it completes or throws.
            using (var result = factory())
            {
                action(result);
            }
        }
    }
}
