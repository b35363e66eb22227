/*
 * Carries the result of resolving a name to a field: the field definition, the name it was reached
 * under, and the caller's type and instance flag. The constructor rejects a null field and falls
 * back to the field's own name when none is given.
 */
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using System;
namespace QuaneniaSoftware.Internal {
	internal class FieldResolverResult : ResolverResultBase, IFieldResolverResult, IResolverResult {
		private string name;
		private ITypeDefinition type;
		private bool typeIsInstance;
		private IFieldDefinition fieldDefinition;
		public FieldResolverResult(IFieldDefinition field, string name, ITypeDefinition type, bool typeIsInstance) {
			InternalUtilities.Initialize();
			if (field == null) {
				throw new ArgumentNullException(StringTable.v5O(166));
			}
			Field = field;
			// A null name falls back to field.Name, so Clone(null) and an unnamed construction
			// both end up with the field's own name.
			this.name = name ?? field.Name;
			this.type = type;
			this.typeIsInstance = typeIsInstance;
		}
		public override IResolverResult Clone(string newName) {
			// A null newName keeps the current Name, so the clone differs only when a new name is
			// supplied.
			return new FieldResolverResult(Field, newName ?? Name, Type, TypeIsInstance);
		}
		public IFieldDefinition Field {
			get {
				return fieldDefinition;
			}
			private set {
				fieldDefinition = value;
			}
		}
		public override ResolverResultKind Kind {
			get {
				return ResolverResultKind.Field;
			}
		}
		public override string Name {
			get {
				return name;
			}
		}
		public override string ToString() {
			return StringTable.v5O(180) + Name + StringTable.v5O(234);
		}
		public override ITypeDefinition Type {
			get {
				return type;
			}
		}
		public override bool TypeIsInstance {
			get {
				return typeIsInstance;
			}
		}
	}
}
