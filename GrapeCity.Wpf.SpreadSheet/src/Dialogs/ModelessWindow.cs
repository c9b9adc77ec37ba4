/*
 * Hosts a dialog whose FormulaSelection boxes take cell references picked on the spreadsheet while
 * the dialog stays open. When a box gains focus or its button is clicked, the window registers
 * itself with the spreadsheet through a ModellessSelectionAddapter. Selecting cells then compacts
 * the dialog to a single formula box that gets a copy of the active box's text and selection, and
 * Restore copies it back. The spreadsheet's host window ignores mouse input while no box is
 * attached and gets its saved hit-test state back when one is; meanwhile its activation brings
 * this dialog forward. On close, the hit-test state, the working worksheet and any parent window
 * are put back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.Wpf.SpreadSheet.Controls;
using static GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

#pragma warning disable CS1591
#pragma warning disable CS1709
#pragma warning disable CS1572
#pragma warning disable CS1573

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal partial class ModelessWindow : DesignerDialogBase, IFormulaEditor
    {
        #region Members

        /// <summary>
        /// Box that currently takes edits; the ActiveTextBox setter moves the TextModified wiring
        /// whenever it changes, so assign through the property rather than this field.
        /// </summary>
        private Controls.FormulaSelection activeTextBox;
        /// <summary>
        /// Box that was active when Compact ran; Restore makes it active again, copies the compact
        /// box's text back into it, then clears this field.
        /// </summary>
        private Controls.FormulaSelection beforeTextBox;

        /// <summary>
        /// True while the dialog shows only formulaControl; while it is set, Escape, Enter, closing
        /// and the box buttons leave compact mode instead of doing their usual action.
        /// </summary>
        private bool isCompact;

        /// <summary>
        /// Window that hosts the spreadsheet, looked up once in the constructor.
        /// </summary>
        private Window _window;
        /// <summary>
        /// Hit-test state of the host window, saved before input to it is blocked, so it can be put
        /// back when a box attaches or the dialog closes.
        /// </summary>
        internal bool windowHittestVisible = false;
        /// <summary>
        /// Set while a focused box is connected to the spreadsheet; TextModified is raised, and
        /// host activation leaves this dialog alone, only while it is true.
        /// </summary>
        private bool attachModless = false;
        private Window _parentWindow;
        /// <summary>
        /// True between the parent's Closing and Closed events, so the Closed handler here does not
        /// reshow a parent that is going away.
        /// </summary>
        private bool _isParentClosing;
        /// <summary>
        /// Held true while Compact and Restore swap text between boxes.
        /// </summary>
        internal bool IsIgnoreTextModifiedEvents;

		//B-113698: [SS]Not return the previous workingSheet when backup the old workingSheet 
		private GrapeCity.Spreadsheet.Worksheet oldWorkingWorksheet = null;

        /// <summary>
        /// Set when compact mode was entered from a box button; StopSelecting then keeps the dialog
        /// compact across several drags. Only another button click, Escape, Enter or closing clears
        /// it.
        /// </summary>
        private bool isButtonClick = false;
        /// <summary>
        /// True from StartSelecting until the dialog is restored; while it is set, focus changes on
        /// the boxes neither attach nor detach the spreadsheet.
        /// </summary>
        private bool selecting = false;

        /// <summary>
        /// Size limits that Compact saves when SizeToContent is Manual and that Restore puts back;
        /// _backupState tells Restore whether they hold saved values.
        /// </summary>
        private double oldMinHeight;
        private double oldHeight;
        private double oldMinWidth;
        private double oldMaxHeight;
        private bool _backupState = false;


        /// <summary>
        /// Result of the dialog: true after OK or Enter, false after Cancel, Close or Escape.
        /// </summary>
        internal bool IsOkay = false;

        #endregion

        #region CTOR
        /// <summary>
        /// The host window is looked up and its hit-test state read at once, so the spreadsheet
        /// must already sit in a window. By default only the OK and Cancel buttons are visible.
        /// </summary>
        public ModelessWindow(BelnoRex spreadSheet, bool showApplyButton = false, bool showOkButton = true, bool showCancelButton = true, bool showCloseButton = false)
        {
            InitializeComponent();

            this.FocusOnWorkingSheet = true;
            buttonCancel.Content = UI.ResourceManagers.Strings.GetString("Cancel");
            buttonOk.Content = UI.ResourceManagers.ConditionalFormatting.GetString("OK");
            buttonApply.Content = UI.ResourceManagers.ConditionalFormatting.GetString("Apply");
            buttonClose.Content = UI.ResourceManagers.ConditionalFormatting.GetString("Close");

            this._spread = spreadSheet;

            // The current working worksheet is kept for ModelessWindow_Closed; until then the
            // active sheet is used when none is set.
            oldWorkingWorksheet = _spread.WorkingWorksheet;
            this._spread.WorkingWorksheet = this._spread.WorkingWorksheet ?? this._spread.ActiveSheet;
            _window = Window.GetWindow(_spread);
            windowHittestVisible = _window.IsHitTestVisible;
            
            this.Closed += ModelessWindow_Closed;
            this._startSheet = _spread.ActiveSheet;

            this.buttonApply.Visibility = showApplyButton ? Visibility.Visible : Visibility.Collapsed;
            this.buttonClose.Visibility = showCloseButton ? Visibility.Visible : Visibility.Collapsed;
            this.buttonOk.Visibility = showOkButton ? Visibility.Visible : Visibility.Collapsed;
            this.buttonCancel.Visibility = showCancelButton ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Changing the parent moves the Closing and Closed subscriptions from the old window to
        /// the new one, so only the current parent can set _isParentClosing.
        /// </summary>
        internal Window ParentWindow
        {
            get
            {
                return this._parentWindow;
            }
            set
            {
                if (this._parentWindow != value)
                {
                    if (this._parentWindow != null)
                    {
                        this._parentWindow.Closing -= new CancelEventHandler(this.ParentWindow_Closing);
                        this._parentWindow.Closed -= new EventHandler(this.ParentWindow_Closed);
                    }
                    this._parentWindow = value;
                    if (value != null)
                    {
                        value.Closing += new CancelEventHandler(this.ParentWindow_Closing);
                        value.Closed += new EventHandler(this.ParentWindow_Closed);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the flag once the parent has finished closing.
        /// </summary>
        void ParentWindow_Closed(object sender, EventArgs e)
        {
            this._isParentClosing=false;
        }


        void ParentWindow_Closing(object sender, CancelEventArgs e)
        {

            this._isParentClosing = true;
        }

        /// <summary>
        /// Counterpart of CacheWindowHitTest: puts back the saved hit-test state and stops
        /// reactivating this dialog when the host is activated.
        /// </summary>
        internal void RestoreWindowHitTest()
        {
            if (_window != null)
            {
                _window.IsHitTestVisible = windowHittestVisible;
                if (_window != null)
                {
                    _window.Activated -= _window_Activated;
                }
            }
        }

        /// <summary>
        /// Saves the host window's hit-test state, then blocks mouse input to it and makes host
        /// activation reactivate this dialog; RestoreWindowHitTest undoes both.
        /// </summary>
        internal void CacheWindowHitTest()
        {
            if (_window != null)
            {
                windowHittestVisible = _window.IsHitTestVisible;
                _window.IsHitTestVisible = false;
                if (_window != null)
                {
                    _window.Activated += _window_Activated;
                }
            }
        }
        #endregion

        #region IFormulaEditor

        /// <summary>
        /// This editor accepts formulas in every state.
        /// </summary>
        bool IFormulaEditor.IsSupportedFormula
        {
            get { return true; }
        }

        /// <summary>
        /// Raised for text and formula changes in the active box, but only while a box is attached
        /// to the spreadsheet.
        /// </summary>
        internal event EventHandler TextModified;
        /// <summary>
        /// Raised at the end of Restore, once the full dialog is shown again.
        /// </summary>
        internal event EventHandler CollapseChanged;

        /// <summary>
        /// Each handler is attached to the compact box and to whichever box is active at the moment
        /// of subscription. Removal detaches it from the compact box and from the box active at
        /// removal time. The three events below follow the same pattern.
        /// </summary>
        event EventHandler IFormulaEditor.TextChanged
        {
            add
            {
                ((IFormulaEditor)formulaControl.formulaTextBox).TextChanged += value;
                if (ActiveTextBox != null)
                {
                    ((IFormulaEditor)ActiveTextBox.formulaTextBox).TextChanged += value;
                }
            }
            remove
            {

                ((IFormulaEditor)formulaControl.formulaTextBox).TextChanged -= value;
                if (ActiveTextBox != null)
                {
                    ((IFormulaEditor)ActiveTextBox.formulaTextBox).TextChanged -= value;
                }
            }
        }

        event EventHandler IFormulaEditor.FormulaChanged
        {
            add
            {
                ((IFormulaEditor)formulaControl.formulaTextBox).FormulaChanged += value;
                if (ActiveTextBox != null)
                {
                    ((IFormulaEditor)ActiveTextBox.formulaTextBox).FormulaChanged += value;
                }
            }
            remove
            {
                ((IFormulaEditor)formulaControl.formulaTextBox).FormulaChanged -= value;
                if (ActiveTextBox != null)
                {
                    ((IFormulaEditor)ActiveTextBox.formulaTextBox).FormulaChanged -= value;
                }
            }
        }

        event EventHandler<KeyEventArgs> IFormulaEditor.OnKeyDown
        {
            add
            {
                ((IFormulaEditor)formulaControl.formulaTextBox).OnKeyDown += value;
                if (ActiveTextBox != null)
                {
                    ((IFormulaEditor)ActiveTextBox.formulaTextBox).OnKeyDown += value;
                }
            }
            remove
            {
                ((IFormulaEditor)formulaControl.formulaTextBox).OnKeyDown -= value;
                if (ActiveTextBox != null)
                {
                    ((IFormulaEditor)ActiveTextBox.formulaTextBox).OnKeyDown -= value;
                }
            }
        }

        event EventHandler IFormulaEditor.Clicked
        {
            add
            {
                ((IFormulaEditor)formulaControl.formulaTextBox).Clicked += value;
                if (ActiveTextBox != null)
                {
                    ((IFormulaEditor)ActiveTextBox.formulaTextBox).Clicked += value;
                }
            }
            remove
            {
                ((IFormulaEditor)formulaControl.formulaTextBox).Clicked -= value;
                if (ActiveTextBox != null)
                {
                    ((IFormulaEditor)ActiveTextBox.formulaTextBox).Clicked -= value;
                }
            }
        }

        /// <summary>
        /// While compact, Escape and Enter clear isButtonClick so that StopSelecting restores the
        /// full dialog. Otherwise Escape cancels the dialog and Enter confirms it.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Key == Key.Escape || e.Key == Key.Enter)
            {
                if (isCompact)
                {
                    isButtonClick = false;
                    StopSelecting();
                    ActiveTextBox.formulaTextBox.Focus();
                    e.Handled = true;
                }
                else
                {
                    if (e.Key == Key.Escape)
                    {
                        IsOkay = false;
                        this.Handle_Cancel();
                        e.Handled = true;
                    }
                    else
                    {
                        IsOkay = true;
                        this.Handle_Ok();
                        e.Handled = true; ;
                    }
                }
            }
        }

        /// <summary>
        /// A close request on a compact dialog is cancelled, and the full dialog is restored
        /// instead.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // The compact state is read before Restore clears it, so the connector is reset only
            // when the close was requested from the full dialog.
            var isCompactBak = this.isCompact;
            if (this.isCompact)
            {
                isButtonClick = false;
                this.Restore();
                this.ActiveTextBox.formulaTextBox.Focus();
                e.Cancel = true;
                this.selecting = false;
            }

            // Host activation must stop reactivating this dialog once it begins closing.
            if (_window != null)
            {
                _window.Activated -= _window_Activated;
            }
            var connector = _spread.FormulaSelectionFeauture.FormulaEditorConnector;
            if (connector != null && !isCompactBak)
            {
                connector.Reset();
            }
            base.OnClosing(e);
        }
        #endregion

        #region Handlers

        /// <summary>
        /// Undoes the constructor and attach steps: host hit testing, the spreadsheet's modeless
        /// form, the UI manager state and the working worksheet are put back. The parent window is
        /// shown and activated again unless it is closing itself.
        /// </summary>
        private void ModelessWindow_Closed(object sender, EventArgs e)
        {
            _window.IsHitTestVisible = windowHittestVisible;
            _spread.CloseModelssForm();
            ((WpfUIManager)this._spread.Workbook.WorkbookSet.UIManager)?.OnModelessClose();
            if (_parentWindow != null && !this._isParentClosing)
            {
                _parentWindow.Show();
                _parentWindow.Activate();
            }

			this._spread.WorkingWorksheet = oldWorkingWorksheet;
			oldWorkingWorksheet = null;
			Owner = null;
            _parentWindow = null;
        }

        /// <summary>
        /// The optional button panel becomes visible on the first add; the return value is the
        /// button's index among that panel's children.
        /// </summary>
        public int AddOptionalButton(Button button)
        {
            pnlOptionalButtons.Visibility = Visibility.Visible;
            return pnlOptionalButtons.Children.Add(button);
        }

        /// <summary>
        /// The setter unhooks FormulaTextBox_TextModified from the old box and hooks it to the new
        /// one, so TextModified follows the current box; assigning null just detaches.
        /// </summary>
        public Controls.FormulaSelection ActiveTextBox
        {
            get { return this.activeTextBox; }
            set
            {
                if (this.activeTextBox != null)
                {
                    var presenter = (IFormulaEditor)activeTextBox.FormulaTextBox;
                    presenter.TextChanged -= FormulaTextBox_TextModified;
                    presenter.FormulaChanged-=FormulaTextBox_TextModified;
                }
                this.activeTextBox = value;
                if (this.activeTextBox != null)
                {
                    var presenter = (IFormulaEditor)activeTextBox.FormulaTextBox;
                    presenter.TextChanged += new EventHandler(this.FormulaTextBox_TextModified);
                    presenter.FormulaChanged += new EventHandler(this.FormulaTextBox_TextModified);
                }
            }
        }

        private void FormulaTextBox_TextModified(object sender, EventArgs e)
        {
            if (this.attachModless)
            {
                this.TextModified?.Invoke(this, e);

            }
        }

        /// <summary>
        /// These IFormulaEditor members read or write the active box, so ActiveTextBox must be set
        /// before they are used.
        /// </summary>
        Brush IFormulaEditor.Foreground
        {
            get { return this.ActiveTextBox.formulaTextBox.Foreground; }
        }

        int IFormulaEditor.CurrentPosition
        {
            get { return this.ActiveTextBox.formulaTextBox.CurrentPosition; }
        }

        int IFormulaEditor.SelectionStart
        {
            get
            {
                return this.ActiveTextBox.formulaTextBox.SelectionStart;
            }
            set
            {
                this.ActiveTextBox.formulaTextBox.SelectionStart = value;
            }
        }

        int IFormulaEditor.SelectionLength
        {
            get
            {
                return this.ActiveTextBox.formulaTextBox.SelectionLength;
            }
        }

        string IFormulaEditor.Text
        {
            get
            {
                return this.ActiveTextBox.FormulaTextBox.Text;
            }
            set
            {
                this.ActiveTextBox.FormulaTextBox.Text = value;
            }
        }

        bool IFormulaEditor.FormulaAsRelative
        {
            get { return this.ActiveTextBox.FormulaAsRelative; }
        }

        /// <summary>
        /// While compact, appending is reported as on whatever the active box holds; the setter
        /// still writes to the active box.
        /// </summary>
        public bool IsAppendingMode
        {
            get
            {
                if (this.isCompact)
                {
                    return true;
                }
                return this.ActiveTextBox.IsAppendingMode;
            }
            set
            {
                this.ActiveTextBox.IsAppendingMode = value;
            }
        }

        public bool IncludeReferenceSource
        {
            get { return this.ActiveTextBox.IncludeReferenceSource; }
        }

        /// <summary>
        /// Table expressions come straight from the table; no state of this window is involved.
        /// </summary>
        CalcEngine.Expression IFormulaEditor.GetTableSelectionExpression(Spreadsheet.Table table, StructuredItemSpecifiers itemSpecifiers, int fromColumnId, int toColumnId)
        {
            return table.GetTableExpression(itemSpecifiers, fromColumnId, toColumnId);
        }

        /// <summary>
        /// Button handler for formulaControl. While compact it restores the full dialog; otherwise
        /// it attaches the sender and starts selecting, as Box_ButtonClick does.
        /// </summary>
        private void ActiveTextBox_ButtonClick(object sender, RoutedEventArgs e)
        {
            if (isCompact)
            {
                isButtonClick = false;
                StopSelecting();
            }
            else
            {
                isButtonClick = true;
                var currentTextBox = (Controls.FormulaSelection)sender;
                this.ActiveTextBox = currentTextBox;
                this._spread.ShowModelessForm(this, new ModellessSelectionAddapter(this, currentTextBox.SelectionMode), this);
                StartSelecting();
                this.formulaControl.formulaTextBox.Focus();
            }
        }

        /// <summary>
        /// Compacts the dialog and keeps focus in the compact box. The selection adapter calls this
        /// while cells are dragged, and Compact does nothing when the dialog is already compact.
        /// </summary>
        internal void StartSelecting()
        {
            this.selecting = true;
            this.Compact();
            this.formulaControl.formulaTextBox.Focus();
        }

        /// <summary>
        /// After a drag that started from focus alone, this restores the full dialog; after a
        /// button click the dialog stays compact and only focus returns to the active box.
        /// </summary>
        internal void StopSelecting()
        {
            if (!this.isButtonClick)
            {
                this.Restore();
                this.selecting = false;
            }
            ActiveTextBox.formulaTextBox.Focus();
        }

        internal void Compact()
        {
            if (!this.isCompact)
            {
                IsIgnoreTextModifiedEvents = true;
                // The normal title is kept in Tag for Restore; with no alternate title, the title
                // stays as it is.
                if (!string.IsNullOrEmpty(this.AlternatingTitle))
                {
                    this.Tag = this.Title;
                    this.Title = this.AlternatingTitle;
                }
                this.beforeTextBox = this.ActiveTextBox;
                this.isCompact = true;

                this.formulaControl.IsCompact = true;
                // The compact box takes the formula options of the box it replaces, so references
                // entered there are built the same way.
                this.formulaControl.FormulaAsRelative = this.beforeTextBox.FormulaAsRelative;
                this.formulaControl.IncludeReferenceSource = this.beforeTextBox.IncludeReferenceSource;
                this.formulaControl.IsAppendingMode = this.beforeTextBox.IsAppendingMode;
                this.formulaControl.CanChangeReferenceSource = this.beforeTextBox.CanChangeReferenceSource;
                this.formulaControl.IncludeStructureObjectReference = this.beforeTextBox.IncludeStructureObjectReference;
                this.formulaControl.StartWithEqualSign = this.beforeTextBox.StartWithEqualSign;


                this.formulaControl.Visibility = Visibility.Visible;
                contentPanel.Visibility = Visibility.Collapsed;
                this.buttonPanel.Visibility = Visibility.Collapsed;
                this.pnlOptionalButtons.Visibility = Visibility.Collapsed;
                this.ActiveTextBox = this.formulaControl;
                // Removing before adding leaves one subscription even after repeated compact
                // cycles.
                this.formulaControl.ButtonClick -= ActiveTextBox_ButtonClick;
                this.formulaControl.ButtonClick += ActiveTextBox_ButtonClick;
                // The compact box is already active here, so activeTextBox is the destination of
                // the copy.
                AssignData(this.beforeTextBox.FormulaTextBox, this.activeTextBox.FormulaTextBox);
                var sizeToContent = this.SizeToContent;
                // With manual sizing, the size limits are saved and the window is fitted to the
                // compact content's height. MinHeight and MaxHeight are then both pinned to the
                // ActualHeight read at that point, so the height cannot change until Restore.
                if (sizeToContent == SizeToContent.Manual)
                {
                    this.oldHeight = this.Height;
                    this.oldMinWidth = this.MinWidth;
                    this.oldMinHeight = this.MinHeight;
                    this.oldMaxHeight = this.MaxHeight;
                    this.MinHeight = 0;
                    this.SizeToContent = SizeToContent.Height;
                    this.MinHeight = this.MaxHeight = this.ActualHeight;
                    this._backupState = true;
                }
                else
                {
                    // With automatic sizing, the compact box instead takes the current width of
                    // the dialog content.
                    this.formulaControl.Width = this.DialogControl.ActualWidth;
                }

                IsIgnoreTextModifiedEvents = false;
            }

        }

        private void OnCollapseChanged()
        {
            this.CollapseChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reverse of Compact; does nothing when the dialog is not compact.
        /// </summary>
        internal void Restore()
        {
            if (this.isCompact)
            {
                IsIgnoreTextModifiedEvents = true;
                if (!string.IsNullOrEmpty(this.AlternatingTitle))
                {
                    this.Title = (string)this.Tag;
                }
                this.isCompact = false;
                this.formulaControl.Visibility = Visibility.Collapsed;
                this.contentPanel.Visibility = Visibility.Visible;
                this.buttonPanel.Visibility = Visibility.Visible;
                this.pnlOptionalButtons.Visibility = Visibility.Visible;
                this.formulaControl.ButtonClick -= ActiveTextBox_ButtonClick;
                // Reactivating the saved box moves the TextModified hooks back to it before the
                // text is copied back.
                this.ActiveTextBox = this.beforeTextBox;
                this.ActiveTextBox.IsCompact = false;
                this.beforeTextBox = null;
                // Copies from the compact box into the box that was just reactivated.
                AssignData(this.formulaControl.FormulaTextBox, this.activeTextBox.FormulaTextBox);
                // Only limits that Compact saved are written back; with automatic sizing nothing
                // was changed.
                if (this._backupState)
                {
                    this.SizeToContent = SizeToContent.Manual;
                    this.MaxHeight = this.oldMaxHeight;
                    this.MinHeight = this.oldMinHeight;
                    this.MinWidth = this.oldMinWidth;
                    this.Height = this.oldHeight;
                    this._backupState = false;
                }
                IsIgnoreTextModifiedEvents = false;
                this.OnCollapseChanged();
            }
        }

        /// <summary>
        /// Unhooking first means repeated calls for the same box subscribe each handler once.
        /// </summary>
        internal void HookBoxEvents(Controls.FormulaSelection box)
        {
            this.UnhookBoxEvents(box);
            box.ButtonClick += Box_ButtonClick;
            box.GotFocus += FormulaTextBox_GotFocus;
            box.LostFocus += FormulaTextBox_LostFocus;
        }

        /// <summary>
        /// Leaving a box outside a selection detaches the spreadsheet and blocks input to its
        /// window again.
        /// </summary>
        void FormulaTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.selecting || this.isButtonClick)
            {
                return;
            }

            attachModless = false;
            _spread.CloseModelssForm();
            _spread.IsModelessSelecting = false;
            Window.GetWindow(_spread).IsHitTestVisible = false;
        }

        /// <summary>
        /// Focusing a box attaches it: it becomes active, the window registers with the spreadsheet
        /// using the box's selection mode, and the host window gets its saved hit-test state back.
        /// </summary>
        void FormulaTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.selecting || this.isButtonClick)
            {
                return;
            }

            Controls.FormulaSelection currentTextBox = (Controls.FormulaSelection)sender;
            this.ActiveTextBox = currentTextBox;
            // For example, a dialog titled "Rules" with a box titled "Range" gets "Rules - Range",
            // which Compact shows in place of the title.
            if (string.IsNullOrEmpty(currentTextBox.AlternatingTitle))
            {
                this.AlternatingTitle = null;
            }
            else
            {
                this.AlternatingTitle = this.Title + " - " + currentTextBox.AlternatingTitle;
            }
            this._spread.ShowModelessForm(this, new ModellessSelectionAddapter(this, currentTextBox.SelectionMode), this);
            Window.GetWindow(_spread).IsHitTestVisible = windowHittestVisible;
            attachModless = true;
            // When the box asks for it, the last chosen range is scrolled into view in the active
            // pane using ScrollMode.Nearest.
            if (FocusToRange && _spread.FormulaChoosingRanges.Count > 0)
            {
                var range = _spread.FormulaChoosingRanges[_spread.FormulaChoosingRanges.Count - 1];
                int PaneRowIndex, PaneColumnIndex;
                _spread.GetActivePane(_spread.ActiveSheet, out PaneRowIndex, out PaneColumnIndex);
                _spread.ScrollToRange(PaneRowIndex, PaneColumnIndex, range.Row, range.Column, range.Row2, range.Column2, ScrollMode.Nearest);
            }
        }

        /// <summary>
        /// Box buttons toggle compact mode. A click while compact restores the dialog; otherwise
        /// the box is attached as on focus, and selecting starts with isButtonClick set, so the
        /// dialog stays compact across drags.
        /// </summary>
        void Box_ButtonClick(object sender, RoutedEventArgs e)
        {
            Controls.FormulaSelection currentTextBox = (Controls.FormulaSelection)sender;
            this.ActiveTextBox = currentTextBox;
            if (isCompact)
            {
                isButtonClick = false;
                StopSelecting();
            }
            else
            {
                isButtonClick = true;
                if (string.IsNullOrEmpty(currentTextBox.AlternatingTitle))
                {
                    this.AlternatingTitle = null;
                }
                else
                {
                    this.AlternatingTitle = this.Title + " - " + currentTextBox.AlternatingTitle;
                }
                this._spread.ShowModelessForm(this, new ModellessSelectionAddapter(this, currentTextBox.SelectionMode), this);
                Window.GetWindow(_spread).IsHitTestVisible = windowHittestVisible;
                StartSelecting();
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Title shown while compact; null when the active box has none.
        /// </summary>
        private string AlternatingTitle { get; set; }

        public bool FocusOnWorkingSheet { get; set; }

        public bool CanChangeReferenceSource => this.ActiveTextBox.CanChangeReferenceSource;

        public bool IncludeStructureObjectReference => this.ActiveTextBox.IncludeStructureObjectReference;

        public bool StartWithEqualSign => this.ActiveTextBox.StartWithEqualSign;

        public bool FocusToRange => this.ActiveTextBox.FocusToRange;

        /// <summary>
        /// Walks the visual tree depth first, yielding each match before its descendants and also
        /// searching inside matches; a null root yields nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
        
        private void UnhookBoxEvents(Controls.FormulaSelection box)
        {
            box.ButtonClick -= Box_ButtonClick;
            box.GotFocus -= FormulaTextBox_GotFocus;
            box.LostFocus -= FormulaTextBox_LostFocus;
        }

        /// <summary>
        /// Copies the text, then maps the selection through character offsets. For example, a
        /// source selection from offset 1 to 4 selects offsets 1 to 4 in the destination, and an
        /// empty selection becomes a caret at its start.
        /// </summary>
        private void AssignData(RichTextEditor sourceControl,RichTextEditor desControl)
        {
            desControl.Text = sourceControl.Text;
            var selection = sourceControl.Selection;
            var start = sourceControl.Document.GetCharOffsetFromPointer(selection.Start);
            var end = sourceControl.Document.GetCharOffsetFromPointer(selection.End);
            var startOfSelection = desControl.Document.GetPointerFromCharOffset(start);
            var endOfSelection = start == end ? startOfSelection : desControl.Document.GetPointerFromCharOffset(end);
            this.UpdateLayout();
            desControl.Selection.Select(startOfSelection, endOfSelection);
        }

        /// <summary>
        /// Hooks the focus and button handlers on every FormulaSelection found below the given
        /// control.
        /// </summary>
        internal void AttachFormulaControlEvents(DependencyObject control)
        {
            foreach (var childControl in FindVisualChildren<FormulaSelection>(control))
            {
                this.HookBoxEvents(childControl);
            }
        }

        /// <summary>
        /// While no box is attached, host activation brings this dialog forward and the host window
        /// ignores mouse input.
        /// </summary>
        internal override void AttachFormulaControlEvents()
        {
            this.AttachFormulaControlEvents((DependencyObject)this.DialogControl);
            if(this._window!=null && this.attachModless == false)
            {
                this._window.Activated += _window_Activated;
                this._window.IsHitTestVisible = false;
            }
        }

        private void _window_Activated(object sender, EventArgs e)
        {
            if(this.attachModless==false)
            {
                this.Activate();
            }
        }
        #endregion

        /// <summary>
        /// Close acts exactly like Cancel, including setting IsOkay to false.
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            buttonCancel_Click(sender, e);
        }

        /// <summary>
        /// Runs the dialog's action without closing the window here.
        /// </summary>
        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DialogControl.Execute();
            }
            catch (Exception)
            {
            }
        }

        void IFormulaEditor.ApplyStyleForRange(int charIndex, int charLength, Brush color)
        {
            (this.ActiveTextBox.formulaTextBox as IFormulaEditor).ApplyStyleForRange(charIndex, charLength, color);
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            IsOkay = true;
            base.buttonOk_Click(sender, e);
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            IsOkay = false;
            base.buttonCancel_Click(sender, e);
        }

        public void SelectEntireText()
        {
            this.ActiveTextBox.formulaTextBox.SelectEntireText();
        }
    }
}
