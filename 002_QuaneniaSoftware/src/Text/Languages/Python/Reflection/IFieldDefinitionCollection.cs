namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents a collection of IFieldDefinition objects.
	/// </summary>
	public interface IFieldDefinitionCollection : QuaneniaSoftware.Text.Utility.IObservableCollection<IFieldDefinition> {
		/// <summary>
		/// Looks up the field whose Name matches the given string.
		/// </summary>
		IFieldDefinition this[string name] { get; }
	}
}
