using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using Fast.Model;

namespace Fast.Grid;

/// <summary>
/// Fluent one-liners on top of <see cref="GridModel"/>'s fluent builders, for the common
/// "I have a list of domain objects" case:
/// <code>
/// grid.From(orders)
///     .Col(o =&gt; o.Date,         c =&gt; c.Caption("Filled date").Width(130))
///     .Col(o =&gt; o.Instrument)
///     .Col(o =&gt; o.NotionalUsd,  c =&gt; c.AlignRight().Format("#,0"))
///     .ActionColumn(onAction: row =&gt; Edit(orders[row]));
/// </code>
/// </summary>
public static class GridFluent
{
    // The data key of each model's latest From call, so Col binds to the same entry.
    private static readonly ConditionalWeakTable<GridModel, string> DataKeys = new();

    /// <summary>Binds a collection of domain objects as rows (named entry <paramref name="dataKey"/>).</summary>
    public static GridControl From<TItem>(this GridControl grid, IList<TItem> items, string dataKey = "Items")
    {
        grid.Model.BeginUpdate();
        try
        {
            grid.Model.SetDataEntry(dataKey, items);
            DataKeys.AddOrUpdate(grid.Model, dataKey);
            grid.Model.SetDimensions(items?.Count ?? 0, grid.Model.ColumnCount);
        }
        finally { grid.Model.EndUpdate(); }
        return grid;
    }

    /// <summary>
    /// Adds a property column bound to <c>&lt;dataKey&gt;[row].&lt;Property&gt;</c>, using the data key of
    /// the latest From call (<c>Items</c> if none).
    /// </summary>
    public static GridControl Col<TItem, TProp>(this GridControl grid,
        Expression<Func<TItem, TProp>> propertySelector,
        Action<ColumnBuilder>? configure = null)
    {
        string propName = GetMemberName(propertySelector);
        // The new column goes at the current column count, so each call appends to the end.
        int col = grid.Model.ColumnCount;
        string title = Caption.Humanize(propName);
        string dataKey = DataKeys.TryGetValue(grid.Model, out var key) ? key : "Items";
        grid.Column(col, c =>
        {
            // The binding targets the entry the rows were bound to by From.
            c.Key(propName).Caption(Caption.Complete(title, null))
                .Bind(dataKey, propName)
                .Type(typeof(TProp))
                .Width(EstimateWidth(typeof(TProp)));
            // A property without a setter is shown read-only.
            var prop = typeof(TItem).GetProperty(propName);
            // Looks up the property by name on TItem. A selected member that is not a property
            // finds no property here and stays editable.
            if (prop is not null && !prop.CanWrite)
            {
                c.ReadOnly();
            }
            // Runs last, so the caller can override key, caption, width and read-only.
            configure?.Invoke(c);
        });
        return grid;
    }

    /// <summary>
    /// Quick binding: one column per public readable property of <typeparamref name="TItem"/>
    /// (or only the given ones, when property selectors are provided).
    /// </summary>
    public static GridControl Bind<TItem>(this GridControl grid,
        IList<TItem> items, params Expression<Func<TItem, object>>[] include)
    {
        grid.Model.BeginUpdate();
        try
        {
            // From opens its own nested update inside this batch.
            grid.From(items);
            var model = grid.Model;
            if (include.Length == 0)
            {
                foreach (var prop in typeof(TItem).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                             .Where(p => p.CanRead))
                {
                    int col = model.ColumnCount;
                    string propName = prop.Name, title = Caption.Humanize(propName);
                    // Each loop pass declares its own prop and propName, so every closure keeps
                    // its own property.
                    grid.Column(col, c =>
                    {
                        c.Key(propName).Caption(Caption.Complete(title, null))
                            .Bind("Items", propName).Type(prop.PropertyType)
                            .Width(EstimateWidth(prop.PropertyType));
                        if (!prop.CanWrite) c.ReadOnly();   // same as Col: no setter → read-only
                    });
                }
            }
            else
            {
                // Each selector is typed to object, so value properties arrive wrapped in a
                // Convert node. Their columns get type object and the generic width.
                foreach (var inc in include) grid.Col(inc);
            }
        }
        finally { grid.Model.EndUpdate(); }
        return grid;
    }

    /// <summary>
    /// Appends a read-only action column whose cells are <see cref="ActionCell"/>s: each row gets
    /// a button; the callback receives the clicked row index.
    /// </summary>
    public static GridControl ActionColumn(this GridControl grid, string title = "Actions",
        Action<int>? onAction = null, string label = "Edit")
    {
        int col = grid.Model.ColumnCount;
        grid.Column(col, c => c.Caption(Caption.Complete(title, null)).Width(92).Type(typeof(ActionCell)).ReadOnly());
        // Only rows present now get a button. Rows added later have no ActionCell.
        for (int r = 0; r < grid.Model.RowCount; r++)
        {
            var cell = grid.Model.GetOrCreateCell(r, col);
            cell.Value = new ActionCell(label, onAction);
            cell.HasValue = true;
        }
        // Cells are written directly, bypassing SetCellValue, so a change is raised explicitly.
        grid.Model.RaiseChanged();
        return grid;
    }

    /// <summary>Adds a row-number column (right aligned, label = running number from <paramref name="start"/>).</summary>
    public static GridControl RowNumberColumn(this GridControl grid, int start = 1, string title = "#")
    {
        int col = grid.Model.ColumnCount;
        grid.Column(col, c => c.RowNumber(start).Caption(title, title, "Row number").Width(48).AlignRight());
        return grid;
    }

    private static string GetMemberName<TItem, TProp>(Expression<Func<TItem, TProp>> expr)
    {
        var body = expr.Body;
        // Unwraps boxing so selectors returning object still resolve to the member. Any other
        // expression shape throws.
        if (body is UnaryExpression { NodeType: ExpressionType.Convert } u) body = u.Operand;
        if (body is MemberExpression { Expression: ParameterExpression or UnaryExpression { Operand: ParameterExpression } } me) return me.Member.Name;
        throw new ArgumentException("Cannot get member name from expression");
    }

    private static double EstimateWidth(Type t)
    {
        // Nullable types are sized like their underlying type. Enums and unknown types both get
        // 100.
        var underlying = Nullable.GetUnderlyingType(t) ?? t;
        if (underlying == typeof(string)) return 140;
        if (underlying == typeof(DateTime)) return 108;
        if (underlying == typeof(double) || underlying == typeof(decimal) || underlying == typeof(int) || underlying == typeof(long)) return 82;
        if (underlying == typeof(bool)) return 58;
        if (underlying.IsEnum) return 100;
        return 100;
    }
}
