/*
 * Declares the designer's commands as shared static objects. Each RoutedCommand here has no
 * behavior of its own; it is only an identity that buttons, menus and key gestures invoke and that
 * a CommandBinding matches by reference to run a handler. Because matching is by object identity,
 * every invoker and every binding must use these same static fields. Undo and Redo are settable
 * ICommand properties filled in from outside, and the highlight and top/bottom rule commands are
 * instances of their own ICommand classes. A few commands get a name, this class as owner type and
 * a Ctrl-key gesture; the rest are built anonymously.
 */
namespace ReportDesign.Views
{
    /// <summary>
    /// All members are public and static, and the fields are not readonly. Assigning a new object
    /// to one of them would leave existing bindings and buttons pointing at the old instance while
    /// later ones use the new one. Treat each field as set once, when the type is initialized.
    /// </summary>
    class DesignerCommands
    {
        /// <summary>
        /// Unlike the fields below, these two start null and stay null until some code assigns
        /// them, so a consumer that reads them before then gets null. Because they are typed as
        /// ICommand, whatever is assigned need not be a routed command.
        /// </summary>
        public static System.Windows.Input.ICommand Undo { set; get; }
        public static System.Windows.Input.ICommand Redo { set; get; }

        /// <summary>
        /// A RoutedCommand's CanExecute returns false when no CommandBinding for it is found on the
        /// route from the target element. A button bound to one of these table-style commands
        /// therefore stays disabled in any view that does not bind it.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ApplyClearTableStyle = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand ApplyTableStyle = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand ModifyTableStyle = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand DuplicateTableStyle = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand DeleteTableStyle = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand SetAsDefaultTableStyle = new System.Windows.Input.RoutedCommand();


        /// <summary>
        /// Insert, InsertRow and InsertColumn are separate objects, so a handler bound to Insert
        /// does not handle the other two; each needs its own CommandBinding. The Delete and Add
        /// groups below work the same way.
        /// </summary>
        public static System.Windows.Input.RoutedCommand Insert = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand InsertRow = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand InsertColumn = new System.Windows.Input.RoutedCommand();


        public static System.Windows.Input.RoutedCommand Delete = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand DeleteCell = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand DeleteRow = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand DeleteColumn = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand AddRow = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand AddColumn = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand SaveAsPDF = new System.Windows.Input.RoutedCommand();

        /// <summary>
        /// Commands built with the parameterless constructor get no name and no owner type. In logs
        /// or while debugging they cannot be told apart by Name; only reference identity
        /// distinguishes them.
        /// </summary>
        public static System.Windows.Input.RoutedCommand Format = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand HideUnhideRowsColumns = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand AutoFitRowHeight = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand AutoFitColumnWidth = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand ProtectSheet = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand LockCell = new System.Windows.Input.RoutedCommand();

        /// <summary>
        /// Freeze and its six variants are independent commands. Nothing here links the general
        /// Freeze to the specific ones, so any grouping comes only from how the handlers and the UI
        /// use them.
        /// </summary>
        public static System.Windows.Input.RoutedCommand Freeze = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand FreezeRowsColumns = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand FreezeTopRows = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand FreezeLeftColumns = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand FreezeTrailingRowsColumns = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand FreezeBottomRows = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand FreezeRightColumns = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand SetRowHeaderVisible = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand SetColumnHeaderVisible = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand SetHorizontalGridLine = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand SetVerticalGridLine = new System.Windows.Input.RoutedCommand();
        /// <summary>
        /// A RoutedCommand holds no value of its own. If an amount such as a zoom level is needed,
        /// it has to travel as the parameter passed to Execute and be read by the bound handler.
        /// </summary>
        public static System.Windows.Input.RoutedCommand Zoom = new System.Windows.Input.RoutedCommand();

