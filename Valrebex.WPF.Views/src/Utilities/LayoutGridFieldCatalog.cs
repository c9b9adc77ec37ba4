/*
 * Source object name for grid fields that list layout presets.
 */
namespace Valrebex.WPF.Views.Utilities
{
    internal static class LayoutGridFieldCatalog
    {
        public const string SourceObjectName = "LayoutPreset";
    }
}
