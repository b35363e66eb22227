namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents a collection of PackageReference objects.
	/// </summary>
	public interface IPackageReferenceCollection : QuaneniaSoftware.Text.Utility.IObservableCollection<IPackageReference> {
		/// <summary>
		/// Looks up the package whose Name matches the given string.
		/// </summary>
		IPackageReference this[string name] { get; }
	}
}
