using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    /// <summary>
    /// Which of the map's two comparison paths (the plotted path and the raw GPS path) shows in
    /// which tab, and where each stands in the map's list of references (1-based).
    /// </summary>
    public partial class XYComparisonSettings
    {
        private int selectedMapViewTabIndex;
        private bool isRawPathVisible;
        private int rawGPSPathIndex;
        private bool isPlottingPathVisible;
        private int plottingPathIndex;

        /// <summary>0 when the plotted path is the first view and the raw path the second; otherwise the other way round.</summary>
        public int SelectedMapViewTabIndex
        {
            get => selectedMapViewTabIndex;
            set { if (selectedMapViewTabIndex != value) { selectedMapViewTabIndex = value; PropertyChanged.Raise(this, nameof(SelectedMapViewTabIndex)); } }
        }

        public bool IsRawPathVisible
        {
            get => isRawPathVisible;
            set { if (isRawPathVisible != value) { isRawPathVisible = value; PropertyChanged.Raise(this, nameof(IsRawPathVisible)); } }
        }

        public int RawGPSPathIndex
        {
            get => rawGPSPathIndex;
            set { if (rawGPSPathIndex != value) { rawGPSPathIndex = value; PropertyChanged.Raise(this, nameof(RawGPSPathIndex)); } }
        }

        public bool IsPlottingPathVisible
        {
            get => isPlottingPathVisible;
            set { if (isPlottingPathVisible != value) { isPlottingPathVisible = value; PropertyChanged.Raise(this, nameof(IsPlottingPathVisible)); } }
        }

        public int PlottingPathIndex
        {
            get => plottingPathIndex;
            set { if (plottingPathIndex != value) { plottingPathIndex = value; PropertyChanged.Raise(this, nameof(PlottingPathIndex)); } }
        }
    }
}
