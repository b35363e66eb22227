namespace Melmevo.Libraries.Adas
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Windows.Media;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Geodetic = Melmevo.Geodetics.Geodetic;
    using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;

    /// <summary>
    /// How the vehicle's path is shown on the plug-ins' map: one line per file read, in its own
    /// colour, thickness and dash.
    /// </summary>
    public partial class Vehicle
    {
        [DataMember]
        private string id = Guid.NewGuid().ToString();

        [DataMember]
        private bool draw = true;

        // Kept as ARGB, not as a Color, so that the vehicle's fields need no WPF type.
        [DataMember]
        private uint colour = 0xFF0000FF;

        [DataMember]
        private double thickness = 1;

        [DataMember]
        private bool dashed;

        private List<LaneDefinition> definitions;

        /// <summary>Raised when what is drawn changes (a file read, shown or hidden, restyled).</summary>
        public event Action DrawingChanged;

        public string Id => this.id;

        /// <summary>The names of the files read, joined.</summary>
        public string DisplayName => string.Join(", ", this.fileFullNames.Select(Path.GetFileName));

        public bool Draw
        {
            get => this.draw;
            set => this.SetDrawing(ref this.draw, value, nameof(this.Draw));
        }

        public Color Colour
        {
            get => Color.FromArgb((byte)(this.colour >> 24), (byte)(this.colour >> 16), (byte)(this.colour >> 8), (byte)this.colour);
            set
            {
                uint argb = ((uint)value.A << 24) | ((uint)value.R << 16) | ((uint)value.G << 8) | value.B;
                this.SetDrawing(ref this.colour, argb, nameof(this.Colour));
                this.OnPropertyChanged(nameof(this.VehicleBrush));
            }
        }

        /// <summary>A new brush of the vehicle's colour on every read.</summary>
        public Brush VehicleBrush => new SolidColorBrush(this.Colour);

        public double Thickness
        {
            get => this.thickness;
            set => this.SetDrawing(ref this.thickness, value, nameof(this.Thickness));
        }

        public bool Dashed
        {
            get => this.dashed;
            set => this.SetDrawing(ref this.dashed, value, nameof(this.Dashed));
        }

        /// <summary>The path of each file read, from its first position; null until a file is read.</summary>
        public IEnumerable<LaneDefinition> Definitions => this.definitions;

        private void SetDrawing<T>(ref T field, T value, string propertyName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                this.OnPropertyChanged(propertyName);
                this.DrawingChanged?.Invoke();
            }
        }

        private void MakeDefinitions()
        {
            var definitions = new List<LaneDefinition>();
            foreach (var file in this.files)
            {
                var points = file.Samples.Select(Position).Where(c => c.HasValue).Select(c => c.Value).ToList();
                if (points.Count == 0)
                {
                    continue;
                }

                Geodetic reference = points[0];
                var data = points.Select(c => c.ToNed(ref reference)).ToList();
                definitions.Add(new LaneDefinition(VBoxConfigurationFiles.VbcStructureType.Lane, file.Details.TheFile?.Name, reference, data));
            }

            this.definitions = definitions.Count == 0 ? null : definitions;
        }

        /// <summary>The sample's position (latitude and longitude are logged in minutes); null without one.</summary>
        private static Geodetic? Position(Sample sample)
        {
            double? Value(VBoxChannel channel) => sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == channel)?.Value;
            double? latitude = Value(VBoxChannel.Latitude);
            double? longitude = Value(VBoxChannel.Longitude);
            double? height = Value(VBoxChannel.Height);
            return latitude.HasValue && longitude.HasValue ? Geodetic.FromDegrees(latitude.Value / 60d, longitude.Value / 60d, height ?? 0d) : (Geodetic?)null;
        }
    }
}
