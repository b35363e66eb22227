using Melmevo.DataTypes;

namespace Melmevo.Charts
{
	/// <summary>
	/// Containing class to hold the currently displayed range of a chart.
	/// </summary>
	public class DisplayedRangeInfo
	{
		#region Fields

		/// <summary>
		/// Range X
		/// </summary>
		private readonly Range<double> rangeX;

		/// <summary>
		/// Range Y
		/// </summary>
		private readonly Range<double> rangeY;

		#endregion Fields

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="DisplayedRangeInfo"/> class.
		/// </summary>
		/// <param name="rangeX">Range X</param>
		/// <param name="rangeY">Range Y</param>
		public DisplayedRangeInfo(Range<double> rangeX, Range<double> rangeY)
		{
			// Both ranges are stored as given and cannot be reassigned afterwards, so the object
			// always reports the X and Y ranges it was built with.
			this.rangeX = rangeX;
			this.rangeY = rangeY;
		}

		#endregion Constructor

		#region Public Properties

		/// <summary>
		/// Gets the Range X
		/// </summary> 
		public Range<double> RangeX
		{
			get { return rangeX; }
		}

		/// <summary>
		/// Gets the Range Y
		/// </summary>
		public Range<double> RangeY
		{
			get { return rangeY; }
		}

		#endregion Public Properties
	}
}
