namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents a package reference.
	/// </summary>
	public interface IPackageReference : IReflectionDefinition {
		/// <summary>
		/// Package location, distinct from the Name inherited from IReflectionDefinition.
		/// </summary>
		string Path { get; }
	}
}