        /// <summary>
        /// The font and fill commands carry no data either, so a chosen family, size or color can
        /// reach a handler only through the command parameter.
        /// </summary>
        public static System.Windows.Input.RoutedCommand FontFamily = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand FontSize = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand FontColor = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand FillColor = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand IncreaseFontSize = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand DecreaseFontSize = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand ToggleBold = new System.Windows.Input.RoutedCommand("ToggleBold", typeof(DesignerCommands), new System.Windows.Input.InputGestureCollection() { new System.Windows.Input.KeyGesture(System.Windows.Input.Key.B, System.Windows.Input.ModifierKeys.Control) });
        public static System.Windows.Input.RoutedCommand ToggleItalic = new System.Windows.Input.RoutedCommand("ToggleItalic", typeof(DesignerCommands), new System.Windows.Input.InputGestureCollection() { new System.Windows.Input.KeyGesture(System.Windows.Input.Key.I, System.Windows.Input.ModifierKeys.Control) });
        public static System.Windows.Input.RoutedCommand ToggleUnderLine = new System.Windows.Input.RoutedCommand("ToggleUnderLine", typeof(DesignerCommands), new System.Windows.Input.InputGestureCollection() { new System.Windows.Input.KeyGesture(System.Windows.Input.Key.U, System.Windows.Input.ModifierKeys.Control) });

        public static System.Windows.Input.RoutedCommand AlignCells = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand HorizontalAlign = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand VerticalAlign = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand WrapText = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand MergeCenter = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand MergeAcross = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand MergeCells = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand UnmergeCells = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand Border = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand EditTemplate = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand RemoveTemplate = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand GroupDesigner = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand RemoveGroup = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand TemplateDesigner = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand UseTemplate = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand HeaderDesigner = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand ShowCellTypeDialog = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand SetCellType = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand ClearCellType = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand Apply = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand ApplyAndExit = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand PinnedCurrentFile = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand UnpinnedCurrentFile = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand PinnedCurrentPlace = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand UnpinnedCurrentPlace = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand OpenFromPinned = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand OpenDirectory = new System.Windows.Input.RoutedCommand();


        public static System.Windows.Input.RoutedCommand OpenDirectoryFromPinned = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand FormatCells = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand ShowFormatCellsDialog = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand ConditionalFormat = new System.Windows.Input.RoutedCommand();

        /// <summary>
        /// These rule-adding commands are RoutedCommands, so each one runs only where some element
        /// on the route has a CommandBinding for it.
        /// </summary>
        public static System.Windows.Input.RoutedCommand AddRuleCommand = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand AddThreeColorRuleCommand = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand AddDataBarRuleCommand = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand AddIconSetRule = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand AddTwoColorRuleCommand = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand ClearRules = new System.Windows.Input.RoutedCommand();

        /// <summary>
        /// Unlike the neighboring fields, these hold instances of their own ICommand classes, each
        /// created once when the type is initialized. A single object therefore serves every
        /// caller, and any state it keeps is shared across all of them.
        /// </summary>
        public static System.Windows.Input.ICommand HightLightCellsRuleCommand = new AddHightLightCellsRuleCommand();
        public static System.Windows.Input.ICommand TopBottmRuleCommand = new AddTopBottmRuleCommand();

        public static System.Windows.Input.RoutedCommand Clear = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand ClearAll = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand ClearFormats = new System.Windows.Input.RoutedCommand();
        /// <summary>
        /// Given a name and an owner type but no gesture, so it runs only when invoked explicitly,
        /// for example from a button or menu item bound to it.
        /// </summary>
        public static System.Windows.Input.RoutedCommand ClearContents = new System.Windows.Input.RoutedCommand("ClearContents", typeof(DesignerCommands));

        public static System.Windows.Input.RoutedCommand SetColumnWidth = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand SetRowHeight = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand HideRowColumn = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand UnHideRowColumn = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand SetValidation = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand CircleInvalid = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand ClearCircles = new System.Windows.Input.RoutedCommand();

