/*
 * Holds a numbered point with X and Y coordinates and a fixed Guid identity. Each property raises
 * PropertyChanged only when the new value differs from the stored one, so bindings see no
 * redundant notices.
 */
using System;
using System.ComponentModel;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public class VehiclePoint : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private double x;

        private double y;

        private int no;

        private readonly Guid id;

        public VehiclePoint()
        {
            // Id is assigned once here and is readonly, so it stays fixed while X, Y and No
            // change.
            this.id = Guid.NewGuid();
        }

        /// <summary>
        /// Chains to the parameterless constructor so this overload also gets a fresh Id. The
        /// fields are set directly, so no change events fire.
        /// </summary>
        public VehiclePoint(int no, double x, double y) : this()
        {
            this.no = no;
            this.x = x;
            this.y = y;
        }

        public Guid Id
        {
            get { return this.id; }
        }

        public double X
        {
            get { return this.x; }

            set
            {
                // Uses exact double comparison, so assigning 1.0 over 1.0 raises nothing, while
                // 1.0000001 does. NaN never equals itself, so setting NaN again still raises a
                // notice; the same holds for Y.
                if (this.x != value)
                {
                    this.x = value;
                    this.PropertyChanged.Raise(this, "X");
                }
            }
        }

        public double Y
        {
            get { return this.y; }

            set
            {
                if (this.y != value)
                {
                    this.y = value;
                    this.PropertyChanged.Raise(this, "Y");
                }
            }
        }

        public int No
        {
            get { return this.no; }

            set
            {
                if (this.no != value)
                {
                    this.no = value;
                    this.PropertyChanged.Raise(this, "No");
                }
            }
        }
    }
}
