using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// The columns of the frequency distribution grid: one per band (from-to) that any result of
    /// the selected distribution has, bound to the result's dynamic member named after the band.
    /// A band's member name carries its two bounds exactly (their bits in hexadecimal), so that
    /// the result finds the band again with the same numbers it stored.
    /// </summary>
    public class FrequencyDistributionHelper
    {
        private const string BandPrefix = "Band_";

        public static FrequencyDistributionHelper Instance { get; } = new FrequencyDistributionHelper();

        /// <summary>The member name of the band from-to.</summary>
        public string GetBindingPropertyName(double from, double to)
        {
            return BandPrefix + BitConverter.DoubleToInt64Bits(from).ToString("X16", CultureInfo.InvariantCulture)
                + "_" + BitConverter.DoubleToInt64Bits(to).ToString("X16", CultureInfo.InvariantCulture);
        }

        /// <summary>The band a member name stands for; false for a name that is no band's.</summary>
        public bool ResolveBindingPropertyName(string bindingName, out double from, out double to)
        {
            from = to = 0d;
            if (string.IsNullOrEmpty(bindingName) || !bindingName.StartsWith(BandPrefix, StringComparison.Ordinal))
            {
                return false;
            }
            string[] parts = bindingName.Substring(BandPrefix.Length).Split('_');
            if (parts.Length != 2
                || !long.TryParse(parts[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long fromBits)
                || !long.TryParse(parts[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long toBits))
            {
                return false;
            }
            from = BitConverter.Int64BitsToDouble(fromBits);
            to = BitConverter.Int64BitsToDouble(toBits);
            return true;
        }

        /// <summary>
        /// The run column and a column per band of the grid's selected distribution, the bands in
        /// ascending order; only the run column without a grid or a selected distribution.
        /// </summary>
        public IEnumerable<DataGridColumn> GetPossibleColumns(ResultGridAreaViewModel vm)
        {
            yield return new DataGridTextColumn { Header = Properties.Resources.TestName, Binding = new Binding(nameof(FrequencyDistributionResult.Caption)), IsReadOnly = true };
            if (vm?.FrequencyDistributionResults == null || Guid.Empty.Equals(vm.SelectedFrequencyDistribution))
            {
                yield break;
            }
            var bands = vm.FrequencyDistributionResults
                .Where(r => r.FrequrncyDistributionSetting.Id == vm.SelectedFrequencyDistribution)
                .SelectMany(r => r.GetColumnRanges())
                .GroupBy(b => (b.Item1, b.Item2))
                .Select(g => g.First())
                .OrderBy(b => b.Item1);
            foreach (var (from, to, caption) in bands)
            {
                yield return new DataGridTextColumn { Header = caption, Binding = new Binding(GetBindingPropertyName(from, to)), IsReadOnly = true };
            }
        }
    }
}
