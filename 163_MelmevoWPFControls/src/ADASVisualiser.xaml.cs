/*
 * Builds the visualiser, subscribes it to Messenger position lists and turns those positions into
 * tracking markers on lanesBoard. Each incoming list is compared with the stored copy, and only a
 * changed list is copied and drawn, on the control's dispatcher.
 */
#region Using Directives

using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.FileRoutines;
using Melmevo.Geodetics;
using Melmevo.Libraries.Adas;
using Melmevo.Maths;
using GMap.NET.WindowsPresentation;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Point = Melmevo.Maths.Point;
#endregion

namespace Melmevo.WPF.Controls
{
    public partial class ADASVisualiser : UserControl, IDisposable
    {
        private const double gapBetweenVehiclesInMetre = 1d;
        /// <summary>
        /// Tolerance passed to VBoxConfigurationFiles.FilterLaneData for every lane in Draw.
        /// </summary>
        private const double vbcTolDistannce = 10000d;

        /// <summary>
        /// True while a callback copies a board selection into the typed properties; the
        /// typed-property callbacks return early while it is set.
        /// </summary>
        private bool selectionChangedByControl;

        /// <summary>
        /// Registers for List&lt;ISignPost&gt; messages, which DisposeOfThis unregisters, and
        /// restores the shared row height saved by an earlier visualiser.
        /// </summary>
        public ADASVisualiser()
        {
            InitializeComponent();
            Messenger.Default.Register<List<ISignPost>>(this, OnGnssPositionUpdated);
            if (VisualiserRowHeight.HasValue)
            {
                visualiserRow.Height = new GridLength(VisualiserRowHeight.Value);
            }
        }

        ~ADASVisualiser()
        {
            Dispose();
        }

        /// <summary>
        /// Replaces lanesBoard.TrackingPoints with one marker for each located position, labelled
        /// with its Label or an empty string and drawn with an eight-vertex outline in pixel units;
        /// a null list clears the markers.
        /// </summary>
        private void UpdateCurrentPosition()
        {
            CursorDimension GetCursor(string description)
            {
                return new CursorDimension(description, new List<(string, System.Windows.Point)>
                {
                    (string.Empty, new System.Windows.Point(6, 0)),
                    (string.Empty, new System.Windows.Point(9, 3)),
                    (string.Empty, new System.Windows.Point(9, 6)),
                    (string.Empty, new System.Windows.Point(6, 9)),
                    (string.Empty, new System.Windows.Point(3, 9)),
                    (string.Empty, new System.Windows.Point(0, 6)),
                    (string.Empty, new System.Windows.Point(0, 3)),
                    (string.Empty, new System.Windows.Point(3, 0))
                }, 0, Brushes.Green, 1, true, CursorDimension.CoOrdinateUnit.Pixels, description);
            }

            var trackingPoints = new List<RealTimePoint>();
            if (CurrentPositions != null)
            {
                foreach (var position in CurrentPositions)
                {
                    var location = ADASInterfaaces.ToGeodetic(position);
                    if (location == null) { continue; }
                    var label = string.IsNullOrEmpty(position.Label) ? "" : position.Label;
                    trackingPoints.Add(new RealTimePoint(label, label, 0, 0, 0, (Geodetics.Geodetic)location, (DataSource.AngleDegrees)0d, Colors.Green, 0, 0, null, null, null, null, false, GetCursor(label), new System.Windows.Point(5, 0)));
                }
            }
            lanesBoard.TrackingPoints = trackingPoints;
        }

        private void OnGnssPositionUpdated(List<ISignPost> positions)
        {
            if (disposed)
            {
                return;
            }
            if (positions == null && CurrentPositions == null)
            {
                return;
            }
            // Skips the redraw when the new list matches the stored one element by element under
            // default equality; a list that changes to or from null always redraws.
            if (positions == null || CurrentPositions == null || !positions.SequenceEqual(CurrentPositions))
            {
                Dispatcher.Invoke(() =>
                {
                    // Stores a copy, so later edits to the sender's list do not change
                    // CurrentPositions.
                    CurrentPositions = positions == null ? null : new List<ISignPost>(positions);
                    UpdateCurrentPosition();
                });
            }
        }

        private List<ISignPost> CurrentPositions { get; set; }

        private bool RtkStatusOk { get; set; }

        public double MapRotationAngle
        {
            get
            {
                // Returns 0 while lanesBoard does not exist.
                return lanesBoard?.MapRotationAngle ?? 0;
            }
        }

        #region OrientationAngle
        /// <summary>
        /// Null lets Draw search for a rotation for new lanes. A value becomes the board rotation
        /// once objects are defined, and Draw resets it to 0 when none are.
        /// </summary>
        public static readonly DependencyProperty OrientationAngleForNewObjectsProperty = DependencyProperty.Register("OrientationAngleForNewObjects", typeof(double?), typeof(ADASVisualiser), new PropertyMetadata(null));
        public double? OrientationAngleForNewObjects
        {
            get
            {
                return (double?)GetValue(OrientationAngleForNewObjectsProperty);
            }

            set
            {
                SetValue(OrientationAngleForNewObjectsProperty, value);
            }
        }
        #endregion
    }
}
