namespace Melmevo.Kinematics
{
    public abstract partial class Section
    {
        /// <summary>One half: the factor the sections take midpoints and half angles with.</summary>
        internal const double Half = 0.5;
    }
}
