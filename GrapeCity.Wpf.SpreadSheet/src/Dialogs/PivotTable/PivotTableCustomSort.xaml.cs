/*
 * Provides a dialog panel for choosing how a pivot field is sorted: manually, or ascending or
 * descending either by the field's own items or by one of the pivot table's data fields. The
 * constructor fills two combo boxes from the field and the table's data fields, restores the
 * field's current sort order and basis, and only then wires its event handlers. Radio and combo
 * events keep only the chosen option's combo enabled and rebuild a summary line. Arrow keys cycle
 * focus and selection among the three radio buttons. When the hosting dialog calls Execute, the
 * selection becomes a sort command run through the workbook's command manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Resources;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Spreadsheet.Commands.PivotTables;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Spreadsheet.PivotTables;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs.PivotTable
{
    /// <summary>
    /// Interaction logic for PivotTableCustomSort.xaml
    /// </summary>
    public partial class PivotTableCustomSort : UserControl, IDialogControl
    {
        /// <summary>
        /// Set only by the three-argument constructor; the parameterless one leaves all of these
        /// null.
        /// </summary>
        private BelnoRex _spread;
        private IPivotTable _pivotTable;
        private IPivotField _pivotField;
        private DesignerDialog _designerDialog;

        /// <summary>
        /// Initializes a new instance of the <see cref="PivotTableCustomSort"/> class.
        /// </summary>
        public PivotTableCustomSort()
        {
            // Creates the XAML-declared controls, which every other member of this class uses.
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PivotTableCustomSort"/> class.
        /// </summary>
        /// <param name="spread">The spread.</param>
        /// <param name="pivotTable">The pivot table.</param>
        /// <param name="pivotField">The pivot field.</param>
        public PivotTableCustomSort(BelnoRex spread, IPivotTable pivotTable, IPivotField pivotField)
            : this()
        {
            _spread = spread;
            _pivotTable = pivotTable;
            _pivotField = pivotField;
            // Each entry pairs a sort-basis key with its display name. Key -1 means "sort by the
            // field itself", and data fields use their Position. For example, a field "Region"
            // with data fields "Sum of Sales" at position 0 and "Count" at position 1 gives [(-1,
            // Region), (0, Sum of Sales), (1, Count)].
            List<KeyValuePair<int, string>> values = new List<KeyValuePair<int, string>>();
            values.Add(new KeyValuePair<int, string>(-1, pivotField.Name));
            int datafieldCount = pivotTable.DataFields.Count;
            // Items show their name and select by key, so SelectedValue is the key that Execute
            // passes to the sort command.
            cbAsc.DisplayMemberPath = cbDesc.DisplayMemberPath = "Value";
            cbAsc.SelectedValuePath = cbDesc.SelectedValuePath = "Key";

            for (int i = 0; i < datafieldCount; i++)
            {
                IPivotField dataItem = pivotTable.DataFields[i];
                values.Add(new KeyValuePair<int, string>(dataItem.Position, dataItem.Name));
            }

            // Both combos share one list, so an index or key means the same entry in either.
            cbAsc.ItemsSource = cbDesc.ItemsSource = values;
            // if user dose not set autosort field, default is sort by pivotField 
            var  autoField = _pivotField.AutoSortField;
            // An empty AutoSortField, or one equal to the field's own name, falls back to the
            // first entry (key -1).
            if (!string.IsNullOrEmpty(autoField) && autoField != _pivotField.Name)
            {
                // Looks up the named data field and selects its Position key in both combos.
                cbAsc.SelectedValue = cbDesc.SelectedValue = _pivotTable.DataFields[autoField].Position;
            }
            else
            {
                cbAsc.SelectedIndex = cbDesc.SelectedIndex = 0;
            }
            LoadResource();
            // Only the checked radio is a tab stop, so Tab lands on the current choice and arrow
            // keys move within the group; only the matching combo is enabled.
            switch (_pivotField.AutoSortOrder)
            {
                case FieldSortType.Ascending:
                    rdAsc.IsChecked = true;
                    rdAsc.IsTabStop = true;
                    cbAsc.IsEnabled = true;
                    rdDesc.IsTabStop = false;
                    cbDesc.IsEnabled = false;
                    rdManual.IsTabStop = false;
                    break;

                case FieldSortType.Descending:
                    rdAsc.IsTabStop = false;
                    cbAsc.IsEnabled = false;
                    rdDesc.IsChecked = true;
                    rdDesc.IsTabStop = true;
                    cbDesc.IsEnabled = true;
                    rdManual.IsTabStop = false;
                    break;

                default:
                    rdAsc.IsTabStop = false;
                    cbAsc.IsEnabled = false;
                    rdDesc.IsTabStop = false;
                    cbDesc.IsEnabled = false;
                    rdManual.IsChecked = true;
                    rdManual.IsTabStop = true;
                    break;
            }
            // Called explicitly because the handlers are attached only afterwards, so the setup
            // assignments above do not trigger them.
            UpdateDescriptionText();
            this.rdManual.Checked += radio_checkChanged;
            this.rdAsc.Checked += radio_checkChanged;
            this.rdDesc.Checked += radio_checkChanged;
            this.cbAsc.SelectionChanged += cb_SelectionChanged;
            this.cbDesc.SelectionChanged += cb_SelectionChanged;
        }

        /// <summary>
        /// Shared by all three radios; it re-reads which one is checked rather than using the
        /// sender, then applies the same tab stop and enable rules as the constructor.
        /// </summary>
        private void radio_checkChanged(object sender, RoutedEventArgs e)
        {
            if (rdAsc.IsChecked == true)
            {
                rdAsc.IsTabStop = true;
                cbAsc.IsEnabled = true;
                rdDesc.IsTabStop = false;
                cbDesc.IsEnabled = false;
                rdManual.IsTabStop = false;
            }
            else if (rdDesc.IsChecked == true)
            {
                rdAsc.IsTabStop = false;
                cbAsc.IsEnabled = false;
                rdDesc.IsTabStop = true;
                cbDesc.IsEnabled = true;
                rdManual.IsTabStop = false;
            }
            else
            {
                rdAsc.IsTabStop = false;
                cbAsc.IsEnabled = false;
                rdDesc.IsTabStop = false;
                cbDesc.IsEnabled = false;
                rdManual.IsTabStop = true;
            }
            UpdateDescriptionText();
        }


        /// <summary>
        /// Either combo can raise this; the summary reads whichever combo belongs to the checked
        /// radio.
        /// </summary>
        private void cb_SelectionChanged(object sender, EventArgs e)
        {
            UpdateDescriptionText();
        }

        private void UpdateDescriptionText()
        {
            if (rdAsc.IsChecked == true)
            {
                // An index of 0 (the field itself) or -1 (no selection) gives the one-argument
                // summary. Any higher index also names the chosen data field.
                if (cbAsc.SelectedIndex <= 0)
                {
                    lblDescription.Text = string.Format(resourceManager.GetString("Dialog.SortSummaryAscending"), _pivotField.Name);
                }
                else
                {
                    lblDescription.Text = string.Format(resourceManager.GetString("Dialog.SortBySummaryAscending"),
                        _pivotField.Name, ((KeyValuePair<int, string>)cbAsc.Items[cbAsc.SelectedIndex]).Value);
                }
                gridSummary.Visibility = Visibility.Visible;
            }
            else if (rdDesc.IsChecked == true)
            {
                if (cbDesc.SelectedIndex <= 0)
                {
                    lblDescription.Text = string.Format(resourceManager.GetString("Dialog.SortSummaryDescending"), _pivotField.Name);
                }
                else
                {
                    lblDescription.Text = string.Format(resourceManager.GetString("Dialog.SortBySummaryDescending"),
                        _pivotField.Name, ((KeyValuePair<int, string>)cbDesc.Items[cbDesc.SelectedIndex]).Value);
                }
                gridSummary.Visibility = Visibility.Visible;
            }
            else
            {
                // Manual sort has no summary, so the summary area is hidden and its text cleared.
                gridSummary.Visibility = Visibility.Collapsed;
                lblDescription.Text = null;
            }
        }

        /// <summary>
        /// Fills the static captions from the resource manager; the summary text is built
        /// separately by UpdateDescriptionText.
        /// </summary>
        private void LoadResource()
        {
            grDescription.Text = resourceManager.GetString("Dialog.SortInfo");
            rdManual.Content = resourceManager.GetString("Dialog.SortManual");
            rdAsc.Content = resourceManager.GetString("Dialog.SortAscending");
            rdDesc.Content = resourceManager.GetString("Dialog.SortDescending");
            lblSummary.Text = resourceManager.GetString("Dialog.SortSummary");
        }
        ICommand IDialogControl.Command
        {
            get
            {
                throw new System.NotSupportedException();
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        object IDialogControl.Value
        {
            get
            {
                throw new System.NotSupportedException();
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// No input can be invalid: every radio choice is accepted, and the combos always hold at
        /// least the field entry.
        /// </summary>
        bool IDialogControl.ValidateValue()
        {
            return true;
        }

        /// <summary>
        /// Reads the checked radio. For ascending or descending, the key of that radio's combo is
        /// the sort basis: -1 for the field itself or a data field Position. Manual always sends
        /// -1.
        /// </summary>
        bool IDialogControl.Execute()
        {
            FieldSortType sortType;
            int pivotFieldIndex = -1;
            if (rdAsc.IsChecked == true)
            {
                sortType = FieldSortType.Ascending;
                // The unboxing cast needs SelectedValue to be a boxed int, as the list keys are; a
                // null selection would make it throw.
                pivotFieldIndex = (int)cbAsc.SelectedValue;
            }
            else if (rdDesc.IsChecked == true)
            {
                sortType = FieldSortType.Descending;
                pivotFieldIndex = (int)cbDesc.SelectedValue;
            }
            else
            {
                sortType = FieldSortType.Manual;
                pivotFieldIndex = -1;
            }
            Command command = PivotTableCommand.SortField(_pivotTable, _pivotField.Index, sortType, pivotFieldIndex, SortType.Ascending);
            // The command runs against the workbook and the method returns true whatever the
            // result.
            CommandResult result = _spread.Workbook.WorkbookSet.CommandManager.Execute(command, _spread.Workbook, true);
            return true;
        }


        void IDialogControl.OnClosing()
        {
        }

        /// <summary>
        /// Focuses the radio matching the stored sort order, which is also the one tab stop set up
        /// in the constructor.
        /// </summary>
        void IDialogControl.OnShown()
        {
            switch (_pivotField.AutoSortOrder)
            {
                case FieldSortType.Ascending:
                    rdAsc.Focus();
                    break;

                case FieldSortType.Descending:
                    rdDesc.Focus();
                    break;
                default:
                    rdManual.Focus();
                    break;
            }
        }

        /// <summary>
        /// A null dialog is ignored. A non-null one must be a DesignerDialog, or the cast throws
        /// InvalidCastException.
        /// </summary>
        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
            if (dialog != null)
            {
                _designerDialog = (DesignerDialog)dialog;
                dialog.SizeToContent = SizeToContent.Manual;
                dialog.ResizeMode = ResizeMode.NoResize;
                // Width and height equal their minimums and resizing is off, so the dialog keeps
                // this fixed size.
                dialog.Width = 310;
                dialog.Height = 330;
                dialog.MinWidth = 310;
                dialog.MinHeight = 330;
                // The title template gets the pivot field's name as its only argument.
                dialog.Title = string.Format(resourceManager.GetString("Dialog.SortTitle"), _pivotField.Name);
                dialog.IsKeyboardNavigationDefault = true;
            }
        }
        /// <summary>
        /// Every caption, summary and title string in this dialog comes from this resource set.
        /// </summary>
        private ResourceManager resourceManager
        {
            get { return ResourceManagers.FilterContextMenu; }
        }

        /// <summary>
        /// Cycles Manual, Ascending, Descending in that order, wrapping at each end; backward
        /// reverses it. Focusing and checking the target fires its Checked event, so
        /// radio_checkChanged updates the controls and summary. It returns false for any radio
        /// outside this group so the caller leaves the key unhandled.
        /// </summary>
        private bool SetActiveNextControl(RadioButton current, bool foward)
        {
            RadioButton active = null;
            if (foward)
            {
                if (current == rdManual)
                {
                    active = rdAsc;
                }
                else if (current == rdAsc)
                {
                    active = rdDesc;
                }
                else if (current == rdDesc)
                {
                    active = rdManual;
                }
            }
            else
            {
                if (current == rdManual)
                {
                    active = rdDesc;
                }
                else if (current == rdAsc)
                {
                    active = rdManual;
                }
                else if (current == rdDesc)
                {
                    active = rdAsc;
                }
            }
            if (active != null)
            {
                active.Focus();
                active.IsChecked = true;
                return true;
            }
            return false;
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only arrow keys pressed while one of the radios has keyboard focus are taken over;
            // all other keys pass through.
            var focusedControl = Keyboard.FocusedElement;
            var key = e.Key;
            var radion = focusedControl as RadioButton;
            if (radion != null)
            {
                if (key == Key.Down || key == Key.Right || key == Key.Up || key == Key.Left)
                {
                    // Right and Down move forward, Up and Left move backward. Marking the event
                    // handled stops the default arrow-key navigation from moving focus as well.
                    if (SetActiveNextControl(radion, key == Key.Right || key == Key.Down))
                    {
                        e.Handled = true;
                    }
                }
            }
        }
    }
}
