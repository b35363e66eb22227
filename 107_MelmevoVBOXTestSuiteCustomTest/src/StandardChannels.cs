namespace Melmevo.VBOXTestSuite.CustomTest
{
	/// <summary>
	/// Standard channel identifiers used by the custom test conditions.
	/// </summary>
	internal static class StandardChannels
	{
		/// <summary>
		/// Compared against ChannelInfo.StandardChannel after casting it to long.
		/// </summary>
		internal const long OnOffChannel = 288230376151711744L;

		internal const long AbsoluteTimeSincePowerUp = 2048L;

		internal const long CalculatedTimeSincePowerUp = 1152921504606846976L;
	}
}
