/*
 * Which reference values a method update previews, and whether it covers selected or all analytes.
 */
namespace Valrebex.WPF.Views.Utilities
{
    public enum MethodReferenceUpdatePreviewKind
    {
        RetentionTime,
        QualifierPercent
    }

    internal enum MethodReferenceUpdateScope
    {
        SelectedAnalytes,
        AllAnalytes
    }
}
