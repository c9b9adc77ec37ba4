/*
 * Lists the workbook's visible sheets so the user can pick one, with the active sheet preselected.
 * Value returns the selected sheet, and a double-click on an item confirms the choice by setting
 * the hosting window's DialogResult. The window is placed centred on the mouse pointer and kept
 * inside the screen work area. The list height is set once, after its item containers exist.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// SheetSelector.xaml 的交互逻辑
    /// </summary>
    internal partial class SheetSelector : UserControl, IDialogControl
    {
        private BelnoRex _spread;

        public SheetSelector(BelnoRex spread)
        {
            this._spread = spread;
            this.InitializeComponent();
            // Subscribed before ItemsSource is set so the generator's status change is not missed.
            this.LstSheets.ItemContainerGenerator.StatusChanged += new System.EventHandler(this.ItemContainerGenerator_StatusChanged);

            var wb = spread.WorkbookInternal;
            List<GrapeCity.Spreadsheet.ISheet> list = new List<GrapeCity.Spreadsheet.ISheet>();
            foreach (var item in wb.Sheets)
            {
                // Sheets with any visibility other than Visible are left out.
                if (item.Visible == GrapeCity.Spreadsheet.SheetVisibility.Visible)
                {
                    list.Add(item);
                }
            }
            this.LstSheets.ItemsSource = list;
            this.LstSheets.SelectedItem = wb.ActiveSheet;
        }

        private void ItemContainerGenerator_StatusChanged(object sender, System.EventArgs e)
        {
            if (this.LstSheets.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                // Unsubscribes at once, so the height is computed only on the first completed
                // generation.
                this.LstSheets.ItemContainerGenerator.StatusChanged -= new System.EventHandler(this.ItemContainerGenerator_StatusChanged);
                this.LstSheets.Height = TreeHelper.GetListBoxPreferredHeight(this.LstSheets, 13, 13);
            }
        }

        public string Activate => UI.ResourceManagers.Dialogs.SheetSelector.GetString("Activate");

        #region IDialogControl 成员

        System.Windows.Input.ICommand IDialogControl.Command
        {
            get { return null; }
            set { }
        }

        object IDialogControl.Value
        {
            get { return this.LstSheets.SelectedItem; }
            set { }
        }

        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
            dialog.Title = UI.ResourceManagers.Dialogs.SheetSelector.GetString("SheetSelector_Title");
            dialog.WindowStartupLocation = WindowStartupLocation.Manual;
            dialog.Left = dialog.Owner.Left;
            // Left and Top are assigned again at the end of this method.
            dialog.Top = dialog.Owner.Top + dialog.Owner.ActualHeight;
            var Screen = SystemParameters.WorkArea;
            // The pointer position relative to the owner is offset by the owner's Left and Top to
            // get screen coordinates.
            var point = Mouse.GetPosition(dialog.Owner);
            point.X += dialog.Owner.Left;
            point.Y += dialog.Owner.Top;
            double x = point.X;
            double width = this.Width + 20;  
            // Centres the window horizontally on the pointer and clamps it to the work area.
            // Example: pointer X 100 with Width 200 gives width 220 and left −10, which is raised
            // to 0.
            double left = x - width / 2;
            if (left < 0) left = 0;
            else if (left + width > Screen.Width) left = Screen.Width - width;


            double y = point.Y;
            double height = this.Height + 80;  

            // The same centring and clamping is applied vertically, using Height plus 80.
            double top = y - height / 2;
            if (top < 0) top = 0;
            else if (top + height > Screen.Height) top = Screen.Height - height;


            dialog.Left = left;
            dialog.Top = top;
        }

        bool IDialogControl.Execute()
        {
            return true;
        }

        void IDialogControl.OnClosing()
        {
        }

        public void OnShown()
        {
            var item = this.LstSheets.SelectedItem;
            // With no selection, or no generated container for it, focus falls back to the list
            // box itself.
            if (item != null)
            {
                this.LstSheets.ScrollIntoView(item);
                var container = this.LstSheets.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                if (container != null)
                {
                    container.Focus();
                    return;
                }
            }
            this.LstSheets.Focus();
        }

        bool IDialogControl.ValidateValue()
        {
            return true;
        }

        #endregion

        private void LstSheets_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is System.Windows.Media.Visual v)
            {
                // Walks up the visual tree from the click source. Double-clicks outside an item,
                // such as on empty space, do nothing.
                var item = TreeHelper.FindVisualParrent<ListBoxItem>(v);
                if (item != null)
                {
                    var w = Window.GetWindow(this);
                    w.DialogResult = true;
                }
            }
        }
    }
}
