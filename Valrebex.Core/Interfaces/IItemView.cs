namespace Valrebex.Core.Interfaces;

/// <summary>A grid row view over a model item: its properties are the grid's fields.</summary>
public interface IItemView
{
    void SetItem(object item);

    /// <summary>The colour of the field's cell; empty for none.</summary>
    System.Drawing.Color GetColor(string propertyName);
}
