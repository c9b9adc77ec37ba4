// Stand-in for DevComponents.WPF.Controls.AutoCompleteMode (class) of the DevComponents WPF controls: the name under which the selector editor reads the auto-complete options, written from its caller in the report designer's copy of the controls.
namespace DevComponents.WPF.Controls
{
    public static class AutoCompleteMode
    {
        /// <summary>No auto-completion.</summary>
        public const global::DevComponents.WPF.Controls.AutoCompleteOptions None = global::DevComponents.WPF.Controls.AutoCompleteOptions.Off;
    }
}
