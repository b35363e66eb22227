/*
 * Gives models a Dispose pattern in which the public Dispose runs the guarded Dispose(bool) once,
 * and that calls the DisposeModel hook subclasses override to release their own resources.
 */
namespace Melmevo.SatGen.Core
{
	using System;
	using Melmevo.Utilities;

	/// <summary>
	/// A base class to provide <see cref="INotifyPropertyChanged"/> implementation.
	/// </summary>
	public abstract partial class BaseModel : BasePropertyChanged, IDisposable
	{
		/// <summary>
		/// Set on the first Dispose(bool) call so that later calls do nothing.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Initialises a new instance of the <see cref="BaseModel"/> class.
		/// </summary>
		protected BaseModel()
		{
		}

		/// <summary>
		/// Disposes of unmanaged resources as required.
		/// </summary>
		/// <param name="disposing">
		/// <see langword="true"/> to explicitly dispose of all unmanaged resources, <see langword="false"/> to allow unmanaged resource's to be disposed during garbage collection.
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			// This guard makes repeated Dispose calls no-ops, so DisposeModel runs at most once.
			if (!this.disposed)
			{
				if (disposing)
				{
					this.DisposeModel();
				}

				this.disposed = true;
			}
		}

		/// <summary>
		/// Disposes of the model.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			// Tells the garbage collector not to run a finalizer, because cleanup has already
			// happened.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes of the model's own resources.
		/// </summary>
		protected virtual void DisposeModel()
		{
		}
	}
}
