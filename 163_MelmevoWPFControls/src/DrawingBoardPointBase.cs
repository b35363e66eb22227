/*
 * Holds the state of one point on a drawing board: its description, 3D location, geodetic
 * reference, optional latitude/longitude, colour and UI flags. Only EditingDescription and
 * Selected raise PropertyChanged, and only when their value actually changes. Instances come from
 * derived types through the protected constructor, and each one gets a new Guid.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.DataSource;

namespace Melmevo.WPF.Controls
{
    public class DrawingBoardPointBase : IMapPoint, IMapObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Set once per instance, so two points built from identical arguments still have different
        /// Ids.
        /// </summary>
        private readonly Guid id;
        private string description;
        private Point3D location;
        private Geodetic reference;
        private Geodetic latLongLocation;
        private readonly bool showOnlyWhenWithinTheBoundsOfOtherShapes;
        private bool editingDescription;
        private Brush colour;
        private bool selected;

        /// <summary>
        /// latLongLocation defaults to null, so a point built without it reports no
        /// LatLongLocation.
        /// </summary>
        protected DrawingBoardPointBase(string description, Point3D location, Geodetic reference, Brush pointColour, bool showOnlyWhenWithinTheBoundsOfOtherShapes, Geodetic latLongLocation = null)
        {
            id = Guid.NewGuid();
            this.description = description;
            this.location = location;
            this.reference = reference;
            colour = pointColour;
            this.showOnlyWhenWithinTheBoundsOfOtherShapes = showOnlyWhenWithinTheBoundsOfOtherShapes;
            this.latLongLocation = latLongLocation;
        }

        public Guid Id
        {
            get { return id; }
        }

        public Guid ExternalID
        {
            get
            {
                // Always Guid.Empty, whatever the point's state.
                return Guid.Empty;
            }
        }

        public Point LabelPointOnCanvas { get; set; }

        public string Description
        {
            get { return description; }
            // Plain assignment with no notification, so bindings on Description are not refreshed
            // when it is set.
            set { description = value; }
        }

        public bool EditingDescription
        {
            get { return editingDescription; }

            set
            {
                // The equality check stops PropertyChanged from firing when the same value is
                // assigned again.
                if (editingDescription != value)
                {
                    editingDescription = value;
                    PropertyChanged.Raise(() => EditingDescription);
                }
            }
        }

        public bool Selected
        {
            get { return selected; }

            set
            {
                if (selected != value)
                {
                    selected = value;
                    PropertyChanged.Raise(() => Selected);
                }
            }
        }

        public Point3D Location
        {
            get { return location; }
            // Location and Reference are set independently, and nothing here keeps them consistent
            // with LatLongLocation.
            set { location = value; }
        }

        public Geodetic Reference
        {
            get { return reference; }
            set { reference = value; }
        }
        public Geodetic LatLongLocation
        {
            get { return latLongLocation; }
        }

        /// <summary>
        /// Fixed at construction because the backing field is readonly.
        /// </summary>
        public bool ShowOnlyWhenWithinTheBoundsOfOtherShapes
        {
            get { return showOnlyWhenWithinTheBoundsOfOtherShapes; }
        }

        public InterpolatableTime OccuredAt { get; set; }

        public Brush Colour
        {
            get { return colour; }
            set { colour = value; }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
