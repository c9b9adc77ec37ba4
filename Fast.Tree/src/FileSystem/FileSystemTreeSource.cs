using System.IO;

namespace Fast.Tree.FileSystem;

/// <summary>
/// Tree nodes over the file system: the drives (or one root folder), then folders before files,
/// each sorted by name. Hidden and system entries and folders that cannot be read are left out.
/// </summary>
public sealed class FileSystemTreeSource
{
    /// <summary>The folder the tree starts at; empty starts at the drives.</summary>
    public string RootPath { get; private set; } = string.Empty;

    public void SetRootPath(string? path) => RootPath = path ?? string.Empty;

    /// <summary>The full path a node stands for, or null for no node.</summary>
    public static string? GetPath(TreeNode? node) => node?.Tag as string;

    public IReadOnlyList<TreeNode> BuildRoots()
    {
        if (!string.IsNullOrWhiteSpace(RootPath) && Directory.Exists(RootPath))
            return new[] { FolderNode(Path.GetFullPath(RootPath), displayFullPath: true) };
        return DriveInfo.GetDrives()
            .Where(d => d.IsReady)
            .Select(d => FolderNode(d.RootDirectory.FullName, displayFullPath: true))
            .ToList();
    }

    /// <summary>The entries of a folder node, read off the UI thread.</summary>
    public Task<IReadOnlyList<TreeNode>> LoadChildrenAsync(TreeNode node) =>
        Task.Run<IReadOnlyList<TreeNode>>(() => ReadFolder(GetPath(node)));

    /// <summary>
    /// Expands the tree down to <paramref name="path"/> and returns the row index of its node, or
    /// null when the path is not under the tree's roots or does not exist.
    /// </summary>
    public async Task<int?> ExpandPathAsync(TreeModel model, string path)
    {
        if (model.Roots.Count == 0)
            model.SetRoots(BuildRoots());
        var target = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        IReadOnlyList<TreeNode> level = model.Roots;
        while (true)
        {
            var next = level.FirstOrDefault(n => GetPath(n) is { } p && IsSameOrParent(p, target));
            if (next is null)
                return null;
            if (PathEquals(GetPath(next)!, target))
                return model.IndexOf(next) is var index and >= 0 ? index : null;
            await model.ExpandAsync(next).ConfigureAwait(true);
            level = next.Children;
        }
    }

    private static IReadOnlyList<TreeNode> ReadFolder(string? folder)
    {
        if (string.IsNullOrEmpty(folder))
            return Array.Empty<TreeNode>();
        try
        {
            var dir = new DirectoryInfo(folder);
            var visible = dir.EnumerateFileSystemInfos()
                .Where(e => (e.Attributes & (FileAttributes.Hidden | FileAttributes.System)) == 0)
                .ToList();
            return visible.OfType<DirectoryInfo>().OrderBy(d => d.Name, StringComparer.CurrentCultureIgnoreCase)
                .Select(d => FolderNode(d.FullName, displayFullPath: false))
                .Concat(visible.OfType<FileInfo>().OrderBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase)
                    .Select(f => new TreeNode(f.Name, f.FullName)))
                .ToList();
        }
        catch (Exception e) when (e is UnauthorizedAccessException or IOException or System.Security.SecurityException)
        {
            return Array.Empty<TreeNode>();
        }
    }

    private static TreeNode FolderNode(string fullPath, bool displayFullPath)
    {
        var name = displayFullPath ? fullPath : Path.GetFileName(fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        return new TreeNode(string.IsNullOrEmpty(name) ? fullPath : name, fullPath, hasChildren: true);
    }

    private static bool IsSameOrParent(string candidate, string target)
    {
        var parent = candidate.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        if (PathEquals(parent, target))
            return true;
        // A drive root such as "C:\" trims to "C:"; the separator is put back before the prefix test.
        return target.StartsWith(parent + Path.DirectorySeparatorChar, OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
    }

    private static bool PathEquals(string a, string b) =>
        string.Equals(a.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), b,
            OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
}
