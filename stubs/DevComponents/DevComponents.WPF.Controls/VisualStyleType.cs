// Stand-in for DevComponents.WPF.Controls.VisualStyleType (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public static class VisualStyleType
    {
        /// <summary>No explicit visual style: the control keeps its default look.</summary>
        public const global::DevComponents.WPF.Controls.VisualStyle None = global::DevComponents.WPF.Controls.VisualStyle.Default;
    }
}
