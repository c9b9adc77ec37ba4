/*
 * Turns a list of names into a one-column spill array, and turns an empty list into a single blank
 * cell rather than a zero-size array.
 */
using GrapeCity.CalcEngine;

namespace Spreado.Functions.Abstractions;

internal static class SpillResults
{
    public static IValuesArray CreateEmpty(IValue result)
    {
        var items = result.CreateValuesArray(1, 1);
        items[0, 0].SetValue(string.Empty, true);
        return items;
    }

    public static void SetNameColumn(IValue result, IEnumerable<string> names)
    {
        var list = names as IReadOnlyList<string> ?? names.ToList();
        // An empty input still spills exactly one blank cell.
        if (list.Count == 0)
        {
            result.SetValue(CreateEmpty(result));
            return;
        }

        var items = result.CreateValuesArray(list.Count, 1);
        for (var i = 0; i < list.Count; i++)
            items[i, 0].SetValue(list[i], true);

        result.SetValue(items);
    }
}
