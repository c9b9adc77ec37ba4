using System.ComponentModel;
using System.Windows.Input;

namespace ReportDesign.Views
{
    /// <summary>
    /// Represents a menu item in the layout menu, with properties for display text, icon, command execution, and notification of property changes.
    /// </summary>
    internal class LayoutMenuItem : INotifyPropertyChanged
    {
        private string _text;

        /// <summary>
        /// Initializes a new instance of the LayoutMenuItem class with the specified display text and icon.
        /// </summary>
        /// <param name="text">The text to be displayed for the menu item.</param>
        /// <param name="icon">The icon to be associated with the menu item. Can be null if no icon is needed.</param>
        public LayoutMenuItem(string text, string icon)
        {
            // This goes through the setter, but no handler can be attached during construction, so
            // creating an item never raises PropertyChanged.
            this.Text = text;
            this.Icon = icon;
        }

        /// <summary>
        /// Gets or sets the icon associated with the menu item.
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// Gets or sets the text displayed for the layout menu item.
        /// </summary>
        /// <remarks>
        /// Setting the value will raise the PropertyChanged event if the text differs from the current value.
        /// </remarks>
        public string Text
        {
            get { return _text; }
            set
            {
                // String equality compares contents, so assigning the same text, or null over
                // null, leaves the field untouched and raises no event.
                if (value == Text)
                {
                    return;
                }
                _text = value;
                RaisePropertyChanged(nameof(Text));
            }
        }

        /// <summary>
        /// Gets or sets the command to be executed when the menu item is selected.
        /// </summary>
        public ICommand Command { get; set; }

        /// <summary>
        /// Gets or sets the parameter to be passed to the command when it is executed.
        /// </summary>
        public object CommandParameter { get; set; }

        /// <summary>
        /// Gets or sets an arbitrary object value that can be used to store custom information about the menu item.
        /// </summary>
        public object Tag { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only the Text setter calls this, so changes to Icon, Command, CommandParameter or Tag
        /// are not announced to bindings.
        /// </summary>
        private void RaisePropertyChanged(string property)
        {
            // The event is null while nothing has subscribed.
            if (PropertyChanged == null)
            {
                return;
            }

            PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
