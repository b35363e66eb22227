/*
 * Describes a variable found by reflection. Code in the same assembly writes its name, declaring
 * module, type and type-expression range straight into the internal fields, and the interface
 * properties read them back.
 */
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using System.Text;

namespace QuaneniaSoftware.Internal
{
	internal class ReflectedVariable : IVariableDefinition, IReflectionDefinition
	{
		internal IModuleReference declaringModule;

		internal string name;

		internal ITypeDefinition type;

		internal TextRange typeExpressionRange;

		public IModuleReference DeclaringModule
		{
			get
			{
				return this.declaringModule;
			}
		}

		public virtual bool IsConstant
		{
			get
			{
				return false;
			}
		}

		public bool IsPublic
		{
			get
			{
				// Whether the variable is public depends on its name alone, tested by
				// ValidationHelpers.IsNotPrefixed.
				return ValidationHelpers.IsNotPrefixed(this.name);
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(StringTable.v5O(65378));
			stringBuilder.Append(this.Name);
			stringBuilder.Append(StringTable.v5O(234));
			return stringBuilder.ToString();
		}

		public ITypeDefinition Type
		{
			get
			{
				return this.type;
			}
		}

		public TextRange TypeExpressionTextRange
		{
			get
			{
				return this.typeExpressionRange;
			}
		}

		public ReflectedVariable()
		{
			// The range starts as Deleted, so a variable with no type expression reports no source
			// range.
			this.typeExpressionRange = TextRange.Deleted;
		}
	}
}
