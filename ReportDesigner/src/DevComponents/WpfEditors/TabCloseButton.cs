using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WpfEditors
{
    #region class TabCloseButton
    /// <summary>
    /// Close button for a tab header; IsActive gives the template a flag for styling the button of
    /// the active tab.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class TabCloseButton : Button
    {
        #region Methods

        static TabCloseButton()
        {
            IsActiveProperty =
                DependencyProperty.Register("IsActive", typeof(bool), typeof(TabCloseButton),
                    new FrameworkPropertyMetadata((object)false, FrameworkPropertyMetadataOptions.AffectsRender));

            // Needed so the button picks up the theme style defined for TabCloseButton and not the
            // plain Button style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TabCloseButton), new FrameworkPropertyMetadata(typeof(TabCloseButton)));
        }
        #endregion

        #region Properties

        #region IsActiveProperty
        public static readonly DependencyProperty IsActiveProperty;
        public bool IsActive
        {
            get
            {
                return (bool)GetValue(IsActiveProperty);
            }
            set
            {
                SetValue(IsActiveProperty, value);
            }
        }
        #endregion

        #endregion
    }
    #endregion

    #region class TabCloseButtonStateKeys
    /// <summary>
    /// Stores the state keys for the super tab close button.
    /// </summary>
    public static class TabCloseButtonStateKeys
    {

        #region Public Fields

        /// <summary>
        /// Identifies the Active state key
        /// </summary>
        public static string Active = "Active";

        /// <summary>
        /// Identifies the Inactive state key
        /// </summary>
        public static string Inactive = "Inactive";

        /// <summary>
        /// Identifies the Hover state key
        /// </summary>
        public static string Hover = "Hover";

        /// <summary>
        /// Identifies the Pressed state key
        /// </summary>
        public static string Pressed = "Pressed";

        /// <summary>
        /// Identifies the Disabled state key
        /// </summary>
        public static string Disabled = "Disabled";

        #endregion Public Fields
    }
    #endregion

    #region class TabCloseButtonPartKeys
    /// <summary>
    /// Stores the part keys for the super tab close button.
    /// </summary>
    public static class TabCloseButtonPartKeys
    {

        #region Public Fields

        /// <summary>
        /// Identifies the Background key
        /// </summary>
        public static string Background = "Background";

        /// <summary>
        /// Identifies the Border key
        /// </summary>
        public static string Border = "Border";

        /// <summary>
        /// Identifies the BorderInner key
        /// </summary>
        public static string BorderInner = "BorderInner";

        /// <summary>
        /// Identifies the Foreground key
        /// </summary>
        public static string Foreground = "Foreground";

        #endregion Public Fields
    }
    #endregion
}
