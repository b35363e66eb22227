using Melmevo.Utilities;

namespace Melmevo.SessionManager
{
    public partial class VehiclePoint
    {
        bool radiusOfTurn;

        /// <summary>
        /// Whether the point's radius of turn is worked out when the vehicle is drawn.
        /// </summary>
        public bool RadiusOfTurn
        {
            get
            {
                return this.radiusOfTurn;
            }
            set
            {
                if (this.radiusOfTurn != value)
                {
                    this.radiusOfTurn = value;
                    this.PropertyChanged.Raise(this, "RadiusOfTurn");
                }
            }
        }
    }
}
