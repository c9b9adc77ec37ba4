/*
 * Holds a string Value and a NewValue, both settable within the assembly.
 */
namespace ReportDesign.Views
{
    internal class ComboxCommandParament
    {
        internal string Value { get; set; }
        internal string NewValue;
    }
}
