/*
 * Supplies the add, move-up, move-down and delete commands for a CollectionEditor, and keeps the
 * editor's Collection and its itemList box in step. Each command is an EditorCommand created
 * lazily on first access, with its Target fixed to the editor given to the constructor, so every
 * handler receives that editor as its UserControl argument. The move and delete checks first
 * require CanAddItem to pass, and CanAddItem also enables or disables selectCombo as a side
 * effect. Each list-box entry carries its collection object in Tag, and each successful change
 * sets CollectionLayoutModify.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.Reflection;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

namespace GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog {
  public class CollectionEditorCommands {
    private CollectionEditor m_editor;
    internal CollectionEditorCommands(CollectionEditor c) {
      m_editor = c;
    }

    private EditorCommand _addItemCommand;
    public EditorCommand AddItemCommand {
      get {
        if (_addItemCommand == null) {

          _addItemCommand = new EditorCommand("AddItemCommand", "AddItemCommand", typeof(CollectionEditorCommands), new CanExecuteHandler(CanAddItem), new ExecuteHandler(AddItem));

          // EditorCommand passes Target to the handlers, so without this they would get null and
          // CanAddItem would return false.
          _addItemCommand.Target = m_editor;
        }
        return _addItemCommand;
      }
    }

    /// <summary>
    /// Returns true only when selectCombo has at least one item and one is selected. As a side
    /// effect, it enables the combo in that case and disables it otherwise, so the combo's enabled
    /// state follows each availability check.
    /// </summary>
    private bool CanAddItem(UserControl u, object o) {
      CollectionEditor editor = u as CollectionEditor;
      if (editor != null) {
        if (editor.selectCombo.Items.Count > 0
          && editor.selectCombo.SelectedItem != null) {
          editor.selectCombo.IsEnabled = true;
          return true;
        } else {
          editor.selectCombo.IsEnabled = false;
        }

      }
      return false;
    }

    private void AddItem(UserControl u, object o) {
      try {
        CollectionEditor editor = u as CollectionEditor;


        ComboBoxItem item = editor.selectCombo.SelectedItem as ComboBoxItem;
        Type type = item.Tag as Type;
        // The selected combo item's Tag holds the Type to create, and its parameterless
        // constructor is run.
        object instance = Activator.CreateInstance(type);
        editor.Collection.Add(instance);

        ListBoxItem newItem = new ListBoxItem();
        // The entry shows the runtime type name, and its Tag keeps the instance so the move and
        // delete commands can find it in Collection.
        newItem.Content = instance.GetType().Name;
        newItem.Tag = instance;

        editor.itemList.Items.Add(newItem);
        editor.itemList.SelectedIndex = editor.itemList.Items.Count - 1;

        if (editor.itemList.SelectedItem != null) {
          editor.itemList.ScrollIntoView(editor.itemList.SelectedItem);
        }
        editor.CollectionLayoutModify = true;
      } catch(TargetInvocationException ze) {
        MessageBox.Show(ze.InnerException == null ? ze.Message : ze.InnerException.Message, SR.GetString("SpreadMessageBox_Caption"), MessageBoxButton.OK, MessageBoxImage.Warning);
      } catch (Exception ex) {
        MessageBox.Show(ex.Message, SR.GetString("SpreadMessageBox_Caption"), MessageBoxButton.OK, MessageBoxImage.Warning);
      }

    }

    private EditorCommand _moveUpCommand;
    public EditorCommand MoveUpCommand {
      get {
        if (_moveUpCommand == null) {

          _moveUpCommand = new EditorCommand("MoveUpCommand", "MoveUpCommand", typeof(CollectionEditorCommands), new CanExecuteHandler(CanMoveUp), new ExecuteHandler(MoveUp));
          _moveUpCommand.Target = m_editor;
        }
        return _moveUpCommand;
      }
    }

    /// <summary>
    /// Allowed only when CanAddItem passes and the selected entry is not first; for example, a
    /// selection at index 0 gives false.
    /// </summary>
    private bool CanMoveUp(UserControl u, object o) {
      if (CanAddItem(u, o)) {
        CollectionEditor editor = u as CollectionEditor;
        if (editor != null) {
          ListBoxItem item = editor.itemList.SelectedItem as ListBoxItem;
          if (item != null && editor.itemList.Items.IndexOf(item) > 0)
            return true;
        }
      }
      return false;
    }

    private void MoveUp(UserControl u, object o) {
      CollectionEditor editor = u as CollectionEditor;
      // The selected ListBoxItem is about to be removed and reinserted, so selection-changed
      // handling is detached until the finally block reattaches it, even if the move fails.
      editor.DetachedItemListSelectionChangedEvent();
      try {
        ListBoxItem item = editor.itemList.SelectedItem as ListBoxItem;
        // The position is taken from Collection, and the list box is checked against it below.
        int index = editor.Collection.IndexOf(item.Tag);
        editor.Collection.Remove(item.Tag);
        editor.Collection.Insert(index - 1, item.Tag);

        // The list is rearranged only when the entry's list position equals its collection index.
        // For example, from index 2 the object goes to collection index 1, and the entry moves to
        // list index 1 and is selected.
        if (editor.itemList.Items.IndexOf(item) == index) {
          editor.itemList.Items.Remove(item);
          editor.itemList.Items.Insert(index - 1, item);
          editor.itemList.SelectedIndex = index - 1;
        }

        if (editor.itemList.SelectedItem != null) {
          editor.itemList.ScrollIntoView(editor.itemList.SelectedItem);
        }
        editor.CollectionLayoutModify = true;
      } catch (Exception ex) {
        MessageBox.Show((ex.InnerException ?? ex).Message, SR.GetString("SpreadMessageBox_Caption"), MessageBoxButton.OK, MessageBoxImage.Warning);
      } finally {
        editor.AttachedItemListSelectionChangedEvent();
      }
    }

    private EditorCommand _moveDownCommand;
    public EditorCommand MoveDownCommand {
      get {
        if (_moveDownCommand == null) {

          _moveDownCommand = new EditorCommand("MoveDownCommand", "MoveDownCommand", typeof(CollectionEditorCommands), new CanExecuteHandler(CanMoveDown), new ExecuteHandler(MoveDown));
          _moveDownCommand.Target = m_editor;
        }
        return _moveDownCommand;
      }
    }


    private bool CanMoveDown(UserControl u, object o) {
      if (CanAddItem(u, o)) {
        CollectionEditor editor = u as CollectionEditor;
        if (editor != null) {
          ListBoxItem item = editor.itemList.SelectedItem as ListBoxItem;
          // The entry must not be last; with 3 entries and the selection at index 2, Count 3
          // equals 2 + 1, so the result is false.
          if (item != null && editor.itemList.Items.Count != editor.itemList.Items.IndexOf(item) + 1)
            return true;
        }
      }
      return false;
    }

    private void MoveDown(UserControl u, object o) {
      CollectionEditor editor = u as CollectionEditor;
      editor.DetachedItemListSelectionChangedEvent();
      try {
        ListBoxItem item = editor.itemList.SelectedItem as ListBoxItem;
        int index = editor.Collection.IndexOf(item.Tag);
        editor.Collection.Remove(item.Tag);
        editor.Collection.Insert(index + 1, item.Tag);

        // Mirrors MoveUp: from index 0 of 3, the object and its entry both move to index 1, and
        // index 1 becomes selected.
        if (editor.itemList.Items.IndexOf(item) == index) {
          editor.itemList.Items.Remove(item);
          editor.itemList.Items.Insert(index + 1, item);
          editor.itemList.SelectedIndex = index + 1;
        }

        if (editor.itemList.SelectedItem != null) {
          editor.itemList.ScrollIntoView(editor.itemList.SelectedItem);
        }
        editor.CollectionLayoutModify = true;
      } catch (Exception ex) {
        MessageBox.Show((ex.InnerException ?? ex).Message, SR.GetString("SpreadMessageBox_Caption"), MessageBoxButton.OK, MessageBoxImage.Warning);
      } finally {
        editor.AttachedItemListSelectionChangedEvent();
      }
    }


    private EditorCommand _deleteItemCommand;
    public EditorCommand DeleteItemCommand {
      get {
        if (_deleteItemCommand == null) {

          _deleteItemCommand = new EditorCommand("DeleteItemCommand", "DeleteItemCommand", typeof(CollectionEditorCommands), new CanExecuteHandler(CanDeleteItem), new ExecuteHandler(DeleteItem));
          _deleteItemCommand.Target = m_editor;
        }
        return _deleteItemCommand;
      }
    }

    /// <summary>
    /// Deleting needs only a selected entry, in addition to CanAddItem passing.
    /// </summary>
    private bool CanDeleteItem(UserControl u, object o) {
      if (CanAddItem(u, o)) {
        CollectionEditor editor = u as CollectionEditor;
        if (editor != null && editor.itemList.SelectedItem != null) {
          return true;
        }
      }
      return false;
    }

    private void DeleteItem(UserControl u, object o) {
      try {
        CollectionEditor editor = u as CollectionEditor;
        ListBoxItem item = editor.itemList.SelectedItem as ListBoxItem;
        editor.Collection.Remove(item.Tag);
        if (editor.itemList.Items.Contains(item)) {
          int index = editor.itemList.Items.IndexOf(item);
          editor.itemList.Items.Remove(item);
          if (editor.itemList.HasItems) {
            // The next entry takes the freed index, or the new last one if the deleted entry was
            // last. For example, with 3 entries, deleting index 2 selects index 1, and deleting
            // index 0 selects index 0. When the list becomes empty, nothing is selected.
            if (index > editor.itemList.Items.Count - 1) {
              editor.itemList.SelectedIndex = editor.itemList.Items.Count - 1;
            } else {
              editor.itemList.SelectedIndex = index;
            }
          }
        }
        if (editor.itemList.SelectedItem != null) {
          editor.itemList.ScrollIntoView(editor.itemList.SelectedItem);
        }
        editor.CollectionLayoutModify = true;

      } catch (Exception ex) {
        MessageBox.Show((ex.InnerException ?? ex).Message, SR.GetString("SpreadMessageBox_Caption"), MessageBoxButton.OK, MessageBoxImage.Warning);
      }
    }
  }
}
