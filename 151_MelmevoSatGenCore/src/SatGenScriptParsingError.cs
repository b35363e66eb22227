namespace Melmevo.SatGen.Core;

/// <summary>
/// Encapsulates the details of an error encountered whilst parsing a SatGen script.
/// </summary>
public class SatGenScriptParsingError
{
	//--------------------------------------------------
	// Data Member(s).
	//--------------------------------------------------
	private readonly string message;
	private readonly int line;
	/// <summary>
	/// False marks a non-fatal entry such as a warning; both kinds share this type.
	/// </summary>
	private readonly bool isError;

	//--------------------------------------------------
	// Constructor(s).
	//--------------------------------------------------
	public SatGenScriptParsingError(string message, int line, bool isError = true)
	{
		this.message = message;
		this.line = line;
		this.isError = isError;
	}
	
	/// <summary>
	/// Errors without a known line get -1, so readers of Line must treat -1 as "no line" rather
	/// than a real line.
	/// </summary>
	public SatGenScriptParsingError(string message, bool isError = true)
		: this(message, -1, isError) {}
	
	//--------------------------------------------------
	// Getters / Setters.
	//--------------------------------------------------
	public string Message => this.message;
	public int Line => this.line;
	public bool IsError => this.isError;
}
