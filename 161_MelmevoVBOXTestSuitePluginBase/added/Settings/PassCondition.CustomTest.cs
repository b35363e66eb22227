namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    public partial class PassCondition
    {
        /// <summary>The low threshold in the user's unit of the channel.</summary>
        public double ThresholdLow => CommonFunctions.Instance.ConvertToUserUnit(this.ThresholdLowInBaseUnit, this.Channel);

        /// <summary>The high threshold in the user's unit of the channel.</summary>
        public double ThresholdHigh => CommonFunctions.Instance.ConvertToUserUnit(this.ThresholdHighInBaseUnit, this.Channel);
    }
}
