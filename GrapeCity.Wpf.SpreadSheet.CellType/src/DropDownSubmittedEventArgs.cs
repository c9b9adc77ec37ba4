/*
 * Event arguments for a drop-down submit that add whether the drop-down should close; the
 * committed state, new value and old value go to the base class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class DropDownSubmittedEventArgs : SubmittedEventArgs
{
    private bool _closeDropDown;

    public bool CloseDropDown => this._closeDropDown;

    public DropDownSubmittedEventArgs(bool isCommitted, object newValue, bool closeDropDown, object oldValue) : base(isCommitted, newValue, oldValue)
    {
        this._closeDropDown = closeDropDown;
    }
}
