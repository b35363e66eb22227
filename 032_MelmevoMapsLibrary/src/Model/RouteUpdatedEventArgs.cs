using System;
using System.Collections.Generic;

namespace Melmevo.MapsLibrary.Model
{
	/// <summary>
	/// The union of routes that are going to be removed and added.
	/// </summary>
	public class RouteUpdatedEventArgs : EventArgs
	{
		/// <summary>
		/// The routes that are going to be removed.
		/// </summary>
		public IEnumerable<Route> OldRoutes { get; }

		/// <summary>
		/// The routes that are going to be added.
		/// </summary>
		public IEnumerable<Route> NewRoutes { get; }

		/// <summary>
		/// Constructor used to create a route update.
		/// </summary>
		/// <param name="oldRoutes">The routes that are going to be removed.</param>
		/// <param name="routesAdded">The routes that are going to be added.</param>
		public RouteUpdatedEventArgs(IEnumerable<Route> oldRoutes = null, IEnumerable<Route> routesAdded = null)
		{
			// Null inputs become empty lists so handlers can enumerate without null checks.
			OldRoutes = oldRoutes ?? new List<Route>();
			NewRoutes = routesAdded ?? new List<Route>();
		}
	}
}
