// Stand-in for DevComponents.WPF.Controls.PinMode (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public static class PinMode
    {
        /// <summary>A column that is not pinned.</summary>
        public const global::DevComponents.WPF.Controls.ColumnPin None = global::DevComponents.WPF.Controls.ColumnPin.NotPinned;
    }
}
