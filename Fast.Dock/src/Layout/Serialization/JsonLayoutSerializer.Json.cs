using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Fast.Dock.Layout.Serialization;

/// <summary>The JSON side of <see cref="JsonLayoutSerializer"/>: snapshot text in and out.</summary>
public sealed partial class JsonLayoutSerializer
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    internal static string WriteSnapshot(LayoutSnapshot snapshot) => JsonSerializer.Serialize(snapshot, JsonOptions);

    /// <summary>Reads a saved layout; text that holds no layout object throws.</summary>
    internal static LayoutSnapshot ReadSnapshot(string json) =>
        JsonSerializer.Deserialize<LayoutSnapshot>(json, JsonOptions)
        ?? throw new InvalidDataException("The layout file holds no layout.");

    internal static LayoutSnapshot ReadSnapshot(ReadOnlySpan<byte> utf8Json)
    {
        // A UTF-8 byte order mark (a hand-edited file) is skipped.
        if (utf8Json.StartsWith("\uFEFF"u8))
        {
            utf8Json = utf8Json[3..];
        }

        return JsonSerializer.Deserialize<LayoutSnapshot>(utf8Json, JsonOptions)
               ?? throw new InvalidDataException("The layout file holds no layout.");
    }

    /// <summary>
    /// The distinct content ids of a saved layout, in file order: docked, auto-hidden, floating and
    /// hidden contents alike, so a host can build their views before the layout is loaded.
    /// </summary>
    public static IEnumerable<string> CollectContentIds(byte[] layoutBytes)
    {
        var snapshot = ReadSnapshot(layoutBytes);
        var ids = new List<string>();
        var seen = new HashSet<string>(StringComparer.Ordinal);

        void Visit(LayoutSnapshotNode? node)
        {
            if (node is null)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(node.ContentId) && seen.Add(node.ContentId))
            {
                ids.Add(node.ContentId);
            }

            Visit(node.Root);
            foreach (var child in node.Children ?? Enumerable.Empty<LayoutSnapshotNode>())
            {
                Visit(child);
            }
        }

        Visit(snapshot.RootPanel);
        Visit(snapshot.TopSide);
        Visit(snapshot.RightSide);
        Visit(snapshot.LeftSide);
        Visit(snapshot.BottomSide);
        foreach (var node in (snapshot.FloatingWindows ?? new()).Concat(snapshot.Hidden ?? new()))
        {
            Visit(node);
        }

        return ids;
    }
}
