/*
 * Holds variable definitions in a synchronized list, with a name index built on the first lookup
 * by name. FromEnumerable copies a sequence into a new collection and marks it read-only. When the
 * sequence is null or empty it returns the shared read-only Empty instance instead, so no new
 * object is made for no input.
 */
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaneniaSoftware.Internal
{
	internal class VariableDefinitionCollection : SimpleSynchronizedCollection<IVariableDefinition>, IVariableDefinitionCollection, IObservableCollection<IVariableDefinition>, IList<IVariableDefinition>, ICollection<IVariableDefinition>, IEnumerable<IVariableDefinition>, System.Collections.IEnumerable
	{
		/// <summary>
		/// The name index is built lazily by GetVariablesByName and stays null until the first
		/// lookup by name.
		/// </summary>
		private IDictionary<string, IVariableDefinition> variablesByName;

		public static readonly IVariableDefinitionCollection Empty;

		private bool isReadOnly;

		internal static IVariableDefinitionCollection FromEnumerable(IEnumerable<IVariableDefinition> variables)
		{
			// For example, null or an empty list both return Empty, while three variables give a
			// new read-only collection of three.
			if (variables != null && Enumerable.Any<IVariableDefinition>(variables))
			{
				VariableDefinitionCollection collection = new VariableDefinitionCollection();
				foreach (IVariableDefinition variableDefinition in variables)
				{
					collection.Add(variableDefinition);
				}
				collection.SetReadOnly(true);
				return collection;
			}
			return VariableDefinitionCollection.Empty;
		}

		private IDictionary<string, IVariableDefinition> GetVariablesByName()
		{
			IDictionary<string, IVariableDefinition> strs = this.variablesByName;
			if (strs == null)
			{
				strs = new Dictionary<string, IVariableDefinition>();
				using (IEnumerator<IVariableDefinition> enumerator = base.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						IVariableDefinition variableDefinition = enumerator.Current;
						// Variables without a name cannot be looked up, so they are left out. When
						// names repeat, the later item overwrites the earlier one.
						if (variableDefinition.Name == null)
						{
							continue;
						}
						strs[variableDefinition.Name] = variableDefinition;
					}
				}
				this.variablesByName = strs;
			}
			return strs;
		}

		internal bool GetReadOnly()
		{
			return this.isReadOnly;
		}

		internal void SetReadOnly(bool value)
		{
			this.isReadOnly = value;
		}

		public override bool IsReadOnly
		{
			get
			{
				return this.GetReadOnly();
			}
		}

		public IVariableDefinition this[string name]
		{
			get
			{
				// A null name throws, while an unknown name returns null rather than throwing.
				if (name == null)
				{
					throw new ArgumentNullException(StringTable.v5O(3494));
				}
				IVariableDefinition variableDefinition = null;
				this.GetVariablesByName().TryGetValue(name, out variableDefinition);
				return variableDefinition;
			}
		}

		public VariableDefinitionCollection()
		{
		}

		/// <summary>
		/// The static constructor creates the one Empty instance and marks it read-only before any
		/// use.
		/// </summary>
		static VariableDefinitionCollection()
		{
			VariableDefinitionCollection collection = new VariableDefinitionCollection();
			collection.SetReadOnly(true);
			VariableDefinitionCollection.Empty = collection;
		}
	}
}
