namespace QuaneniaSoftware.Internal;

using System;
using System.Collections;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Ast;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Utility;

/// <summary>
/// Represents a collection of modules defined within a project.
/// </summary>
internal class ActiveModuleCollection : KeyedSynchronizedCollection<IModuleDefinition>, IActiveModuleCollection
{
	/// <summary>
	/// Initialize a new instance of the <see cref="ActiveModuleCollection"/> class.
	/// </summary>
	/// <param name="project">The <see cref="IProject"/> associated with this collection.</param>
	/// <exception cref="ArgumentNullException"><paramref name="project"/> is <see langword="null"/>.</exception>
	public ActiveModuleCollection(IProject project) {
		if (project == null)
			throw new ArgumentNullException(nameof(project));

		this.project = project;
	}

	/// <summary>
	/// Adds the module resolved from the specified <see cref="CompilationUnit"/> to the collection.
	/// </summary>
	/// <param name="moduleKey">The canonical module key being referenced (e.g. <c>foo.bar</c>).</param>
	/// <param name="compilationUnit">The <see cref="CompilationUnit"/> for the module to resolve.</param>
	/// <returns>The resolved <see cref="IModuleDefinition"/>, or <see langword="null"/> if the module could not be resolved.</returns>
	/// <exception cref="ArgumentNullException"><paramref name="moduleKey"/> or <paramref name="compilationUnit"/> is
	/// <see langword="null"/>.</exception>
	public IModuleDefinition Add(string moduleKey, CompilationUnit compilationUnit) {
		if (moduleKey == null)
			throw new ArgumentNullException(nameof(moduleKey));
		if (compilationUnit == null)
			throw new ArgumentNullException(nameof(compilationUnit));

		// Without a resolver no module can be loaded, so this returns null instead of throwing.
		if ((this.project == null) || (this.project.Resolver == null))
			return null;

		var moduleDef = this.project.Resolver.LoadAndResolveModule(moduleKey, compilationUnit, true);
		if (moduleDef != null)
			lock (((ICollection)this).SyncRoot)
				this.Add(moduleDef);

		return moduleDef;
	}

	/// <summary>
	/// Occurs after an item is added to the collection, removing any earlier item with the same key.
	/// </summary>
	/// <param name="index">The zero-based index at which item was inserted.</param>
	/// <param name="newItem">The object that was inserted.</param>
	protected override void OnItemAdded(int index, IModuleDefinition newItem) {
		// addingIndex holds the position of an older module with the same key, found in
		// OnItemAdding; removing it here keeps one module per key, with the newest copy winning.
		if (this.addingIndex != -1) {
			// The bounds check avoids removing past the end if the collection changed between the
			// two hooks.
			if (this.addingIndex < this.Count)
				this.RemoveAt(this.addingIndex);
			// Reset so a later add with no duplicate removes nothing.
			this.addingIndex = -1;
		}

		base.OnItemAdded(index, newItem);
	}

	/// <summary>
	/// Occurs before an item is added to the collection.
	/// </summary>
	/// <param name="index">The zero-based index at which item should be inserted.</param>
	/// <param name="newItem">The object to insert.</param>
	/// <exception cref="ArgumentNullException"><paramref name="newItem"/> is <see langword="null"/>.</exception>
	protected override void OnItemAdding(int index, IModuleDefinition newItem) {
		if (newItem == null)
			throw new ArgumentNullException(nameof(newItem));

		// Look up any existing module with the same key before the new one is inserted.
		this.addingIndex = this.IndexOf(newItem.Key);
		// Inserting at or before the old item shifts it down by one. For example, an old item at
		// index 2 with the new one inserted at 0 ends up at index 3.
		if ((this.addingIndex != -1) && (index <= this.addingIndex))
			this.addingIndex++;

		base.OnItemAdding(index, newItem);
	}

	private int addingIndex = -1;
	private IProject project;
}
