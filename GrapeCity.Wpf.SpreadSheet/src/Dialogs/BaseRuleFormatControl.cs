/*
 * Backs conditional-format rule dialogs: a subclass builds the rule, and this base class attaches
 * a cell style picked from a combo box. Subclasses override ValidateValueInternal and
 * ExecuteInternal to produce an ICfRuleData. Execute and the Value getter both validate, build the
 * rule and, when it is a CfRuleData, set its Format from GetStyleFormat. Execute then passes the
 * rule to _command, which the spreadsheet constructor sets to a CreateCFCommand. InitComboBoxStyle
 * must run before GetStyleFormat or the dropdown handler, since both read the combo box it stores.
 * Picking the last entry opens a format-cells dialog, and an accepted result is kept as the custom
 * style.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using static GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers;
using Microsoft.Win32;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Dialogs.ConditionalFormat;
using GrapeCity.Wpf.SpreadSheet.ProtectedView;


using GrapeCity.Wpf.SpreadSheet.Dialogs.InputMessage;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using GrapeCity.Wpf.SpreadSheet.Controls;
using Border = GrapeCity.Spreadsheet.Border;
using KnownColor = GrapeCity.Core.KnownColor;


namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal class BaseRuleFormatControl : UserControl, IDialogControl
    {
        /// <summary>
        /// Style chosen through the custom-format entry. GetStyleFormat returns it for index 6 and
        /// for any index outside 0–5, including -1 when nothing is selected; closing the dropdown
        /// on any other entry resets it to StyleFormat.Empty.
        /// </summary>
        protected StyleFormat _customStyleFormat;
        internal BelnoRex? _spreaSheet;

        /// <summary>
        /// Localized entry names in combo order. GetStyleFormat and the dropdown handler match on
        /// positions in this list, so adding or reordering entries means updating both.
        /// </summary>
        protected List<string> _StyleCollection = default!;
        private ComboBox _comboBoxStyleInfos = default!;
        internal Reference[] _ranges = default!;
        internal ModelessWindow? window;
        internal ICommand? _command;
        internal Control? _activeControl;

        public static string DESIGNER_CAPTION
        {
            get { return Constants.DefaultDialogTitle; }
        }

        ICommand? IDialogControl.Command
        {
            get
            {
                return _command;
            }
            set
            {
                _command = value;
            }
        }

        object? IDialogControl.Value
        {
            get
            {
                // Validates with messages off, so reading Value gives null instead of prompting
                // the user when input is invalid.
                if (ValidateValueInternal(false)) {
                    ICfRuleData rule;
                    ExecuteInternal(out rule);
                    if (rule is CfRuleData crd) {
                        crd.Format = GetStyleFormat();
                    }

                    return rule;
                }

                return null;
            }
            set
            {
            }
        }
        public BaseRuleFormatControl()
        {
        }

        public BaseRuleFormatControl(BelnoRex spreadSheet, Reference[] ranges)
            : this()
        {
            _ranges = ranges;
            _spreaSheet = spreadSheet;

            // The command is bound to the sheet that is active at construction time, together with
            // the ranges passed in.
            _command = new CreateCFCommand(spreadSheet.ActiveSheet, ranges);
            _customStyleFormat = StyleFormat.Empty;
        }

        protected void InitComboBoxStyle(ComboBox comboBoxStyleInfos)
        {
            _comboBoxStyleInfos = comboBoxStyleInfos;
            _StyleCollection = new List<string>();
            _StyleCollection.Add(ConditionalFormatting.GetString("ConditionalFormat_LightRedFill_DarkRedText"));
            _StyleCollection.Add(ConditionalFormatting.GetString("ConditionalFormat_YellowFill_DrakYellowText"));
            _StyleCollection.Add(ConditionalFormatting.GetString("ConditionalFormat_GreenFill_DarkGreenText"));
            _StyleCollection.Add(ConditionalFormatting.GetString("ConditionalFormat_LightRedFill"));
            _StyleCollection.Add(ConditionalFormatting.GetString("ConditionalFormat_RedText"));
            _StyleCollection.Add(ConditionalFormatting.GetString("ConditionalFormat_RedBorder"));
            // The custom entry must stay seventh (index 6) to match the check in
            // ComboBoxStyleInfos_DropDownClosed and the default case of GetStyleFormat.
            _StyleCollection.Add(ConditionalFormatting.GetString("ConditionalFormat_CustomFormat"));
            int styleCount = _StyleCollection.Count;
            for(int i =0; i< styleCount; i++) {
                comboBoxStyleInfos.Items.Add(_StyleCollection[i]);
            }
            comboBoxStyleInfos.DropDownClosed += ComboBoxStyleInfos_DropDownClosed;
        }

        private void ComboBoxStyleInfos_DropDownClosed(object? sender, EventArgs e)
        {
            if(_comboBoxStyleInfos.SelectedIndex == 6) {
                // The format dialog is seeded with the current custom style, so reopening it edits
                // the earlier choice. It works on the sheet's current selection, not on _ranges.
                FormatCellsControl formatCellsControl = new FormatCellsControl(_spreaSheet!, _spreaSheet!.ActiveSheet.Selection, _customStyleFormat, FormatCellsTabs.Number, true, null, false, false);
                DesignerDialog dialog = new DesignerDialog(true);
                dialog.DialogControl = formatCellsControl;
                dialog.Owner = Window.GetWindow(this);
                bool? dialogResult = ((IDialog)dialog).ShowDialog(double.NaN, double.NaN);
                // A cancelled or closed format dialog leaves the previous custom style unchanged.
                if (dialogResult.HasValue && dialogResult.Value)
                {
                        _customStyleFormat = formatCellsControl.StyleFormat;
                }
                return;
            }
            // Closing the dropdown on a preset entry, or with no selection, discards any custom
            // style chosen earlier.
            _customStyleFormat = StyleFormat.Empty;
        }

        private void ComboBoxStyleInfos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Builds a fresh StyleFormat from the selected index. For example, index 0 gives a solid
        /// fill using RGB(255,199,206) with font color RGB(156,0,0), while index 3 uses the same
        /// fill and leaves the font alone. Index 5 sets only a thin red border. Any other index
        /// returns _customStyleFormat.
        /// </summary>
        protected StyleFormat GetStyleFormat()
        {
            int index = _comboBoxStyleInfos.SelectedIndex;

            StyleFormat styleFormat = StyleFormat.Empty;
            switch (index)
            {
                case 0:
                    styleFormat.Fill = new Fill(PatternType.Solid, Color.Empty, Color.FromArgb(255, 199, 206));
                    styleFormat.Font = new Font(Color.FromArgb(156, 0, 0));
                    break;
                case 1:
                    styleFormat.Fill = new Fill(PatternType.Solid, Color.Empty, Color.FromArgb(255, 235, 156));
                    styleFormat.Font = new Font(Color.FromArgb(208, 127, 0));
                    break;
                case 2:
                    styleFormat.Fill = new Fill(PatternType.Solid, Color.Empty, Color.FromArgb(198, 239, 206));
                    styleFormat.Font = new Font(Color.FromArgb(0, 97, 0));
                    break;
                case 3:
                    styleFormat.Fill = new Fill(PatternType.Solid, Color.Empty, Color.FromArgb(255, 199, 206));
                    break;
                case 4:
                    styleFormat.Font = new Font(Color.FromKnownColor(KnownColor.Red));
                    break;
                case 5:
                    BorderLine borderline = new BorderLine(BorderLineStyle.Thin, Color.FromKnownColor(KnownColor.Red));
                    styleFormat.Border = new Border(borderline);
                    break;
                default:
                    styleFormat = _customStyleFormat;
                    break;
            }
            return styleFormat;
        }

        /// <summary>
        /// Subclasses override this to build their rule. The base version yields null, so Execute
        /// runs no command and Value returns null.
        /// </summary>
        internal virtual void ExecuteInternal(out ICfRuleData? rule)
        {
            rule = null;
        }
        /// <summary>
        /// showMessageInvalid is true from Execute and false from the Value getter. The base
        /// version accepts everything.
        /// </summary>
        protected internal virtual bool ValidateValueInternal(bool showMessageInvalid)
        {
            return true;
        }

        bool IDialogControl.ValidateValue()//only for Dialog ok button 
        {
            // Real validation happens inside Execute through ValidateValueInternal.
            return true;
        }

        bool IDialogControl.Execute()//can be called single
        {
            // Returns false only when validation fails. A null rule or a null command still
            // returns true without running anything.
            if (ValidateValueInternal(true)) {

                ICfRuleData rule;
                ExecuteInternal(out rule);
                if (rule is CfRuleData crd)
                {
                    crd.Format = GetStyleFormat();
                }

                if (_command != null && rule != null)
                {
                    _command.Execute(rule);
                }

                return true;
            }

            return false;
        }

        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
            // window becomes null when the host is not a ModelessWindow, and that null is passed
            // on to AttachFormulaEvent.
            window = dialog as ModelessWindow;
            AttachFormulaEvent(window);
        }

        /// <summary>
        /// Hook for subclasses to connect their controls to the hosting window. The base version
        /// does nothing.
        /// </summary>
        internal virtual void AttachFormulaEvent(ModelessWindow? window)
        { }

        void IDialogControl.OnClosing()
        {
        }

        public void OnShown()
        {
        }
    }
}
