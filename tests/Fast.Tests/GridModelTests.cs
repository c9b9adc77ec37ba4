/*
 * Exercises GridModel through a minimal IFluentGrid holder. Bound wires a list of Sample objects
 * into the model by data key and property, Samples builds the rows, and View reads one column in
 * view order. Assertions therefore see the sorted order, while edits address model rows. Tests
 * cover sorting (nulls, mixed numbers, natural text, stable resorts, merged rows), header-click
 * cycling, deleting rows, refused edits and batched change events.
 */
using Fast.Model;

namespace Fast.Tests;

public class GridModelTests
{
    // The grid control of 011 is the IFluentGrid the program uses; this holder stands in for it.
    sealed class Grid : IFluentGrid<Grid>
    {
        public GridModel Model { get; } = new();
    }

    sealed class Sample
    {
        public string Name { get; set; } = "";
        public double? Amount { get; set; }
        public int Level { get; set; }
    }

    /// <summary>
    /// Each column reads and writes one property of the objects in the "Items" list; the row count
    /// follows the list.
    /// </summary>
    static Grid Bound(List<Sample> items) => new Grid()
        .Data(new Dictionary<string, object?> { ["Items"] = items })
        .Dimensions(items.Count, 3)
        .Column(0, c => c.Key("Name").Caption("Sample name").Bind("Items", "Name"))
        .Column(1, c => c.Key("Amount").Bind("Items", "Amount"))
        .Column(2, c => c.Key("Level").Bind("Items", "Level"));

    static List<Sample> Samples(params (string Name, double? Amount, int Level)[] rows) =>
        rows.Select(r => new Sample { Name = r.Name, Amount = r.Amount, Level = r.Level }).ToList();

    /// <summary>
    /// Each view row is mapped by the model, so the result is in display order, not list order.
    /// </summary>
    static object?[] View(Grid grid, int col) =>
        Enumerable.Range(0, grid.Model.RowCount).Select(r => grid.Model.GetCellValueAtView(r, col)).ToArray();

    [Fact]
    public void Sorted_view_follows_an_edit_made_through_it()
    {
        var items = Samples(("B", 3, 0), ("C", 1, 0), ("A", 2, 0));
        // Ascending by Amount: C (1), A (2), B (3).
        var grid = Bound(items).Sort(s => s.By("Amount"));
        Assert.Equal(["C", "A", "B"], View(grid, 0));

        // The editor hands text to the model; view row 2 is sample B.
        Assert.True(grid.Model.SetCellValue(grid.Model.ViewToModelRow(2), 1, "0"));

        // The edit reaches the bound object: B's Amount is now 0.
        Assert.Equal(0d, items[0].Amount);
        // The sorted view reorders at once, putting B first.
        Assert.Equal(["B", "C", "A"], View(grid, 0));
    }

    [Fact]
    public void Sort_puts_nulls_first_compares_numbers_by_value_and_text_naturally()
    {
        // Cell (1, 0) is never set and reads as null.
        var grid = new Grid().Dimensions(4, 2)
            .Cell(0, 0, c => c.Value(3)).Cell(2, 0, c => c.Value(2.5)).Cell(3, 0, c => c.Value(10L))
            .Column(1, c => c.Caption("Vial"))
            .Cell(0, 1, c => c.Value("Vial 10")).Cell(1, 1, c => c.Value("vial 2"))
            .Cell(2, 1, c => c.Value("Vial 1")).Cell(3, 1, c => c.Value("Vial 3"));

        grid.Sort(s => s.By(0));
        // Null sorts first; int, double and long compare by numeric value.
        Assert.Equal([null, 2.5, 3, 10L], View(grid, 0));
        grid.Sort(s => s.By(0, ascending: false));
        Assert.Equal([10L, 3, 2.5, null], View(grid, 0));

        // "vial" finds the column captioned "Vial", so the caption match ignores case.
        grid.Sort(s => s.By("vial"));
        // Natural order compares the digits as numbers and ignores case: 1, 2, 3, 10.
        Assert.Equal(["Vial 1", "vial 2", "Vial 3", "Vial 10"], View(grid, 1));
        grid.Options(o => o.NaturalSort(false));
        // Without natural sort the text compares character by character, so "Vial 10" precedes
        // "vial 2"; case is still ignored.
        Assert.Equal(["Vial 1", "Vial 10", "vial 2", "Vial 3"], View(grid, 1));

        // A key that matches no column is rejected.
        Assert.Throws<ArgumentException>(() => grid.Sort(s => s.By("Missing")));
    }

