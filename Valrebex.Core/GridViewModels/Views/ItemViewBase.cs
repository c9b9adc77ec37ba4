using System.Drawing;
using Valrebex.Core.Interfaces;

namespace Valrebex.GridViewModels.Views;

/// <summary>A row view over one model item; an item of another type leaves the view empty.</summary>
public abstract class ItemViewBase<T> : IItemView where T : class
{
    protected T? Item { get; private set; }

    public virtual void SetItem(object item) => Item = item as T;

    public virtual Color GetColor(string propertyName) => Color.Empty;

    /// <summary>A finite value, else null (an empty cell).</summary>
    protected static double? Finite(double value) => double.IsFinite(value) ? value : null;

    protected static double? Finite(double? value) => value is double v && double.IsFinite(v) ? v : null;
}
