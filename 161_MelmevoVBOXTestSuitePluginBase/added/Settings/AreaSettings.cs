using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Media;
using Melmevo.Geodetics;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    /// <summary>
    /// A map area that the user marked for a test: a polygon of points in the local plane of its
    /// reference point, in a category of AreasToBeCaptured, saved with the plug-in's settings.
    /// </summary>
    [DataContract]
    public partial class AreaSettings : INotifyPropertyChanged
    {
        [DataMember]
        private Guid areaKey = Guid.NewGuid();
        [DataMember]
        private string caption;
        [DataMember]
        private string categoryKey;
        [DataMember]
        private Geodetic? reference;
        [DataMember]
        private List<LocalTangentPlane> coOrds;

        private SettingsBase parent;

        public AreaSettings(Geodetic reference, List<LocalTangentPlane> points, SettingsBase parent)
        {
            this.reference = reference;
            coOrds = points ?? new List<LocalTangentPlane>();
            Initialise(parent);
            IsDirty = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid AreaKey => areaKey;

        public string Caption
        {
            get => caption ?? Category?.CategoryCaption;
            set
            {
                caption = value;
                MakeDirty();
                OnPropertyChanged(nameof(Caption));
            }
        }

        public string CategoryKey
        {
            get => categoryKey;
            set
            {
                categoryKey = value;
                MakeDirty();
                OnPropertyChanged(nameof(CategoryKey));
                OnPropertyChanged(nameof(AreaBrush));
                OnPropertyChanged(nameof(BorderBrush));
            }
        }

        public Geodetic? Reference => reference;

        /// <summary>The area's corners; set when the area is edited on the map.</summary>
        public List<LocalTangentPlane> CoOrds
        {
            get => coOrds;
            set
            {
                coOrds = value ?? new List<LocalTangentPlane>();
                MakeDirty();
                OnPropertyChanged(nameof(CoOrds));
            }
        }

        /// <summary>The area is filled with its category's colour, mostly transparent, and edged with it.</summary>
        public Brush AreaBrush => new SolidColorBrush(Color.FromArgb(0x40, CategoryColour.R, CategoryColour.G, CategoryColour.B));

        public Brush BorderBrush => new SolidColorBrush(CategoryColour);

        public bool IsDirty { get; private set; }

        private AreaCategoryInfo Category => parent?.AreasToBeCaptured?.FirstOrDefault(c => c.CategoryKey == categoryKey);

        private Color CategoryColour => Category?.Colour ?? Colors.Gray;

        /// <summary>Joins the area to the settings it belongs to (after loading them).</summary>
        public void Initialise(SettingsBase parent)
        {
            this.parent = parent;
        }

        public void MakeDirty()
        {
            IsDirty = true;
        }

        public void Commit()
        {
            IsDirty = false;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
