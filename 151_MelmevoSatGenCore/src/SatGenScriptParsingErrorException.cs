/*
 * Carries a set of parsing-error records as an exception. The public constructors take an array of
 * records, or build a single record from a message and a line number. The private ones leave the
 * array empty while passing any message or inner exception on to the base type.
 */
using System;

namespace Melmevo.SatGen.Core;

public class SatGenScriptParsingErrorException : Exception
{
	//--------------------------------------------------
	// Data Member(s).
	//--------------------------------------------------
	private readonly SatGenScriptParsingError[] errors;

	//--------------------------------------------------
	// Constructor(s).
	//--------------------------------------------------
	public SatGenScriptParsingErrorException(params SatGenScriptParsingError[] errors)
	{
		this.errors = errors;
	}
	
	/// <summary>
	/// The message is prefixed with the function name and a separator from the resources before the
	/// single record is built.
	/// </summary>
	public SatGenScriptParsingErrorException(string function, string message, int line)
		: this([new SatGenScriptParsingError(function + Resources.CoreSatGenScriptParsingErrorFunctionMessageSeparator + message, line)]) {}
	
	public SatGenScriptParsingErrorException(string message, int line)
		: this([new SatGenScriptParsingError(message, line)]) {}

	private SatGenScriptParsingErrorException() 
		: this([]) {}

	private SatGenScriptParsingErrorException(string message) 
		: base(message)
	{
		this.errors = [];
	}

	private SatGenScriptParsingErrorException(string message, Exception innerException) 
		: base(message, innerException)
	{
		this.errors = [];
	}
	
	//--------------------------------------------------
	// Getters / Setters.
	//--------------------------------------------------
	public SatGenScriptParsingError[] Errors => this.errors;
}
