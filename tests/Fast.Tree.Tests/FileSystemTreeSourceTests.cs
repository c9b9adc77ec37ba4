/*
 * Tests FileSystemTreeSource with a TreeModel over a temporary folder tree created in the
 * constructor. Tree wires the model's child loader to the source and sets the roots.
 * ExpandPathAsync opens folders down to a path and returns the visible row of that path. The tree
 * holds folders, files, a dot file and a file whose name sorts before the folders.
 */
using Fast.Tree;
using Fast.Tree.FileSystem;

namespace Fast.Tree.Tests;

public sealed class FileSystemTreeSourceTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "fast-tree-" + Guid.NewGuid().ToString("N"));

    public FileSystemTreeSourceTests()
    {
        Directory.CreateDirectory(Path.Combine(_root, "b-data", "run1"));
        Directory.CreateDirectory(Path.Combine(_root, "a-methods"));
        File.WriteAllText(Path.Combine(_root, "b-data", "run1", "sample.d"), "x");
        File.WriteAllText(Path.Combine(_root, "b-data", "notes.txt"), "x");
        File.WriteAllText(Path.Combine(_root, "b-data", ".hidden"), "x");
        File.WriteAllText(Path.Combine(_root, "0-readme.txt"), "x");
    }

    public void Dispose() => Directory.Delete(_root, recursive: true);

    private (FileSystemTreeSource Source, TreeModel Model) Tree()
    {
        var source = new FileSystemTreeSource();
        source.SetRootPath(_root);
        // Children load on demand through the source, so nothing below the roots is read until a
        // node expands.
        var model = new TreeModel { LoadChildrenAsync = source.LoadChildrenAsync };
        model.SetRoots(source.BuildRoots());
        return (source, model);
    }

    [Fact]
    public async Task ExpandPathAsync_opens_the_folders_down_to_a_file_and_returns_its_row()
    {
        var (source, model) = Tree();
        var file = Path.Combine(_root, "b-data", "run1", "sample.d");

        // The returned value is an index into VisibleNodes.
        var row = await source.ExpandPathAsync(model, file);

        Assert.NotNull(row);
        // The row must hold the requested file; row 0 is the root itself, which is why the order
        // check skips it.
        Assert.Equal(file, FileSystemTreeSource.GetPath(model.VisibleNodes[row!.Value]));
        // Folders come before files, each sorted by name; hidden entries are left out.
        Assert.Equal(new[] { "a-methods", "b-data", "run1", "sample.d", "notes.txt", "0-readme.txt" },
            model.VisibleNodes.Skip(1).Select(n => n.Text));
    }

    [Fact]
    public async Task ExpandPathAsync_returns_null_for_a_path_outside_the_tree_or_missing()
    {
        var (source, model) = Tree();

        // The temp folder is the parent of the root, so it lies outside the tree.
        Assert.Null(await source.ExpandPathAsync(model, Path.GetTempPath()));
        // A missing file inside an existing folder also gives null.
        Assert.Null(await source.ExpandPathAsync(model, Path.Combine(_root, "b-data", "gone.txt")));
    }

    [Fact]
    public async Task Collapsing_a_folder_hides_its_rows_and_expanding_again_does_not_reload()
    {
        var (source, model) = Tree();
        await source.ExpandPathAsync(model, Path.Combine(_root, "b-data", "notes.txt"));
        var data = model.VisibleNodes.Single(n => n.Text == "b-data");
        var loads = 0;
        // Counting starts only after the first expansion, so only later loads are counted.
        model.LoadChildrenAsync = node => { loads++; return source.LoadChildrenAsync(node); };

        model.Collapse(data);
        Assert.DoesNotContain(model.VisibleNodes, n => n.Text == "notes.txt");

        await model.ExpandAsync(data);
        Assert.Contains(model.VisibleNodes, n => n.Text == "notes.txt");
        // Children loaded once are kept, so expanding again triggers no load.
        Assert.Equal(0, loads);
    }
}
