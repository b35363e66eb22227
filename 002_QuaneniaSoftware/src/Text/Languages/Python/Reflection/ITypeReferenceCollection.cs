namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents a collection of ITypeReference objects.
	/// </summary>
	public interface ITypeReferenceCollection : QuaneniaSoftware.Text.Utility.IObservableCollection<ITypeReference> {
		/// <summary>
		/// Looks up the type reference whose Name matches the given string.
		/// </summary>
		ITypeReference this[string name] { get; }
	}
}
