/// <summary>
/// .NET Framework 4.8 has no <c>MethodImplOptions.AggressiveOptimization</c>; the assembly's
/// <c>[MethodImpl(MethodImplOptions.AggressiveOptimization)]</c> attributes find this name first and ask for no
/// implementation option.
/// </summary>
internal static class MethodImplOptions
{
    internal const System.Runtime.CompilerServices.MethodImplOptions AggressiveOptimization = 0;
}
