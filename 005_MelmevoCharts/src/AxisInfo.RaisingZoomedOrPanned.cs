using Melmevo.DataTypes;
using Melmevo.Utilities;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Extensions;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ExtensionsWPF = Melmevo.WPF.Utilities.Extensions;
using ExtensionsUtilities = Melmevo.Utilities.Extensions;

namespace Melmevo.Charts
{
	/// <summary>
	/// Maintains information about an individual axis.
	/// </summary>
	internal class AxisInfo : INotifyPropertyChanged
	{
		#region Fields

		/// <summary>
		/// Associated FrameworkElement.
		/// </summary>
		private readonly FrameworkElement owner;

		/// <summary>
		/// Orientation.
		/// </summary>
		private readonly Orientation orientation;

		/// <summary>
		/// Actual Range.
		/// </summary>
		private Range<double> actualRange;

		/// <summary>
		/// Displayed Range.
		/// </summary>
		private Range<double> displayedRange;

		/// <summary>
		/// Value of a pixel.
		/// </summary>
		private double pixelValue;

		/// <summary>
		/// True if to be displayed right-to-left (or upside-down).
		/// </summary>
		private bool isRightToLeft;

		/// <summary>
		/// Minor grid width in pixels.
		/// </summary>
		private double minorGridWidth;

		/// <summary>
		/// Major grid width in pixels.
		/// </summary>
		private double majorGridWidth;

		/// <summary>
		/// Minor grid value.
		/// </summary>
		private double minorGridValue;

		/// <summary>
		/// Major grid value.
		/// </summary>
		private double majorGridValue;

		/// <summary>
		/// Parent chart.
		/// </summary>
		private Chart parentChart;

		#endregion Fields

		#region Events

		/// <summary>
		/// Property Changed event.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion Events

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="AxisInfo"/> class.
		/// </summary>
		/// <param name="owner">Owner.</param>
		/// <param name="orientation">Orientation.</param>
		public AxisInfo(FrameworkElement owner, Orientation orientation)
		{
			// The owner supplies the axis size and is the starting point for finding the parent
			// Chart.
			this.owner = owner;
			this.orientation = orientation;
		}

		#endregion Constructor

		#region Public Properties

		/// <summary>
		/// Gets associated axis' Orientation.
		/// </summary>
		public Orientation Orientation
		{
			get { return orientation; }
		}

		/// <summary>
		/// Gets or sets a value indicating how much value there is to a rendering pixel on the associated axis.
		/// </summary>
		internal double PixelValue
		{
			get { return pixelValue; }
			set
			{
				// Both grid widths are recomputed from the current grid values, so a minor value
				// of 10 at 0.5 per pixel gives 20 pixels. A zero pixel value gives infinite or NaN
				// widths, not an exception.
				pixelValue = value;
				minorGridWidth = minorGridValue / pixelValue;
				majorGridWidth = majorGridValue / pixelValue;
				ExtensionsUtilities.Raise(PropertyChanged, this, "PixelValue");
			}
		}

		/// <summary>
		/// Gets or sets the displayed Range of the axis.
		/// </summary>
		public Range<double> DisplayedRange
		{
			get { return displayedRange; }
			// A pan keeps the width and moves the center, so Direction is null. A narrower range
			// means zoom in and a wider one zoom out. A change that keeps both width and center
			// raises only PropertyChanged.
			set
			{
				// Only raise the property changed event if the Range has actually changed.
				if (displayedRange != value)
				{
					// Only notify the chart when the width or center has changed.
					if (value.Width != displayedRange.Width || value.Center != displayedRange.Center)
					{
						// Retrieve parent Chart from owner using VisualParent.
						if (parentChart == null) { parentChart = ExtensionsWPF.FindVisualParent<Chart>(owner); }
						// The lookup is retried on later changes until a Chart ancestor is found,
						// and then it is kept. Without a Chart, the range still updates but no
						// chart event is raised.
						if (parentChart != null)
						{
							// Create event args.
							ChartZoomedOrPannedEventArgs e = new ChartZoomedOrPannedEventArgs
							{
								Orientation = orientation == Orientation.Horizontal ? ZoomOrientation.Horizontal : ZoomOrientation.Vertical,
								Direction = value.Width < displayedRange.Width ? ZoomDirection.ZoomIn : (value.Width > displayedRange.Width ? ZoomDirection.ZoomOut : null as ZoomDirection?)
							};

							// Call Parent method.
							parentChart.RaiseZoomedOrPannedEvent(e);
						}
					}
					// The field is assigned after the chart is notified, so the comparisons above
					// and any handler that reads DisplayedRange see the previous range.
					displayedRange = value;
					ExtensionsUtilities.Raise(PropertyChanged, this, "DisplayedRange");
				}
			}
		}

