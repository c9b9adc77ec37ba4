/*
 * Holds the data for one bindable item: a name, icon, text, command with its parameter, tooltip
 * strings and a free tag. Only Name and Text raise PropertyChanged, and only when the new value
 * differs from the current one.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace ReportDesign.Views
{
    class FreezeItem : INotifyPropertyChanged
    {
        private string _name;
        private string _text;

        public FreezeItem()
        {
        }

        public FreezeItem(string name, string icon, string text)
        {
            Name = name;
            Icon = icon;
            Text = text;
        }

        /// <summary>
        /// The shorter constructors chain to the three-argument one with null for the omitted
        /// values; assigning null to a still-null Name or Text raises no event.
        /// </summary>
        public FreezeItem(string name)
            : this(name, null, null) { }

        public FreezeItem(string name, string icon)
            : this(name, icon, null) { }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Strings are compared by value, so assigning an equal string leaves the field
                // alone and notifies nobody.
                if (value != Name)
                {
                    _name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }
        /// <summary>
        /// Icon and every property below it raise no PropertyChanged, so later changes to them are
        /// not announced to listeners.
        /// </summary>
        public string Icon {  get; set; }
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                if (value != Text)
                {
                    _text = value;
                    RaisePropertyChanged("Text");
                }
            }
        }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public string ToolTipTitle { get; set; }
        public string ToolTipBodyText { get; set; }
        public object Tag { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name passed in must match the property's name exactly for listeners to match the
        /// change.
        /// </summary>
        void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
