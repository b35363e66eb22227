using QuaneniaSoftware.Text.Utility;

namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents a collection of <see cref="IFunctionDefinition"/> objects.
	/// </summary>
	public interface IFunctionDefinitionCollection : QuaneniaSoftware.Text.Utility.IObservableCollection<IFunctionDefinition> {
		/// <summary>
		/// Looks up the function whose Name matches the given string.
		/// </summary>
		IFunctionDefinition this[string name] { get; }
	}
}
