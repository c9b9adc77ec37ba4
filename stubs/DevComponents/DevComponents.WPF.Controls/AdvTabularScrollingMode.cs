// Stand-in for DevComponents.WPF.Controls.AdvTabularScrollingMode (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public static class AdvTabularScrollingMode
    {
        /// <summary>Plain scrolling (not item by item).</summary>
        public const global::DevComponents.WPF.Controls.ScrollMode None = global::DevComponents.WPF.Controls.ScrollMode.Normal;
    }
}
