using System.Linq;
using System.Reflection;

namespace Melmevo.Gnss
{
    /// <summary>
    /// Names of signals as the LabSat file headers write them (signal_combination).
    /// </summary>
    public static class SignalTypeExtensions
    {
        /// <summary>
        /// The signal's code name: its MT_ name where the enum has one for the value, else its first name.
        /// </summary>
        public static string ToCodeName(this SignalType signalType)
        {
            var names = typeof(SignalType).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => (SignalType)f.GetValue(null) == signalType)
                .Select(f => f.Name)
                .ToArray();
            return names.FirstOrDefault(n => n.StartsWith("MT_")) ?? names.FirstOrDefault() ?? ((ulong)signalType).ToString();
        }
    }
}
