/*
 * Holds one tick's size, pixel width, value and nominal value as plain mutable data. PixelValue is
 * derived from these on each read as value divided by width.
 */
using System.Diagnostics;

namespace Melmevo.Charts
{
    /// <summary>
    /// Provides tick size, width and value
    /// </summary>
    [DebuggerDisplay("Size = {Size}, Width = {Width}, Value = {Value}, NominalValue = {NominalValue}")]
    internal class TickInfo
    {
        private TickSize size;
        /// <summary>
        /// Both constructors assign all four fields, so these initial values are never seen.
        /// </summary>
        private double width = 5;
        private double value = 1.0;
        private double nominalValue = 1.0;

        public TickInfo(TickSize tickSize, double tickWidth, double tickValue, double tickNominalValue)
        {
            this.size = tickSize;
            this.value = tickValue;
            this.width = tickWidth;
            this.nominalValue = tickNominalValue;
        }

        /// <summary>
        /// Copies the four stored values into a new instance; a null argument throws
        /// NullReferenceException.
        /// </summary>
        public TickInfo(TickInfo tickInfo)
        {
            this.size = tickInfo.Size;
            this.value = tickInfo.Value;
            this.width = tickInfo.Width;
            this.nominalValue = tickInfo.NominalValue;
        }

        #region Public Properties
            
        public TickSize Size 
        {
            get { return this.size; }

            set { this.size = value; }
        }
            
        public double Width 
        {
            get { return this.width; }

            set { this.width = value; }
        }
        
        public double Value 
        {
            get { return this.value; }

            set { this.value = value; }
        }
  
        public double NominalValue 
        {
            get { return this.nominalValue; }

            set { this.nominalValue = value; }
        }

        public double PixelValue
        {
            get
            {
                // A zero width returns 0 instead of dividing. Otherwise, for example, Value 0.02
                // and Width 10 give 0.002.
                if (this.width == 0)
                {
                    return 0.0;
                }

                return this.value / this.width;
            }
        }

        #endregion
    }
}
