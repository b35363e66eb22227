namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
	/// <summary>
	/// Options for what the analysis should return when the two banked and unbanked speeds cross over
	/// </summary>
	public enum BankedUnbankedBehaviour
	{
		/// <summary>
		/// Being first (0), this is the default when nothing is set.
		/// </summary>
		DisplayOnlyUnbankedSpeed,
		DisplayOnlyBankedSpeed,
		DisplayBothSpeeds,
	}
}
