/*
 * Builds the read-only reference lists a designer shows: the spreadsheet engine's built-in
 * functions, the registered functions merged with workbook names, and the column names exposed by
 * view types. The last two lists are built once, on first use, and cached for the life of the
 * process. The built-in list is rebuilt on every call because it depends on the engine of the
 * control passed in. Column names come from reflection and are deduplicated through a set shared
 * with a fixed group of extra fields. Every list is sorted case-insensitively and returned as an
 * array.
 */
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using Valrebex.Core.Attributes;
using Spreado.Functions.Metadata;
using Spreado.Functions.Registration;
using Spreado.Workbooks;
using System.Reflection;

namespace Spreado.Design;

public static class ReferenceCatalog
{
    /// <summary>
    /// Filled by CreateValrebexFunctionsAndNames on first access; Lazy's default mode is
    /// thread-safe, so concurrent first callers receive the same list.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<ValrebexReferenceInfo>> ValrebexFunctionsAndNames =
        new Lazy<IReadOnlyList<ValrebexReferenceInfo>>(CreateValrebexFunctionsAndNames);

    private static readonly Lazy<IReadOnlyList<NameInfo>> ValrebexNames =
        new Lazy<IReadOnlyList<NameInfo>>(CreateValrebexNames);

    public static IReadOnlyList<FunctionInfo> GetBuiltInFunctions(BelnoRex spread)
    {
        // If spread is null or its workbook is not a Workbook, engine stays null and every entry
        // falls back to its normalized enum name with an empty category.
        var workbook = spread?.Workbook as Workbook;
        FormulaEngine? engine = workbook?.FormulaEngine;

        var items = new List<FunctionInfo>();
        foreach (string name in Enum.GetNames(typeof(BuiltinFunction)))
        {
            // Enum members whose names begin with an underscore are left out of the catalog.
            if (name.StartsWith("_", StringComparison.Ordinal))
            {
                continue;
            }

            // Enum names cannot contain dots, so underscores stand in for them: a member X_Y is
            // looked up first as "X.Y", then under its raw name.
            string normalized = name.Replace('_', '.');
            Function? function = null;
            if (engine is not null)
            {
                function = TryGetFunction(engine, normalized) ?? TryGetFunction(engine, name);
            }

            // The engine's own spelling is preferred, so the description lookup uses the same name
            // the engine reports.
            var resolvedName = function?.Name ?? normalized;
            items.Add(new FunctionInfo(
                resolvedName,
                function?.Category.ToString() ?? string.Empty,
                FunctionDescriptions.GetDescription(resolvedName)));
        }

        return items
            .OrderBy(static item => item.Name, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    public static IReadOnlyList<ValrebexReferenceInfo> GetValrebexFunctionsAndNames()
    {
        return ValrebexFunctionsAndNames.Value;
    }

    public static IReadOnlyList<NameInfo> GetValrebexNames()
    {
        return ValrebexNames.Value;
    }

    /// <summary>
    /// Any exception from the engine lookup counts as "not found", so one unknown name cannot abort
    /// the whole catalog.
    /// </summary>
    private static Function? TryGetFunction(FormulaEngine engine, string name)
    {
        try
        {
            return engine.GetFunction(name);
        }
        catch
        {
            return null;
        }
    }

    private static IReadOnlyList<ValrebexReferenceInfo> CreateValrebexFunctionsAndNames()
    {
        // The capacity is the sum of both sources, which exactly fits the entries added below.
        var items = new List<ValrebexReferenceInfo>(
            FunctionRegistry.DesignerEntries.Length + WorkbookNames.All.Length);

        foreach (var fn in FunctionRegistry.DesignerEntries)
        {
            items.Add(FunctionEntry(fn.Name, fn.Usage));
        }

        foreach (var name in WorkbookNames.All)
        {
            items.Add(NameEntry(name));
        }

        // Kind is either "Function" or "Name", and "Function" sorts before "Name", so functions
        // come first and each group is ordered by name.
        return items
            .OrderBy(static item => item.Kind, StringComparer.OrdinalIgnoreCase)
            .ThenBy(static item => item.Name, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    private static IReadOnlyList<NameInfo> CreateValrebexNames()
    {
        var items = new List<NameInfo>();
        // The PropertyKey comparer decides which (source, property) pairs count as duplicates; the
        // first view that adds a pair keeps it.
        var seen = new HashSet<(string Source, string Property)>(ReferenceNameDescriptions.PropertyKey);

        foreach (var (source, viewType) in ReferenceNameDescriptions.EnumerateSpreadoViews())
        {
            AddViewColumns(items, seen, source, viewType);
        }

        // These fixed fields are added after the views, so a view column with the same key takes
        // precedence over them.
        AddSmpKeySumGroupFields(items, seen);

        return items
            .OrderBy(static item => item.Source, StringComparer.OrdinalIgnoreCase)
            .ThenBy(static item => item.Property, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    private static ValrebexReferenceInfo FunctionEntry(string name, string usage)
    {
        return new ValrebexReferenceInfo(name, "Function", ValrebexFunctionDescriptions.GetSummary(name), usage);
    }

    private static ValrebexReferenceInfo NameEntry(string name)
    {
        return new ValrebexReferenceInfo(name, "Name", ValrebexFunctionDescriptions.GetSummary(name), string.Empty);
    }

    private static void AddViewColumns(
        IList<NameInfo> items,
        HashSet<(string Source, string Property)> seen,
        string source,
        Type viewType)
    {
        // Only public, readable instance properties are considered, and indexers are excluded by
        // the index-parameter check.
        foreach (var property in viewType.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                     .Where(static property => property.CanRead && property.GetIndexParameters().Length == 0))
        {
            var column = property.GetCustomAttribute<ColumnAttribute>();
            // Because of short-circuiting, seen.Add runs only for properties that carry
            // ColumnAttribute, so unmarked properties never reserve a key.
            if (column is null || !seen.Add((source, property.Name)))
            {
                continue;
            }

            var tooltip = property.GetCustomAttribute<ToolTipAttribute>()?.Value;
            // The tooltip may be null when the property has no ToolTipAttribute.
            var resolved = ReferenceNameDescriptions.Resolve(source, property.Name, tooltip);
            items.Add(new NameInfo(source, property.Name, resolved));
        }
    }

    private static void AddSmpKeySumGroupFields(IList<NameInfo> items, HashSet<(string Source, string Property)> seen)
    {
        foreach (var property in new[] { "SmpKey", "SumGroup", "Selected", "Reject" })
        {
            if (seen.Add(("SmpKeySumGroup", property)))
            {
                items.Add(new NameInfo(
                    "SmpKeySumGroup",
                    property,
                    ReferenceNameDescriptions.Resolve("SmpKeySumGroup", property, null)));
            }
        }
    }
}
