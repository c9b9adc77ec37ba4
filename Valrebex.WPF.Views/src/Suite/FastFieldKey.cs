/*
 * Keys a property on a named source object, compared by value.
 */
namespace Valrebex.WPF.Views.Suite;

public readonly record struct FastFieldKey(string SourceObjectName, string PropertyName)
{
    /// <summary>
    /// Dot-joined, so ("a.b","c") and ("a","b.c") print alike.
    /// </summary>
    public string Identity => $"{SourceObjectName}.{PropertyName}";

    public override string ToString() => Identity;
}
