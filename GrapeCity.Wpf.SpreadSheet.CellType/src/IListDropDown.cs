/*
 * Extends IDropDown with string items, a selected index, attach and detach calls, and
 * source-change notification.
 */
using System;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal interface IListDropDown : IDropDown
{
    event EventHandler ItemsSourceChanged;
    string[] Items { get; }
    int SelectedIndex { get; set; }
    void AttachDropDown();
    void DetachDropDown();
}
