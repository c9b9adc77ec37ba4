/*
 * Pairs a file path with a pinned flag and prints as the path.
 */
namespace Fast.Model;

public readonly record struct FileName(string Path, bool IsPinned = false)
{
    public override string ToString() => Path;
}
