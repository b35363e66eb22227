using Melmevo.Geodetics;
using Newtonsoft.Json.Linq;

namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// Earth models of a scenario: the simulation's ionosphere and troposphere models made from the scenario's
    /// choice and coefficients, the check of those coefficients, and the height geoids a scenario can use.
    /// </summary>
    public static class EarthHelper
    {
        /// <summary>
        /// The ionosphere model of the choice: Klobuchar with the scenario's coefficients; any other choice
        /// simulates no ionospheric delay (null).
        /// </summary>
        public static IonosphericModel CreateIonosphericModel(AtmosphericModel model, object[] parameters)
        {
            if (model != AtmosphericModel.Klobuchar)
            {
                return null;
            }

            return TryReadKlobuchar(parameters, out double[] alpha, out double[] beta)
                ? new Klobuchar(alpha, beta)
                : new Klobuchar();
        }

        /// <summary>
        /// The troposphere model of the choice: Saastamoinen is simulated with UNB3M; any other choice simulates
        /// no tropospheric delay (null).
        /// </summary>
        public static TroposphericModel CreateTroposphericModel(AtmosphericModel model, object[] parameters)
        {
            _ = parameters;
            return model == AtmosphericModel.Saastamoinen ? new Unb3M() : null;
        }

        /// <summary>
        /// A Klobuchar model's coefficients must be two arrays of four (alpha, beta: double[] or, read from a
        /// scenario file, JSON arrays); when they are not, the default coefficients are set. Other models keep
        /// their parameters.
        /// </summary>
        public static void ValidateAtmosphericModelParameters(AtmosphericModel model, ref object[] parameters)
        {
            if (model != AtmosphericModel.Klobuchar)
            {
                return;
            }

            if (TryReadKlobuchar(parameters, out double[] alpha, out double[] beta))
            {
                parameters = new object[] { alpha, beta };
                return;
            }

            var defaults = new Klobuchar();
            parameters = new object[] { defaults.Alpha, defaults.Beta };
        }

        /// <summary>The height datums a scenario's altitudes can be given in: the ellipsoid and the two geoids.</summary>
        public static IEnumerable<GravitationalModel> GetAvailableHeightGeoids(Scenario scenario)
        {
            _ = scenario;
            return new[] { GravitationalModel.WGS84, GravitationalModel.EGM96, GravitationalModel.Egm2008 };
        }

        private static bool TryReadKlobuchar(object[] parameters, out double[] alpha, out double[] beta)
        {
            alpha = parameters != null && parameters.Length >= 2 ? ToDoubles(parameters[0]) : null;
            beta = parameters != null && parameters.Length >= 2 ? ToDoubles(parameters[1]) : null;
            return alpha is { Length: 4 } && beta is { Length: 4 };
        }

        private static double[] ToDoubles(object value) => value switch
        {
            double[] doubles => doubles,
            JArray array => array.ToObject<double[]>(),
            object[] objects when objects.All(o => o is double) => objects.Cast<double>().ToArray(),
            _ => null,
        };
    }
}
