using System.Globalization;

namespace Melmevo.DataSource
{
    /// <summary>The settings that all unit values share: the culture their numbers are converted in (the current culture).</summary>
    public static class UnitsGlobal
    {
        public static CultureInfo CurrentCulture => CultureInfo.CurrentCulture;
    }
}
