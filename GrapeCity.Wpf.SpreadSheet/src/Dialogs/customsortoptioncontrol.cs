/*
 * Holds the two options of a sort dialog, case sensitivity and orientation, as bindable properties
 * that raise PropertyChanged. The constructor fills the backing fields, binds the control to
 * itself and loads its labels from localized resources. In auto-filter mode it forces
 * top-to-bottom order and disables the left-to-right choice. When attached to a dialog window, it
 * sets the window's size and title.
 */
namespace GrapeCity.Wpf.SpreadSheet.Dialogs;

using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.Wpf.SpreadSheet.UI;

internal partial class CustomSortOptionControl : IDialogControl, INotifyPropertyChanged
{
    private SortInfo _sort;
    private DesignerDialogBase _dialog;
    private bool _isCaseSensitive;
    /// <summary>
    /// The only store for orientation: IsSortTopToBottom and IsSortLeftToRight both read and write
    /// this field, so one is always the inverse of the other.
    /// </summary>
    private bool _isSortLeftToRight;

    internal CustomSortOptionControl(bool isCaseSensitive, bool isSortLeftToRight, bool isAutoFilter = false)
    {
        InitializeComponent();
        _isCaseSensitive = isCaseSensitive;
        _isSortLeftToRight = isSortLeftToRight;
        // The XAML bindings resolve against this control's own properties, which already hold
        // the passed values when the DataContext is set.
        this.DataContext = this;
        _sort =  null;
        this.orientation.Content = ResourceManagers.CustomSort.GetString("SortOption_Orientation");
        this.caseSensitveCheckBox.Content = ResourceManagers.CustomSort.GetString("CaseSensitive");
        this.sortTopToBottom.Content = ResourceManagers.CustomSort.GetString("SortOption_SortTopToBottom");
        this.sortLeftToRight.Content = ResourceManagers.CustomSort.GetString("SortOption_SortLeftToRight");
        // Setting through the property raises a change notification, so the bound controls show
        // top-to-bottom.
        if(isAutoFilter)
        {
            this.IsSortTopToBottom = true;
            this.sortLeftToRight.IsEnabled = false;
        }
    }

    public ICommand Command { get; set; }

    public object Value { get; set; }

    public bool IsCaseSensitive
    {
        get { return _isCaseSensitive; }
        set
        {
            _isCaseSensitive = value;
            NotifyPropertyChanged("IsCaseSensitive");
        }
    }
    public event PropertyChangedEventHandler PropertyChanged;

    public bool IsSortTopToBottom
    {
        // Derived as the inverse: a false field gives true here.
        get => !_isSortLeftToRight;
        set
        {
            _isSortLeftToRight = !value;
            NotifyPropertyChanged("IsSortTopToBottom");
        }
    }

    public bool IsSortLeftToRight
    {
        get => _isSortLeftToRight;
        set
        {
            _isSortLeftToRight = value;
            NotifyPropertyChanged("IsSortLeftToRight");
        }
    }
    void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
    {
        _dialog = dialog;
        // Setting the minimum size equal to the size, together with NoResize, keeps the window at
        // 182 by 161.
        dialog.Width= 182;
        dialog.Height= 161;
        dialog.MinWidth = 182;
        dialog.MinHeight = 161;
        dialog.ResizeMode = ResizeMode.NoResize;
        dialog.Title=ResourceManagers.CustomSort.GetString("SortOption");
    }

    void IDialogControl.OnClosing()
    {
    }

    public void OnShown()
    {
    }

    public bool ValidateValue()
    {
        // Always true, so any combination of options is accepted.
        return true;
    }

    private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    public bool Execute()
    {
        return true;
    }
}
