/*
 * Carries the data for one tick: its size, the width in pixels it spans, its value and its nominal
 * value, all freely settable. It adds a read-only PixelValue that is computed on each read as
 * value divided by width.
 */
using System.Diagnostics;

namespace Melmevo.Charts
{
    /// <summary>
    /// Represent visual information about tick.
    /// </summary>
    [DebuggerDisplay("Size = {Size}, Width = {Width}, Value = {Value}, NominalValue = {NominalValue}")]
    internal class TickInfo
    {
        #region Fields
        private TickSize size;
        /// <summary>
        /// Both constructors assign all four fields, so these initial values are never observed.
        /// </summary>
        private double width = 5;
        private double value = 1;
        private double nominalValue = 1;
        #endregion

        #region Constructors
        public TickInfo(TickSize tickSize, double tickWidth, double tickValue, double tickNominalValue)
        {
            size = tickSize;
            value = tickValue;
            width = tickWidth;
            nominalValue = tickNominalValue;
        }

        /// <summary>
        /// Copy constructor that reads the four values through the source's properties; a null
        /// source throws NullReferenceException.
        /// </summary>
        public TickInfo(TickInfo tickInfo)
        {
            size = tickInfo.Size;
            value = tickInfo.Value;
            width = tickInfo.Width;
            nominalValue = tickInfo.NominalValue;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets size of tick.
        /// </summary>
        public TickSize Size
        {
            // DebuggerStepThrough makes the debugger step over these accessors instead of into
            // them.
            [DebuggerStepThrough]
            get
            {
                return size;
            }
            [DebuggerStepThrough]
            set
            {
                size = value;
            }
        }

        /// <summary>
        /// Gets or sets tick width in pixels.
        /// </summary>
        public double Width
        {
            [DebuggerStepThrough]
            get
            {
                return width;
            }
            [DebuggerStepThrough]
            set
            {
                width = value;
            }
        }

        /// <summary>
        /// Gets or sets tick value.
        /// </summary>
        public double Value
        {
            [DebuggerStepThrough]
            get
            {
                return value;
            }
            [DebuggerStepThrough]
            set
            {
                // In a setter the bare name value is the incoming parameter, so the field needs
                // this. here; in the getter and the constructors the bare name refers to the
                // field.
                this.value = value;
            }
        }

        /// <summary>
        /// Gets tick value in pixels.
        /// </summary>
        public double PixelValue
        {
            get
            {
                // A width of 0 yields 0 rather than a division result; otherwise Value 0.02 over
                // Width 10 gives 0.002.
                if (width == 0)
                {
                    return 0;
                }
                return value / width;
            }            
        }

        /// <summary>
        /// Gets or sets default tick value.
        /// </summary>
        public double NominalValue
        {
            [DebuggerStepThrough]
            get
            {
                return nominalValue;
            }
            [DebuggerStepThrough]
            set
            {
                nominalValue = value;
            }
        }
        #endregion
    }
}
