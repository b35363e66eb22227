// Build compatibility for net48: its MethodImplOptions lacks AggressiveOptimization (512), which the
// sources use. These internal copies shadow the framework types in this assembly only (CS0436); the
// compiler still emits them as the method implementation flags.
namespace System.Runtime.CompilerServices
{
    [Flags]
    internal enum MethodImplOptions
    {
        Unmanaged = 4,
        NoInlining = 8,
        ForwardRef = 16,
        Synchronized = 32,
        NoOptimization = 64,
        PreserveSig = 128,
        AggressiveInlining = 256,
        AggressiveOptimization = 512,
        InternalCall = 4096
    }

    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, Inherited = false)]
    internal sealed class MethodImplAttribute : Attribute
    {
        public MethodImplAttribute(MethodImplOptions methodImplOptions)
        {
            Value = methodImplOptions;
        }

        public MethodImplOptions Value { get; }
    }
}
