namespace Melmevo.VBOXTestSuite.MiningTimeAndMotion
{
	using System.ComponentModel;
	using System.Runtime.Serialization;
	using Core;

	/// <summary>
	/// Holds additional information about the point.
	/// The speed field is serialised / deserialised through the data contract.
	/// </summary>
	[DataContract]
	public class SpeedInfo : INotifyPropertyChanged
	{
		/// <summary>
		/// Occurs when a property value is updated.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		#region Private Members

		/// <summary>
		/// Speed of sample
		/// </summary>
		[DataMember]
		private double speed;

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="SpeedInfo"/> class.
		/// </summary>
		public SpeedInfo()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SpeedInfo"/> class.
		/// </summary>
		/// <param name="speed">Speed of Sample</param>
		public SpeedInfo(double speed)
		{
			// Sets the field directly and skips the tolerance check in the setter. The data
			// contract also reads and writes the field rather than the property.
			this.speed = speed;
		}

		#endregion

		#region Public Members

		/// <summary>
		/// Gets or sets speed
		/// </summary>
		public double Speed
		{
			get
			{
				return this.speed;
			}

			set
			{
				// A new value within 1e-11 of the stored speed is ignored, and the old value is
				// kept.
				if (Maths.Compare(value, this.speed, 0.00000000001) != ValueIs.Equal)
				{
					this.speed = value;
					PropertyChangedEventHandler handler = this.PropertyChanged;
					if (handler != null)
					{
						handler(this, new PropertyChangedEventArgs("Speed"));
					}
				}
			}
		}

		#endregion
	}
}
