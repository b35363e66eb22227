namespace Melmevo.MapsLibrary.Model
{
	/// <summary>
	/// Specifies the source of the map tiles in Maps.ini
	/// </summary>
	public enum MapProvider
	{
		/// <summary>
		/// None
		/// </summary>	
		None = 0,

		/// <summary>
		/// Google
		/// </summary>
		Google = 1,

		/// <summary>
		/// Yahoo
		/// </summary>
		Yahoo = 2,

		/// <summary>
		/// Bing
		/// </summary>
		Bing = 3,

		/// <summary>
		/// BingAzure
		/// </summary>
		Azure = 4,

		/// <summary>
		/// OpenCycle
		/// </summary>
		OpenCycle = 5,

		/// <summary>
		/// Using map data gleaned from spare users GPS traces
		/// OpenStreet  
		/// </summary>
		OpenStreet = 6,

		/// <summary>
		/// OpenSea
		/// </summary>
		OpenSea = 7,

		/// <summary>
		/// GoogleKorea
		/// </summary>
		GoogleKorea = 8,

		/// <summary>
		/// GoogleChina
		/// </summary>
		GoogleChina = 9,

		/// <summary>
		/// AMap
		/// </summary>
		AMap = 10,

		/// <summary>
		/// Baidu
		/// </summary>
		Baidu = 11,

		/// <summary>
		/// arcgis
		/// </summary>
		ArcGIS = 12,

		/// <summary>
		/// CloudMade
		/// </summary>
		CloudMade = 13,

		/// <summary>
		/// Here
		/// </summary>
		Here = 14,

		/// <summary>
		/// Using WMS-server from MapBender project
		/// </summary>
		MapBenderWMS = 15,

		/// <summary>
		/// Near
		/// </summary>
		Near = 16,

		/// <summary>
		/// UMP
		/// </summary>
		UMP = 17,

		/// <summary>
		/// WikiMapia
		/// </summary>
		WikiMapia = 18,

		/// <summary>
		/// Yandex
		/// </summary>
		Yandex = 19,

		/// <summary>
		/// Czech
		/// </summary>
		Czech = 20,

		/// <summary>
		/// Latvia
		/// </summary>
		Latvia = 21,

		/// <summary>
		/// Lithuania
		/// </summary>
		Lithuania = 22,

		/// <summary>
		/// Spain
		/// </summary>
		Spain = 23,

		/// <summary>
		/// Sweden
		/// </summary>
		Sweden = 24,
		
		/// <summary>
		/// Turkey
		/// </summary>
		Turkey = 25,

		/// <summary>
		/// Custom
		/// </summary>
		Custom = 26,

		// An earlier map provider that stored settings may still name (the SatGen program moves it to Bing).
		MapQwest = 27,

		// Bing's satellite images with road names, which the SatGen program offers beside the street map.
		BingHybrid = 28
	}
}
