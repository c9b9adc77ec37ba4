/*
 * Delegates picking the next catalog color, given the colors already in use, to
 * CatalogColors.PickNext.
 */
using Valrebex.Core.Models.Method;

namespace Valrebex.WPF.Views.Utilities;

internal static class ItemViewFieldColorSupport
{
    public static string PickNextCatalogColor(IEnumerable<string> usedColors)
    {
        return CatalogColors.PickNext(usedColors);
    }
}
