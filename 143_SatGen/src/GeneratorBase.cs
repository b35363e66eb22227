using System;
using System.Diagnostics;

/// <summary>
/// Represents an abstract base class for generators that work on a pooled byte buffer
/// and the satellite track data supplied to them.
/// </summary>
abstract class GeneratorBase : IDisposable{
/// <summary>
/// The byte buffer handed to this generator.
/// </summary>
readonly PooledBuffer<byte> buffer;

/// <summary>
/// The satellite track data this generator works on.
/// </summary>
readonly SatelliteTrackData context;

/// <summary>
/// Initializes the generator with its buffer and satellite track data.
/// </summary>
/// <param name="buffer">The byte buffer handed to the generator.</param>
/// <param name="context">The satellite track data the generator works on.</param>
private protected GeneratorBase(in PooledBuffer<byte> buffer, SatelliteTrackData context){
// Both fields are readonly and set only here, so Buffer and Context always return what the
// constructor received. The private protected constructor means only derived types in this
// assembly can build a generator.
this.buffer = buffer;
this.context = context;
}

/// <summary>
/// Gets the byte buffer handed to this generator.
/// </summary>
internal PooledBuffer<byte> Buffer{
// Lets the debugger step over this trivial getter.
[DebuggerStepThrough]
get{
return buffer;
}
}

/// <summary>
/// Gets the satellite track data this generator works on.
/// </summary>
public SatelliteTrackData Context{
[DebuggerStepThrough]
get{
return context;
}
}

/// <summary>
/// Releases the resources of the <see cref="GeneratorBase"/> instance and suppresses finalization.
/// </summary>
public void Dispose(){
Dispose(true);
// This runs only after Dispose(true) returns, so if a derived cleanup throws, a finalizer declared
// by a derived type still runs.
GC.SuppressFinalize(this);
}

/// <summary>
/// Releases the resources used by the <see cref="GeneratorBase"/> instance.
/// Derived classes override this method to perform their cleanup.
/// </summary>
/// <param name="disposing">
/// <c>true</c> when called from <see cref="Dispose()"/>.
/// </param>
protected virtual void Dispose(bool disposing){
}

/// <summary>
/// Retrieves the buffer produced by the generator.
/// </summary>
/// <returns>The produced byte buffer.</returns>
public abstract PooledBuffer<byte> GetBuffer();


/// <summary>
/// Reads the current value of the generator.
/// </summary>
/// <returns>The current value.</returns>
public abstract double ReadValue();

/// <summary>
/// Sets the value of the generator.
/// </summary>
/// <param name="value">The new value.</param>
public abstract void SetValue(double value);
}
