/*
 * Hosts a document viewer in a window used as a print preview dialog. After it loads, it hides the
 * viewer's find toolbar and its copy button. The IDialog members position the window, then show it
 * modally or modelessly. Value carries no data.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using GrapeCity.Wpf.SpreadSheet.UI;


namespace GrapeCity.Wpf.SpreadSheet.Printing
{
    internal partial class PrintPreview : Window, IDialog
    {
        #region PMS14326

        public PrintPreview()
        {
            this.InitializeComponent();
            // The viewer's template parts are searched only after the window has loaded.
            Loaded += PrintPreview_Loaded;
            // Reuses the application main window's icon when there is one.
            if (Application.Current != null)
            {
                Window mainWindow = Application.Current.MainWindow;
                if (mainWindow != null)
                {
                    Icon = (mainWindow.Icon);
                }
            }
            Title = ResourceManagers.Strings.GetString("PrintPreview.Title");
        }

        private void PrintPreview_Loaded(object sender, RoutedEventArgs e)
        {         
            UIElement viewerFindToolBar = viewer.Template.FindName("PART_FindToolBarHost", viewer) as UIElement;
            if (viewerFindToolBar != null)
            {
                viewerFindToolBar.Visibility = Visibility.Collapsed;     
            }
            this.HiddenCopyButton(this.viewer);
        }

        /// <summary>
        /// Searches the visual tree depth-first for a Button named "CopyButton", collapses the
        /// first one found and stops. It returns true once a match is hidden, so sibling branches
        /// are not searched further.
        /// </summary>
        private bool HiddenCopyButton(DependencyObject dObject)
        {
            if (dObject != null && VisualTreeHelper.GetChildrenCount(dObject) > 0)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dObject); i++)
                {
                    var child = VisualTreeHelper.GetChild(dObject, i);
                    if (child is System.Windows.Controls.Button button && button.Name == "CopyButton")
                    {
                        button.Visibility = Visibility.Collapsed;
                        return true;
                    }
                    else if (HiddenCopyButton(child))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        internal IDocumentPaginatorSource Document
        {
            get { return viewer.Document; }
            set { viewer.Document = value; }
        }

        /// <summary>
        /// This dialog produces no value: the getter always returns null and the setter ignores
        /// input.
        /// </summary>
        object IDialog.Value
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        Window IDialog.Owner
        {
            get { return Owner; }
            set { Owner = value; }
        }

        internal void FitToWidth()
        {
            viewer.FitToWidth();
        }

        bool IDialog.ShowDialog(double x, double y)
        {
            SetLocation(x, y);
            // A null dialog result, as when the window is closed without setting one, is reported
            // as false.
            return ShowDialog().GetValueOrDefault();
        }

        void IDialog.Show(double x, double y)
        {
            SetLocation(x, y);
            Show();
        }

        void IDialog.Close()
        {
            Close();
        }

        /// <summary>
        /// A NaN coordinate means no position was given: the window centers on its owner if it has
        /// one, otherwise on the screen. Otherwise it is placed at the given Left and Top.
        /// </summary>
        private void SetLocation(double x, double y)
        {
            if (Double.IsNaN(x) || Double.IsNaN(y))
            {
                WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = x;
                Top = y;
            }
        }
    }
}
