/*
 * Derives a base tick and the value of one pixel for a zoom stage from one row of nominal tick
 * values, and supplies fixed tables of such rows. The constructor pairs the entries with the tick
 * sizes of Scale.TickSizes in order and stores each pair. The first nonzero entry picks the base
 * tick's size, leading negative entries multiply a running factor by their magnitude, and the
 * first positive entry times that factor, divided by minTickWidth, gives the pixel value. When no
 * positive entry is reached and the row is longer than the tick size list, the last entry takes
 * the place of the positive entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Melmevo.Charts
{
    /// <summary>
    /// A zoom stage is a collection of nominal ticks with a zoom factor applied to the smallest tick.
    /// </summary>
    internal class ZoomStage
    {
        /// <summary>
        /// Keyed by tick size and sized for every TickSize member; zero entries are stored here
        /// too.
        /// </summary>
        private readonly Dictionary<TickSize, double> nominalTickValues = new Dictionary<TickSize, double>(Enum.GetValues(typeof(TickSize)).Length);
        /// <summary>
        /// BaseTick hands out this instance itself, so changes a caller makes to its Value or Width
        /// alter this stage.
        /// </summary>
        private readonly TickInfo baseTick;
        /// <summary>
        /// Stays 0 until the constructor finds a positive entry or applies the trailing rule.
        /// </summary>
        private readonly double pixelValue;

        /// <summary>
        /// minTickWidth becomes the base tick's Width and the divisor for the pixel value; a value
        /// of 0 makes that division yield infinity.
        /// </summary>
        public ZoomStage(double minTickWidth, params double[] nominalValues)
        {
            int nominalValueIndex = 0;
            // Running product of the magnitudes of the negative entries seen before the first
            // positive one; -0.2 followed by -0.25 leaves 0.05.
            double tickBaseFactor = 1;
            // Each tick size takes the entry at the same position in nominalValues.
            foreach (TickSize tick in Scale.TickSizes)
            {
                if (nominalValueIndex > nominalValues.Length)
                {
                    break;
                }
                double nominalValue = nominalValues[nominalValueIndex];
                // Add throws ArgumentException if Scale.TickSizes yields the same size twice; zero
                // entries are stored like any other.
                nominalTickValues.Add(tick, nominalValue);
                // Zeros only fill the dictionary; in the row 2, 0, 10, 60 the base tick comes from
                // the 2 and the 0 changes nothing.
                if (nominalValue != 0)
                {
                    if (baseTick == null)
                    {
                        // Value 0 marks the base tick as still waiting for a positive entry. Its
                        // size and nominal value come from this first nonzero entry, even when
                        // that entry is negative.
                        baseTick = new TickInfo(tick, minTickWidth, 0, nominalValue);
                    }
                    // Once Value is set, later entries no longer touch the base tick or the
                    // factor.
                    if (baseTick.Value == 0)
                    {
                        if (nominalValue > 0)
                        {
                            baseTick.Value = tickBaseFactor * nominalValue;
                            // Example: the row 0.05, 0.25, 0.5, 5 with minTickWidth 20 gives Value
                            // 1 × 0.05 = 0.05 and pixelValue 0.05 / 20 = 0.0025.
                            pixelValue = baseTick.Value / baseTick.Width;
                        }
                        else
                        {
                            // A negative entry is a scale step, not a tick value: its magnitude
                            // multiplies the factor used for the next positive entry or for the
                            // trailing value.
                            tickBaseFactor *= Math.Abs(nominalValue);
                        }
                    }
                }
                nominalValueIndex++;
            }

            if (pixelValue == 0 && nominalValues.Length > Scale.TickSizes.Count())
            {
                // Example: the row -0.2, -0.1, -0.05, -1, 10 with minTickWidth 10. If
                // Scale.TickSizes yields four sizes, the factor becomes 0.2 × 0.1 × 0.05 × 1 =
                // 0.001, and the unpaired 10 gives 0.001 × 10 / 10 = 0.001. BaseTick.Value stays
                // 0.
                pixelValue = tickBaseFactor * nominalValues[nominalValues.Length - 1] / minTickWidth;
            }

            
        }     

        public TickInfo BaseTick
        {
            // DebuggerStepThrough makes the debugger step over this getter.
            [System.Diagnostics.DebuggerStepThrough]
            get 
            { 
                return baseTick;
            }
        }

        public double PixelValue
        {
            [System.Diagnostics.DebuggerStepThrough]
            get 
            {
                return pixelValue;
            }
        }        

        public double GetNominalTickValue(TickSize tickSize)
        {
            // The indexer throws KeyNotFoundException for a size that received no entry.
            return nominalTickValues[tickSize];
        }

        public static IEnumerable<ZoomStage> GetDecimalZoomStages(double minTickWidth)
        {
            // Each row here is four negative entries with no positive or trailing value, so
            // PixelValue is set only if Scale.TickSizes yields fewer than four sizes. Otherwise
            // both PixelValue and BaseTick.Value stay 0.
            return new ZoomStage[] 
            {
                new ZoomStage(minTickWidth, -0.2, -0.5, -0.2, -0.1),
                new ZoomStage(minTickWidth, -0.2, -0.25, -0.2, -0.1),
                new ZoomStage(minTickWidth, -0.2, -0.1, -0.2, -0.25),
            };
        }
        /// <summary>
        /// Negative values are used to scale differently.        
        /// </summary>
        public static IEnumerable<ZoomStage> GetTimeZoomStages(double minTickWidth)
        {
            // Products such as 3600 * 24 * 50 = 4320000 are int constant expressions that fit in
            // an int and are converted to double for the params array. The first three rows carry
            // a fifth value, 10, for the trailing rule. Every later row starts with a positive
            // entry, so its pixel value is that entry over minTickWidth; for example, a row
            // starting with 30 gives 30 / minTickWidth.
            return new ZoomStage[] 
            {
                new ZoomStage(minTickWidth, -0.2, -0.5,  -0.1, -0.1, 10),
                new ZoomStage(minTickWidth, -0.2, -0.25, -0.2, -0.1, 10),
                new ZoomStage(minTickWidth, -0.2, -0.1,  -0.05, -1, 10),
                new ZoomStage(minTickWidth, 0.02, 0.1, 0.2, 1),
                new ZoomStage(minTickWidth, 0.02, 0.1, 0.5, 5),
                new ZoomStage(minTickWidth, 0.02, 0.1, 1, 10),
                new ZoomStage(minTickWidth, 0.05, 0.25, 0.5, 5),
                new ZoomStage(minTickWidth, 0.05, 0.25, 1, 10),
                new ZoomStage(minTickWidth, 0.05, 0.5, 2, 10),
                new ZoomStage(minTickWidth, 0.05, 0.5, 5, 30),
                new ZoomStage(minTickWidth, 0.1, 0.5, 1, 10),
                new ZoomStage(minTickWidth, 0.1, 0.5, 2, 10),
                new ZoomStage(minTickWidth, 0.1, 1, 5, 30),
                new ZoomStage(minTickWidth, 0.1, 1, 10, 60),
                new ZoomStage(minTickWidth, 0.2, 1, 2, 10),
                new ZoomStage(minTickWidth, 0.2, 1, 5, 30),
                new ZoomStage(minTickWidth, 0.2, 2, 10, 60),
                new ZoomStage(minTickWidth, 0.2, 2, 20, 120),
                new ZoomStage(minTickWidth, 0.5, 1, 5, 30),
                new ZoomStage(minTickWidth, 0.5, 2, 10, 60),
                new ZoomStage(minTickWidth, 0.5, 2, 20, 120),
                new ZoomStage(minTickWidth, 0.5, 5, 30, 300),
                new ZoomStage(minTickWidth, 1, 0, 5, 30),
                new ZoomStage(minTickWidth, 1, 5, 10, 60),
                new ZoomStage(minTickWidth, 1, 5, 20, 120),
                new ZoomStage(minTickWidth, 1, 5, 30, 300),
                new ZoomStage(minTickWidth, 1, 10, 60, 600),
                new ZoomStage(minTickWidth, 2, 0, 10, 60),
                new ZoomStage(minTickWidth, 2, 10, 20, 120),
                new ZoomStage(minTickWidth, 2, 10, 30, 300),
                new ZoomStage(minTickWidth, 2, 10, 60, 600),
                new ZoomStage(minTickWidth, 2, 20, 120, 600),
                new ZoomStage(minTickWidth, 5, 0, 20, 120),
                new ZoomStage(minTickWidth, 5, 15, 30, 300),
                new ZoomStage(minTickWidth, 5, 15, 60, 600),
                new ZoomStage(minTickWidth, 5, 30, 120, 600),
                new ZoomStage(minTickWidth, 5, 60, 180, 1800),
                new ZoomStage(minTickWidth, 5, 60, 300, 1800),
                new ZoomStage(minTickWidth, 10, 30, 60, 600),
                new ZoomStage(minTickWidth, 10, 30, 120, 600),
                new ZoomStage(minTickWidth, 10, 60, 180, 1800),
                new ZoomStage(minTickWidth, 10, 60, 300, 1800),
                new ZoomStage(minTickWidth, 20, 60, 120, 600),
                new ZoomStage(minTickWidth, 20, 60, 180, 1800),
                new ZoomStage(minTickWidth, 20, 60, 300, 1800),
                new ZoomStage(minTickWidth, 20, 120, 600, 3600),
                new ZoomStage(minTickWidth, 20, 120, 900, 3600),
                new ZoomStage(minTickWidth, 20, 120, 1200, 3600),
                new ZoomStage(minTickWidth, 30, 0, 120, 600),
                new ZoomStage(minTickWidth, 30, 0, 180, 1800),
                new ZoomStage(minTickWidth, 30, 0, 300, 1800),
                new ZoomStage(minTickWidth, 30, 120, 600, 3600),
                new ZoomStage(minTickWidth, 30, 120, 900, 3600),
                new ZoomStage(minTickWidth, 30, 120, 1200, 3600 * 3),
                new ZoomStage(minTickWidth, 30, 120, 1800, 3600 * 3),
                new ZoomStage(minTickWidth, 60, 300, 600, 3600),
                new ZoomStage(minTickWidth, 60, 300, 900, 3600),
                new ZoomStage(minTickWidth, 60, 300, 1200, 3600 * 3),
                new ZoomStage(minTickWidth, 60, 300, 1800, 3600 * 3),
                new ZoomStage(minTickWidth, 60, 300, 3600, 3600 * 6),
                new ZoomStage(minTickWidth, 120, 0, 600, 3600),
                new ZoomStage(minTickWidth, 120, 600, 1200, 3600 * 3),
                new ZoomStage(minTickWidth, 120, 600, 1800, 3600 * 3),
                new ZoomStage(minTickWidth, 120, 600, 3600, 3600 * 6),
                new ZoomStage(minTickWidth, 120, 600, 7200, 3600 * 12),
                new ZoomStage(minTickWidth, 300, 900, 1800, 3600 * 3),
                new ZoomStage(minTickWidth, 300, 900, 3600, 3600 * 6),
                new ZoomStage(minTickWidth, 300, 1800, 7200, 3600 * 12),
                new ZoomStage(minTickWidth, 300, 1800, 3600 * 3, 3600 * 24),
                new ZoomStage(minTickWidth, 300, 1800, 3600 * 6, 3600 * 24),
                new ZoomStage(minTickWidth, 600, 1800, 3600, 3600 * 6),
                new ZoomStage(minTickWidth, 600, 1800, 7200, 3600 * 12),
                new ZoomStage(minTickWidth, 600, 3600, 3600 * 3, 3600 * 24),
                new ZoomStage(minTickWidth, 600, 3600, 3600 * 6, 3600 * 24),
                new ZoomStage(minTickWidth, 600, 3600, 3600 * 12, 3600 * 24 * 5),
                new ZoomStage(minTickWidth, 1200, 3600, 7200, 3600 * 12),
                new ZoomStage(minTickWidth, 1200, 3600, 3600 * 3, 3600 * 24),
                new ZoomStage(minTickWidth, 1200, 3600, 3600 * 6, 3600 * 24 * 5),
                new ZoomStage(minTickWidth, 1200, 7200, 3600 * 12, 3600 * 24 * 5),
                new ZoomStage(minTickWidth, 1200, 7200, 3600 * 24, 3600 * 24 * 10),
                new ZoomStage(minTickWidth, 1800, 0, 3600 * 3, 3600 * 24),
                new ZoomStage(minTickWidth, 1800, 3600 * 3, 3600 * 6, 3600 * 24),
                new ZoomStage(minTickWidth, 1800, 3600 * 3, 3600 * 12, 3600 * 24 * 5),
                new ZoomStage(minTickWidth, 1800, 3600 * 3, 3600 * 24, 3600 * 24 * 10),
                new ZoomStage(minTickWidth, 1800, 3600 * 3, 3600 * 48, 3600 * 24 * 10),
                new ZoomStage(minTickWidth, 3600, 3600 * 6, 3600 * 12, 3600 * 24 * 5),
                new ZoomStage(minTickWidth, 3600, 3600 * 6, 3600 * 24, 3600 * 24 * 10),
                new ZoomStage(minTickWidth, 3600, 3600 * 6, 3600 * 48, 3600 * 24 * 10),
                new ZoomStage(minTickWidth, 3600, 3600 * 6, 3600 * 3 * 24, 3600 * 24 * 15),           
                new ZoomStage(minTickWidth, 7200, 3600 * 6, 3600 * 12, 3600 * 24 * 5),
                new ZoomStage(minTickWidth, 7200, 3600 * 12, 3600 * 24, 3600 * 24 * 10),
                new ZoomStage(minTickWidth, 7200, 3600 * 12, 3600 * 48, 3600 * 24 * 10),
                new ZoomStage(minTickWidth, 7200, 3600 * 24, 3600 * 5 * 24, 3600 * 24 * 20),                
                new ZoomStage(minTickWidth, 3600 * 6, 3600 * 24, 3600 * 48, 3600 * 24 * 10),
                new ZoomStage(minTickWidth, 3600 * 6, 3600 * 24, 3600 * 5 * 24, 3600 * 24 * 20),
                new ZoomStage(minTickWidth, 3600 * 6, 3600 * 24, 3600 * 10 * 24, 3600 * 24 * 50),
                new ZoomStage(minTickWidth, 3600 * 6, 3600 * 24, 3600 * 20 * 24, 3600 * 24 * 10),  
                new ZoomStage(minTickWidth, 3600 * 12, 3600 * 24, 3600 * 5 * 24, 3600 * 24 * 20),                
                new ZoomStage(minTickWidth, 3600 * 12, 3600 * 24, 3600 * 10 * 24, 3600 * 24 * 50),
                new ZoomStage(minTickWidth, 3600 * 12, 3600 * 24, 3600 * 20 * 24, 3600 * 24 * 10),
                new ZoomStage(minTickWidth, 3600 * 24, 3600 * 5 * 24, 3600 * 10 * 24, 3600 * 24 * 50),
                new ZoomStage(minTickWidth, 3600 * 24, 3600 * 5 * 24, 3600 * 20 * 24, 3600 * 24 * 10),
                new ZoomStage(minTickWidth, 3600 * 24, 3600 * 10 * 24, 3600 * 50 * 24, 3600 * 10 * 24),
                new ZoomStage(minTickWidth, 3600 * 48, 0, 3600 * 10 * 24, 3600 * 50 * 24),
                new ZoomStage(minTickWidth, 3600 * 48, 3600 * 10 * 24, 3600 * 20 * 24, 3600 * 10 * 24),                
                new ZoomStage(minTickWidth, 3600 * 48, 3600 * 10 * 24, 3600 * 50 * 24, 3600 * 10 * 24),                
                new ZoomStage(minTickWidth, 3600 * 48, 3600 * 20 * 24, 3600 * 10 * 24, 3600 * 10 * 24),
                new ZoomStage(minTickWidth, 3600 * 5 * 24, 3600 * 10 * 24, 3600 * 20 * 24, 3600 * 10 * 24),
                new ZoomStage(minTickWidth, 3600 * 5 * 24, 3600 * 10 * 24, 3600 * 50 * 24, 3600 * 10 * 24),
                new ZoomStage(minTickWidth, 3600 * 5 * 24, 3600 * 20 * 24, 3600 * 10 * 24, 3600 * 10 * 24),
            };
        }        
    }
}
