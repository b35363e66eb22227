using System;
using System.Threading.Tasks;

namespace Melmevo.MapsLibrary.Service
{
	/// <summary>
	/// Service to retrieve information related to the application, such as the current console thread.
	/// </summary>
	public interface IApplicationService
	{
		/// <summary>
		/// Gets the current region.
		/// </summary>
		/// <returns>The region code.</returns>
		string GetRegion();

		/// <summary>
		/// Invokes an Action on the main user thread.
		/// </summary>
		/// <param name="callback">The Action to make on the main user thread.</param>
		void Invoke(Action callback);

		/// <summary>
		/// Invokes an Action on the main user thread on a task.
		/// </summary>
		/// <param name="callback">The Action to make on the main user thread.</param>
		/// <returns>The task pending execution.</returns>
		Task InvokeAsync(Action callback);

		/// <summary>
		/// Returns the typed resource for the given resource key or null.
		/// </summary>
		/// <typeparam name="T">The type of resource to return.</typeparam>
		/// <param name="resourceKey"></param>
		/// <returns></returns>
		T TryFindResource<T>(object resourceKey) where T : class;
	}
}
