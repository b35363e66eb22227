// The program is referenced under an alias, so that its copies of the shared polyfills stay out of the tests' scope.
extern alias satgen;

using System.Globalization;
using Melmevo.SatGen.Core;
using Xunit;
using KlobucharViewModel = satgen::KlobucharViewModel;

namespace Melmevo.Tests.SatGen
{
    /// <summary>
    /// The ionosphere editor's Klobuchar coefficients (148's KlobucharViewModel, as the atmosphere settings load
    /// and save a scenario's coefficients): each is shown as a mantissa and an exponent.
    /// </summary>
    public class KlobucharViewModelTests
    {
        [Fact]
        public void CoefficientsSplitTheSameUnderACommaDecimalCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var viewModel = new KlobucharViewModel();

                viewModel.LoadCoefficients(AtmosphericModel.Klobuchar, new object[]
                {
                    new[] { 0.1118e-7, -0.7451e-8, -0.5961e-7, 0.1192e-6 },
                    new[] { 0.1167e6, -0.2294e6, -0.1311e6, 0.1049e7 }
                });

                Assert.Equal(-7.45, viewModel.KlobucharAlpha1.Value);
                Assert.Equal(-9, viewModel.KlobucharAlpha1.Exponent);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
