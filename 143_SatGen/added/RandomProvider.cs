using System;

/// <summary>
/// Random numbers for the simulated signal effects: standard normal samples (Box-Muller) from one shared
/// generator.
/// </summary>
internal static class RandomProvider
{
    private static readonly Random random = new Random();
    private static readonly object sync = new object();

    /// <summary>A sample of the standard normal distribution (mean 0, deviation 1).</summary>
    internal static double GaussianNoise()
    {
        double u1, u2;
        lock (sync)
        {
            u1 = 1.0 - random.NextDouble();
            u2 = random.NextDouble();
        }

        return Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Cos(2.0 * Math.PI * u2);
    }
}
