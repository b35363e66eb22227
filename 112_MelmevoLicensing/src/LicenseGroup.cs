/*
 * Holds the ID and title of a licence group. LicensedPlugin falls back to a licence under the
 * group ID when the plugin has none, and it passes that ID on to LicenseCommand.
 */
namespace Melmevo.Licensing
{
	/// <summary>
	/// Container for License group details
	/// </summary>
	public class LicenseGroup
	{
		private string id;

		private string title;

		/// <summary>
		/// Construct an instance of the LicenseGroup class
		/// </summary>
		/// <param name="id">Id of the License group (usually the product code)</param>
		/// <param name="title">Title of the License group</param>
		public LicenseGroup(string id, string title)
		{
			this.id = id;
			this.title = title;
		}

		/// <summary>
		/// Id of the License group (usually the product code)
		/// </summary>
		public string Id
		{
			get { return id; }
		}

		/// <summary>
		/// Title of the License group
		/// </summary>
		public string Title
		{
			get { return title; }
		}
	}
}
