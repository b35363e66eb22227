/*
 * Builds one zoom stage from a row of nominal tick values, pairing the values with the tick sizes
 * from Scale.TickSizes in order, and derives a base tick and a pixel value from that row. The
 * constructor walks the row once. The first nonzero entry sets which tick size is the base tick.
 * Negative entries before the first positive one only multiply a scale factor by their magnitude.
 * The first positive entry, times that factor and divided by the minimum tick width, becomes the
 * pixel value. The two static methods return fixed arrays of stages, one for a decimal axis and
 * one for time, all built with the caller's minimum tick width.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.Charts 
{
    /// <summary>
    /// Represents a zoom stage
    /// </summary>
    internal class ZoomStage
    {
        /// <summary>
        /// The BaseTick property returns this same instance, so a caller that sets its Value or
        /// Width changes this stage.
        /// </summary>
        private readonly TickInfo baseTick;
        /// <summary>
        /// Stays 0 until a positive entry or the trailing-value rule below sets it.
        /// </summary>
        private readonly double pixelValue;
        /// <summary>
        /// The capacity is the number of TickSize enum members; only sizes that received a value
        /// become keys.
        /// </summary>
        private readonly Dictionary<TickSize, double> nominalTickValues = new Dictionary<TickSize, double>(System.Enum.GetValues(typeof(TickSize)).Length);
        
        /// <summary>
        /// Initializes a new instance of the ZoomStage class by specifing the minimum width of the tick and an array of tick nominal values
        /// </summary>
        /// <param name="minTickWidth">The minimum width of the tick</param>
        /// <param name="nominalValues">An array of tick nominal values</param>
        public ZoomStage(double minTickWidth, params double[] nominalValues) 
        {
            // Indexes nominalValues in step with the foreach over tick sizes.
            int i = 0;
            // Product of the magnitudes of the negative entries met before the first positive one;
            // -0.2 then -0.5 gives 0.2 × 0.5 = 0.1.
            double valueMultiplier = 1;

            // For each tick size, associate a nominal value, and calculate the pixel value for the baseTick if any
            foreach (TickSize tickSize in Scale.TickSizes) 
            {
                // The number of nominal values could be less than the number of tick sizes
                if (i >= nominalValues.Length) 
                {
                    // Tick sizes that are left over get no dictionary entry, and
                    // GetNominalTickValue throws KeyNotFoundException for them.
                    break;
                }
                
                double tickNominalValue = nominalValues[i];
                // Add throws ArgumentException if Scale.TickSizes yields the same size twice; a
                // zero entry is still stored.
                this.nominalTickValues.Add(tickSize, tickNominalValue);

                // Zero entries are skipped here, so they neither choose the base tick nor change
                // the factor; in the row 1, 0, 5, 30 the base tick comes from the 1.
                if (tickNominalValue != 0) 
                {
                    if (this.baseTick == null) 
                    {
                        // The base tick is created with value 0 to mark that no positive entry has
                        // been reached yet. Its width is minTickWidth, and its nominal value is
                        // this first nonzero entry, even when that entry is negative.
                        this.baseTick = new TickInfo(tickSize, minTickWidth, 0, tickNominalValue);
                    }

                    // If tick value of the base tick is 0, calculate the pixel value, and update the tick value
                    if (this.baseTick.Value == 0)
                    {
                        if (tickNominalValue > 0) 
                        {
                            // Example: the row 0.02, 0.1, 0.2, 1 with minTickWidth 10 gives Value
                            // 1 × 0.02 = 0.02 and pixelValue 0.02 / 10 = 0.002. Value is now
                            // nonzero, so later entries only fill the dictionary.
                            this.baseTick.Value = valueMultiplier * tickNominalValue;
                            // The divisor is the stored Width, which is minTickWidth; a
                            // minTickWidth of 0 makes this infinity.
                            this.pixelValue = this.baseTick.Value / this.baseTick.Width;
                        }
                        else 
                        {
                            // A negative entry scales rather than counts as a tick value; its
                            // magnitude shrinks the factor applied to the next positive entry or
                            // to the trailing value.
                            valueMultiplier *= System.Math.Abs(tickNominalValue); 
                        }
                    }
                }
                i++;
            }
            
            // If pixel value is not updated, recalculate it (occurs when the tick definition has negative nominal values only)
            if (this.pixelValue == 0 && nominalValues.Length > Scale.TickSizes.Count())
            {
                // Example: the row -0.2, -0.5, -0.1, -0.1, 10 with minTickWidth 10. If
                // Scale.TickSizes yields four sizes, the loop ends with the factor 0.2 × 0.5 × 0.1
                // × 0.1 = 0.001, and the unpaired last entry gives 0.001 × 10 / 10 = 0.001.
                // BaseTick.Value stays 0 in this case.
                this.pixelValue = valueMultiplier * nominalValues[nominalValues.Length - 1] / minTickWidth;
            }
        }

        /// <summary>
        /// Gets the BaseTick TickInfo
        /// </summary>
        public TickInfo BaseTick 
        {
            get 
            {
                return this.baseTick;
            }
        }

        /// <summary>
        /// Gets the PixelValue, ie. how much one pixel is worth (assuming zero zoom factor)
        /// </summary>
        public double PixelValue 
        {
            get 
            {
                // Remains 0 when the row has no positive entry and no more values than tick sizes.
                return this.pixelValue;
            }
        }

        /// <summary>
        /// Gets the nominal tick value for a given tick size
        /// </summary>
        /// <param name="tickSize">Tick size</param>
        /// <returns>Nominal tick value for a given tick size</returns>
        public double GetNominalTickValue(TickSize tickSize)
        {
            // This uses the dictionary indexer, so a size with no entry throws
            // KeyNotFoundException; a stored 0 is returned as 0.
            return this.nominalTickValues[tickSize];
        }

        #region Zoom Stages

        /// <summary>
        /// Gets decimal zoom stage, ie. zooms with reference to units (ie. not time)
        /// </summary>
        public static IEnumerable<ZoomStage> GetDecimalZoomStages(double minTickWidth) 
        {
            // Every decimal row is four negative entries, so pixelValue is set only when
            // Scale.TickSizes yields fewer than four sizes. Otherwise BaseTick.Value and
            // PixelValue stay 0, and BaseTick keeps the first entry, -0.2, as its nominal value.
            return new[] 
			{
				new ZoomStage(minTickWidth,
								-0.2,   -0.5,   -0.2,   -0.1),

				new ZoomStage(minTickWidth,
								-0.2,   -0.25,  -0.2,   -0.1),

				new ZoomStage(minTickWidth,
								-0.2,   -0.1,   -0.2,   -0.25),
			};
        }

        /// <summary>
        /// Gets the time based, zoom stage
        /// </summary>
        public static IEnumerable<ZoomStage> GetTimeZoomStages(double minTickWidth) 
        {
            // The first three rows have negative scale entries plus a fifth value, 10, which the
            // trailing rule uses when it is left unpaired. Every later row starts with a positive
            // entry, so its pixel value is that entry over minTickWidth; for example, a row
            // starting with 0.05 gives 0.05 / minTickWidth. Entries like 1/50.0 need the double
            // divisor, because 1/50 in integer arithmetic would be 0 and the entry would then be
            // skipped as zero.
            return new[] 
			{
				new ZoomStage(minTickWidth,
								-0.2,   -0.5,     -0.1,     -0.1,		   10.0),

				new ZoomStage(minTickWidth,
								-0.2,   -0.25,    -0.2,     -0.1,		   10.0),

				new ZoomStage(minTickWidth,
								-0.2,   -0.1,     -0.05,    -1.0,	  10.0),
			
				new ZoomStage(minTickWidth,
									1/50.0,   1/10.0,   1/5.0,    1),
				new ZoomStage(minTickWidth,
								1/50.0,   1/10.0,   1/2.0,    5),
				new ZoomStage(minTickWidth,
								1/50.0,   1/10.0,   1/1.0,    10),
			
				new ZoomStage(minTickWidth,
								1/20.0,   1/4.0,    1/2.0,    5),
				new ZoomStage(minTickWidth,
								1/20.0,   1/4.0,    1/1.0,    10),
				new ZoomStage(minTickWidth,
								0.05,     0.5,      2,        10),
				new ZoomStage(minTickWidth,
								0.05,     0.5,      5,        30),

				new ZoomStage(minTickWidth,
								0.1,      0.5,      1,        10),
				new ZoomStage(minTickWidth,
								0.1,      0.5,      2,        10),
				new ZoomStage(minTickWidth,
								0.1,      1,        5,        30),
				new ZoomStage(minTickWidth,
								0.1,      1,        10,       60),

				new ZoomStage(minTickWidth,
								0.2,      1,        2,        10),
				new ZoomStage(minTickWidth,
								0.2,      1,        5,        30),
				new ZoomStage(minTickWidth,
								0.2,      2,        10,       60),
				new ZoomStage(minTickWidth,
								0.2,      2,        20,       120),

				new ZoomStage(minTickWidth,
								0.5,      1,        5,        30),
				new ZoomStage(minTickWidth,
								0.5,      2,        10,       60),
				new ZoomStage(minTickWidth,
								0.5,      2,        20,       120),
				new ZoomStage(minTickWidth,
								0.5,      5,        30,       300),

				new ZoomStage(minTickWidth,
								1,        0,        5,        30),
				new ZoomStage(minTickWidth,
								1,        5,        10,       60),
				new ZoomStage(minTickWidth,
								1,        5,        20,       120),
				new ZoomStage(minTickWidth,
								1,        5,        30,       300),
				new ZoomStage(minTickWidth,
								1,        10,       60,       600),

				new ZoomStage(minTickWidth,
								2,        0,        10,       60),
				new ZoomStage(minTickWidth,
								2,        10,       20,       120),
				new ZoomStage(minTickWidth,
								2,        10,       30,       300),
				new ZoomStage(minTickWidth,
								2,        10,       60,       600),
				new ZoomStage(minTickWidth,
								2,        20,       120,      600),

				new ZoomStage(minTickWidth,
								5,        0,        20,       120),
				new ZoomStage(minTickWidth,
								5,        15,       30,       300),
				new ZoomStage(minTickWidth,
								5,        15,       60,       600),
				new ZoomStage(minTickWidth,
								5,        30,       120,      600),
				new ZoomStage(minTickWidth,
								5,        60,       180,      1800),
				new ZoomStage(minTickWidth,
								5,        60,       300,      1800),

				new ZoomStage(minTickWidth,
								10,       30,       60,       600),
				new ZoomStage(minTickWidth,
								10,       30,       120,      600),
				new ZoomStage(minTickWidth,
								10,       60,       180,      1800),
				new ZoomStage(minTickWidth,
								10,       60,       300,      1800),

				new ZoomStage(minTickWidth,
								20,       60,       120,      600),
				new ZoomStage(minTickWidth,
								20,       60,       180,      1800),
				new ZoomStage(minTickWidth,
								20,       60,       300,      1800),
				new ZoomStage(minTickWidth,
								20,       120,      600,      3600),
				new ZoomStage(minTickWidth,
								20,       120,      900,      3600),
				new ZoomStage(minTickWidth,
								20,       120,      1200,     3600),

				new ZoomStage(minTickWidth,
								30,       0,        120,      600),
				new ZoomStage(minTickWidth,
								30,       0,        180,      1800),
				new ZoomStage(minTickWidth,
								30,       0,        300,      1800),
				new ZoomStage(minTickWidth,
								30,       120,      600,      3600),
				new ZoomStage(minTickWidth,
								30,       120,      900,      3600),
				new ZoomStage(minTickWidth,
								30,       120,      1200,     10800),
				new ZoomStage(minTickWidth,
								30,       120,      1800,     10800),

				new ZoomStage(minTickWidth,
								60,       300,      600,      3600),
				new ZoomStage(minTickWidth,
								60,       300,      900,      3600),
				new ZoomStage(minTickWidth,
								60,       300,      1200,     10800),
				new ZoomStage(minTickWidth,
								60,       300,      1800,     10800),
				new ZoomStage(minTickWidth,
								60,       300,      3600,     21600),

				new ZoomStage(minTickWidth,
								120,      0,        600,      3600),
				new ZoomStage(minTickWidth,
								120,      600,      1200,     10800),
				new ZoomStage(minTickWidth,
								120,      600,      1800,     10800),
				new ZoomStage(minTickWidth,
								120,      600,      3600,     21600),
				new ZoomStage(minTickWidth,
								120,      600,      7200,     43200),

				new ZoomStage(minTickWidth,
								300,      900,      1800,     10800),
				new ZoomStage(minTickWidth,
								300,      900,      3600,     21600),
				new ZoomStage(minTickWidth,
								300,      1800,     7200,     43200),
				new ZoomStage(minTickWidth,
								300,      1800,     10800,    86400),
				new ZoomStage(minTickWidth,
								300,      1800,     21600,    86400),

				new ZoomStage(minTickWidth,
								600,      1800,     3600,     21600),
				new ZoomStage(minTickWidth,
								600,      1800,     7200,     43200),
				new ZoomStage(minTickWidth,
								600,      3600,     10800,    86400),
				new ZoomStage(minTickWidth,
								600,      3600,     21600,    86400),
				new ZoomStage(minTickWidth,
								600,      3600,     43200,    432000),

				new ZoomStage(minTickWidth,
								1200,     3600,     7200,     43200),
				new ZoomStage(minTickWidth,
								1200,     3600,     10800,    86400),
				new ZoomStage(minTickWidth,
								1200,     3600,     21600,    432000),
				new ZoomStage(minTickWidth,
								1200,     7200,     43200,    432000),
				new ZoomStage(minTickWidth,
								1200,     7200,     86400,    864000),

				new ZoomStage(minTickWidth,
								1800,     0,        10800,    86400),
				new ZoomStage(minTickWidth,
								1800,     10800,    21600,    86400),
				new ZoomStage(minTickWidth,
								1800,     10800,    43200,    432000),
				new ZoomStage(minTickWidth,
								1800,     10800,    86400,    864000),
				new ZoomStage(minTickWidth,
								1800,     10800,    172800,   864000),

				new ZoomStage(minTickWidth,
								3600,     21600,    43200,    432000),
				new ZoomStage(minTickWidth,
								3600,     21600,    86400,    864000),
				new ZoomStage(minTickWidth,
								3600,     21600,    172800,   864000),
				new ZoomStage(minTickWidth,
								3600,     21600,    259200,   1296000),

				new ZoomStage(minTickWidth,
								7200,     21600,    43200,    432000),
				new ZoomStage(minTickWidth,
								7200,     43200,    86400,    864000),
				new ZoomStage(minTickWidth,
								7200,     43200,    172800,   864000),
				new ZoomStage(minTickWidth,
								7200,     86400,    432000,   1728000),

				new ZoomStage(minTickWidth,
								21600,    86400,    172800,   864000),
				new ZoomStage(minTickWidth,
								21600,    86400,    432000,   1728000),
				new ZoomStage(minTickWidth,
								21600,    86400,    864000,   4320000),
				new ZoomStage(minTickWidth,
								21600,    86400,    1728000,  864000),

				new ZoomStage(minTickWidth,
								43200,    86400,    432000,   1728000),
				new ZoomStage(minTickWidth,
								43200,    86400,    864000,   4320000),
				new ZoomStage(minTickWidth,
								43200,    86400,    1728000,  864000),

				new ZoomStage(minTickWidth,
								86400,    432000,   864000,   4320000),
				new ZoomStage(minTickWidth,
								86400,    432000,   1728000,  864000),
				new ZoomStage(minTickWidth,
								86400,    864000,   4320000,  864000),

				new ZoomStage(minTickWidth,
								172800,   0,        864000,   4320000),
				new ZoomStage(minTickWidth,
								172800,   864000,   1728000,  864000),
				new ZoomStage(minTickWidth,
								172800,   864000,   4320000,  864000),
				new ZoomStage(minTickWidth,
								172800,   1728000,  864000,   864000),

				new ZoomStage(minTickWidth,
								432000,   864000,   1728000,  864000),
				new ZoomStage(minTickWidth,
								432000,   864000,   4320000,  864000),
				new ZoomStage(minTickWidth,
								432000,   1728000,  864000,   864000),
			};
        }
        #endregion
    }
}
