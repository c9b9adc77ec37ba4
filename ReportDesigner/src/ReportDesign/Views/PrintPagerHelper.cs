namespace ReportDesign.Views
{
    /// <summary>
    /// What the print preview's header and footer loaders are handed about the page being shown.
    /// </summary>
    internal class PrintPagerHelper
    {
    }
}
