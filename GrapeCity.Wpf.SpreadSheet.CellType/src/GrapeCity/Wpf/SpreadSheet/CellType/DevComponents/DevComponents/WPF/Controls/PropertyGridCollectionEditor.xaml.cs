/*
 * A dialog window that hosts a collection editor and routes the Close command so that closing with
 * the "Ok" parameter commits the editor's changes first, while any other close leaves them
 * uncommitted.
 */
namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
  using System;
  using System.ComponentModel;
  using System.Diagnostics.CodeAnalysis;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Markup;

  /// <summary>
  /// Interaction logic for PropertyGridCollectionEditor.xaml
  /// </summary>
  [DesignTimeVisible(false)]
  public partial class PropertyGridCollectionEditor : Window
  {
    public PropertyGridCollectionEditor()
    {
      InitializeComponent();

      // Any control raising ApplicationCommands.Close inside the window reaches the handler below,
      // which decides whether to commit.
      this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, HandleApplicationCloseCommand));
      this.btnCancel.Content = GrapeCity.Wpf.SpreadSheet.CellType.Editors.SR.GetString("FormatCellsDialog_ButtonCancel");
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
      base.OnSourceInitialized(e);
      this.RemoveMaximizeAndMinimizeButtons();
    }

    private void HandleApplicationCloseCommand(object sender, ExecutedRoutedEventArgs e)
    {
      // Only the exact string "Ok" commits; a null or different parameter closes without calling
      // PersistChanges.
      if ((string)e.Parameter=="Ok")
        this.Editor.PersistChanges();
      this.Close();
    }

    public void RemoveMaximizeAndMinimizeButtons() { }
  }
}
