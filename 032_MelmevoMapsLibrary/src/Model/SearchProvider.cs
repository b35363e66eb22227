namespace Melmevo.MapsLibrary.Model
{
	/// <summary>
	/// The search providers.
	/// </summary>
	public enum SearchProvider
	{
		/// <summary>
		/// Google search
		/// </summary>
		Google,

		/// <summary>
		/// Bing search
		/// </summary>
		Bing,

		/// <summary>
		/// Open street map search
		/// </summary>
		OpenStreet,

		/// <summary>
		/// AMap search
		/// </summary>
		AMap,

		/// <summary>
		/// Baidu search
		/// </summary>
		Baidu,

		/// <summary>
		/// Azure search
		/// </summary>
		Azure,

		/// <summary>
		/// No search provider chosen.
		/// </summary>
		None
	}
}
