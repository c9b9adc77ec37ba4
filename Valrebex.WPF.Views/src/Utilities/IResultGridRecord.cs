/*
 * Hands a result-grid row's result and compound to the code reading the grid.
 */
using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Utilities
{
    public interface IResultGridRecord
    {
        Result TryGetResult();
        Compound TryGetCompound();
    }
}
