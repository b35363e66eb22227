// Stand-in for the QuaneniaSoftware text framework's IServiceLocator: services kept by type.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Utility
{
    public interface IServiceLocator
    {
        T GetService<T>() where T : class;
        void RegisterService<T>(T service) where T : class;
        void UnregisterService<T>() where T : class;
    }
}
