/*
 * Holds five limit values and a sample period as an immutable bundle: the constructor copies each
 * argument into a readonly field, and each getter returns that field, so the values cannot change
 * after construction.
 */
namespace Melmevo.SatGen.Core;

public class SatGenScriptParserInputParameters
{
	//--------------------------------------------------
	// Data Member(s).
	//--------------------------------------------------
	private readonly double maxJerk;
	private readonly double maxVertJerk;
	private readonly double maxLatJerk;
	private readonly double maxLongAcc;
	private readonly double maxLatAcc;
	private readonly double samplePeriod;

	//--------------------------------------------------
	// Constructor(s).
	//--------------------------------------------------
	public SatGenScriptParserInputParameters(double maxJerk, double maxVertJerk, double maxLatJerk, double maxLongAcc, double maxLatAcc, double samplePeriod)
	{
		// Arguments are stored as given with no range check, so zero, negative, NaN or infinite
		// values pass straight through to whatever reads the getters.
		this.maxJerk = maxJerk;
		this.maxVertJerk = maxVertJerk;
		this.maxLatJerk = maxLatJerk;
		this.maxLongAcc = maxLongAcc;
		this.maxLatAcc = maxLatAcc;
		this.samplePeriod = samplePeriod;
	}
	
	//--------------------------------------------------
	// Getters / Setters.
	//--------------------------------------------------
	public double MaxJerk => this.maxJerk;
	public double MaxVertJerk => this.maxVertJerk;
	public double MaxLatJerk => this.maxLatJerk;
	public double MaxLongAcc => this.maxLongAcc;
	public double MaxLatAcc => this.maxLatAcc;
	public double SamplePeriod => this.samplePeriod;
}
