/*
 * Supplies shared context locations that decide whether a resolver result may appear at a given
 * place in Python code. Each static property creates its location on first read and caches it in
 * its own field. The three import locations accept only module or package results. The bound-name,
 * comment, literal-string and unknown locations accept nothing. The class is abstract and has only
 * static members, so it is used through these properties alone.
 */
using System.Diagnostics.CodeAnalysis;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Ast;

namespace QuaneniaSoftware.Text.Languages.Python {
	public abstract class PythonContextLocations {
		private static IPythonContextLocation boundName;
		private static IPythonContextLocation comment;
		private static IPythonContextLocation fromImportIdentifier;
		private static IPythonContextLocation fromImportName;
		private static IPythonContextLocation importName;
		private static IPythonContextLocation literalString;
		private static IPythonContextLocation unknown;
		public static IPythonContextLocation BoundName {
			get {
				if (boundName == null) {
					boundName = new NeverAllowedContextLocation();
				}
				return boundName;
			}
		}
		public static IPythonContextLocation Comment {
			get {
				if (comment == null) {
					comment = new NeverAllowedContextLocation();
				}
				return comment;
			}
		}
		public static IPythonContextLocation FromImportIdentifier {
			get {
				if (fromImportIdentifier == null) {
					// FromImportIdentifier, FromImportName and ImportName each cache a separate
					// ModuleImportLocation, so they behave the same yet stay distinct objects that
					// reference comparison can tell apart.
					fromImportIdentifier = new ModuleImportLocation();
				}
				return fromImportIdentifier;
			}
		}
		public static IPythonContextLocation FromImportName {
			get {
				if (fromImportName == null) {
					fromImportName = new ModuleImportLocation();
				}
				return fromImportName;
			}
		}
		public static IPythonContextLocation ImportName {
			get {
				if (importName == null) {
					importName = new ModuleImportLocation();
				}
				return importName;
			}
		}
		public static IPythonContextLocation LiteralString {
			get {
				if (literalString == null) {
					literalString = new NeverAllowedContextLocation();
				}
				return literalString;
			}
		}
		public static IPythonContextLocation Unknown {
			get {
				if (unknown == null) {
					unknown = new NeverAllowedContextLocation();
				}
				return unknown;
			}
		}
		/// <summary>
		/// Rejects every result, null included, so a location built from it never allows any
		/// completion or resolution.
		/// </summary>
		internal class NeverAllowedContextLocation : IPythonContextLocation {
			public bool IsAllowed(QuaneniaSoftware.Text.Languages.Python.Resolution.IResolverResult result) {
				return false;
			}
			public NeverAllowedContextLocation() {
				QuaneniaSoftware.Internal.InternalUtilities.Initialize();
			}
		}
		internal class ModuleImportLocation : IPythonContextLocation {
			public bool IsAllowed(QuaneniaSoftware.Text.Languages.Python.Resolution.IResolverResult result) {
				// The 'is' tests are false for null, so a null result is rejected as well as any
				// kind other than module or package.
				return result is QuaneniaSoftware.Text.Languages.Python.Resolution.IModuleResolverResult || result is QuaneniaSoftware.Text.Languages.Python.Resolution.IPackageResolverResult;
			}
			public ModuleImportLocation() {
				QuaneniaSoftware.Internal.InternalUtilities.Initialize();
			}
		}
	}
}
