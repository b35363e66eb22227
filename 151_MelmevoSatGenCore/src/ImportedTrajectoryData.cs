namespace Melmevo.SatGen.Core
{
	using System.Collections.Generic;
	using Newtonsoft.Json;
	using Melmevo.Geodetics;
	using Melmevo.Gnss.SatGen;

	/// <summary>
	/// Stores trajectory-related data.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public partial class ImportedTrajectoryData
	{
		private readonly Trajectory? nmeaFileTrajectory;

		/// <summary>
		/// Initialises a new instance of the <see cref="ImportedTrajectoryData"/> class.
		/// </summary>
		/// <param name="dataType">The <see cref="ImportedDataType"/>.</param>
		/// <param name="filePath">The imported file path.</param>
		/// <param name="useScenarioAltitude">Whether to use the scenario altitude or not.</param>
		/// <param name="additionalParameters">Any additional parameters.</param>
		public ImportedTrajectoryData(ImportedDataType dataType, string filePath, bool useScenarioAltitude, object? additionalParameters = default)
			: this(dataType, filePath, new(), 0, GnssTimeSpan.Zero, useScenarioAltitude, additionalParameters)
		{
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="ImportedTrajectoryData"/> class.
		/// </summary>
		/// <param name="dataType">The <see cref="ImportedDataType"/>.</param>
		/// <param name="filePath">The imported file path.</param>
		/// <param name="samples">The trajectory sample data.</param>
		/// <param name="sampleRate">The sample rate.</param>
		/// <param name="sampleSpan">The trajectory sample time span.</param>
		/// <param name="useScenarioAltitude">Whether to use the scenario altitude or not.</param>
		/// <param name="additionalParameters">Any additional parameters.</param>
		[JsonConstructor]
		public ImportedTrajectoryData(ImportedDataType dataType, string filePath, List<Pvt> samples, int sampleRate, GnssTimeSpan sampleSpan, bool useScenarioAltitude, object? additionalParameters)
		{
			this.DataType = dataType;
			this.FilePath = filePath ?? string.Empty;
			this.Samples = samples;
			this.SampleRate = sampleRate;
			this.SampleSpan = sampleSpan;
			this.UseScenarioAltitude = useScenarioAltitude;
			this.nmeaFileTrajectory = null;
			this.AdditionalParameters = additionalParameters;
		}

		/// <summary>
		/// Gets the data type.
		/// </summary>
		[JsonProperty(PropertyName = nameof(DataType))]
		public ImportedDataType DataType { get; private set; }

		/// <summary>
		/// Gets the file path.
		/// </summary>
		[JsonProperty(PropertyName = nameof(FilePath))]
		public string FilePath { get; private set; }

		/// <summary>
		/// Gets the sample data.
		/// </summary>
		[JsonProperty(PropertyName = nameof(Samples))]
		public List<Pvt>? Samples { get; private set; }

		/// <summary>
		/// Gets the sample rate.
		/// </summary>
		[JsonProperty(PropertyName = nameof(SampleRate))]
		public int SampleRate { get; private set; }

		/// <summary>
		/// Gets the sample time span.
		/// </summary>
		[JsonProperty(PropertyName = nameof(SampleSpan))]
		public GnssTimeSpan SampleSpan { get; private set; }

		/// <summary>
		/// Gets a value indicating whether to use the scenario altitude or not.
		/// </summary>
		[JsonProperty(PropertyName = nameof(UseScenarioAltitude))]
		public bool UseScenarioAltitude { get; private set; }

		/// <summary>
		/// Gets the additional parameters.
		/// </summary>
		[JsonProperty(PropertyName = nameof(AdditionalParameters), TypeNameHandling = TypeNameHandling.All)]
		[JsonConverter(typeof(AdditionalParametersConverter))]
		public object? AdditionalParameters { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the imported data produces a trajectory.
		/// </summary>
		/// <param name="dataType">The <see cref="ImportedDataType"/>.</param>
		/// <returns>Whether or not the imported data produces a trajectory.</returns>
		public static bool HasTrajectory(ImportedDataType dataType) =>
			(dataType >= ImportedDataType.NMEA && dataType <= ImportedDataType.Route) || dataType == ImportedDataType.OrbitalTrajectory;

		/// <summary>
		/// Gets a value indicating whether the trajectory represents or has been converted to a trajectory.
		/// </summary>
		/// <returns>Whether or not the trajectory can be represented as a trajectory.</returns>
		public bool HasTrajectory() => HasTrajectory(this.DataType);

		internal Trajectory? ToTrajectory(GnssTime startTime, GnssTimeSpan duration)
		{
			if (!this.HasTrajectory())
			{
				return null;
			}

			switch (this.DataType)
			{
				case ImportedDataType.NMEA:
					return this.nmeaFileTrajectory ?? new NmeaFileTrajectory(startTime, this.SampleRate, this.Samples!);
				case ImportedDataType.VBOX:
					return this.nmeaFileTrajectory ?? new VboxFileTrajectory(startTime, this.SampleRate, this.Samples!);
				case ImportedDataType.Script:
					return this.nmeaFileTrajectory ?? new EcefTrajectory(startTime, this.SampleRate, this.Samples!.ConvertAll(x => x.Ecef), false);
				case ImportedDataType.OrbitalTrajectory:
					if (this.nmeaFileTrajectory is Trajectory trajectory)
					{
						return trajectory;
					}
					else if (this.AdditionalParameters is OrbitalTrajectoryParameters orbitalTrajectoryParameters)
					{
						return orbitalTrajectoryParameters.GetTrajectory(startTime, duration);
					}

					return null;
				default:
					return null;
			}
		}

		/// <summary>
		/// Reads the additional parameters as <see cref="OrbitalTrajectoryParameters"/>, the only type stored there, so
		/// a file naming any other type is refused; writing keeps the default form with its type name.
		/// </summary>
		private sealed class AdditionalParametersConverter : JsonConverter
		{
			public override bool CanWrite => false;

			public override bool CanConvert(Type objectType) => objectType == typeof(object);

			public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer) =>
				serializer.Deserialize<OrbitalTrajectoryParameters>(reader);

			public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) =>
				throw new NotSupportedException();
		}

		/// <summary>
		/// The type of data imported.
		/// </summary>
		public enum ImportedDataType
		{
			/// <summary>
			/// Indicates that the imported data type is unknown.
			/// </summary>
			Unknown = 0,

			/// <summary>
			/// Indicates that the imported data type is NMEA.
			/// </summary>
			NMEA,

			/// <summary>
			/// Indicates that the imported data type is VBOX.
			/// </summary>
			VBOX,

			/// <summary>
			/// Indicates that the imported data type is a script.
			/// </summary>
			Script,

			/// <summary>
			/// Indicates that the imported data type is a route.
			/// </summary>
			Route,

			/// <summary>
			/// Indicates that the imported data type is an orbital trajectory.
			/// </summary>
			OrbitalTrajectory,
		}
	}
}
