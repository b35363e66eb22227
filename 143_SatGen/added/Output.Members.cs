using System;
using System.Numerics;
using System.Runtime.InteropServices;

namespace Melmevo.Gnss.SatGen;

/// <summary>
/// The span-level OR that merges the channels' generator buffers (MergeSegments), and the error path the
/// live outputs use.
/// </summary>
public abstract partial class Output
{
    /// <summary>ORs aux into inout, a vector at a time and then byte by byte (an OR repeated by the caller's
    /// fold of the remainder changes nothing).</summary>
    private static void OrSimd(in Span<byte> inout, in ReadOnlySpan<byte> aux)
    {
        var inoutVectors = MemoryMarshal.Cast<byte, Vector<byte>>(inout);
        var auxVectors = MemoryMarshal.Cast<byte, Vector<byte>>(aux);
        for (int i = 0; i < inoutVectors.Length; i++)
        {
            inoutVectors[i] |= auxVectors[i];
        }

        for (int i = inoutVectors.Length * Vector<byte>.Count; i < inout.Length; i++)
        {
            inout[i] |= aux[i];
        }
    }

    /// <summary>ORs both aux spans into inout (see the two-span form).</summary>
    private static void OrSimd(in Span<byte> inout, in ReadOnlySpan<byte> aux1, in ReadOnlySpan<byte> aux2)
    {
        var inoutVectors = MemoryMarshal.Cast<byte, Vector<byte>>(inout);
        var aux1Vectors = MemoryMarshal.Cast<byte, Vector<byte>>(aux1);
        var aux2Vectors = MemoryMarshal.Cast<byte, Vector<byte>>(aux2);
        for (int i = 0; i < inoutVectors.Length; i++)
        {
            inoutVectors[i] |= aux1Vectors[i] | aux2Vectors[i];
        }

        for (int i = inoutVectors.Length * Vector<byte>.Count; i < inout.Length; i++)
        {
            inout[i] |= (byte)(aux1[i] | aux2[i]);
        }
    }

    /// <summary>Reports the error (log, ErrorMessage, Error event) and throws it to the caller.</summary>
    private protected void ThrowExportException(Exception ex)
    {
        ReportException(ex);
        throw ex;
    }
}
