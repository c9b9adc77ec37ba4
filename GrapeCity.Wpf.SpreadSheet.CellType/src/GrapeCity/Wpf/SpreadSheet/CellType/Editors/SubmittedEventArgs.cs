/*
 * Routed event data for DropDownWindow.SubmittedEvent, carrying a submitted value and a
 * synchronization flag. Both can be written, so a handler earlier on the route can replace the
 * value or change the flag before later handlers read them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class SubmittedEventArgs : RoutedEventArgs
    {
        bool _allowValueSynchronize;
        object _value;
        /// <summary>
        /// The routed event is fixed, and the caller supplies only the source.
        /// </summary>
        public SubmittedEventArgs(bool allowValueSynchronize, object value, object source) : base(DropDownWindow.SubmittedEvent, source)
        {
            _allowValueSynchronize = allowValueSynchronize;
            this._value = value;
        }

        public bool AllowValueSynchronize
        {
            get
            {
                return _allowValueSynchronize;
            }
            set
            {
                _allowValueSynchronize = value;
            }
        }

        public object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value;
            }
        }
    }
}
