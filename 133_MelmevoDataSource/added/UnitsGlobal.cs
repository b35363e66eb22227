using System.Globalization;

namespace Melmevo.DataSource
{
    /// <summary>
    /// The settings shared by every unit value: the culture in which a value reads and writes its
    /// numbers (the user's current culture).
    /// </summary>
    public static class UnitsGlobal
    {
        public static CultureInfo CurrentCulture => CultureInfo.CurrentCulture;
    }
}
