using System.IO;
using System.Text;
using Fast.Dock.Layout;

namespace Fast.Dock.Layout.Serialization;

/// <summary>Arguments of <see cref="JsonLayoutSerializer.LayoutSerializationCallback"/>.</summary>
public sealed class LayoutSerializationCallbackEventArgs : EventArgs
{
    public LayoutSerializationCallbackEventArgs(LayoutContent model, object? content)
    {
        Model = model;
        Content = content;
    }

    /// <summary>The restored tab; its Content is not set yet.</summary>
    public LayoutContent Model { get; }

    /// <summary>The view to show in the tab; preset to the view the dock held under the same content id.</summary>
    public object? Content { get; set; }

    /// <summary>Drops the tab from the restored layout.</summary>
    public bool Cancel { get; set; }
}

/// <summary>Saves a dock control's layout as JSON and restores it.</summary>
public sealed partial class JsonLayoutSerializer
{
    public JsonLayoutSerializer(DockControl manager)
    {
        Manager = manager ?? throw new ArgumentNullException(nameof(manager));
    }

    public DockControl Manager { get; }

    /// <summary>Raised for every restored tab that has a content id, so the host can hand in its view.</summary>
    public event EventHandler<LayoutSerializationCallbackEventArgs>? LayoutSerializationCallback;

    public void Serialize(Stream stream)
    {
        using var writer = new StreamWriter(stream, new UTF8Encoding(false), leaveOpen: true);
        Serialize(writer);
    }

    public void Serialize(TextWriter writer)
    {
        writer.Write(WriteSnapshot(LayoutSnapshotMapper.ToSnapshot(Manager.Layout)));
        writer.Flush();
    }

    public void Deserialize(Stream stream)
    {
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        Apply(ReadSnapshot(buffer.ToArray()));
    }

    public void Deserialize(TextReader reader) => Apply(ReadSnapshot(reader.ReadToEnd()));

    /// <summary>
    /// Builds the saved tree, hands each tab its view, and only then replaces the manager's layout,
    /// so a file that fails to parse leaves the current layout as it was.
    /// </summary>
    private void Apply(LayoutSnapshot snapshot)
    {
        var root = LayoutSnapshotMapper.FromSnapshot(snapshot);
        var current = Manager.Layout?.Descendents().OfType<LayoutContent>()
            .Where(c => c.Content is not null && !string.IsNullOrWhiteSpace(c.ContentId))
            .GroupBy(c => c.ContentId!, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.First().Content, StringComparer.Ordinal)
            ?? new Dictionary<string, object?>(StringComparer.Ordinal);

        foreach (var model in root.Descendents().OfType<LayoutContent>().ToList())
        {
            object? content = null;
            if (model.ContentId is not null)
            {
                current.TryGetValue(model.ContentId, out content);
            }

            var args = new LayoutSerializationCallbackEventArgs(model, content);
            if (model.ContentId is not null)
            {
                LayoutSerializationCallback?.Invoke(this, args);
            }

            // A tab with no view (or one the host refused) is left out of the restored layout.
            if (args.Cancel || args.Content is null)
            {
                model.Parent?.RemoveChild(model);
                continue;
            }

            model.Content = args.Content;
        }

        root.CollectGarbage();
        Manager.Layout = root;
    }
}
