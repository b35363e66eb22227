namespace Melmevo.LabSat.Plugins.Turntable
{
    /// <summary>How the turntable's orientation is set; other than Automatic it follows OrientationAngle.</summary>
    public enum Orientation
    {
        Automatic
    }
}
