/*
 * Reinterprets a value's memory as elements of another type, either as a read-only span or as a
 * reference to one element; lengths and indexes count TTarget elements and are not checked against
 * the source's size.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal sealed class SpanHelper
{
    internal static ReadOnlySpan<TTarget> AsReadOnlySpan<TSource, TTarget>(in TSource source, int length)
    {
        return MemoryMarshal.CreateReadOnlySpan(ref Unsafe.As<TSource, TTarget>(ref Unsafe.AsRef(in source)), length);
    }

    internal static ref TTarget ElementRefAt<TSource, TTarget>(ref TSource source, int index)
    {
        return ref Unsafe.Add<TTarget>(ref Unsafe.As<TSource, TTarget>(ref source), index);

    }

}
