namespace Melmevo.MapsLibrary.Win
{
    using System;
    using GalaSoft.MvvmLight.Ioc;

    /// <summary>
    /// Registration of a service that must not be registered twice.
    /// </summary>
    internal static class SimpleIocExtensions
    {
        /// <summary>
        /// Registers <typeparamref name="TClass"/> for <typeparamref name="TInterface"/>; with
        /// <paramref name="throwIfSet"/>, an interface that is already registered throws instead of
        /// being registered again.
        /// </summary>
        public static void Register<TInterface, TClass>(this SimpleIoc ioc, bool throwIfSet)
            where TInterface : class
            where TClass : class, TInterface
        {
            if (throwIfSet && ioc.IsRegistered<TInterface>())
            {
                throw new InvalidOperationException($"{typeof(TInterface).Name} is already registered.");
            }

            ioc.Register<TInterface, TClass>();
        }
    }
}
