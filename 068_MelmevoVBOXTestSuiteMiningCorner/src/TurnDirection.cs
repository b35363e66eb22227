namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
	/// <summary>
	/// The direction that the vehicle is turning
	/// </summary>
	internal enum TurnDirection
	{
		/// <summary>
		/// Being first, this is the default value of a TurnDirection.
		/// </summary>
		Unknown,
		Left,
		Right
	}
}
