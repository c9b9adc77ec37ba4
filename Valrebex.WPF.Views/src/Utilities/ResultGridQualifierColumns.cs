/*
 * Member name that the result grid's qualifier columns use as their signal template.
 */
namespace Valrebex.WPF.Views.Utilities
{
    internal static class ResultGridQualifierColumns
    {
        public const string TemplateSignalMember = "QualifierSignal";
    }
}
