namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents a collection of <see cref="ITypeDefinition"/> objects.
	/// </summary>
	public interface ITypeDefinitionCollection : QuaneniaSoftware.Text.Utility.IObservableCollection<ITypeDefinition> {
		/// <summary>
		/// Looks up the type whose Name matches the given string.
		/// </summary>
		ITypeDefinition this[string name] { get; }
	}
}
