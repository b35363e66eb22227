namespace Melmevo.MapsLibrary.Model
{
	/// <summary>
	/// The route network provider used to find routes between markers.
	/// </summary>
	public enum RouteProvider
	{
		/// <summary>
		/// Determine route conncetion based the "RouteProvider" specifed in Map.ini
		/// </summary>
		MapProvider,

		/// <summary>
		/// Google route information.
		/// </summary>
		Google,

		/// <summary>
		/// Bing route information.
		/// </summary>
		Bing,

		/// <summary>
		/// AMap route information.
		/// </summary>
		AMap,

		/// <summary>
		/// Baidu route information.
		/// </summary>
		Baidu,

		/// <summary>
		/// Azure route information.
		/// </summary>
		Azure,

		/// <summary>
		/// No route provider: routes come from the map itself.
		/// </summary>
		None
	}
}
