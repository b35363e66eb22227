/*
 * Mutable holder of a position (X, Y, Z) and a velocity (Vx, Vy, Vz). Code outside the assembly
 * can read the values but cannot construct the object or change it, because the constructors and
 * setters are internal.
 */
namespace Melmevo.SatGen.Core;

/// <summary>
/// Encapsulates position and velocity information.
/// </summary>
public class SatGenScriptPosition
{
	//--------------------------------------------------
	// Data Member(s).
	//--------------------------------------------------
	private double x;
	private double y;
	private double z;
	private double vx;
	private double vy;
	private double vz;
	
	//--------------------------------------------------
	// Constructor(s).
	//--------------------------------------------------
	internal SatGenScriptPosition() {}

	/// <summary>
	/// All six values are copied one by one, giving an independent snapshot, so later setter calls
	/// on either object leave the other unchanged. The copy argument must not be null.
	/// </summary>
	internal SatGenScriptPosition(SatGenScriptPosition copy)
	{
		this.X = copy.X;
		this.Y = copy.Y;
		this.Z = copy.Z;
		this.Vx = copy.Vx;
		this.Vy = copy.Vy;
		this.Vz = copy.Vz;
	}

	//--------------------------------------------------
	// Getters / Setters.
	//--------------------------------------------------
	public double X
	{
		get => this.x;
		internal set => this.x = value;
	}

	public double Y
	{
		get => this.y;
		internal set => this.y = value;
	}

	public double Z
	{
		get => this.z;
		internal set => this.z = value;
	}

	public double Vx
	{
		get => this.vx;
		internal set => this.vx = value;
	}

	public double Vy
	{
		get => this.vy;
		internal set => this.vy = value;
	}

	public double Vz
	{
		get => this.vz;
		internal set => this.vz = value;
	}
}
