/*
 * Extension methods that get, register and unregister the IProject service on a syntax language by
 * going through its IServiceLocator. Each one throws ArgumentNullException when the language is
 * null.
 */
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Utility;
using System;
using System.Diagnostics.CodeAnalysis;
namespace QuaneniaSoftware.Text.Languages.Python {
	public static class PythonSyntaxLanguageExtensions {
		[SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
		public static IProject GetProject(this ISyntaxLanguage language) {
			if (language == null) {
				throw new ArgumentNullException(QuaneniaSoftware.Internal.StringTable.v5O(36));
			}
			// The explicit cast throws InvalidCastException if the language does not implement
			// IServiceLocator.
			return ((IServiceLocator)language).GetService<IProject>();
		}
		[SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
		public static void RegisterProject(this ISyntaxLanguage language, IProject value) {
			if (language == null) {
				throw new ArgumentNullException(QuaneniaSoftware.Internal.StringTable.v5O(36));
			}
			((IServiceLocator)language).RegisterService<IProject>(value);
		}
		[SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
		public static void UnregisterProject(this ISyntaxLanguage language) {
			if (language == null) {
				throw new ArgumentNullException(QuaneniaSoftware.Internal.StringTable.v5O(36));
			}
			((IServiceLocator)language).UnregisterService<IProject>();
		}
	}
}
