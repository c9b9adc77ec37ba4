using System.Windows;

namespace Fast.Wpf
{
    /// <summary>
    /// Provider of the area of the title bar where pane tools can
    /// live (right side of the bar, left of the caption/close buttons).
    /// </summary>
    public interface IPaneTitleToolsHost
    {
        /// <summary>Shell-managed slot in the title bar.</summary>
        FrameworkElement TitleToolsSlot { get; }

        /// <summary>
        /// Logical bar width available to place tools, after resizing
        /// the caption/close buttons.
        /// </summary>
        double AvailableToolsWidth { get; }

        /// <summary>
        /// Whether the pane should dock its titlebar tools for this container.
        /// </summary>
        bool CanHostTitleTools { get; }

        /// <summary>
        /// True when the pane replaces the native WPF caption region.
        /// </summary>
        bool UsesTitleBarChrome { get; }

        /// <summary>
        /// True when the pane belongs to the shell-active document/container.
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// Active/native-title state or available tool space changed.
        /// </summary>
        event System.EventHandler HostingStateChanged;
    }

    /// <summary>
    /// Content capable of reporting its shell activation changes.
    /// </summary>
    public interface IActiveContentHost
    {
        /// <summary>
        /// Whether the hosted content participates in the shell-active document state.
        /// </summary>
        bool IsContentActive { get; }

        /// <summary>
        /// Active state or active-state eligibility changed.
        /// </summary>
        event System.EventHandler IsContentActiveChanged;
    }
}