    [Fact]
    public void Resort_breaks_ties_by_the_previous_view_and_keeps_merged_rows_together()
    {
        var grid = Bound(Samples(("D", 0, 2), ("C", 0, 1), ("B", 0, 2), ("A", 0, 1)));
        grid.Sort(s => s.By("Name"));
        Assert.Equal(["A", "B", "C", "D"], View(grid, 0));
        grid.Sort(s => s.By("Level"));
        // Ties on Level keep the previous name order: A before C at level 1, B before D at level
        // 2.
        Assert.Equal(["A", "C", "B", "D"], View(grid, 0));

        var merged = Bound(Samples(("R0", 0, 2), ("R1", 0, 1), ("R2", 0, 1), ("R3", 0, 0)))
            .Merge(0, 0, 2, 1)
            .Sort(s => s.By("Level"));
        // R0 and R1 are merged and move as one block, even though their levels differ.
        Assert.Equal(["R3", "R2", "R0", "R1"], View(merged, 0));
    }

    [Fact]
    public void Deleting_a_row_keeps_cells_set_beyond_a_dense_reset()
    {
        var grid = new Grid();
        // Sizes the dense storage for 2 rows of 1 column before the grid grows to 4 rows.
        grid.Model.ResetColumnStructure(2, 1);
        grid.Dimensions(4, 1).Cell(0, 0, c => c.Value("A")).Cell(3, 0, c => c.Value("D"));

        // Row 1 was never set; removing it shifts D from row 3 to row 2 and leaves the unset row 2
        // as null.
        grid.Model.DeleteRow(1);

        Assert.Equal(["A", null, "D"], View(grid, 0));
    }

    [Fact]
    public void Header_clicks_cycle_the_sort_and_do_nothing_when_sorting_is_off()
    {
        var grid = Bound(Samples(("B", 1, 2), ("A", 2, 1)));
        GridModel m = grid.Model;

        // Each click on the same column cycles through ascending, descending, then no sort.
        m.ToggleSort(0, append: false);
        Assert.Equal(["A", "B"], View(grid, 0));
        m.ToggleSort(0, append: false);
        Assert.Equal(["B", "A"], View(grid, 0));
        m.ToggleSort(0, append: false);
        Assert.Empty(m.SortDescriptors);

        m.ToggleSort(1, append: false);
        // Appending adds column 2 as the second priority.
        m.ToggleSort(2, append: true);
        Assert.Equal(2, m.GetSortInfo(2)?.Priority);
        m.ToggleSort(1, append: true);
        // Two appended clicks take column 1 through descending to off, leaving only column 2
        // ascending.
        m.ToggleSort(1, append: true);
        Assert.Equal([new SortDescriptor(2, true)], m.SortDescriptors);

        grid.Options(o => o.AllowSort(false));
        // With sorting disabled the click changes nothing.
        m.ToggleSort(0, append: false);
        Assert.Equal([new SortDescriptor(2, true)], m.SortDescriptors);
    }

    [Fact]
    public void Edits_are_refused_when_read_only_or_not_convertible()
    {
        var items = Samples(("A", 1, 1));
        var grid = Bound(items)
            .Column(0, c => c.ReadOnly())
            .Column(3, c => c.RowNumber())
            .Column("Note", c => { });
        GridModel m = grid.Model;
        m.SetDataEntry("Note", new List<string> { "from data" });

        // Refused in turn: the read-only column, text that is not a number, null for a
        // non-nullable int, and the row-number column.
        Assert.False(m.SetCellValue(0, 0, "Z"));
        Assert.False(m.SetCellValue(0, 1, "abc"));
        Assert.False(m.SetCellValue(0, 2, null));
        Assert.False(m.SetCellValue(0, 3, 5));
        // The refused edits left the object unchanged.
        Assert.Equal(("A", 1d, 1), (items[0].Name, items[0].Amount, items[0].Level));

        // Null is accepted for the nullable Amount.
        Assert.True(m.SetCellValue(0, 1, null));
        Assert.Null(items[0].Amount);

        // An inline value, even null, shadows the column key's data entry.
        Assert.Equal("from data", m.GetCellValue(0, 4));
        Assert.True(m.SetCellValue(0, 4, null));
        Assert.Null(m.GetCellValue(0, 4));

        // A grid-wide read-only option refuses edits even on an editable column.
        grid.Options(o => o.ReadOnly());
        Assert.False(m.SetCellValue(0, 2, "7"));
        Assert.Equal(1, items[0].Level);
    }

    [Fact]
    public void Edits_inside_a_batch_are_announced_once_after_it()
    {
        var grid = Bound(Samples(("A", 1, 0), ("B", 2, 0))).Sort(s => s.By("Amount"));
        var edits = new List<(int, int, object?)>();
        int changed = 0;
        grid.Model.CellValueEdited += (r, c, v) => edits.Add((r, c, v));
        grid.Model.Changed += () => changed++;

        grid.Batch(g =>
        {
            g.Model.SetCellValue(0, 1, "5");
            g.Model.SetCellValue(1, 2, "3");
            // Inside the batch no edit event is raised yet.
            Assert.Empty(edits);
        });

        // After the batch both edits arrive in order with the text as given, Changed fires once,
        // and the view resorts: A's Amount of 5 puts B (2) first.
        Assert.Equal([(0, 1, (object?)"5"), (1, 2, "3")], edits);
        Assert.Equal(1, changed);
        Assert.Equal(["B", "A"], View(grid, 0));
    }
}
