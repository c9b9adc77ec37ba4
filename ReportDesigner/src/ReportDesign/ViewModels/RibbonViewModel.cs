/*
 * Builds the ribbon's view model: a ten-colour palette, one ICommand property per ribbon action,
 * and four observable lists of recent and pinned files and places. Every value is assigned in the
 * constructor, and the private setters keep outside code from replacing them. Most commands are
 * shared instances taken as they are from DesignerCommands, GroupEditCommands and EditingCommands,
 * while the WPF ApplicationCommands are wrapped in CommandWrapper first. The four lists are filled
 * from the registry through RegistryKeyHelper and stored as items on the shared
 * EditingContext.Instance, and the properties then take their collections from those items.
 */
using ReportDesign.Items;
using ReportDesign.Models;
using ReportDesign.Views;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace ReportDesign.ViewModels
{
    /// <summary>
    /// Holds no command logic of its own: each property hands out the command object it was given
    /// in the constructor, so what a ribbon button does is decided entirely by that command.
    /// </summary>
    class RibbonViewModel : ViewModel
    {
      
        /// <summary>
        /// Ten colours in a fixed order. The first and third are read from SystemColors when the
        /// constructor runs, so a later change of system colours does not update the array; the
        /// other eight are fixed opaque ARGB values (alpha 0xFF).
        /// </summary>
        public Color[] ThemeColors { get; private set; }

        /// <summary>
        /// File commands. New, Save, SaveAs, Open and Close are standard WPF application commands
        /// behind a CommandWrapper, while SaveAsPDF, Apply and ApplyAndExit are designer commands
        /// used directly.
        /// </summary>
        public ICommand New { get; private set; }
        public ICommand Save { get; private set; }
        public ICommand SaveAs { get; private set; }
        public ICommand SaveAsPDF { get; private set; }
        public ICommand Apply { get; private set; }
        public ICommand ApplyAndExit { get; private set; }
        public ICommand Open { get; private set; }
        public ICommand Close { get; private set; }

        /// <summary>
        /// Print is the only command in this block that comes from ApplicationCommands; the rest of
        /// the cell-editing commands here are shared designer commands.
        /// </summary>
        public ICommand Print { get; private set; }
        public ICommand FontFamily { get; private set; }
        public ICommand FontSize { get; private set; }
        /// <summary>
        /// These two are the WPF EditingCommands routed commands, assigned without a
        /// CommandWrapper, unlike the ApplicationCommands above.
        /// </summary>
        public ICommand IncreaseFontSize { get; private set; }
        public ICommand DecreaseFontSize { get; private set; }
        public ICommand Bold { get; private set; }
        public ICommand Italic { get; private set; }
        public ICommand UnderLine { get; private set; }
        public ICommand FillColor { get; private set; }
        public ICommand FontColor { get; private set; }
        public ICommand Border { get; private set; }
        public ICommand ShowFormatCellsDialog { get; private set; }
        public ICommand HorizontalAlign { get; private set; }
        public ICommand VerticalAlign { get; private set; }
        public ICommand WrapText { get; private set; }
        public ICommand MergeCenter { get; private set; }
        public ICommand MergeAcross { get; private set; }
        public ICommand MergeCells { get; private set; }
        public ICommand UnmergeCells { get; private set; }
        public ICommand ShowCellTypeDialog { get; private set; }
        public ICommand SetCellType { get; private set; }
        public ICommand ClearCellType { get; private set; }
        /// <summary>
        /// Insert and Delete each have separate row and column variants, and each variant is its
        /// own command object rather than one command with a parameter.
        /// </summary>
        public ICommand Insert { get; private set; }
        public ICommand InsertRow { get; private set; }
        public ICommand InsertColumn { get; private set; }
        public ICommand Delete { get; private set; }
        public ICommand DeleteRow { get; private set; }
        public ICommand DeleteColumn { get; private set; }
        public ICommand SetRowHeight { get; private set; }
        public ICommand AutoFitRowHeight { get; private set; }
        public ICommand SetColumnWidth { get; private set; }
        public ICommand AutoFitColumnWidth { get; private set; }
        public ICommand ProtectSheet { get; private set; }
        public ICommand LockCell { get; private set; }
        public ICommand HideRowColumn { get; private set; }
        public ICommand UnHideRowColumn { get; private set; }

        /// <summary>
        /// Clipboard, clearing and validation commands; Validation and ClearValidation are bound to
        /// designer commands whose names differ from these property names, so search
        /// DesignerCommands by the assigned name.
        /// </summary>
        public ICommand ClearAll { get; private set; }
        public ICommand ClearFormats { get; private set; }
        public ICommand ClearContents { get; private set; }
        public ICommand Sort { get; private set; }
        public ICommand UnSort { get; private set; }
        public ICommand Filter { get; private set; }
        public ICommand ClearFilter { get; private set; }
        public ICommand Cut { get; private set; }
        public ICommand Copy { get; private set; }
        public ICommand Paste { get; private set; }
        public ICommand Validation { get; private set; }
        public ICommand ClearValidation { get; private set; }
        public ICommand GroupDesigner { get; private set; }

        /// <summary>
        /// Designer-window commands; TemplateDesigner and HeaderDesigner come from DesignerCommands
        /// like GroupDesigner above.
        /// </summary>
        public ICommand TemplateDesigner { get; private set; }
        public ICommand UseTemplate { get; private set; }
        public ICommand HeaderDesigner { get; private set; }

        /// <summary>
        /// Group editing commands come from GroupEditCommands rather than DesignerCommands, so
        /// their handlers live with that command set.
        /// </summary>
        public ICommand AddGroup { get; private set; }
        public ICommand InsertGroup { get; private set; }
        public ICommand DeleteGroup { get; private set; }
        public ICommand MoveUp { get; private set; }
        public ICommand MoveDown { get; private set; }
     

      
        public ICommand ConditionalFormat { get; private set; }
        public ICommand AddDataBarRuleCommand { get; private set; }
        public ICommand AddIconSetRule { get; private set; }
        public ICommand ClearRules { get; private set; }


        /// <summary>
        /// Freeze commands come in leading (top, left) and trailing (bottom, right) forms, each a
        /// separate DesignerCommands instance.
        /// </summary>
        public ICommand FreezeRowsColumns { get; private set; }
        public ICommand FreezeTopRows { get; private set; }
        public ICommand FreezeLeftColumns { get; private set; }
        public ICommand FreezeTrailingRowsColumns { get; private set; }
        public ICommand FreezeBottomRows { get; private set; }
        public ICommand FreezeRightColumns { get; private set; }

        /// <summary>
        /// View and page-setup commands; each maps one to one to a DesignerCommands member of the
        /// same or nearly the same name.
        /// </summary>
        public ICommand SetRowHeaderVisible { get; private set; }
        public ICommand SetColumnHeaderVisible { get; private set; }
        public ICommand SetHorizontalGridLine { get; private set; }
        public ICommand SetVerticalGridLine { get; private set; }
        public ICommand SetFormulaBarVisible { get; private set; }
        public ICommand Zoom { get; private set; }
        public ICommand FormatasTable { get; private set; }
        public ICommand ShowNamedStyleDialog { get; private set; }
        public ICommand SetPagePrintMargins { get; private set; }
        public ICommand SetPagePrintOrientation { get; private set; }
        public ICommand SetPagePrintSize { get; private set; }
        public ICommand SetPagePrintRowHeaderOptions { get; private set; }
        public ICommand SetPagePrintColumnHeaderOptions { get; private set; }
        public ICommand SetPageArea { get; private set; }
        public ICommand SetPageBreak { get; private set; }
        public ICommand SetPageBackground { get; private set; }
        public ICommand SetSheetOptions { get; private set; }
        public ICommand PrintGridLine { get; private set; }
        public ICommand ShowPrintDialog { get; private set; }
        public ICommand PrintWidthAndHeight { get; private set; }
        public ICommand SetPrintScale { get; private set; }
        /// <summary>
        /// Commands for pinning and unpinning the current file or place and opening from the pinned
        /// lists below.
        /// </summary>
        public ICommand PinnedCurrentFile { get; private set; }
        public ICommand UnpinnedCurrentFile { get; private set; }
        public ICommand PinnedCurrentPlace { get; private set; }
        public ICommand UnpinnedCurrentPlace { get; private set; }
        public ICommand OpenFromPinned { get; private set; }
        public ICommand OpenDirectory { get; private set; }
        public ICommand OpenDirectoryFromPinned { get; private set; }

        /// <summary>
        /// The four lists are the collections held by items stored in
        /// EditingContext.Instance.Items, not copies, so this view model and any code that reaches
        /// those items share the same collection objects.
        /// </summary>
        public ObservableCollection<RecentPlaceInfo> RecentPlaces { get; private set; }

        public ObservableCollection<RecentFileInfo> PinnedFiles { get; private set; }

        public ObservableCollection<RecentPlaceInfo> PinnedPlaces { get; private set; }

        public ObservableCollection<RecentFileInfo> RecentFiles { get; private set; }


        /// <summary>
        /// Runs in three stages: palette, then command assignments, then four registry reads that
        /// fill the recent and pinned lists, so constructing the ribbon view model touches the
        /// registry and replaces the four items on the shared context each time.
        /// </summary>
        public RibbonViewModel()
        {
            // A collection expression builds the array; its order is the order in which the ribbon
            // receives the colours.
            ThemeColors = [
                SystemColors.WindowTextColor,
                Color.FromArgb(0xFF, 0x1F, 0x49, 0x7D),
                SystemColors.WindowColor,
                Color.FromArgb(0xFF, 0xEE, 0xEC, 0xE1),
                Color.FromArgb(0xFF, 0x4F, 0x81, 0xBD),
                Color.FromArgb(0xFF, 0xC0, 0x50, 0x4D),
                Color.FromArgb(0xFF, 0x9B, 0xBB, 0x59),
                Color.FromArgb(0xFF, 0x80, 0x64, 0xA2),
                Color.FromArgb(0xFF, 0x4B, 0xAC, 0xC6),
                Color.FromArgb(0xFF, 0xF7, 0x96, 0x46)
            ];

            // Standard WPF commands are wrapped in CommandWrapper, while every other command in
            // this constructor is assigned as it is.
            New = new CommandWrapper(ApplicationCommands.New);
            Save = new CommandWrapper(ApplicationCommands.Save);
            SaveAs = new CommandWrapper(ApplicationCommands.SaveAs);
            // Designer commands are shared static instances, so the same command object can also
            // be reached from elsewhere through DesignerCommands.
            SaveAsPDF = DesignerCommands.SaveAsPDF;
            Apply = DesignerCommands.Apply;
            ApplyAndExit = DesignerCommands.ApplyAndExit;
            Open = new CommandWrapper(ApplicationCommands.Open);
            Close = new CommandWrapper(ApplicationCommands.Close);
     
            Print = new CommandWrapper(ApplicationCommands.Print);
            FontFamily = DesignerCommands.FontFamily;
            FontSize = DesignerCommands.FontSize;

            // These come from WPF EditingCommands, the only commands here taken from that class.
            IncreaseFontSize = EditingCommands.IncreaseFontSize;
            DecreaseFontSize = EditingCommands.DecreaseFontSize;
            Bold = DesignerCommands.ToggleBold;
            Italic = DesignerCommands.ToggleItalic;
            UnderLine = DesignerCommands.ToggleUnderLine;
            FillColor = DesignerCommands.FillColor;
            FontColor = DesignerCommands.FontColor;
            Border = DesignerCommands.Border;
            ShowFormatCellsDialog = DesignerCommands.ShowFormatCellsDialog;
            HorizontalAlign = DesignerCommands.HorizontalAlign;
            VerticalAlign = DesignerCommands.VerticalAlign;
            WrapText = DesignerCommands.WrapText;
            MergeCenter = DesignerCommands.MergeCenter;
            MergeAcross = DesignerCommands.MergeAcross;
            MergeCells = DesignerCommands.MergeCells;
            UnmergeCells = DesignerCommands.UnmergeCells;
            ShowCellTypeDialog = DesignerCommands.ShowCellTypeDialog;
            SetCellType = DesignerCommands.SetCellType;
            ClearCellType = DesignerCommands.ClearCellType;
            Insert = DesignerCommands.Insert;
            InsertRow = DesignerCommands.InsertRow;
            InsertColumn = DesignerCommands.InsertColumn;
            Delete = DesignerCommands.Delete;
            DeleteRow = DesignerCommands.DeleteRow;
            DeleteColumn = DesignerCommands.DeleteColumn;
            SetRowHeight = DesignerCommands.SetRowHeight;
            AutoFitRowHeight = DesignerCommands.AutoFitRowHeight;
            SetColumnWidth = DesignerCommands.SetColumnWidth;
            AutoFitColumnWidth = DesignerCommands.AutoFitColumnWidth;
            ProtectSheet = DesignerCommands.ProtectSheet;
            LockCell = DesignerCommands.LockCell;
            HideRowColumn = DesignerCommands.HideRowColumn;
            UnHideRowColumn = DesignerCommands.UnHideRowColumn;
            ClearAll = DesignerCommands.ClearAll;
            ClearFormats = DesignerCommands.ClearFormats;
            ClearContents = DesignerCommands.ClearContents;
            Cut = DesignerCommands.Cut;
            Copy = DesignerCommands.Copy;
            Paste = DesignerCommands.Paste;
            Validation = DesignerCommands.SetValidation;
            ClearValidation = DesignerCommands.ClearCircles;
            GroupDesigner = DesignerCommands.GroupDesigner;
            TemplateDesigner = DesignerCommands.TemplateDesigner;
            HeaderDesigner = DesignerCommands.HeaderDesigner;
           
            // Group commands use the short GroupEditCommands names (Add, Insert, Delete, MoveUp,
            // MoveDown), renamed here to AddGroup, InsertGroup and DeleteGroup.
            AddGroup = GroupEditCommands.Add;
            InsertGroup = GroupEditCommands.Insert;
            DeleteGroup = GroupEditCommands.Delete;
            MoveUp = GroupEditCommands.MoveUp;
            MoveDown = GroupEditCommands.MoveDown;

            ClearRules = DesignerCommands.ClearRules;
            AddDataBarRuleCommand = DesignerCommands.AddDataBarRuleCommand;
            AddIconSetRule = DesignerCommands.AddIconSetRule;
            FreezeRowsColumns = DesignerCommands.FreezeRowsColumns;
            FreezeTopRows = DesignerCommands.FreezeTopRows;
            FreezeLeftColumns = DesignerCommands.FreezeLeftColumns;
            FreezeTrailingRowsColumns = DesignerCommands.FreezeTrailingRowsColumns;
            FreezeBottomRows = DesignerCommands.FreezeBottomRows;
            FreezeRightColumns = DesignerCommands.FreezeRightColumns;
            SetRowHeaderVisible = DesignerCommands.SetRowHeaderVisible;
            SetColumnHeaderVisible = DesignerCommands.SetColumnHeaderVisible;
            SetHorizontalGridLine = DesignerCommands.SetHorizontalGridLine;
            SetVerticalGridLine = DesignerCommands.SetVerticalGridLine;
            Zoom = DesignerCommands.Zoom;
            FormatasTable = DesignerCommands.FormatasTable;
            ShowNamedStyleDialog = DesignerCommands.ShowNamedStyleDialog;
            SetPagePrintMargins = DesignerCommands.SetPagePrintMargins;
            SetPagePrintOrientation = DesignerCommands.SetPagePrintOrientation;
            SetPagePrintSize = DesignerCommands.SetPagePrintSize;
            SetPagePrintRowHeaderOptions = DesignerCommands.SetPagePrintRowHeaderOptions;
            SetPagePrintColumnHeaderOptions = DesignerCommands.SetPagePrintColumnHeaderOptions;
            SetPageArea = DesignerCommands.SetPageArea;
            SetPageBreak = DesignerCommands.SetPageBreak;
            SetSheetOptions = DesignerCommands.SetSheetOptions;
            PrintGridLine = DesignerCommands.PrintGridLine;
            ShowPrintDialog = DesignerCommands.ShowPrintDialog;
            PrintWidthAndHeight = DesignerCommands.PrintWidthAndHeight;
            SetPrintScale = DesignerCommands.SetPrintScale;
            PinnedCurrentFile = DesignerCommands.PinnedCurrentFile;
            UnpinnedCurrentFile = DesignerCommands.UnpinnedCurrentFile;
            PinnedCurrentPlace = DesignerCommands.PinnedCurrentPlace;
            UnpinnedCurrentPlace = DesignerCommands.UnpinnedCurrentPlace;
            OpenFromPinned = DesignerCommands.OpenFromPinned;
            OpenDirectory = DesignerCommands.OpenDirectory;
            OpenDirectoryFromPinned = DesignerCommands.OpenDirectoryFromPinned;

            // Each of the four blocks below follows the same order: create the owning object, fill
            // its collection from the registry, store a wrapper for it on the context, then read
            // the collection back through the context.
            var recent = new RecentFile();
            // The false argument selects the unpinned recent-file list; the pinned list below uses
            // the same reader with true.
            RegistryKeyHelper.ReadRecentFileFromRegistry(recent.RecentFiles, false);
            // The wrapper must be stored before the GetValue call on the next line, which looks it
            // up by the wrapper type.
            EditingContext.Instance.Items.SetValue(new CurrentRecentFile(recent));
            // The property is taken from the stored item rather than from the local recent, so it
            // refers to the collection that the shared context hands out.
            RecentFiles = EditingContext.Instance.Items.GetValue<CurrentRecentFile>().RecentFile.RecentFiles;

            var recentPlace = new RecentPlace();
            // Places use a separate reader from files, again with false for the unpinned list.
            RegistryKeyHelper.ReadRecentPlaceFromRegistry(recentPlace.RecentPlaceInfos, false);
            EditingContext.Instance.Items.SetValue(new CurrentRecentPlace(recentPlace));
            RecentPlaces = EditingContext.Instance.Items.GetValue<CurrentRecentPlace>().RecentPlace.RecentPlaceInfos;

            var pinnedRecent = new PinnedRecentFile();
            // The same file reader as above, with true so it reads the pinned entries into the
            // pinned object's collection.
            RegistryKeyHelper.ReadRecentFileFromRegistry(pinnedRecent.RecentFiles, true);
            EditingContext.Instance.Items.SetValue(new CurrentPinnedFile(pinnedRecent));
            PinnedFiles = EditingContext.Instance.Items.GetValue<CurrentPinnedFile>().PinnedFile.RecentFiles;

            var pinnedRecentPlace = new PinnedRecentPlace();
            // Pinned places: the place reader with true, stored under CurrentPinnedPlace so its
            // wrapper type differs from the unpinned places.
            RegistryKeyHelper.ReadRecentPlaceFromRegistry(pinnedRecentPlace.RecentPlaceInfos, true);
            EditingContext.Instance.Items.SetValue(new CurrentPinnedPlace(pinnedRecentPlace));
            PinnedPlaces = EditingContext.Instance.Items.GetValue<CurrentPinnedPlace>().PinnedPlace.RecentPlaceInfos;
        }
    }
}
