using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Melmevo.CanPackage
{
    /// <summary>Internal helper that restricts access to protected routines of this assembly to
    /// callers from an assembly strongly named with the same public key as this one.</summary>
    internal static class CryptoCallerGate
    {
        /// <summary>Throws <see cref="UnauthorizedAccessException"/> unless the first caller on the
        /// current call stack outside this assembly and the system libraries belongs to an assembly
        /// signed with the same public key as this assembly. An unsigned build always throws.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void EnsureAuthorizedCaller()
        {
            if (CallerIsMelmevoSigned())
            {
                return;
            }
            throw new UnauthorizedAccessException("Melmevo.CanPackage: the caller is not a signed Melmevo assembly.");
        }

        /// <summary>
        /// NoInlining keeps this method and EnsureAuthorizedCaller as real frames in this assembly,
        /// so the stack walk skips them by assembly instead of depending on a fixed frame count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CallerIsMelmevoSigned()
        {
            Assembly hub = typeof(CryptoCallerGate).Assembly;
            byte[] hubKey = hub.GetName().GetPublicKey() ?? Array.Empty<byte>();
            // Unsigned build: deny.
            if (hubKey.Length == 0)
            {
                return false;
            }

            StackTrace stack = new StackTrace(fNeedFileInfo: false);
            for (int i = 0; i < stack.FrameCount; i++)
            {
                // Frames without a method or declaring type, such as some dynamic methods, are
                // skipped rather than denied.
                Assembly frameAssembly = stack.GetFrame(i)?.GetMethod()?.DeclaringType?.Assembly;
                if (frameAssembly == null || frameAssembly == hub)
                {
                    continue;
                }
                string name = frameAssembly.GetName().Name;
                byte[] callerKey = frameAssembly.GetName().GetPublicKey() ?? Array.Empty<byte>();
                // Signed runtime and System.* frames are skipped, so a caller reached through reflection
                // or delegates is judged by the first non-system frame beyond them.
                if (callerKey.Length != 0 && (name == "System.Private.CoreLib" || name == "mscorlib" || name == "netstandard" || (name != null && name.StartsWith("System.", StringComparison.Ordinal))))
                {
                    continue;
                }
                // Only the first qualifying frame decides; a matching key deeper in the stack
                // never helps.
                return callerKey.Length != 0 && callerKey.SequenceEqual(hubKey);
            }
            // A stack holding only this assembly and system frames is denied.
            return false;
        }
    }
}
