namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// The atmosphere model a scenario chooses for the ionosphere or the troposphere (stored in the scenario
    /// file and the settings as a number). <see cref="Helpers.EarthHelper"/> makes the simulation's model from it.
    /// </summary>
    public enum AtmosphericModel
    {
        /// <summary>Not given; a scenario file's unknown ionosphere value falls back to it.</summary>
        Undefined = 0,

        /// <summary>Another name for <see cref="Undefined"/>.</summary>
        Unknown = Undefined,

        /// <summary>No model: no delay.</summary>
        None = 1,

        /// <summary>The Klobuchar ionosphere model with its alpha and beta coefficients.</summary>
        Klobuchar = 2,

        /// <summary>Dual-frequency ionosphere correction (no delay is simulated).</summary>
        DualFrequency = 3,

        /// <summary>The Saastamoinen troposphere model (UNB3M in the simulation).</summary>
        Saastamoinen = 4,

        /// <summary>Dry air only troposphere; a scenario file's unknown troposphere value falls back to it.</summary>
        Dryair = 5,
    }
}
