/*
 * Source names for the navigation panel's history and bookmark grid fields.
 */
namespace Valrebex.WPF.Views.Utilities
{
    internal static class NavigationPanelGridFieldCatalog
    {
        public const string HistorySource = "NavigationHistory";
        public const string BookmarkSource = "NavigationBookmark";
    }
}
