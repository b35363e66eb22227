namespace Melmevo.SatGen.Core
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using global::Melmevo.Gnss;

	/// <summary>
	/// The signals helper.
	/// </summary>
	public static class SignalsHelper
	{
		/// <summary>
		/// Gets all signals.
		/// </summary>
		/// <returns>All signals.</returns>
		public static ReadOnlyDictionary<ConstellationType, IReadOnlyList<SignalType>> GetAllSignals() => new ReadOnlyDictionary<ConstellationType, IReadOnlyList<SignalType>>(new Dictionary<ConstellationType, IReadOnlyList<SignalType>>
		{
			{
				ConstellationType.Gps,
				new List<SignalType>
				{
					SignalType.GpsL1CA,
					SignalType.GpsL1C,
					SignalType.GpsL2,
					SignalType.GpsL2C,
					SignalType.GpsL5,
					SignalType.GpsL5Q,
					SignalType.GpsL5I,
					SignalType.GpsL5QL,
					SignalType.GpsL5IN,
				}
			},
			{
				ConstellationType.Galileo,
				new List<SignalType>
				{
					SignalType.GpsL1CA,
					SignalType.GalileoE1B,
					SignalType.GalileoE1C,
					SignalType.GalileoE5AData,
					SignalType.GalileoE5APilot,
				}
			},
			{
				ConstellationType.Beidou,
				new List<SignalType>
				{
					SignalType.GpsL1CA,
					SignalType.BeiDouB1ID1,
					SignalType.BeiDouB1ID2,
					SignalType.BeiDouB1CD,
					SignalType.BeiDouB1CP,
					SignalType.BeiDouB2ID1,
					SignalType.BeiDouB2ID2,
				}
			},
			{
				ConstellationType.Glonass,
				new List<SignalType>
				{
					SignalType.GpsL1CA,
					SignalType.GlonassL1CA,
					SignalType.GlonassL2CA,
				}
			},
			{
				ConstellationType.Qzss,
				new List<SignalType>
				{
					SignalType.GpsL1CA,
					SignalType.QzsL1Ca,
					SignalType.QzsL1C,
				}
			},
			{
				ConstellationType.Navic,
				new List<SignalType>
				{
					SignalType.GpsL1CA,
					SignalType.NavicL5SPS,
				}
			},
		});
	}
}