		/// <summary>
		/// Gets or sets the actual range (sometimes referred to as the 'physical range') associated with the axis.
		/// </summary>
		public Range<double> ActualRange
		{
			get { return actualRange; }
			set { actualRange = value; ExtensionsUtilities.Raise(PropertyChanged, this, "ActualRange"); }
		}

		/// <summary>
		/// Gets or sets the value of a minor grid division (grid spacing).
		/// </summary>
		public double MinorGridValue
		{
			get { return minorGridValue; }
			set
			{
				minorGridValue = value;
				// This uses the pixel value in effect now; if the grid value is set first,
				// PixelValue recomputes the width when it is set.
				minorGridWidth = value / pixelValue;
				ExtensionsUtilities.Raise(PropertyChanged, this, "MinorGridValue");
			}
		}

		/// <summary>
		/// Gets or sets the value of a major grid division (grid spacing).
		/// </summary>
		public double MajorGridValue
		{
			get { return majorGridValue; }
			set
			{
				majorGridValue = value;
				// Same rule as MinorGridValue.
				majorGridWidth = value / pixelValue;
				ExtensionsUtilities.Raise(PropertyChanged, this, "MajorGridValue");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the axis is right-to-left (or upside-down).
		/// </summary>
		public bool IsRightToLeft
		{
			get { return isRightToLeft; }
			set { isRightToLeft = value; ExtensionsUtilities.Raise(PropertyChanged, this, "IsRightToLeft"); }
		}

		#endregion Public Properties

		#region Internal/Private Properties

		/// <summary>
		/// Gets length of axis.
		/// </summary>
		internal double Length
		{
			get
			{
				// An explicit Width wins over the laid-out size, because NaN means the size was
				// left to layout. One is subtracted, so a 200-pixel owner gives 199.
				if (orientation == Orientation.Horizontal)
				{
					if (!double.IsNaN(owner.Width))
					{
						return owner.Width - 1;
					}
					else
					{
						return owner.ActualWidth - 1;
					}
				}
				else
				{
					if (!double.IsNaN(owner.Height))
					{
						return owner.Height - 1;
					}
					else
					{
						return owner.ActualHeight - 1;
					}
				}
			}
		}

		/// <summary>
		/// Gets length across axis.
		/// </summary>
		internal double LengthAcross
		{
			get
			{
				// Same rule as Length, on the other dimension.
				if (orientation == Orientation.Horizontal)
				{
					if (!double.IsNaN(owner.Height))
					{
						return owner.Height - 1;
					}
					else
					{
						return owner.ActualHeight - 1;
					}
				}
				else
				{
					if (!double.IsNaN(owner.Width))
					{
						return owner.Width - 1;
					}
					else
					{
						return owner.ActualWidth - 1;
					}
				}
			}
		}

		#endregion Internal/Private Properties

		#region Public Methods

		/// <summary>
		/// Used to convert from a position on the axis to a value.
		/// </summary>
		/// <param name="localPosition">Local position in axis.</param>
		/// <returns>Value.</returns>
		public double LocalPositionToValue(double localPosition)
		{
			// There is no rounding here, unlike ValueToLocalPosition. With Min 100 and 0.5 per
			// pixel, position 40 gives 120 and 40.5 gives 120.25.
			return displayedRange.Min + (localPosition * pixelValue);
		}

		/// <summary>
		/// Used to convert from a value to a position on the axis.
		/// </summary>
		/// <param name="value">Value.</param>
		/// <returns>Local position in axis.</returns>
		public double ValueToLocalPosition(double value)
		{
			// Calculate function and round off.
			return System.Math.Round(((value - displayedRange.Min) / pixelValue));
		}

		/// <summary>
		/// Used to convert from a value to a physical position, taking into account <see cref="Orientation"/> and <see cref="IsRightToLeft"/>.
		/// </summary>
		/// <param name="value">Value.</param>
		/// <param name="length">Length of axis.</param>
		/// <returns>Physical position.</returns>
		public double ValueToPhysicalPositionCentered(double value, double length)
		{
			// This is already rounded to a whole pixel.
			double localPosition = ValueToLocalPosition(value);
			// Vertical axes flip by default because WPF's y axis grows downward, so larger values
			// sit higher. IsRightToLeft reverses either axis. With length 199, local 40 becomes
			// 159.
			if ((orientation == Orientation.Horizontal && isRightToLeft)
				|| (orientation == Orientation.Vertical && !isRightToLeft))
			{
				return length - localPosition;
			}
			else
			{
				return localPosition;
			}
		}

		#endregion Public Methods
	}
}
