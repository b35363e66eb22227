/*
 * Carries two double arrays, alpha and beta, set once by the constructor that System.Text.Json
 * uses when deserializing.
 */
using System.Text.Json.Serialization;

namespace Melmevo.Gnss.Receiver.Common.Data
{
    public class GpsIonosphericData
    {
        private readonly double[] alpha;
        private readonly double[] beta;

        [JsonConstructor]
        public GpsIonosphericData(double[] alpha, double[] beta)
        {
            // Arrays are kept by reference, so outside edits to their elements show through Alpha
            // and Beta.
            this.alpha = alpha;
            this.beta = beta;
        }

        public double[] Alpha
        {
            get
            {
                return alpha;
            }
        }

        public double[] Beta
        {
            get
            {
                return beta;
            }
        }
    }
}
