/*
 * Checks JsonLayoutSerializer against one sample dock layout. Workspace builds a snapshot with a
 * docked panel tree, an auto-hide side, a floating window and hidden tools, including one content
 * id that appears twice and one blank id. Tests write it to JSON, then read it back as a tree or
 * scan its bytes for content ids, and check that input without a layout throws.
 */
using System.Text;
using Fast.Dock.Layout.Serialization;

namespace Fast.Dock.Tests;

public class LayoutSnapshotJsonTests
{
    /// <summary>
    /// The id is used as the title too, unchanged even when blank.
    /// </summary>
    static LayoutSnapshotNode Tool(string? id) => new() { Kind = "tool", ContentId = id, Title = id };

    /// <summary>
    /// "Grid|Samples" is docked in the top pane and again in the floating window; the hidden "   "
    /// tool has a blank id.
    /// </summary>
    static LayoutSnapshot Workspace() => new()
    {
        SchemaVersion = 1,
        RootPanel = new LayoutSnapshotNode
        {
            Kind = "panel",
            Orientation = "Vertical",
            Children = new()
            {
                new() { Kind = "toolPane", Name = "Top", Children = new() { Tool("Grid|Samples"), Tool("Grid|Results") } },
                new()
                {
                    Kind = "panel",
                    Orientation = "Horizontal",
                    Children = new() { new() { Kind = "documentPane", ShowHeader = false, Children = new() { new() { Kind = "document", ContentId = "Report|Main" } } } }
                }
            }
        },
        LeftSide = new LayoutSnapshotNode { Kind = "anchorSide", Children = new() { new() { Kind = "anchorGroup", Children = new() { Tool("Tree|Files") } } } },
        TopSide = new LayoutSnapshotNode { Kind = "anchorSide" },
        FloatingWindows = new()
        {
            new() { Kind = "toolFloatingWindow", Root = new() { Kind = "toolPaneGroup", Children = new() { new() { Kind = "toolPane", Children = new() { Tool("Chart|Peak"), Tool("Grid|Samples") } } } } }
        },
        Hidden = new() { Tool("Log|Messages"), Tool("   ") }
    };

    [Fact]
    public void CollectContentIds_finds_every_content_of_a_saved_layout_once_in_file_order()
    {
        // The ids are collected from the UTF-8 bytes of the written file.
        var bytes = Encoding.UTF8.GetBytes(JsonLayoutSerializer.WriteSnapshot(Workspace()));

        var ids = JsonLayoutSerializer.CollectContentIds(bytes).ToList();

        // Docked, auto-hidden, floating and hidden views are all prebuilt; a repeated id and a blank id are not.
        Assert.Equal(new[] { "Grid|Samples", "Grid|Results", "Report|Main", "Tree|Files", "Chart|Peak", "Log|Messages" }, ids);
    }

    [Fact]
    public void Written_layout_leaves_unset_values_out_and_reads_back_the_same_tree()
    {
        var json = JsonLayoutSerializer.WriteSnapshot(Workspace());

        // Unset values are left out, so on load the new element keeps its own default.
        Assert.DoesNotContain("null", json);
        // DockWidth is never set in Workspace, so it must not appear.
        Assert.DoesNotContain("dockWidth", json);

        var back = JsonLayoutSerializer.ReadSnapshot(json);
        var pane = back.RootPanel!.Children![0];
        Assert.Equal("Top", pane.Name);
        Assert.Equal(new[] { "Grid|Samples", "Grid|Results" }, pane.Children!.Select(c => c.ContentId));
        // ShowHeader = false is a set value, so it survives the round trip.
        Assert.False(back.RootPanel.Children[1].Children![0].ShowHeader);
        // TopSide had no children, so Children stays null after reading.
        Assert.Null(back.TopSide!.Children);
        Assert.Equal("toolPaneGroup", back.FloatingWindows![0].Root!.Kind);
    }

    [Fact]
    public void A_hand_edited_file_with_a_byte_order_mark_still_reads()
    {
        // Prepends the UTF-8 byte order mark to the written JSON.
        var bytes = Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(JsonLayoutSerializer.WriteSnapshot(Workspace()))).ToArray();

        Assert.Contains("Log|Messages", JsonLayoutSerializer.CollectContentIds(bytes));
    }

    [Theory]
    [InlineData("null")]
    [InlineData("{\"rootPanel\": ")]
    public void A_file_without_a_layout_throws_so_the_loader_can_set_it_aside(string text)
    {
        // LoadSettings catches the failure, renames the file to .corrupt and builds the default layout.
        var ex = Record.Exception(() => JsonLayoutSerializer.CollectContentIds(Encoding.UTF8.GetBytes(text)).ToList());

        // Either exception type counts as a rejection; the message shows the type actually thrown,
        // or nothing when no exception occurred.
        Assert.True(ex is InvalidDataException or System.Text.Json.JsonException, ex?.GetType().Name);
    }
}
