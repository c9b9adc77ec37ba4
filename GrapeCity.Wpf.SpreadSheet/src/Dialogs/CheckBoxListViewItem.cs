/*
 * A bindable list entry that pairs a display string with a checked flag. Each setter ignores an
 * unchanged value and otherwise raises PropertyChanged with the property's name, so a bound view
 * refreshes.
 */
using System;
using System.ComponentModel;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    class CheckBoxListViewItem : INotifyPropertyChanged
    {
        private bool isChecked;
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        private string text;
        public virtual string Text
        {
            get { return text; }
            set
            {
                if (text == value)
                    return;

                // Null and empty strings are stored as given.
                if (!string.IsNullOrEmpty(value))
                {
                    // Line breaks become null characters instead of being removed, so the length
                    // is kept: "a\r\nb" is stored as "a\0\0b".
                    value = value.Replace('\r', '\0').Replace('\n', '\0');
                }

                text = value;
                RaisePropertyChanged("Text");
            }
        }

        public CheckBoxListViewItem(string t, bool c)
        {
            this.Text = t;
            this.IsChecked = c;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propName)
        {
            // Copying the delegate first means a handler removed after the null check cannot leave
            // a null delegate to be invoked.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
                handler(this, new PropertyChangedEventArgs(propName));
        }
        #endregion
    }
}
