/*
 * A map point is drawn either as a coloured marker of a fixed size or as an image with an optional
 * selection image. Its position is kept twice: as a local tangent plane offset from a geodetic
 * reference, and as a latitude/longitude. Both constructors fix the identity, size and images, and
 * they derive the geodetic position from the local one when none is passed. Only Description,
 * EditingDescription and Selected raise PropertyChanged. Caption stores nothing itself and reads
 * and writes Description.
 */
using Melmevo.Geodetics;
using Melmevo.Utilities;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace Melmevo.WPF.Controls
{
    public partial class DrawingBoardPoint : IMapPoint, IMapObject, INotifyPropertyChanged
    {
        #region [ Private Members ]

        /// <summary>
        /// Set only by the colour-marker constructor; the image constructor leaves it 0, and
        /// likewise imagesize stays empty for colour markers.
        /// </summary>
        private readonly double size;
        private readonly Size imagesize;
        /// <summary>
        /// A fresh Guid for every instance, independent of externalID, which stays Guid.Empty when
        /// the caller passes none.
        /// </summary>
        private readonly Guid id;
        private readonly bool showOnlyWhenWithinTheBoundsOfOtherShapes;

        private string description;
        private LocalTangentPlane? location;
        private Geodetic reference;
        private Geodetic? latLongLocation;
        private bool editingDescription;
        private Brush colour;
        private Point? labelOffset;
        private bool selected;
        private Guid externalID;
        private ImageSource imagesource;
        private ImageSource selectionImageSource;
        private double? rotationAngle;
        private double opacity = 1.0;
        private double? headingInDegree;

        private bool movable;
        private bool directlyMovable;

        #endregion

        #region [ Construction & Destruction ]

        /// <summary>
        /// Colour-marker form: Selectable comes straight from the parameter, and a null location is
        /// replaced by the origin.
        /// </summary>
        public DrawingBoardPoint(string description, LocalTangentPlane? location, Geodetic reference,
                                Brush colour, double size, bool showOnlyWhenWithinTheBoundsOfOtherShapes,
                                Geodetic? latLongLocation = null, Point? labelOffset = null,
                                Guid? externalID = null, double? headingInDegree = null, bool labelMovable = false,
                                bool selectable = false, double? rotationAngle = null)
        {
            this.size = size;
            this.labelOffset = labelOffset;
            id = Guid.NewGuid();
            this.description = description;
            this.location = location;
            this.reference = reference;
            this.colour = colour;
            this.showOnlyWhenWithinTheBoundsOfOtherShapes = showOnlyWhenWithinTheBoundsOfOtherShapes;
            this.latLongLocation = latLongLocation;
            Selectable = selectable;

            if (externalID != null)
                this.externalID = externalID.Value;

            this.headingInDegree = headingInDegree;
            movable = labelMovable;

            // Must run before the derivation below, because Location.Value on a null location
            // throws InvalidOperationException.
            if (this.location == null)
                this.location = new LocalTangentPlane(0, 0, 0);

            // Derived by converting the local offset to ECEF relative to the reference and then to
            // geodetic, both through the EGM96 conversions; for a null location this yields the
            // reference point itself.
            if (latLongLocation == null)
                this.latLongLocation = Location.Value.ToEcefEGM96(this.reference).ToGeodeticEGM96();
            this.rotationAngle = rotationAngle;
        }

        /// <summary>
        /// Image form: Selectable is true only when a selection image is given, and there is no
        /// origin fallback, so location must be non-null unless latLongLocation is supplied.
        /// </summary>
        public DrawingBoardPoint(ImageSource image, Size imageSize, string description, LocalTangentPlane? location, Geodetic reference,
                                bool showOnlyWhenWithinTheBoundsOfOtherShapes, double? rotationAngle = null,
                                Geodetic? latLongLocation = null, Point? labelOffset = null,
                                Guid? externalID = null, double? headingInDegree = null, bool labelMovable = false, ImageSource selectionimage = null)
        {
            imagesize = imageSize;
            imagesource = image;
            this.labelOffset = labelOffset;
            id = Guid.NewGuid();
            this.description = description;
            this.location = location;
            this.reference = reference;
            this.rotationAngle = rotationAngle;
            this.showOnlyWhenWithinTheBoundsOfOtherShapes = showOnlyWhenWithinTheBoundsOfOtherShapes;
            this.latLongLocation = latLongLocation;
            Selectable = selectionimage != null;
            selectionImageSource = selectionimage;

            if (externalID != null)
                this.externalID = externalID.Value;

            this.headingInDegree = headingInDegree;
            movable = labelMovable;

            if (latLongLocation == null)
                this.latLongLocation = Location.Value.ToEcefEGM96(this.reference).ToGeodeticEGM96();
        }
        #endregion

        #region [ INotifyPropertyChanged ]

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers here pass the property name explicitly; CallerMemberName fills it only when it
        /// is omitted inside a member.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null, bool beginInvoke = false)
        {
            PropertyChanged.Raise(this, propertyName, beginInvoke);
        }

        protected void OnPropertyChangedUI([CallerMemberName] string propertyName = null, InvokeMode invokeMode = InvokeMode.EnqueueAsynchronous)
        {
            PropertyChanged.RaiseOnUI(this, propertyName, invokeMode);
        }

        /// <summary>
        /// Setting the event's backing delegate to null detaches every subscriber at once.
        /// </summary>
        protected void ClearPropertyChanged()
        {
            PropertyChanged = null;
        }

        #endregion

        #region [ IMapPoint ]

        public Guid Id => id;

        public ImageSource Image => imagesource;

        public ImageSource SelectionImage => selectionImageSource;

        public double? RotationAngle => rotationAngle;

        /// <summary>
        /// Starts from the constructor's labelMovable argument, while DirectlyMovable starts false
        /// because no constructor sets it.
        /// </summary>
        public bool Movable { get => movable; set => movable = value; }

        public bool DirectlyMovable { get => directlyMovable; set => directlyMovable = value; }

        public string ExternalTextId { get; set; }

        public Guid ExternalID => externalID;

        /// <summary>
        /// Plain storage with no notification; both canvas positions are assigned by whatever lays
        /// the label out.
        /// </summary>
        public Point LabelPointOnCanvasWithoutOffset { get; set; }
        public Point LabelPointOnCanvas { get; set; }

        public string Description
        {
            get => description;

            set
            {
                // String comparison is by value, so assigning identical text raises no events.
                if (description != value)
                {
                    description = value;
                    OnPropertyChanged(nameof(Description));
                    // Caption has no field of its own, so this is the only point at which bindings
                    // on Caption learn that it changed.
                    OnPropertyChanged(nameof(Caption)); // make sure the default templete update.
                }
            }
        }

        public bool EditingDescription
        {
            get => editingDescription;

            set
            {
                if (editingDescription != value)
                {
                    editingDescription = value;
                    OnPropertyChanged(nameof(EditingDescription));
                }
            }
        }

        public bool Selectable { get; set; }

        public bool Selected
        {
            get => selected;

            set
            {
                if (selected != value)
                {
                    selected = value;
                    OnPropertyChanged(nameof(Selected));
                }
            }
        }

        /// <summary>
        /// Setting this neither notifies nor recomputes latLongLocation, so LatLongLocation keeps
        /// the value from construction.
        /// </summary>
        public LocalTangentPlane? Location
        {
            get => location;
            set
            {
                location = value;
            }
        }

        public object Tag { get; set; }

        /// <summary>
        /// Changing the reference likewise leaves LatLongLocation untouched.
        /// </summary>
        public Geodetic Reference
        {
            get => reference;
            set => reference = value;
        }
        public Geodetic? LatLongLocation => latLongLocation;

        public bool ShowOnlyWhenWithinTheBoundsOfOtherShapes => showOnlyWhenWithinTheBoundsOfOtherShapes;
        /// <summary>
        /// Only code in this assembly can change the heading after construction.
        /// </summary>
        public double? HeadingInDegree
        {
            get => headingInDegree;
            internal set => headingInDegree = value;
        }

        public InterpolatableTime OccuredAt { get; set; }

        public Brush Colour { get => colour; set => colour = value; }

        public double Size => size;
        public Size ImageSize => imagesize;
        /// <summary>
        /// Starts at 1.0; values are stored as given, with no clamping and no change notification.
        /// </summary>
        public double Opacity
        {
            get
            {
                return opacity;
            }

            set
            {
                opacity = value;
            }
        }

        public Point? LabelOffset => labelOffset;

        #endregion

        #region [IMapObject]

        /// <summary>
        /// An alias of Description, so writing it goes through Description's change check and
        /// raises both notifications.
        /// </summary>
        public string Caption
        {
            get => Description;
            set => Description = value;
        }
        /// <summary>
        /// Defaults to false because neither constructor sets it.
        /// </summary>
        public bool IsWGS84Location { get; set; }

        #endregion
    }
}
