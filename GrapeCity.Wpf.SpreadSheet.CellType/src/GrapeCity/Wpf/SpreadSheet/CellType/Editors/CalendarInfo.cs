/*
 * Describes one calendar cell spanning a date range, with its calendar mode and optional display
 * text, all fixed at construction. The trailing, selected-days and highlighted flags can be
 * changed internally. They raise PropertyChanged only when their value actually changes, so a
 * bound view refreshes just the affected cell.
 */
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    using System;
    using System.ComponentModel;

    public class CalendarInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Property names passed in change notifications; they must match the property names for
        /// WPF bindings to refresh.
        /// </summary>
        private const string ISTRAILING = "IsTrailing";
        private const string HASSELECTEDDAYS = "HasSelectedDays";
        private const string ISHIGHLIGHTED = "IsHighlighted";

        private DateTime _startDate;
        private DateTime _endDate;
        private CalendarMode _mode;

        private string _text;
        private bool _isTrailing = false;
        private bool _hasSelectedDays;
        private bool _isHighlighted;

        private PropertyChangedEventHandler _propertyChanged;

        internal CalendarInfo(DateTime startDate, DateTime endDate, CalendarMode mode)
        {
            this._startDate = startDate;
            this._endDate = endDate;
            this._mode = mode;
        }

        /// <summary>
        /// Each longer constructor chains to the shorter one and sets only its extra field, so text
        /// left unset stays null and the selected-days flag stays false.
        /// </summary>
        internal CalendarInfo(DateTime startDate, DateTime endDate, CalendarMode mode, string text) : this(startDate, endDate, mode)
        {
            this._text = text;
        }

        internal CalendarInfo(DateTime startDate, DateTime endDate, CalendarMode mode, string text, bool hasSelectedDays) : this(startDate, endDate, mode, text)
        {
            this._hasSelectedDays = hasSelectedDays;
        }

        public DateTime StartDate => this._startDate;

        public DateTime EndDate => this._endDate;

        internal CalendarMode Mode => this._mode;

        public bool IsTrailing
        {
            get => this._isTrailing;
            internal set
            {
                if (this._isTrailing != value)
                {
                    this._isTrailing = value;
                    OnPropertyChanged(ISTRAILING);
                }
            }
        }

        public bool HasSelectedDays
        {
            get => this._hasSelectedDays;
            internal set
            {
                if (this._hasSelectedDays != value)
                {
                    this._hasSelectedDays = value;
                    OnPropertyChanged(HASSELECTEDDAYS);
                }
            }
        }

        public string Text => this._text;

        /// <summary>
        /// Unlike the other flags, this one is internal for both get and set, yet it still raises a
        /// change notification.
        /// </summary>
        internal bool IsHighlighted
        {
            get => this._isHighlighted;
            set
            {
                if (value != this._isHighlighted)
                {
                    this._isHighlighted = value;
                    OnPropertyChanged(ISHIGHLIGHTED);
                }
            }
        }

        /// <summary>
        /// The handler is called with this instance as sender; when there are no subscribers
        /// nothing happens.
        /// </summary>
        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this._propertyChanged != null)
            {
                this._propertyChanged(this, e);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Implemented explicitly, so callers subscribe through the INotifyPropertyChanged
        /// interface, as WPF data binding does.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add
            {
                _propertyChanged += value;
            }
            remove
            {
                _propertyChanged -= value;
            }
        }
    }
}
