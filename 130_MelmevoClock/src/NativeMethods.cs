/*
 * Imports the user32 GetAsyncKeyState function so the window can poll a key's current up or down
 * state directly.
 */
#region Usings

using System.Runtime.InteropServices;
using System.Security;

#endregion

namespace Melmevo.Clock
{
    internal static class NativeMethods
    {
        #region Optimisations

        [DllImport("user32.dll")]
        [SuppressUnmanagedCodeSecurity]
        internal static extern short GetAsyncKeyState(int vKey);

        #endregion
    }
}
