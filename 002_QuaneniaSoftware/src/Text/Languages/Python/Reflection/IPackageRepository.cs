namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents a package repository.
	/// </summary>
	public interface IPackageRepository {
		IPackageDefinition GetPackageDefinition(string path);
		/// <summary>
		/// Only queues the update, so cached definitions can lag until it runs.
		/// </summary>
		void QueuePackageCacheUpdate(string path, bool isRootPath, bool recurse);
	}
}
