using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace GalriRel;

internal sealed class Buf
{
    public readonly byte[] B;
    public int I;
    /// <summary>
    /// A null array becomes empty, so Left is 0 and every read throws truncated.
    /// </summary>
    public Buf(byte[] b) => B = b ?? [];
    public int Left => B.Length - I;
    public static Buf File(string path)
    {
        var b = System.IO.File.ReadAllBytes(path);
        // An empty file yields null rather than an empty Buf.
        return b.Length != 0 ? new Buf(b) : null;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int I32()
    {
        Need(4);
        // ReadUnaligned allows any offset and uses the machine's byte order.
        int v = System.Runtime.CompilerServices.Unsafe.ReadUnaligned<int>(in B[I]);
        I += 4;
        return v;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public byte U8() { Need(1); return B[I++]; }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Flag() => U8() != 0;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public double F64()
    {
        Need(8);
        double v = System.Runtime.CompilerServices.Unsafe.ReadUnaligned<double>(in B[I]);
        I += 8;
        return v;
    }
    // Copies n unmanaged values from the stream.
    public T[] Blit<T>(int n) where T : unmanaged
    {
        if (n <= 0) return [];
        int w = System.Runtime.CompilerServices.Unsafe.SizeOf<T>();
        // Comparing n with Left / w instead of n * w avoids overflow; with w 8 and Left 20, at
        // most 2 values fit. The uint casts also reject a negative n.
        if ((uint)n > (uint)(Left / w)) throw new InvalidDataException("truncated");
        int bytes = n * w;
        // Left uninitialized because the copy below overwrites every element.
        var a = GC.AllocateUninitializedArray<T>(n, false);
        B.AsSpan(I, bytes).CopyTo(System.Runtime.InteropServices.MemoryMarshal.AsBytes(a.AsSpan()));
        I += bytes;
        return a;
    }
    public string Str()
    {
        // The prefix is a byte count and the bytes are decoded as UTF-8.
        int n = U7();
        if (n == 0) return "";
        Need(n);
        var s = System.Text.Encoding.UTF8.GetString(B, I, n);
        I += n;
        return s;
    }
    public void SkipStr() { int n = U7(); Need(n); I += n; }
    /// <summary>
    /// Scan and Polar decode the prefixed text straight from the buffer span without building a
    /// string.
    /// </summary>
    public int Scan() { int n = U7(); Need(n); int m = Io.Scan(B.AsSpan(I, n)); I += n; return m; }
    public int Polar() { int n = U7(); Need(n); int m = Io.Polar(B.AsSpan(I, n)); I += n; return m; }
    public void Skip(int n) { Need(n); I += n; }
    public void SkipPeak()
    {
        // The up-front check covers 108 fixed bytes plus the 4-byte count. Then come n 8-byte
        // values and 40 more bytes, so n 3 moves 108 + 4 + 24 + 40 = 176 bytes; a count of zero or
        // less skips no values.
        Need(112);
        I += 108;
        int n = I32();
        if (n > 0) Skip(n * 8);
        Skip(40);
    }
    /// <summary>
    /// Each byte contributes its low 7 bits, least significant group first, while its high bit says
    /// another byte follows. Bytes 0x96 0x01 give 22 + (1 &lt;&lt; 7) = 150, and reading a sixth
    /// byte throws.
    /// </summary>
    private int U7()
    {
        int v = 0, s = 0;
        byte b;
        do
        {
            Need(1);
            b = B[I++];
            v |= (b & 0x7f) << s;
            if (s > 28) throw new InvalidDataException("bad 7-bit");
            s += 7;
        } while ((b & 0x80) != 0);
        return v;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void Need(int n) { if ((uint)n > (uint)Left) throw new InvalidDataException("truncated"); }
}

internal static class Io
{
    public static int Scan(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return 0;
        }
        return Scan(Encoding.UTF8.GetBytes(s));
    }

    /// <summary>
    /// Each comma-separated token is trimmed and mapped to one flag, and the flags are ORed: "Scan,
    /// MultipleReaction" gives ScanType.Scan | ScanType.Mrm. Unknown or empty tokens add 0.
    /// </summary>
    public static int Scan(ReadOnlySpan<byte> s)
    {
        int flags = 0;
        while (s.Length > 0)
        {
            int i = s.IndexOf((byte)',');
            var part = i < 0 ? s : s[..i];
            flags |= OneScan(Trim(part));
            if (i < 0) break;
            s = s[(i + 1)..];
        }
        return flags;
    }
    /// <summary>
    /// Null or empty text gives 0 here, while the span overload maps empty input to Positive.
    /// </summary>
    public static int Polar(string s) => string.IsNullOrEmpty(s) ? 0 : Polar(Encoding.UTF8.GetBytes(s));
    /// <summary>
    /// Matching is exact and case-sensitive; any other text becomes Positive.
    /// </summary>
    public static int Polar(ReadOnlySpan<byte> s)
    {
        s = Trim(s);
        if (s.SequenceEqual("Negative"u8)) return Polarity.Negative;
        if (s.SequenceEqual("Unassigned"u8)) return Polarity.Unassigned;
        if (s.SequenceEqual("Mixed"u8)) return Polarity.Mixed;
        return Polarity.Positive;
    }
    public static readonly int[] PolarTry = [Polarity.Positive, Polarity.Negative, Polarity.Mixed];
    /// <summary>
    /// Bytes up to 32, the control characters and space, count as whitespace.
    /// </summary>
    private static ReadOnlySpan<byte> Trim(ReadOnlySpan<byte> s)
    {
        while (s.Length > 0 && s[0] <= 32) s = s[1..];
        while (s.Length > 0 && s[^1] <= 32) s = s[..^1];
        return s;
    }
    /// <summary>
    /// The length is tested first so each comparison runs only against names of matching size.
    /// </summary>
    private static int OneScan(ReadOnlySpan<byte> p) => p.Length switch
    {
        3 when p.SequenceEqual("All"u8) => ScanType.All,
        4 when p.SequenceEqual("Scan"u8) => ScanType.Scan,
        5 when p.SequenceEqual("AllMS"u8) => ScanType.AllMs,
        6 when p.SequenceEqual("AllMSN"u8) => ScanType.AllMsn,
        8 when p.SequenceEqual("TotalIon"u8) => ScanType.TotalIon,
        10 when p.SequenceEqual("ProductIon"u8) => ScanType.ProductIon,
        11 when p.SequenceEqual("SelectedIon"u8) => ScanType.Sim,
        11 when p.SequenceEqual("NeutralLoss"u8) => ScanType.NeutralLoss,
        11 when p.SequenceEqual("NeutralGain"u8) => ScanType.NeutralGain,
        12 when p.SequenceEqual("PrecursorIon"u8) => ScanType.PrecursorIon,
        16 when p.SequenceEqual("MultipleReaction"u8) => ScanType.Mrm,
        18 when p.SequenceEqual("HighResolutionScan"u8) => ScanType.HighResolutionScan,
        _ => 0,
    };
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Near(double[] x, double t)
    {
        if (x == null || x.Length == 0) return -1;
        int i = Array.BinarySearch(x, t);
        if (i >= 0) return i;
        i = ~i;
        if (i >= x.Length) return x.Length - 1;
        if (i <= 0) return 0;
        return Math.Abs(x[i] - t) < Math.Abs(x[i - 1] - t) ? i : i - 1;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Floor(double[] x, double v)
    {
        if (x.Length == 0 || v < x[0]) return -1;
        if (v > x[^1]) return x.Length - 1;
        int i = Array.BinarySearch(x, v);
        return i < 0 ? ~i - 1 : i;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Ceil(double[] x, double v)
    {
        if (x.Length == 0 || v > x[^1]) return -1;
        if (v < x[0]) return 0;
        int i = Array.BinarySearch(x, v);
        return i < 0 ? ~i : i;
    }
    /// <summary>
    /// Gives inclusive indices of the values inside [lo, hi]. When the window falls between two
    /// samples, snap picks the nearer one: x [1,2,4], lo 2.5 and hi 3 give a 2 and b 1, and 0.5
    /// &lt; 1 makes both 1.
    /// </summary>
    public static bool Span(double[] x, double lo, double hi, bool snap, out int a, out int b)
    {
        a = Ceil(x, lo);
        b = Floor(x, hi);
        if (snap && a > b && b >= 0 && a >= 0)
        {
            if (lo - x[b] < x[a] - hi) a = b; else b = a;
        }
        return a >= 0 && b >= a;
    }
    public static bool Slice(double[] x, float[] y, Window t, out double[] xo, out float[] yo)
    {
        if (x == null || y == null || x.Length == 0)
        {
            xo = [];
            yo = [];
            return false;
        }
        // x and y are paired only up to the shorter length, so b is clamped when y is shorter than
        // x.
        int n = Math.Min(x.Length, y.Length);
        int a = 0, b = n - 1;
        if (t.HasValue)
        {
            if (!Span(x, t.Start, t.End, false, out a, out b) || a >= n)
            {
                xo = [];
                yo = [];
                return false;
            }
            if (b >= n) b = n - 1;
        }
        int m = b - a + 1;
        if (a == 0 && m == n)
        {
            // The whole range returns the input arrays themselves, so writes to the outputs change
            // the inputs.
            xo = x;
            yo = y;
            return true;
        }
        xo = GC.AllocateUninitializedArray<double>(m);
        yo = GC.AllocateUninitializedArray<float>(m);
        x.AsSpan(a, m).CopyTo(xo);
        y.AsSpan(a, m).CopyTo(yo);
        return true;
    }

    /// <summary>
    /// Sorts the caller's list in place and compacts it at the front, so the list is altered:
    /// [3,1,3,2] becomes [1,2,3,3] with n 3, giving [1,2,3].
    /// </summary>
    public static double[] Unique(List<double> src)
    {
        if (src == null || src.Count == 0) return [];
        src.Sort();
        int n = 1;
        for (int i = 1; i < src.Count; i++)
            if (src[i] != src[n - 1]) src[n++] = src[i];
        var a = GC.AllocateUninitializedArray<double>(n);
        src.CopyTo(0, a, 0, n);
        return a;
    }

    // Distinct values in ascending order for any enumeration.
    // A List<double> is sorted in place; any other source is copied into a list first.
    // The result is a fresh array.
    public static double[] Unique(IEnumerable<double> src)
    {
        if (src is List<double> list) return Unique(list);
        var l = new List<double>();
        foreach (double v in src) l.Add(v);
        return Unique(l);
    }
    // Unsorted HashSet<double> to an ascending exact-size array,
    // a single copy followed by an in-place sort.
    public static double[] Sorted(HashSet<double> set)
    {
        if (set == null || set.Count == 0) return [];
        var a = GC.AllocateUninitializedArray<double>(set.Count);
        set.CopyTo(a);
        Array.Sort(a);
        return a;
    }

    public static void Spec(Dictionary<double, float> d, out double[] mz, out float[] y)
    {
        if (d == null || d.Count == 0)
        {
            mz = [];
            y = [];
            return;
        }
        mz = GC.AllocateUninitializedArray<double>(d.Count);
        y = GC.AllocateUninitializedArray<float>(d.Count);
        int n = 0;
        foreach (var kv in d)
        {
            mz[n] = kv.Key;
            y[n] = kv.Value;
            n++;
        }
        // Sorting with y as the items array keeps each intensity with its m/z.
        Array.Sort(mz, y);
    }

    /// <summary>
    /// Only the first n entries are kept; they are sorted by m/z and duplicate m/z values merged.
    /// </summary>
    public static void Spec(ref double[] mz, ref float[] y, int n)
    {
        if (n <= 0)
        {
            mz = [];
            y = [];
            return;
        }
        if (n != mz.Length)
        {
            Array.Resize(ref mz, n);
            Array.Resize(ref y, n);
        }
        if (n > 1) Array.Sort(mz, y);
        Merge(ref mz, ref y);
    }

    /// <summary>
    /// Needs mz in ascending order; adjacent equal m/z values are summed. mz [100,100,101] with y
    /// [1,2,5] becomes [100,101] with [3,5], and the arrays are replaced only when they shrink.
    /// </summary>
    public static void Merge(ref double[] mz, ref float[] y)
    {
        int n = mz.Length;
        if (n <= 1) return;
        int co = 0;
        for (int i = 1; i < n; i++)
        {
            if (mz[i] == mz[co]) y[co] += y[i];
            else { co++; mz[co] = mz[i]; y[co] = y[i]; }
        }
        co++;
        if (co == n) return;
        Array.Resize(ref mz, co);
        Array.Resize(ref y, co);
    }

    // Adds src into dest element-wise (in place), vectorized across lanes
    // with a scalar tail.
    public static void Add(Span<float> dest, ReadOnlySpan<float> src)
    {
        // src needs at least dest.Length elements.
        int n = dest.Length, i = 0;
        if (System.Numerics.Vector.IsHardwareAccelerated && n >= System.Numerics.Vector<float>.Count)
        {
            int last = n - System.Numerics.Vector<float>.Count;
            for (; i <= last; i += System.Numerics.Vector<float>.Count)
            {
                var d = new System.Numerics.Vector<float>(dest.Slice(i));
                var u = new System.Numerics.Vector<float>(src.Slice(i));
                (d + u).CopyTo(dest.Slice(i));
            }
        }
        while (i < n) { dest[i] += src[i]; i++; }
    }

    // Sums values across vector lanes, then adds the scalar tail.
    public static float Sum(ReadOnlySpan<float> s)
    {
        int n = s.Length;
        if (n == 0) return 0;
        int i = 0;
        float sum = 0;
        if (System.Numerics.Vector.IsHardwareAccelerated && n >= System.Numerics.Vector<float>.Count)
        {
            var acc = System.Numerics.Vector<float>.Zero;
            int last = n - System.Numerics.Vector<float>.Count;
            for (; i <= last; i += System.Numerics.Vector<float>.Count)
                acc += new System.Numerics.Vector<float>(s.Slice(i));
            // Lane-wise summation adds in a different order than a plain loop, so the float result
            // can differ in the last bits.
            sum = System.Numerics.Vector.Sum(acc);
        }
        while (i < n) sum += s[i++];
        return sum;
    }

    // Lowest index i with a[i] >= lo; a.Length when none qualifies.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int LowerBound(double[] a, double lo)
    {
        // Unlike Ceil, this returns the first of equal values and never -1.
        int lo2 = 0, hi = a.Length;
        while (lo2 < hi)
        {
            int mid = (lo2 + hi) >> 1;
            if (a[mid] < lo) lo2 = mid + 1; else hi = mid;
        }
        return lo2;
    }
}

// Per-thread scratch buffer reused across the scans a thread processes.
internal sealed class Bag
{
    public double[] Mz = new double[64];
    public float[] Y = new float[64];
    public int N;
    [ThreadStatic]
    private static Bag t_bag;
    public static Bag Rent()
    {
        var b = t_bag ?? new Bag();
        t_bag = null;
        b.N = 0;
        return b;
    }
    /// <summary>
    /// Bags grown beyond 65536 entries are dropped rather than cached, and the next Rent on the
    /// thread starts again at 64.
    /// </summary>
    public static void Return(Bag b) { if (b.Mz.Length <= 1 << 16) t_bag = b; }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Add(double m, float v)
    {
        // Zero and negative intensities are ignored; capacity doubles when full.
        if (v <= 0) return;
        if (N == Mz.Length)
        {
            Array.Resize(ref Mz, N << 1);
            Array.Resize(ref Y, N << 1);
        }
        Mz[N] = m;
        Y[N] = v;
        N++;
    }
    public bool Finish(out double[] mz, out float[] y)
    {
        if (N == 0)
        {
            mz = [];
            y = [];
            return false;
        }
        // Copies out the first N points so the bag's buffers stay reusable; N is not reset here,
        // only by Rent.
        mz = Mz.AsSpan(0, N).ToArray();
        y = Y.AsSpan(0, N).ToArray();
        Io.Spec(ref mz, ref y, mz.Length);
        return mz.Length != 0;
    }
    /// <summary>
    /// Touches only the first N intensities, which are the points added since Rent.
    /// </summary>
    public void Scale(float s)
    {
        for (int i = 0; i < N; i++) Y[i] *= s;
    }
}
