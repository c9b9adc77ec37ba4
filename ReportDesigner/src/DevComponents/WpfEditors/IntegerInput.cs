/*
 * Numeric input whose value is a nullable integer, visible only inside the assembly.
 */
using System.ComponentModel;

namespace DevComponents.WpfEditors
{
    [DefaultEvent("ValueChanged"), DesignTimeVisible(false)]
    public class IntegerInput : InputNumericControl
    {
        internal int? Value { get; set; }
    }
}
