/*
 * Holds a numbered point with X and Y coordinates and a fixed unique id. It tells bound listeners
 * through PropertyChanged when any of its three settable values changes.
 */
namespace Melmevo.SessionManager {
    using System;
    using GalaSoft.MvvmLight.Messaging;
    using System.ComponentModel;
    using Melmevo.Utilities;

    public partial class VehiclePoint : INotifyPropertyChanged {
        double x;
        double y;
        int no;
        private readonly Guid id;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each instance, including one made by the three-argument constructor, gets a new Guid
        /// that never changes.
        /// </summary>
        public VehiclePoint() {
            this.id = Guid.NewGuid();
        }

        public VehiclePoint(int no, double x, double y) : this() {
            // The fields are set directly here, so construction raises no change notification.
            this.no = no;
            this.x = x;
            this.y = y;
        }

        public Guid Id {
            get {
                return this.id;
            }
        }

        public double X {
            get {
                return this.x;
            }
            set {
                // Raises only when the value differs. Because NaN never equals itself, setting NaN
                // over NaN still raises.
                if (this.x != value) {
                    this.x = value;
                    this.PropertyChanged.Raise(this, "X");
                }
            }
        }

        public double Y {
            get {
                return this.y;
            }
            set {
                if (this.y != value) {
                    this.y = value;
                    this.PropertyChanged.Raise(this, "Y");
                }
            }
        }

        public int No {
            get {
                return this.no;
            }
            set {
                if (this.no != value) {
                    this.no = value;
                    this.PropertyChanged.Raise(this, "No");
                }
            }
        }
    }
}
