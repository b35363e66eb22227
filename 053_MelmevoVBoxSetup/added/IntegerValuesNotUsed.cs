namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The integer values that mark a setting as not used: an advanced log condition slot with no
    /// CAN channel has the same value as <see cref="AdvancedLogCondition.NotUsed"/>.
    /// </summary>
    public enum IntegerValuesNotUsed
    {
        CanChannel = AdvancedLogCondition.NotUsed,
    }
}
