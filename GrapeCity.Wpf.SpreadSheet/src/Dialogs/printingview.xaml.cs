/*
 * Printing dialog content that keeps the BelnoRex passed to its public constructor; its
 * IDialogControl members accept any state and report success without further work.
 */
using GrapeCity.Spreadsheet;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// Interaction logic for PrintingView.xaml
    /// </summary>
    internal partial class PrintingView : UserControl, IDialogControl
    {
        private BelnoRex _spread;
        public ICommand Command { get; set; }
        public object Value { get; set; }

        private FormatCellStyleInfo CellStyleInfo { get; set; }

        /// <summary>
        /// Being private, this constructor forces outside code to supply a BelnoRex through the
        /// other one.
        /// </summary>
        private PrintingView()
        {
            InitializeComponent();
        }

        public PrintingView(BelnoRex spread)
        {
            _spread = spread;
            InitializeComponent();
            InitResources();
        }

        private void InitResources()
        {

        }

        /// <summary>
        /// Execute and ValidateValue both return true unconditionally, so any state passes.
        /// </summary>
        public bool Execute()
        {
            return true;
        }

        public bool ValidateValue()
        {
            return true;
        }

        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {

        }

        void IDialogControl.OnClosing() { }
        public void OnShown() { }

    }
}
