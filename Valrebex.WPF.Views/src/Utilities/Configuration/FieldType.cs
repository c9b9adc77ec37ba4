/*
 * How a configured field is shown: scalar, composed HTML, hosted plot or label.
 */
namespace Valrebex.WPF.Views.Utilities.Configuration
{
    public enum FieldType
    {
        Scalar,
        HtmlComposed,
        PlotHosted,
        Label
    }
}
