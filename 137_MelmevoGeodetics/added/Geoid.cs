using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Melmevo.Geodetics
{
    /// <summary>
    /// A geoid model: the height of the geoid above the ellipsoid (undulation), interpolated from the model's
    /// grid file in the NGA text layout (first line: south north west east latitude-step longitude-step in
    /// degrees, then the values row by row from north to south, west to east). The grid file is looked for
    /// beside the program; without it the undulation is 0 m, so geoid heights are taken as ellipsoid heights.
    /// </summary>
    public sealed class Geoid
    {
        public static readonly Geoid EGM96 = new Geoid("EGM96", "WW15MGH.GRD");
        public static readonly Geoid EGM2008 = new Geoid("EGM2008", "EGM2008.GRD");

        private readonly Lazy<Grid> grid;

        private Geoid(string name, string gridFileName)
        {
            Name = name;
            GridFileName = gridFileName;
            this.grid = new Lazy<Grid>(() => Grid.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, gridFileName)));
        }

        public string Name { get; }

        public string GridFileName { get; }

        /// <summary>The geoid of a gravitational model; null (the ellipsoid) for None and WGS84.</summary>
        public static Geoid FromGravitationalModel(GravitationalModel gravitationalModel)
        {
            switch (gravitationalModel)
            {
                case GravitationalModel.EGM96: return EGM96;
                case GravitationalModel.Egm2008: return EGM2008;
                default: return null;
            }
        }

        /// <summary>Geoid height above the ellipsoid [m] at latitude and longitude [rad].</summary>
        public double Undulation(double latitude, double longitude) => this.grid.Value?.Interpolate(latitude * 180 / Math.PI, longitude * 180 / Math.PI) ?? 0;

        public override string ToString() => Name;

        private sealed class Grid
        {
            private double south, north, west, step, lonStep;
            private int columns;
            private double[] values;

            public static Grid Load(string path)
            {
                if (!File.Exists(path))
                {
                    return null;
                }

                double[] numbers = File.ReadAllText(path)
                    .Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture))
                    .ToArray();
                var grid = new Grid { south = numbers[0], north = numbers[1], west = numbers[2], step = numbers[4], lonStep = numbers[5] };
                grid.columns = (int)Math.Round((numbers[3] - numbers[2]) / grid.lonStep) + 1;
                grid.values = numbers.Skip(6).ToArray();
                return grid;
            }

            public double Interpolate(double latitude, double longitude)
            {
                int rows = this.values.Length / this.columns;
                double row = Math.Min(Math.Max((this.north - latitude) / this.step, 0), rows - 1);
                double column = ((((longitude - this.west) % 360) + 360) % 360) / this.lonStep;
                int r0 = Math.Min((int)row, rows - 2), c0 = Math.Min((int)column, this.columns - 2);
                double fr = row - r0, fc = column - c0;
                double At(int r, int c) => this.values[(r * this.columns) + c];
                return ((1 - fr) * (((1 - fc) * At(r0, c0)) + (fc * At(r0, c0 + 1)))) + (fr * (((1 - fc) * At(r0 + 1, c0)) + (fc * At(r0 + 1, c0 + 1))));
            }
        }
    }
}
