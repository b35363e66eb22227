namespace Melmevo.VBox.Setup
{
    public partial struct ENUpoint_t
    {
        /// <summary>The coordinate of a point that is not set (as in <see cref="PointNotSet"/>).</summary>
        public const float NotSet = -6500000.0f;
    }
}
