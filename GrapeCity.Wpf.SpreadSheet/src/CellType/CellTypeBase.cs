/*
 * Provides the shared base for WPF cell types: derived types supply painting, editing elements,
 * formatting and cloning, while the base turns a finished edit into a command. GetEditingCommand
 * reads an EditingData from the editor through GetEditingValue. It then resolves the target range,
 * using the active selection when row is negative, and screens out errors and failed validation.
 * It also checks the edit against array formulas before building a CellEditCommand, an
 * ErrorUICommand, the shared CancelCommand or null. Explicit ICellType, ICloneable and
 * IExtension<Styles> members forward to protected overridables, so derived types can take part in
 * extension export and import. EditingData carries the value or formula between these steps, and
 * CellTypeCommandParameter exposes one worksheet cell to cell-type commands.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Input;

using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.UndoService;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Spreadsheet.ConditionalFormatting;
using GrapeCity.Spreadsheet.IO.Exchangeable;
using GrapeCity.Spreadsheet.IO.OpenXml;
using GrapeCity.Spreadsheet.CalcEngine;
using GrapeCity.Wpf.SpreadSheet.UI;
using static GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers;
using IFormatter = GrapeCity.Spreadsheet.IFormatter;

namespace GrapeCity.Wpf.SpreadSheet.CellType
{
    public abstract class CellTypeBase : ICellType, GrapeCity.CalcEngine.ICloneable<ICellType>, IExtension<Styles>
    {
        /// <summary>
        /// Shared sentinel returned when the user cancels validation or the array-formula warning;
        /// it carries no worksheet, and is kept apart from a null result, which means no command
        /// was produced.
        /// </summary>
        public static readonly CellEditCommand CancelCommand = new CellEditCommand(null, 0, 0, 0, 0, null, false, 0, false, null);

        #region Abstracts

        public abstract UIElement PaintBackground(PaintingContext paintingContext, int row, int column, CellData cellData);

        public abstract UIElement PaintContent(PaintingContext paintingContext, int row, int column, CellData celldata);

        protected internal abstract bool ContainsFocus(FrameworkElement editor, IInputElement element);

        public abstract FrameworkElement GetEditingElement(PaintingContext paintingContext, int row, int column, CellData cellData, EventArgs eventArgs);

        protected internal abstract IFormatter GetFormatter(System.Globalization.CultureInfo culture);

        protected internal abstract NumberFormat ToNumberFormat();

        protected internal abstract ICellType Clone();

        #endregion Abstracts

        /// <summary>
        ///     UI から新しい解答を得る
        /// </summary>
        protected internal virtual Command GetEditingCommand(Worksheet worksheet, int row, int column, bool arrayFormula, CellData cellData, FrameworkElement editor)
        {
            // A negative row or column is complemented before reading the editor, so ~(-1) gives
            // 0. The original negative values still reach the static overload, which treats a
            // negative row as a request to use the active selection.
            EditingData editValue = GetEditingValue(worksheet, row < 0 ? ~row : row, column < 0 ? ~column : column, editor);
            return GetEditingCommand(worksheet, row, column, arrayFormula, ref editValue);
        }

        /// <summary>
        /// Returns null when nothing should be applied: an error with no message, validation
        /// answered No, or the array warning answered OK. Returns CancelCommand when the user
        /// cancels, and otherwise an ErrorUICommand or a CellEditCommand. Only row is tested for
        /// the active-cell fallback; column is replaced together with it.
        /// </summary>
        internal static Command GetEditingCommand(Worksheet worksheet, int row, int column, bool arrayFormula, ref EditingData editValue)
        {
            // Tabキーを押されたときなど、引数のrow, columnは、-1になる可能性があるので
            // その場合は、ActiveCellのrow, columnを適用する。
            bool useActiveCell = row < 0;
            int row2, column2;
            if (useActiveCell)
            {
                Reference selection = worksheet.View.GetSelection(worksheet.View.ActiveCellIndex);
                row = selection.Row;
                column = selection.Column;

                Reference mergedCell;
                // If the active cell is a merged cell spanning exactly the selection, the edit
                // covers only that cell; otherwise it reaches the bottom-right of the selection,
                // so selection A1:C3 ends at C3.
                if (worksheet.LayoutManager.FindMergedCell(
                        row, column, out mergedCell)
                        && mergedCell.Equals(selection))
                {
                    // ActiveCell が結合セルなら、終端位置はActiveCellの位置
                    row2 = row;
                    column2 = column;
                }
                else
                {
                    // ActiveCellが、結合セル内でも、結合セルでもなければ、
                    // 終端位置はセル選択範囲の右下
                    row2 = selection.Row2;
                    column2 = selection.Column2;
                }
            }
            else
            {
                row2 = row;
                column2 = column;
            }

            // Errors are reported before validation runs, and an error with an empty message is
            // dropped by returning null.
            if (editValue.IsError)
            {
                if (!string.IsNullOrEmpty(editValue.Message))
                {
                    return new ErrorUICommand(editValue.Message, null);
                }

                return null;
            }

            // ValidateCell receives editValue by reference, so every step below reads editValue as
            // it stands after validation.
            MessageBoxResult result = SpreadsheetHelper.ValidateCell(worksheet, row, column, ref editValue);
            if (result == MessageBoxResult.Cancel)
            {
                return CancelCommand;
            }
            else if (result == MessageBoxResult.No)
            {
                return null;
            }

            // 配列数式と単一セルの数式入力とを区別する
            bool formulaOutOfBound = false;
            // The array is looked up at the start cell, which after the fallback is the active
            // cell rather than the passed row and column.
            IRange array = worksheet.Cells[row, column].CurrentArray;

            if (arrayFormula)
            {
                // For array entry, a single selected cell inside an existing array widens the edit
                // to the whole array, while a larger selection must cover the array completely.
                // Example: array B2:D4 with selection C3:D4 has row 3 > 2 and is out of bounds,
                // while A1:E5 passes and keeps its own bounds.
                if (array != null)
                {
                    if (row == row2 &&
                        column == column2)
                    {
                        // 単一セルの選択時は、配列全体の範囲を対象とする。
                        row = array.Row;
                        row2 = array.Row2;
                        column = array.Column;
                        column2 = array.Column2;
                    }
                    else if (row > array.Row ||
                        row2 < array.Row2 ||
                        column > array.Column ||
                        column2 < array.Column2)
                    {
                        // 選択範囲が配列数式の範囲外にはみ出していたら
                        // 実行できないようにする。
                        formulaOutOfBound = true;
                    }
                }
            }
            else if (array != null)
            {
                // Plain entry into any cell of a multi-cell array is refused, while a 1x1 array
                // may be overwritten.
                if (array.RowCount > 1 || array.ColumnCount > 1)
                {
                    formulaOutOfBound = true;
                }
            }

            if (formulaOutOfBound)
            {
                // The warning offers OK or Cancel; OK abandons the edit with null and Cancel
                // returns CancelCommand.
                result = MessageBox.Show(
                    Strings.GetString("Formula_ChangePartOfFormulaArray"),
                    Constants.DefaultDialogTitle,
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Warning,
                    MessageBoxResult.OK);
                if (result == MessageBoxResult.Cancel)
                {
                    return CancelCommand;
                }
                else
                {
                    return null;
                }
            }

            // Without a formula the value overload is used, carrying wrap text and OriginalTex.
            // The number-format flag passed is whether NumberFormatId is non-zero.
            if (string.IsNullOrEmpty(editValue.Formula))
            {
                return new CellEditCommand(worksheet, row, column, row2, column2, editValue.Value, editValue.NumberFormatId != 0, editValue.NumberFormatId, editValue.WrapText, editValue.OriginalTex);
            }
            else
            {
                // Formulas use the formula overload together with arrayFormula; WrapText and
                // OriginalTex are not passed on this path.
                return new CellEditCommand(worksheet, row, column, row2, column2, editValue.Formula, editValue.NumberFormatId != 0, editValue.NumberFormatId, arrayFormula);
            }
        }

        /// <summary>
        /// Derived types can return false so that formula-bar text beginning with '=' is stored as
        /// a plain value instead of a formula.
        /// </summary>
        protected internal virtual bool IsFormulaEditorSupported()
        {
            return true;
        }

        /// <summary>
        /// Only a GcFormulaBar editor is read here; any other editor yields EditingData.Empty. The
        /// leading '=' is stripped and FromFormula adds it back, so '=A1+1' stays formula '=A1+1',
        /// while empty text becomes a value.
        /// </summary>
        public virtual EditingData GetEditingValue(Worksheet worksheet, int row, int column, FrameworkElement editor)
        {
            GcFormulaBar formulaBar = editor as GcFormulaBar;
            if (formulaBar != null)
            {
                string text = formulaBar.formulaTextBox.Text;
                if (!string.IsNullOrEmpty(text)
                    && IsFormulaEditorSupported()
                    && text[0] == '=')
                {
                    return EditingData.FromFormula(text.Substring(1));
                }
                else
                {
                    return EditingData.FromValue(text);
                }
            }

            return EditingData.Empty;
        }

        #region interface

        /// <summary>
        /// These explicit members forward to the protected abstract members, keeping them off the
        /// public surface of cell types.
        /// </summary>
        IFormatter ICellType.GetFormatter(System.Globalization.CultureInfo culture)
        {
            return GetFormatter(culture);
        }

        NumberFormat ICellType.ToNumberFormat()
        {
            return ToNumberFormat();
        }

        ICellType GrapeCity.CalcEngine.ICloneable<ICellType>.Clone()
        {
            return Clone();
        }

        #endregion interface

        /// <summary>
        ///     CellType がオーバーライドされたなら、NextCellOnTab/ NextCellOnShiftTab が True の時は、CellTypeのタブキー処理がなされる。
        ///     False の時は、スプレッドの次のセルに移動する。
        ///     このメソッドをオーバライトして、e.Handled を True にすると、この前後にCellTypeのタブキー処理が行われる。
        ///     KeyUp の場合にはスタックしたFocusManagerをもう一度動かすことも出来る。KeyDown ではできない。
        /// </summary>
        protected internal virtual ICellTypeCommand ProcessReversedKey(KeyEventArgs e, IInputElement inputElement)
        {
            // The default returns null, so the key produces no cell-type command.
            return null;
        }

        #region 拡張プログラム用

        /// <summary>
        /// Supplies IExtension&lt;Styles&gt;.Key for this cell type's extension data; derived types
        /// can override it to give their data a distinct key.
        /// </summary>
        protected virtual Guid UniqueKey
        {
            get
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        ///     すべてのセルの型判定を行わためのメソッド。
        /// </summary>
        /// <remarks>現行の仕様でも何でも良いので、
        /// たとえば特別な処理を行わない場合は、falseを返す実装をしてください。</remarks>
        protected virtual bool IsRequiredExport()
        {
            return false;
        }

        /// <summary>
        /// Export and Import do nothing by default. The IExtension members below call them and drop
        /// the package part, owner object and key they receive.
        /// </summary>
        protected virtual void Export(System.Xml.XmlWriter writer, ExportContext context)
        {
        }

        protected virtual void Import(System.Xml.XmlReader reader, ImportContext context)
        {
        }

        Guid IExtension<Styles>.Key
        {
            get
            {
                return UniqueKey;
            }
        }

        /// <summary>
        /// Attaching to or detaching from a Styles owner keeps no state.
        /// </summary>
        void IExtension<Styles>.Attach(Styles owner)
        {
        }

        void IExtension<Styles>.Detach(Styles owner)
        {
        }

        void IExtension<Styles>.ImportExtensionData(System.Xml.XmlReader reader, GrapeCity.IO.Packaging.PackagePart packagePart, ImportContext context, IExtensibleObject<Styles> extensibleObject, Guid key)
        {
            Import(reader, context);
        }

        bool IExtension<Styles>.IsRequiredExport(ExportContext context, Guid key)
        {
            return IsRequiredExport();
        }

        void IExtension<Styles>.ExportExtensionData(System.Xml.XmlWriter writer, ExportContext context, IExtensibleObject<Styles> extensibleObject, Guid key)
        {
            Export(writer, context);
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        protected internal virtual int GetPreferredWidth(PaintingContext paintingContext, object cellValue, ref CfExecutedResult cellFormat, double height)
        {
            return 0;
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        protected internal virtual int GetPreferredHeight(PaintingContext paintingContext, object cellValue, ref CfExecutedResult cellFormat, double width)
        {
            return 0;
        }
        #endregion

        #region for Export

        /// <summary>
        /// Parse returns the text unchanged, and SetEditingText returns false without touching the
        /// editor; derived types override them to convert text or push it into their editor.
        /// </summary>
        public virtual object Parse(string s)
        {
            return s;
        }

        public virtual bool SetEditingText(FrameworkElement editingControl, string text)
        {
            return false;
        }
        #endregion for export
    }

    /// <summary>
    /// Command that only shows an error message box. It saves no undo state, and Clone returns the
    /// same instance because Title and Message have private setters.
    /// </summary>
    public sealed class ErrorUICommand : Command
    {
        public ErrorUICommand(string messasge, string caption)
        {
            this.Title = caption;
            this.Message = messasge;
        }

        internal string Title { get; private set; }

        internal string Message { get; private set; }

        /// <summary>
        /// Always reports DoNothing and ignores assignments.
        /// </summary>
        [BrowsableAttribute(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public override UndoSupport UndoSupport
        {
            get
            {
                return UndoSupport.DoNothing;
            }

            set
            {
            }
        }

        public override Command Clone()
        {
            return this;
        }

        protected override void ExecuteCore(ref CommandResult commandResult, bool redo)
        {
            // A null caption falls back to the default dialog title.
            MessageBox.Show(
                this.Message,
                this.Title ?? Constants.DefaultDialogTitle);
        }

        protected override void SaveUndoStateCore()
        {
        }
    }

    /// <summary>
    /// Value type passed between the editor, validation and command creation. Empty has every
    /// member at its default, and Error differs from it only in the error flag.
    /// </summary>
    public struct EditingData
    {
        public static readonly EditingData Empty;
        public static readonly EditingData Error;

        private bool _isError;
        
        /// <summary>
        /// A readonly static field can only be changed in the static constructor. _isError is set
        /// nowhere else, so IsError is true only for Error and copies of it.
        /// </summary>
        static EditingData()
        {
            Error._isError = true;
        }
        
        public static EditingData FromValue(object value)
        {
            // Starting from a copy of Empty means the factories never produce an instance with the
            // error flag set.
            EditingData data = Empty;
            data.Value = value;
            return data;
        }

        /// <summary>
        /// Example: 'SUM(A1)' becomes '=SUM(A1)', '=SUM(A1)' is kept as is, and an empty string
        /// becomes '='.
        /// </summary>
        public static EditingData FromFormula(string formula)
        {
            EditingData data = Empty;
            // 文字列から入力されているのは、UI層で対応し、ここではセットされないようにしていたため、第一文字のチェックをしていなかった。
            // 今回、文字列からの入力があり、=が抜けたため、いったんチェックを入れることとする。
            // 文字列から入力した際に、='='を入力されているかチェックは行うこと。
            data.Formula = formula.Length > 0 && formula[0] == '=' ? formula : "=" + formula;
            return data;
        }

        public object Value
        {
            get;
            set;
        }

        public string Formula
        {
            get;
            set;
        }

        /// <summary>
        /// GetEditingCommand treats 0 as no number format.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public int NumberFormatId
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, and passed on only with value edits, never with formulas.
        /// </summary>
        public bool? WrapText
        {
            get;
            set;
        }

        public bool IsError
        {
            get
            {
                return _isError;
            }
        }

        public string Message
        {
            get;
            set;
        }

        internal string OriginalTex
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Describes the cell a cell-type command targets; its setters are internal, so only this
    /// assembly fills it in.
    /// </summary>
    public sealed class CellTypeCommandParameter
    {
        public IWorksheet Worksheet
        {
            get;
            internal set;
        }

        public CellReference Cell
        {
            get;
            internal set;
        }

        /// <summary>
        /// Returns null when the worksheet is not a WpfWorksheet; otherwise it returns the spread
        /// that owns the worksheet's workbook.
        /// </summary>
        public BelnoRex Spread
        {
            get
            {
                var wkb = Worksheet as WpfWorksheet;
                if (wkb == null)
                {
                    return null;
                }

                return ((WpfWorkbook)wkb.Workbook).Spread;
            }
        }

        public object Value
        {
            // A negative row stands for the row being added on a data-bound sheet. Its value comes
            // from the spread's new-row data, but only when the sheet is active and allows adding
            // rows; otherwise the result is null.
            get
            {
                int row = Cell.Row;
                if (row < 0)
                {
                    // ワークシートのDataSourceOnDemandが有効かつActiveシートの現在入力中のセルから呼ばれた場合、
                    // RangeはWorkSheetと異なるため、Cellsにアクセスするとコレクションが壊れてしまう
                    var wsInternal = Worksheet as WpfWorksheet;
                    if (wsInternal != null && wsInternal.IsBindingData() && wsInternal.DataManager.DataAllowAddNew)
                    {
                        var wkbInternal = (WpfWorkbook)wsInternal.Workbook;
                        if (wsInternal == wkbInternal.ActiveSheet)
                        {
                            BelnoRex spread = wkbInternal.Spread;
                            CellData cellData = spread.GetNewRowCellData(Cell.Column, false);
                            if (cellData != null)
                            {
                                return cellData.Value;
                            }
                        }
                    }

                    return null;
                }

                // Non-negative rows are read directly from the worksheet.
                return Worksheet.GetValue(row, Cell.Column);
            }
        }

        internal CellTypeCommandParameter(Worksheet worksheet, int row, int column)
        {
            this.Worksheet = worksheet;
            this.Cell = new CellReference(row, column);
        }
    }
}
