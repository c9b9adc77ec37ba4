/*
 * Holds a named option with an optional attached object and a checked flag, and notifies bound
 * views through PropertyChanged whenever that flag changes.
 */
using System.ComponentModel;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    class PageOrderItem : INotifyPropertyChanged
    {
        private bool _isChecked;
        private object _data;
        public PageOrderItem(string name, object data = null)
        {
            Name = name;
            _data = data;
        }
        /// <summary>
        /// Data can only be set through the constructor, so it stays null when none is passed.
        /// </summary>
        public object Data { get { return _data; } }
        public string Name { get; set; }
        public FillEffectCategory FillEffectCategory { get; set; }
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // Setting the flag to its current value raises no event.
                if (value != IsChecked)
                {
                    _isChecked = value;
                    RaisePropertyChanged("IsChecked");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string property)
        {
            // Nothing is raised while no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
