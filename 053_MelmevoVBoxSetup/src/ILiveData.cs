namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Tracks live data and the last written scale and offset, so RAM is only downloaded when they
    /// change.
    /// </summary>
    public interface ILiveData
    {
        /// <summary>
        /// Specifies whether live data is required for use or not
        /// Currently used for VCIs
        /// </summary>
        bool IsLiveDataRequired { get; set; }

        /// <summary>
        /// Returns the live data value for the item
        /// </summary>
        double? LiveData { get; }

        /// <summary>
        /// Holds the value of the original offset to determine whether
        /// it needs to be updated in ram or not
        /// (this is to prevent unnecessary downloads of the ram as it should
        /// only update if something has changed)
        /// Note: this is nullable because it is only set by things that implement this interface.
        /// </summary>
        double? OldOffset { get; }
        /// <summary>
        /// Holds the value of the original scale to determine whether
        /// it needs to be updated in ram or not
        /// (this is to prevent unnecessary downloads of the ram as it should
        /// only update if something has changed)
        /// Note: this is nullable because it is only set by things that implement this interface.
        /// </summary>
        double? OldScale { get; }

        /// <summary>
        /// Updates the old scale and offset values so that live data can automatically refresh when the values change.
        /// </summary>
        void UpdateOldScaleOffset(double scale, double offset);
    }
}
