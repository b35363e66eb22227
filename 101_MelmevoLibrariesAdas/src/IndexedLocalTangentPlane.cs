using System;
using Melmevo.Geodetics;

namespace Melmevo.Libraries.Adas
{
	/// <summary>
	/// Store information relating to points within a lane curve
	/// </summary>
	/// <remarks>
	/// The <see cref="Index"/> is used to indicate where in the lane <see cref="LocalTangentPlane"/> this point lies
	/// This class is required for the detection of straights
	/// </remarks>
	class IndexedLocalTangentPlane
	{
		#region Instance Variables

		/// <summary>
		/// Both fields are readonly and set only in the constructor, so each instance keeps the
		/// same point and lane position for its whole lifetime.
		/// </summary>
		internal readonly LocalTangentPlane Point;
		internal readonly int Index;

		#endregion

		#region Constructors

		/// <summary>
		/// Initialises a new instance of this class
		/// </summary>
		/// <param name="point">The point which lies on the lane curve</param>
		/// <param name="index">The index within the lane curve which this point lies</param>
		internal IndexedLocalTangentPlane(LocalTangentPlane point, int index)
		{
			this.Point = point;
			this.Index = index;
		}

		#endregion
	}
}
