using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Melmevo.Geodetics;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// What polylines and polygons on the drawing board share: their points (local positions read
    /// against Reference), the caption label and selection state.
    /// </summary>
    public abstract class DrawingBoardShape : IMapObject, IMultiPointShape
    {
        private bool selected;
        private bool editingDescription;
        private string caption;

        protected DrawingBoardShape(string description, List<DrawingBoardPolylinePoint> points, Geodetic reference, bool showOnlyWhenWithinTheBoundsOfOtherShapes, Guid? externalID)
        {
            Id = Guid.NewGuid();
            Description = description;
            Points = points ?? new List<DrawingBoardPolylinePoint>();
            Reference = reference;
            ShowOnlyWhenWithinTheBoundsOfOtherShapes = showOnlyWhenWithinTheBoundsOfOtherShapes;
            ExternalID = externalID ?? Guid.Empty;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Id { get; }

        public Guid ExternalID { get; }

        public string Description { get; set; }

        public List<DrawingBoardPolylinePoint> Points { get; set; }

        /// <summary>The position the points' locations are measured from.</summary>
        public Geodetic Reference { get; private set; }

        /// <summary>Drawn only when inside the extent of the other shapes; never widens the view.</summary>
        public bool ShowOnlyWhenWithinTheBoundsOfOtherShapes { get; set; }

        public string Caption
        {
            get => caption;
            set => Set(ref caption, value, nameof(Caption));
        }

        public bool Selected
        {
            get => selected;
            set => Set(ref selected, value, nameof(Selected));
        }

        public bool Selectable { get; set; }

        public bool EditingDescription
        {
            get => editingDescription;
            set => Set(ref editingDescription, value, nameof(EditingDescription));
        }

        public Point LabelPointOnCanvas { get; set; }

        public Point LabelPointOnCanvasWithoutOffset { get; set; }

        public bool Movable { get; set; }

        /// <summary>
        /// Moves the points into the frame of a new reference before drawing: each point's local
        /// location is worked out again from its lat/long (or, without one, from its location
        /// against the old reference).
        /// </summary>
        public void SetupBeforeDrawingAsync(Geodetic reference, Ecef referenceEcef)
        {
            var moved = new List<DrawingBoardPolylinePoint>(Points.Count);
            foreach (var point in Points)
            {
                var p = point;
                if (p.Location.HasValue || p.LatLongLocation.HasValue)
                {
                    Geodetic latLong = p.LatLongLocation ?? p.LessAccurateLatLong(Reference);
                    p.LatLongLocation = latLong;
                    p.Location = latLong.ToEcef().ToNed(reference, referenceEcef);
                }

                moved.Add(p);
            }

            Points = moved;
            Reference = reference;
        }

        private void Set<T>(ref T field, T value, string name)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
