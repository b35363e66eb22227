using System.Collections.Generic;
using QuaneniaSoftware.Text.Languages.Python.Resolution;

namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents a Python project reflection object.
	/// </summary>
	public interface IProject {
		IActiveModuleCollection ActiveModules { get; }
		IResolver Resolver { get; }
		/// <summary>
		/// Exposed as IList, so callers can add or remove paths in place.
		/// </summary>
		IList<string> SearchPaths { get; }
	}
}
