namespace Melmevo.Gnss.Galileo;
public static partial class CodeE5aQ
{
	/// <summary>
	/// Starting states of the shift registers, one string per code.
	/// </summary>
	private static readonly string[] startValues;

	private static readonly string[] registerValues;

	/// <summary>
	/// Number of chips in E5aQ code
	/// </summary>
	private const int CodeLength = 10230;

	/// <summary>
	/// One entry per code, packed form; primaryCodeChips holds the same codes one chip per element,
	/// CodeLength (10230) chips each.
	/// </summary>
	private static readonly byte[][] primaryCodes;

	private static readonly byte[][] primaryCodeChips;

	/// <summary>
	/// Cross correlation values for main code
	/// </summary>
	private static readonly sbyte[][] primaryCrossCorrelation;

	/// <summary>
	/// Cross correlation values of secondary code.
	/// </summary>
	private static readonly sbyte[][] secondaryCrossCorrelation;

	/// <summary>
	/// Secondary code length
	/// </summary>
	private const int SecondaryCodeLength = 100;

	/// <summary>
	/// Secondary codes,100 elemts long
	/// </summary>
	private static readonly byte[][] secondaryCodes;
}
