/*
 * Presents several type definitions as one merged type. Its base types, fields, methods and nested
 * types are the union of the members of the wrapped definitions, keyed by name. Its name is the
 * wrapped names joined by a separator. Each merged view is built on first access and cached in its
 * field, so later reads return the same collection without walking the wrapped definitions again.
 * Where two definitions share a member name, the one met first in collection order wins. The
 * composite has no module, docstring or source range of its own.
 */
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using System;
using System.Collections.Generic;
using System.Text;

namespace QuaneniaSoftware.Internal
{
	internal class CompositeTypeDefinition : ITypeDefinition, ITypeReference, IReflectionDefinition
	{
		private ITypeReferenceCollection baseTypes;

		/// <summary>
		/// The wrapped definitions are never null after construction, but the collection may hold
		/// null entries, and every merge skips them.
		/// </summary>
		private ITypeDefinitionCollection typeDefinitions;

		private IFieldDefinitionCollection fields;

		private IFunctionDefinitionCollection methods;

		private string name;

		private ITypeDefinitionCollection nestedTypes;

		public ITypeReferenceCollection BaseTypes
		{
			get
			{
				// The collection is built once, and a null field means it has not been merged yet.
				// For example, if the first definition lists base X and the second lists X and Y,
				// the result holds the first X and Y.
				if (this.baseTypes == null)
				{
					Dictionary<string, ITypeReference> strs = new Dictionary<string, ITypeReference>();
					foreach (ITypeDefinition typeDefinition in this.typeDefinitions)
					{
						if (typeDefinition == null || typeDefinition.BaseTypes.Count <= 0)
						{
							continue;
						}
						using (IEnumerator<ITypeReference> enumerator = typeDefinition.BaseTypes.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								ITypeReference value = enumerator.Current;
								// Null references, blank names and names already taken are
								// skipped, which is what makes the earliest definition win.
								if (value == null || string.IsNullOrEmpty(value.Name) || strs.ContainsKey(value.Name))
								{
									continue;
								}
								strs[value.Name] = value;
							}
						}
					}
					this.baseTypes = TypeReferenceCollection.Create(strs.Values);
				}
				return this.baseTypes;
			}
		}

		/// <summary>
		/// A merge of several types has no single module or docstring, so both of these report
		/// null.
		/// </summary>
		public IModuleReference DeclaringModule
		{
			get
			{
				return null;
			}
		}

		public string Docstring
		{
			get
			{
				return null;
			}
		}

		public IFieldDefinitionCollection Fields
		{
			get
			{
				if (this.fields == null)
				{
					Dictionary<string, IFieldDefinition> strs = new Dictionary<string, IFieldDefinition>();
					foreach (ITypeDefinition typeDefinition in this.typeDefinitions)
					{
						if (typeDefinition == null || typeDefinition.Fields.Count <= 0)
						{
							continue;
						}
						using (IEnumerator<IFieldDefinition> enumerator = typeDefinition.Fields.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								IFieldDefinition value = enumerator.Current;
								if (value == null || string.IsNullOrEmpty(value.Name) || strs.ContainsKey(value.Name))
								{
									continue;
								}
								strs[value.Name] = value;
							}
						}
					}
					this.fields = FieldDefinitionCollection.Create(strs.Values);
				}
				return this.fields;
			}
		}

		/// <summary>
		/// The composite reports itself as public whatever the wrapped definitions say.
		/// </summary>
		public bool IsPublic
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// This is virtual so a subclass can supply its own method set. The base version merges the
		/// same way as Fields, with the first name winning.
		/// </summary>
		public virtual IFunctionDefinitionCollection Methods
		{
			get
			{
				if (this.methods == null)
				{
					Dictionary<string, IFunctionDefinition> strs = new Dictionary<string, IFunctionDefinition>();
					foreach (ITypeDefinition typeDefinition in this.typeDefinitions)
					{
						if (typeDefinition == null || typeDefinition.Methods.Count <= 0)
						{
							continue;
						}
						using (IEnumerator<IFunctionDefinition> enumerator = typeDefinition.Methods.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								IFunctionDefinition value = enumerator.Current;
								if (value == null || string.IsNullOrEmpty(value.Name) || strs.ContainsKey(value.Name))
								{
									continue;
								}
								strs[value.Name] = value;
							}
						}
					}
					this.methods = FunctionDefinitionCollection.FromItems(strs.Values);
				}
				return this.methods;
			}
		}

		public string Name
		{
			get
			{
				// Null entries add no name and no separator, and the separator goes only between
				// names. So definitions A and B give A, separator, B, and an empty collection
				// gives an empty string that is cached like any other result.
				if (this.name == null)
				{
					StringBuilder stringBuilder = new StringBuilder();
					foreach (ITypeDefinition typeDefinition in this.typeDefinitions)
					{
						if (typeDefinition == null)
						{
							continue;
						}
						if (stringBuilder.Length > 0)
						{
							stringBuilder.Append(StringTable.v5O(64112));
						}
						stringBuilder.Append(typeDefinition.Name);
					}
					this.name = stringBuilder.ToString();
				}
				return this.name;
			}
		}

		public ITypeDefinitionCollection NestedTypes
		{
			get
			{
				if (this.nestedTypes == null)
				{
					Dictionary<string, ITypeDefinition> strs = new Dictionary<string, ITypeDefinition>();
					foreach (ITypeDefinition typeDefinition in this.typeDefinitions)
					{
						if (typeDefinition == null || typeDefinition.NestedTypes.Count <= 0)
						{
							continue;
						}
						using (IEnumerator<ITypeDefinition> enumerator = typeDefinition.NestedTypes.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								ITypeDefinition value = enumerator.Current;
								if (value == null || string.IsNullOrEmpty(value.Name) || strs.ContainsKey(value.Name))
								{
									continue;
								}
								strs[value.Name] = value;
							}
						}
					}
					this.nestedTypes = TypeDefinitionCollection.Create(strs.Values);
				}
				return this.nestedTypes;
			}
		}

		/// <summary>
		/// TextRange.Deleted marks that the composite has no location in any source text.
		/// </summary>
		public TextRange TextRange
		{
			get
			{
				return TextRange.Deleted;
			}
		}

		public CompositeTypeDefinition(ITypeDefinitionCollection typeDefinitions)
		{
			// A null collection is rejected so the merging getters can enumerate it without a
			// check.
			if (typeDefinitions == null)
			{
				throw new ArgumentNullException(StringTable.v5O(65260));
			}
			this.typeDefinitions = typeDefinitions;
		}

		/// <summary>
		/// The merged name and the count of wrapped definitions, with null entries counted, are
		/// wrapped in fixed text from the string table.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(StringTable.v5O(65288));
			stringBuilder.Append(this.Name);
			stringBuilder.Append(StringTable.v5O(64112));
			stringBuilder.Append(this.typeDefinitions.Count);
			stringBuilder.Append(StringTable.v5O(65346));
			return stringBuilder.ToString();
		}
	}
}