        /// <summary>
        /// These are distinct from WPF's built-in ApplicationCommands.Cut and Copy even though they
        /// use the same Ctrl+X and Ctrl+C gestures. A binding written for the built-in commands
        /// does not handle them, and a focused control with its own bindings for those keys, such
        /// as a TextBox, can claim the key press first.
        /// </summary>
        public static System.Windows.Input.RoutedCommand Cut = new System.Windows.Input.RoutedCommand("Cut", typeof(DesignerCommands), new System.Windows.Input.InputGestureCollection() { new System.Windows.Input.KeyGesture(System.Windows.Input.Key.X, System.Windows.Input.ModifierKeys.Control) });
        public static System.Windows.Input.RoutedCommand Copy = new System.Windows.Input.RoutedCommand("Copy", typeof(DesignerCommands), new System.Windows.Input.InputGestureCollection() { new System.Windows.Input.KeyGesture(System.Windows.Input.Key.C, System.Windows.Input.ModifierKeys.Control) });
        /// <summary>
        /// Paste is built without a name or gesture, so unlike Cut and Copy above, this definition
        /// does not attach Ctrl+V to it.
        /// </summary>
        public static System.Windows.Input.RoutedCommand Paste = new System.Windows.Input.RoutedCommand();

        /// <summary>
        /// Declared as ICommand though it holds a RoutedCommand, so code must cast it to
        /// RoutedCommand to reach members such as InputGestures. Calling Execute through the
        /// ICommand interface routes the command starting from the element that has keyboard focus.
        /// </summary>
        public static System.Windows.Input.ICommand FormatasTable = new System.Windows.Input.RoutedCommand();

        public static System.Windows.Input.RoutedCommand NamedStyle = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand ShowNamedStyleDialog = new System.Windows.Input.RoutedCommand();


        /// <summary>
        /// Each page-setup and print command is given a name and this class as owner type. The
        /// RoutedCommand constructor requires the name to be non-empty and the owner type non-null.
        /// None of them has a gesture, so each runs only when a control or code invokes it.
        /// </summary>
        public static System.Windows.Input.RoutedCommand SetPagePrintMargins = new System.Windows.Input.RoutedCommand("SetPagePrintMargins", typeof(DesignerCommands));
        public static System.Windows.Input.RoutedCommand SetPagePrintOrientation = new System.Windows.Input.RoutedCommand("SetPagePrintOrientation", typeof(DesignerCommands));
        public static System.Windows.Input.RoutedCommand SetPagePrintSize = new System.Windows.Input.RoutedCommand("SetPagePrintSize", typeof(DesignerCommands));
        public static System.Windows.Input.RoutedCommand SetPagePrintRowHeaderOptions = new System.Windows.Input.RoutedCommand("SetPagePrintRowHeaderOptions", typeof(DesignerCommands));
        public static System.Windows.Input.RoutedCommand SetPagePrintColumnHeaderOptions = new System.Windows.Input.RoutedCommand("SetPagePrintColumnHeaderOptions", typeof(DesignerCommands));

        public static System.Windows.Input.RoutedCommand SetPageArea = new System.Windows.Input.RoutedCommand("SetPageArea", typeof(DesignerCommands));
        public static System.Windows.Input.RoutedCommand SetPageBreak = new System.Windows.Input.RoutedCommand("SetPageBreak", typeof(DesignerCommands));
        public static System.Windows.Input.RoutedCommand SetPageBackground = new System.Windows.Input.RoutedCommand("SetPageBackground", typeof(DesignerCommands));
        public static System.Windows.Input.RoutedCommand SetSheetOptions = new System.Windows.Input.RoutedCommand("SetSheetOptions", typeof(DesignerCommands));

        /// <summary>
        /// As with every command here, printing grid lines or showing the print dialog happens only
        /// in a handler bound to this object. Invoking it where no binding exists does nothing, and
        /// a bound button stays disabled there.
        /// </summary>
        public static System.Windows.Input.RoutedCommand PrintGridLine = new System.Windows.Input.RoutedCommand("PrintGridLine", typeof(DesignerCommands));
        public static System.Windows.Input.RoutedCommand ShowPrintDialog = new System.Windows.Input.RoutedCommand("ShowPrintDialog", typeof(DesignerCommands));
        public static System.Windows.Input.RoutedCommand PrintWidthAndHeight = new System.Windows.Input.RoutedCommand("PrintWidthAndHeight", typeof(DesignerCommands));
        public static System.Windows.Input.RoutedCommand SetPrintScale = new System.Windows.Input.RoutedCommand("SetPrintScale", typeof(DesignerCommands));

    }
}
