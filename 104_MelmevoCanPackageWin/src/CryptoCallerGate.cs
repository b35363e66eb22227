/*
 * Lets only assemblies signed with this assembly's own strong-name public key use the library; any
 * other caller gets an exception. EnsureAuthorizedCaller throws UnauthorizedAccessException unless
 * CallerIsMelmevoSigned finds a match by walking the current call stack. Both methods are marked
 * NoInlining so each stays its own frame on that stack.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

#nullable enable
namespace Melmevo.CanPackage.Win;

internal static class CryptoCallerGate
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void EnsureAuthorizedCaller()
    {
        if (CallerIsMelmevoSigned()) return;
        throw new System.UnauthorizedAccessException(
            "Melmevo.CanPackage.Win: the caller is not a signed Melmevo assembly.");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool CallerIsMelmevoSigned()
    {
        var ours = typeof(CryptoCallerGate).Assembly;
        var ourKey = ours.GetName().GetPublicKey() ?? Array.Empty<byte>();
        // Nothing is a match when this assembly itself has no public key.
        if (ourKey.Length == 0) return false; // unsigned build: no caller can match

        // Passing false skips file and line lookup, since only the declaring assembly of each
        // frame is needed.
        var trace = new StackTrace(false);
        for (int i = 0; i < trace.FrameCount; i++)
        {
            var asm = trace.GetFrame(i)?.GetMethod()?.DeclaringType?.Assembly;
            // Frames from this assembly, including these gate methods, are passed over so that the
            // search reaches the outside caller.
            if (asm == null || asm == ours) continue;
            var name = asm.GetName().Name;
            var cKey = asm.GetName().GetPublicKey() ?? Array.Empty<byte>();
            // Signed framework assemblies are skipped so that only the first application assembly on
            // the stack decides.
            if (cKey.Length != 0 && (name == "System.Private.CoreLib" || name == "mscorlib"
                || name == "netstandard" || (name != null && name.StartsWith("System.", StringComparison.Ordinal))))
                continue;

            // The first qualifying frame alone decides: an unsigned assembly is refused, and a
            // signed one passes only if its key matches this assembly's key byte for byte.
            return cKey.Length != 0 && cKey.SequenceEqual(ourKey);
        }

        return false; // no non-framework caller found
    }
}
