/*
 * Base for route sections that chain through apex sections: subclasses resolve their boundary, and
 * the route builder passes each one the next section's entry apex.
 */
using Melmevo.Geodetics;
using Melmevo.Maths;
using Melmevo.Kinematics;

internal abstract class ConnectedSection : Route
{
	private readonly ApexSection lines;
	private readonly ApexSection rearLines;

	private protected abstract void ResolveBoundary();

	internal abstract void LinkEntry(ApexSection entry);

	private protected ConnectedSection(Dynamics dynamics) : base(dynamics)
	{
	}

	internal virtual ApexSection EntryPoint => lines;
	internal virtual ApexSection ExitPoint => rearLines;
}
