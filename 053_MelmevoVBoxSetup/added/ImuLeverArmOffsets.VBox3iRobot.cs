namespace Melmevo.VBox.Setup
{
    using System.Windows;

    /// <summary>
    /// What the VBOX 3i robot module asks of a lever arm offset: a short label for the point it
    /// leads to (shown beside the slip offsets), the offset in the plane (its first two values in
    /// the order the module gives them), and all three values set at once from the settings.
    /// </summary>
    public partial class ImuLeverArmOffsets
    {
        public string Abbreviation { get; set; }

        public Point XYPosition => new Point(this.SignedRightLeftValue, this.SignedAheadBehindValue);

        public void SetOffsetValue(double rightLeft, double aheadBehind, double aboveBelow)
        {
            this.SignedRightLeftValue = this.IsRightLeftEnabled ? rightLeft : 0;
            this.SignedAheadBehindValue = this.IsAheadBehindEnabled ? aheadBehind : 0;
            this.SignedAboveBelowValue = this.IsAboveBelowEnabled ? aboveBelow : 0;
        }
    }
}
