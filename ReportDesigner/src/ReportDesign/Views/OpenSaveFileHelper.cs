/*
 * Opens, creates and saves workbooks for the designer window, and copies workbook content between
 * the designer spread and an external spread. One shared instance holds the file state: the
 * current file name and format, a separate path and format for design-time mode, and an optional
 * external spread that receives applied changes. Opening goes through OpenFile, which asks to save
 * a dirty document first and then calls OpenFileCore/LoadSpread or OpenFileFromDialog. Saving goes
 * from SaveSpread to SaveAsSpread or the path overload, and then to the stream overload, which
 * picks the workbook format from the extension. RibbonViewApply_Execute writes to the design-time
 * path, reloads the external spread from an in-memory OpenXML copy, or saves to the current file.
 * The spread and windows are looked up from EditingContext on each access rather than stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Printing;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.IO;
using GrapeCity.Spreadsheet.IO.OpenXml;
using GrapeCity.Wpf.SpreadSheet;
using Fluent;
using Microsoft.Win32;
using ReportDesign.Common;
using ReportDesign.Items;
using ReportDesign.Models;
using Point = System.Windows.Point;
using ReportDesign.Services;
using System.ComponentModel;
using System.Net.Cache;
using System.Runtime.InteropServices;

namespace ReportDesign.Views
{
    #region OpenSaveFileHelper class

    internal class OpenSaveFileHelper
    {
        #region Fields

        /// <summary>
        /// Shared instance, created lazily by Instance. Instance methods also read
        /// _instance._externalSpread directly, so they use the singleton's external spread even
        /// when called on another object.
        /// </summary>
        static OpenSaveFileHelper _instance;
        /// <summary>
        /// Set by MainWindowApplyExternalSpread_Execute. While it is non-null, apply reloads this
        /// spread instead of writing a file, and SaveSpread(bool) leaves the dirty flag alone.
        /// </summary>
        BelnoRex _externalSpread;
        BelnoRex _internalSpread;
        string _currentFileFormat;
        /// <summary>
        /// Null means no file is associated (IsOpenedFromFile tests this). SaveSpread(bool) and
        /// SaveSpreadToFile treat null or empty as needing a Save As dialog.
        /// </summary>
        string _currentFileName;
        string _ideFileFormat;
        /// <summary>
        /// Design-time target. It is set by OpenFile with isAddNew, or by the first successful
        /// design-time OpenFileCore while still null, so later opens leave it unchanged.
        /// </summary>
        string _ideFilePath;
        private bool _isAddNew;
        /// <summary>
        /// OnExecuteOpen clears this before calling OpenFile and reads it afterwards. OpenFileCore
        /// sets it to true only after LoadSpread returns without throwing.
        /// </summary>
        private bool _lastOpenSucceeded;
        /// <summary>
        /// Filters are read from resources once, when the type initializes. FileOpenFilter is also
        /// used by the save dialog in SaveSpreadToFile.
        /// </summary>
        private static readonly string FileOpenFilter = ResourceHelper.GetString("File_FileOpenFilter_ExcelOnly");
        private static readonly string FileSaveFilter = ResourceHelper.GetString("File_FileSaveFilter");
        private static readonly string PDFFileFilter = ResourceHelper.GetString("File_PDFFileFilter");
        #endregion //Fields


        #region Methods
        //Spread Action

        internal static string GetDialogPicture()
        {
            // Multiselect is enabled, but only FileName (the first selected file) is returned. An
            // empty string means the dialog was cancelled.
            OpenFileDialog openChildDialog = new OpenFileDialog();
            openChildDialog.Multiselect = true;
            openChildDialog.Filter = string.Format(ResourceHelper.GetString("FileType.Filter"), ResourceHelper.GetString("FileType.ImageFiles"), ResourceHelper.GetString("FileType.AllFiles"));
            openChildDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            if (openChildDialog.ShowDialog() == true)
            {
                return openChildDialog.FileName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Raised with the spread as sender only by RibbonViewApply_Execute, after it writes to the
        /// design-time path or the current file. It is not raised when apply pushes to the external
        /// spread or when apply falls back to SaveSpreadToFile.
        /// </summary>
        internal static event EventHandler DocumentSaved;

        static void OnDocumentSaved(BelnoRex spread)
        {
            if (DocumentSaved != null)
                DocumentSaved(spread, EventArgs.Empty);
        }

        public bool IsOpenedFromFile
        {
            get
            {
                return _currentFileName != null;
            }
        }
        /// <summary>
        /// Tries three targets in order: the design-time file, then the external spread, then the
        /// current file. It returns false only when no current file exists and the SaveSpreadToFile
        /// dialog is cancelled. File errors propagate to the caller.
        /// </summary>
        internal bool RibbonViewApply_Execute()
        {

            var currentSpread = Spread;

            var exportcontext = new ExportContext();
            // ExportReferencedUnboundExternalCellValues is added to every export below.
            exportcontext.Options |= ExportOptions.ExportReferencedUnboundExternalCellValues;
            // Both stored path and format must be set for this branch. The format only gates it;
            // the file is always written as an OpenXML workbook.
            if (IsDesignTime && _ideFilePath != null && _ideFileFormat != null)
            {
                // FileMode.Create truncates an existing file before the workbook is written.
                using (var stream = File.Open(_ideFilePath, FileMode.Create, FileAccess.ReadWrite))
                {
                    currentSpread.Workbook.SaveAs(stream, FileFormat.OpenXMLWorkbook, null, exportcontext);
                }
                OnDocumentSaved(currentSpread);
                if (Spread != null)
                    Spread.GetDesignMainWindow().IsDirtied = false;
            }
            else if (_instance._externalSpread != null)
            {
                // Round trip: serialize the design workbook to memory, rewind to position 0 so
                // OpenExcel reads from the start, then load it into the external spread.
                var memStream = new MemoryStream();
                currentSpread.Workbook.SaveAs(memStream, FileFormat.OpenXMLWorkbook, null, exportcontext);
                memStream.Seek(0, SeekOrigin.Begin);
                // When the external workbook set holds exactly one workbook, calculation features
                // are switched off before the reload.
                if (_instance._externalSpread.Workbook.WorkbookSet.Workbooks.Count == 1)
                    _instance._externalSpread.Workbook.WorkbookSet.CalculationEngine.CalcFeatures = GrapeCity.Spreadsheet.CalcFeatures.None;
                _instance._externalSpread.OpenExcel(memStream);

                if (Spread != null)
                    Spread.GetDesignMainWindow().IsDirtied = false;
            }
            else
            {
                if (_currentFileName == null)
                {
                    // With no current file, the result of the dialog save is returned directly.
                    // The DocumentSaved event and the dirty reset below are skipped.
                    return SaveSpreadToFile(true);
                }
                else
                {
                    using (var stream = new FileStream(_currentFileName, FileMode.Create, FileAccess.ReadWrite))
                    {
                        currentSpread.Workbook.SaveAs(stream, FileFormat.OpenXMLWorkbook, null, exportcontext);
                    }
                }

                OnDocumentSaved(currentSpread);
                if (Spread != null)
                    Spread.GetDesignMainWindow().IsDirtied = false;
            }
            return true;
        }

        internal void RibbonViewApplyExit_Execute()
        {
            RibbonViewApply_Execute();
            // The window is closed whatever apply returned.
            this.MainWindow.Close();

        }

        /// <summary>
        /// Loads the source spread's workbook into the design spread through an in-memory OpenXML
        /// copy. It remembers the source as the external spread so a later apply writes back into
        /// it.
        /// </summary>
        internal void MainWindowApplyExternalSpread_Execute(BelnoRex sourceSpread, BelnoRex currentSpread)
        {
            _instance._externalSpread = sourceSpread;
            _instance._internalSpread = currentSpread;

            var designSpread = Spread;
            var memStream = new MemoryStream();
            var exportcontext = new ExportContext();
            exportcontext.Options |= ExportOptions.ExportReferencedUnboundExternalCellValues;
            sourceSpread.Workbook.SaveAs(memStream, FileFormat.OpenXMLWorkbook, null, exportcontext);
            memStream.Seek(0, SeekOrigin.Begin);
            designSpread.OpenExcel(memStream);
            // The workbook name is set after loading so the design workbook carries the source's
            // name.
            designSpread.Workbook.Name = sourceSpread.Workbook.Name;
        }

        /// <summary>
        /// Always writes an OpenXML workbook. Only the dialog path adds the export option; the
        /// direct save to _currentFileName uses a default ExportContext. It never updates
        /// _currentFileName, and returns false only when the dialog is cancelled.
        /// </summary>
        internal bool SaveSpreadToFile(bool saveAs = false)
        {
            var currentSpread = Spread;
            var exportcontext = new ExportContext();
            if (String.IsNullOrEmpty(_currentFileName) || saveAs)
            {
                SaveFileDialog saveAsDialog = new SaveFileDialog();
                // The default file name in the dialog is the workbook's name.
                saveAsDialog.FileName = currentSpread.Workbook.Name;
                saveAsDialog.Filter = FileOpenFilter;
                if (saveAsDialog.ShowDialog(this.MainWindow) != true)
                {
                    return false;
                }
                exportcontext.Options |= ExportOptions.ExportReferencedUnboundExternalCellValues;
                currentSpread.Workbook.SaveAs(saveAsDialog.FileName, FileFormat.OpenXMLWorkbook, null, exportcontext);
            }
            else
            {
                currentSpread.Workbook.SaveAs(_currentFileName, FileFormat.OpenXMLWorkbook, null, exportcontext);
            }
            return true;
        }
        public static OpenSaveFileHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new OpenSaveFileHelper();
                }
                return _instance;
            }
            // The setter can replace the shared instance. Setting null makes the next get create a
            // fresh one.
            set
            {
                _instance = value;
            }
        }

        /// <summary>
        /// With isAddNew, the name becomes both the design-time target and the current file, with
        /// no prompt and no load. For example, "Report.xlsm" sets both formats to ".xlsm".
        /// Otherwise a dirty document is first offered for saving.
        /// </summary>
        internal void OpenFile(string fileName, bool isFromDialog, bool isPinned, bool isAddNew = false, bool throwOnError = false)
        {
            _isAddNew = isAddNew;
            if (isAddNew)
            {
                _ideFilePath = fileName;
                _ideFileFormat = GetFileFormat(fileName);
                _currentFileName = fileName;
                _currentFileFormat = _ideFileFormat;
                return;
            }

            bool allow = false;
            bool save = false;

            // The design window may be null. In that case there is no prompt, and save stays
            // false, so the reset at the end of the save block is reached only with a non-null
            // window.
            var designWindow = Spread.GetDesignMainWindow();
            if (designWindow != null && designWindow.IsDirtied)
            {
                MessageBoxResult result = MessageBox.Show(ResourceHelper.GetString("Question_SaveDocument"), ResourceHelper.GetString("Message_Title"), MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                // Yes saves and then opens, No opens without saving, and Cancel or closing the box
                // leaves allow false so nothing happens.
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        save = true;
                        allow = true;
                        break;
                    case MessageBoxResult.No:
                        allow = true;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                allow = true;
            }

            if (save)
            {
                // In design time the save goes through apply, otherwise through SaveSpread. A
                // cancelled or failed save abandons the open.
                if (IsDesignTime)
                {
                    if (!RibbonViewApply_Execute())
                        return;
                }
                else
                {
                    if (!SaveSpread(false))
                        return;
                }
                designWindow.IsDirtied = false;
            }
            if (!allow)
                return;
            // The dialog path ignores fileName, isPinned and throwOnError.
            if (isFromDialog)
            {
                OpenFileFromDialog();
            }
            else
            {
                OpenFileCore(fileName, isPinned, throwOnError);
            }


        }

        /// <summary>
        /// If the window hosts a behind spread, the decision is left to
        /// HostedDesignerCloseSupport.ConfirmClose. Only an explicit false cancels, and a missing
        /// delegate lets the close go ahead. Otherwise a dirty document gets a Yes/No/Cancel
        /// prompt.
        /// </summary>
        internal void SaveBeforeClose(System.ComponentModel.CancelEventArgs e)
        {
            var spread = Spread;
            var window = spread.GetDesignMainWindow();
            if (window == null)
                return;

            if (window.HasBehindSpread)
            {
                if (HostedDesignerCloseSupport.ConfirmClose?.Invoke() == false)
                    e.Cancel = true;
                return;
            }

            if (!window.IsDirtied)
                return;

            MessageBoxResult result = MessageBox.Show(ResourceHelper.GetString("Question_SaveDocument"), ResourceHelper.GetString("Message_Title"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Cancel:
                    e.Cancel = true;
                    break;
                case MessageBoxResult.Yes:
                    // Yes cancels the close when apply returns false, for example when the Save As
                    // dialog is dismissed.
                    var success = Instance.RibbonViewApply_Execute();
                    if (success == false)
                    {
                        e.Cancel = true;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Opens the chosen file directly, with no dirty prompt and no IsValidFile check. It
        /// updates _currentFileName but not the format or window title.
        /// </summary>
        internal void OpenDirectory(string directoryPath, bool isPinnedPlace = false)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = FileOpenFilter;
            openFileDialog.InitialDirectory = directoryPath;
            if (openFileDialog.ShowDialog(this.MainWindow) != true)
            {
                return;
            }
            var selectedFileName = openFileDialog.FileName;
            Spread.OpenExcel(selectedFileName, ImportOptions.TruncateEmptyRowsAndColumns);
            _currentFileName = selectedFileName;
            var recentFiles = EditingContext.Instance.Items.GetValue<CurrentPinnedFile>().PinnedFile.RecentFiles;
            bool result = false;
            // Exact, case-sensitive path match. The file is added to the recent list only when no
            // entry already has this path.
            for (int i = 0; i < recentFiles.Count; i++)
            {
                if (recentFiles[i].FilePath == selectedFileName)
                {
                    result = true;
                    break;
                }
            }
            if (result) return;

            RecentFileHelper.InsertLatestRecentInfoAndPlace(selectedFileName);
        }

        /// <summary>
        /// Asks the ribbon service on every access, so the value can change between calls.
        /// </summary>
        bool IsDesignTime
        {
            get
            {
                var service = EditingContext.Instance.Services.GetRequiredService<IRibbonService>();
                return service.IsDesignTime;
            }
        }

        /// <summary>
        /// Maps the extension case-insensitively. Any other extension, including none, becomes
        /// ".xlsx": "Data.XLSM" gives ".xlsm", "notes.txt" gives ".xlsx". Path.GetExtension returns
        /// null only for a null name.
        /// </summary>
        static string GetFileFormat(string fileName)
        {
            var extension = Path.GetExtension(fileName);
            if (extension == null)
            {
                return null;
            }
            switch (extension.ToLower())
            {
                case ".xlsx":
                    return ".xlsx";
                case ".xlsm":
                    return ".xlsm";
                case ".csv":
                    return ".csv";
                default:
                    return ".xlsx";
            }
        }

        /// <summary>
        /// Only .xlsx and .xlsm can be opened by OpenFileCore. ".csv" is known to GetFileFormat but
        /// rejected here.
        /// </summary>
        bool IsValidFile(string fileName)
        {
            var extension = Path.GetExtension(fileName);
            if (extension == null)
            {
                return false;
            }
            switch (extension.ToLower())
            {
                case ".xlsx":
                case ".xlsm":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Appends ".xlsx" to an unrecognized name: "Report" becomes "Report.xlsx", "Report.txt"
        /// becomes "Report.txt.xlsx".
        /// </summary>
        static string GetNewFileName(string fileName)
        {
            var extension = Path.GetExtension(fileName);
            if (extension == null)
            {
                return null;
            }
            switch (extension.ToLower())
            {
                case ".xlsx":
                case ".xlsm":
                case ".csv":
                    return fileName;
                default:
                    return fileName + ".xlsx";
            }
        }

        /// <summary>
        /// Any extension other than .csv maps to .xlsx in GetFileFormat and gets the shell icon.
        /// Only .csv files and a null name get the packaged Spd32 image.
        /// </summary>
        public static Image GetImageFormPath(string fileName)
        {
            var format = GetFileFormat(fileName);
            if (format == ".xlsx" || format == ".xlsm")
            {
                return GetSystemImageFormPath(fileName);
            }
            else
            {
                return URI2Image("pack://application:,,,/ReportDesigner;component\\Images\\Spd32.png");
            }

        }

        private static Image URI2Image(string uri)
        {
            // NoCacheNoStore keeps the bitmap request from being read from or stored in the
            // request cache.
            var cachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
            var image = new Image
            {
                Stretch = Stretch.Uniform,
                Source = new BitmapImage(new Uri(uri, UriKind.RelativeOrAbsolute), cachePolicy)
            };
            return image;
        }

        /// <summary>
        /// Looks up an icon only when the file exists. First it checks the cache or SHGetFileInfo,
        /// then ExtractAssociatedIcon, and finally uses the packaged Excel32 image.
        /// </summary>
        private static Image GetSystemImageFormPath(string fileName)
        {
            string extension = GetFileFormat(fileName);
            IntPtr IconHandle = IntPtr.Zero;
            BitmapSource bitmapSource;

            if (File.Exists(fileName))
            {
                // First, try SHGetFileInfo
                if (!_iconCatch.TryGetValue(extension, out IconHandle))
                {
                    try
                    {
                        var shellInfo = new SHFILEINFO();
                        Win32.SHGetFileInfo(fileName, 0, ref shellInfo, (uint)Marshal.SizeOf(shellInfo), Win32.SHGFI_ICON);
                        IconHandle = shellInfo.hIcon;
                        // The handle is cached even if it is zero. Later lookups for that format
                        // then skip SHGetFileInfo and go on to ExtractAssociatedIcon.
                        _iconCatch.Add(extension, IconHandle);
                    }
                    catch
                    {
                        // SHGetFileInfo failed, IconHandle will remain IntPtr.Zero
                    }
                }

                // Second, try ExtractAssociatedIcon as fallback
                if (IconHandle == IntPtr.Zero)
                {
                    try
                    {
                        // This handle is not cached, so the fallback runs again for every call
                        // that reaches it.
                        var icon = System.Drawing.Icon.ExtractAssociatedIcon(fileName);
                        if (icon != null)
                        {
                            IconHandle = icon.Handle;
                        }
                    }
                    catch
                    {
                        // ExtractAssociatedIcon failed, IconHandle will remain IntPtr.Zero
                    }
                }
            }

            // If icon handle is still zero, fallback to default Excel image
            if (IconHandle != IntPtr.Zero)
            {
                // Int32Rect.Empty and empty size options convert the whole icon at its native
                // size.
                bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                    IconHandle,
                    System.Windows.Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            else
            {
                bitmapSource = new BitmapImage(new Uri("pack://application:,,,/ReportDesigner;component\\Images\\Excel32.png"));
            }

            return new Image
            {
                Stretch = Stretch.Uniform,
                Source = bitmapSource
            };
        }

        /// <summary>
        /// Static cache keyed by ".xlsx", ".xlsm" or ".csv". Handles stay in it for the life of the
        /// process.
        /// </summary>
        static Dictionary<string, IntPtr> _iconCatch = new Dictionary<string, IntPtr>();

        /// <summary>
        /// Checks that the file exists and is supported, opens a read stream, loads it, and only
        /// then records the file as current.
        /// </summary>
        void OpenFileCore(string fileName, bool isPinned, bool throwOnError = false)
        {
            if (fileName == null) return;

            if (!File.Exists(fileName))
            {
                MessageBox.Show(string.Format(ResourceHelper.GetString("File_NotFound"), fileName), ResourceHelper.GetString("SpreadMessageBox_Caption"),
                                 MessageBoxButton.OK, MessageBoxImage.Warning);
                // A missing file is removed from both the recent and pinned lists.
                RecentFileHelper.DeleteCurrentRecentInfo(fileName);
                RecentFileHelper.DeletePinnedFileInfo(fileName);
                return;
            }

            if (!IsValidFile(fileName))
            {
                MessageBox.Show(ResourceHelper.GetString("File_NotSupported"), ResourceHelper.GetString("File_CanNotOpenFile"),
                                 MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var format = GetFileFormat(fileName);

            Stream stream;
            try
            {
                // FileShare.ReadWrite allows opening a file that another process has open for
                // writing.
                stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            catch (IOException ex)
            {
                MessageBox.Show(ResourceHelper.GetString("File_OpenError") + Environment.NewLine + ex.Message, ResourceHelper.GetString("File_CanNotOpenFile"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            using (stream)
            {
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    LoadSpread(Spread, stream, format, fileName);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation ends the open silently; the finally block still resets the
                    // cursor.
                    return;
                }
                catch (Exception ex)
                {
                    // The cursor is reset before the rethrow or message box, so the box shows a
                    // normal cursor.
                    Mouse.OverrideCursor = null;
                    if (throwOnError)
                    {
                        throw;
                    }
                    MessageBox.Show(ResourceHelper.GetString("File_OpenError") + Environment.NewLine + ex.Message, ResourceHelper.GetString("File_CanNotOpenFile"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
                _lastOpenSucceeded = true;


                if (IsDesignTime == false)
                {
                    _currentFileFormat = format;
                    _currentFileName = fileName;
                }
                else
                {
                    // In design time only the first successful open sets the design-time target
                    // and current file; later opens keep them.
                    if (_ideFilePath == null)
                    {
                        _ideFileFormat = format;
                        _ideFilePath = fileName;
                        _currentFileFormat = format;
                        _currentFileName = fileName;
                    }
                }

                // Files opened from the pinned list are not added to the recent list again.
                if (!isPinned)
                    RecentFileHelper.InsertLatestRecentInfoAndPlace(fileName);
                SetMainWindowTitle(fileName);
            }
        }

        /// <summary>
        /// Wraps the load in the MainSpread loading/loaded notifications. For .xlsx and .xlsm it
        /// loads by file name with empty rows and columns truncated. It then refreshes the home and
        /// view tabs and the file-changed state when the main window is a MainWindow.
        /// </summary>
        void LoadSpread(BelnoRex spread, Stream stream, string format, string fileName)
        {
            var mainSpread = EditingContext.Instance.Items.GetValue<MainSpread>();
            mainSpread.OnDocumentLoading();
            if (format == ".xlsx" || format == ".xlsm")
            {
                spread.OpenExcel(fileName, ImportOptions.TruncateEmptyRowsAndColumns);
            }
            var mainSpread2 = EditingContext.Instance.Items.GetValue<MainSpread>();
            mainSpread2.OnDocumentLoaded();


            var window = this.MainWindow as MainWindow;
            if (window == null)
                return;

            window.ribbonView.homeTabItem.OnThemeChanged();
            window.ribbonView.viewTabItem.OnThemeChanged();
            window.UpdateFileChanged();
        }

        /// <summary>
        /// "Sales.xlsx" gives the prefix "Sales.xlsx - "; a null or empty name gives an empty
        /// prefix in the formatted title.
        /// </summary>
        private void SetMainWindowTitle(string fileName)
        {

            string title = string.Empty;
            if (!String.IsNullOrEmpty(fileName))
            {
                var info = new FileInfo(fileName);
                if (info != null)
                {
                    title = info.Name + " - ";
                }
            }
            this.MainWindow.Title = string.Format(ResourceHelper.GetString("File_GcDesigner"), title);
        }

        /// <summary>
        /// Uses the same save prompt as OpenFile but assumes a non-null design window and always
        /// saves through SaveSpread. Clearing _currentFileName makes the next save show the dialog.
        /// </summary>
        internal void OnExecuteNew()
        {
            bool allow = false;
            bool save = false;

            var spread = Spread;
            var designWindow = spread.GetDesignMainWindow();
            if (designWindow.IsDirtied)
            {
                MessageBoxResult result = MessageBox.Show(ResourceHelper.GetString("Question_SaveDocument"), ResourceHelper.GetString("Message_Title"), MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        save = true;
                        allow = true;
                        break;
                    case MessageBoxResult.No:
                        allow = true;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                allow = true;
            }

            if (save)
            {
                if (!SaveSpread(false))
                    return;
            }
            if (!allow)
                return;
            NewDocument(spread);
            SetMainWindowTitle(null);
            _currentFileName = null;
        }

        /// <summary>
        /// Resets the spread, reattaches window events and marks the document dirty, so a new
        /// document counts as unsaved.
        /// </summary>
        static void NewDocument(BelnoRex spread)
        {
            spread.Reset();
            spread.Focus();
            var designWindow = spread.GetDesignMainWindow();

            designWindow.AttachEvents();
            EditingContext.Instance.Services.GetRequiredService<IRibbonService>().ActivateHomeRibbon();
            designWindow.UpdateFileChanged();
            designWindow.IsDirtied = true;
        }

        /// <summary>
        /// A null name opens the dialog. Otherwise _currentFileName is set only when the load
        /// succeeded. The window is marked dirty after OpenFile returns in either case.
        /// </summary>
        internal void OnExecuteOpen(string name, bool fromPinnedList = false)
        {
            EditingContext.Instance.Services.GetRequiredService<IRibbonService>().ActivateHomeRibbon();
            var fileName = name;
            if (fileName != null)
            {
                _lastOpenSucceeded = false;
                OpenFile(fileName, false, fromPinnedList);
                if (_lastOpenSucceeded)
                    _currentFileName = fileName;
                Spread.GetDesignMainWindow().IsDirtied = true;
            }
            else
            {
                OpenFile(null, true, false);
            }
        }


        internal void OnExecuteSave(bool saveAs = false)
        {
            // The save result is discarded.
            SaveSpread(saveAs);
        }

        /// <summary>
        /// The dialog is used when there is no current name or saveAs is set. The dirty flag is
        /// cleared only on success outside design time and with no external spread.
        /// </summary>
        bool SaveSpread(bool saveAs = false)
        {
            bool result = String.IsNullOrEmpty(_currentFileName) || saveAs ? SaveAsSpread() : SaveSpread(_currentFileName, _currentFileFormat);

            if (result && !IsDesignTime && _instance._externalSpread == null)
                Spread.GetDesignMainWindow().IsDirtied = false;
            return result;
        }

        bool SaveAsSpread()
        {
            string defaultFileName = _currentFileName;
            // In design time the suggested name is the file-name part of the design-time path.
            // Otherwise it is the full current path.
            if (IsDesignTime)
            {
                defaultFileName = _ideFilePath;
                if (defaultFileName != null)
                {
                    defaultFileName = Path.GetFileName(defaultFileName);
                }
            }

            var saveAsDialog = new SaveFileDialog();
            saveAsDialog.FileName = defaultFileName;
            saveAsDialog.Filter = FileSaveFilter;
            if (!string.IsNullOrEmpty(defaultFileName))
            {
                // Preselects the filter matching the suggested name. A pattern like "*.xlsx"
                // becomes ".xlsx" after its first character is dropped, and the match is
                // case-sensitive. With "Excel|*.xlsx|CSV|*.csv" and "a.csv", the match is at i =
                // 1, giving FilterIndex 2, because FilterIndex is 1-based.
                var filters = GetFilterItems(FileSaveFilter);
                bool exitLoop = false;
                for (int i = 0; i < filters.Count; i++)
                {
                    var filter = filters[i];
                    if (!string.IsNullOrEmpty(filter))
                    {
                        var properties = filter.Split(';');
                        foreach (var property in properties)
                        {
                            var extension = property.Substring(1);
                            if (defaultFileName.EndsWith(extension))
                            {
                                saveAsDialog.FilterIndex = i + 1;
                                exitLoop = true;
                                break;
                            }
                        }
                        if (exitLoop)
                            break;
                    }
                }
            }

            if (saveAsDialog.ShowDialog(this.MainWindow) == true)
            {
                // Normalizes the name and format first. The dialog's raw name goes into the recent
                // list whether or not the save succeeded, and current file state changes only
                // outside design time.
                string fileName = GetNewFileName(saveAsDialog.FileName);
                string format = GetFileFormat(fileName);
                bool result = SaveSpread(fileName, format);
                if (IsDesignTime == false)
                {
                    _currentFileFormat = format;
                    _currentFileName = fileName;
                }
                RecentFileHelper.InsertLatestRecentInfoAndPlace(saveAsDialog.FileName);
                return result;
            }
            return false;
        }

        /// <summary>
        /// An empty format falls back to the raw extension. File.Create truncates an existing file,
        /// and any exception shows a message and returns false.
        /// </summary>
        bool SaveSpread(string path, string format)
        {
            bool result = false;
            try
            {
                if (String.IsNullOrEmpty(format))
                {
                    format = Path.GetExtension(path);
                }
                using (Stream stream = File.Create(path))
                {
                    result = SaveSpread(Spread, stream, format);
                }
                if (IsDesignTime == false)
                {
                    SetMainWindowTitle(path);
                }
            }
            catch (Exception)
            {
                result = false;
                MessageBox.Show(string.Format(ResourceHelper.GetString("File_SaveFailed"), path), ResourceHelper.GetString("Message_Title"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return result;
        }

        /// <summary>
        /// Chooses the workbook format from the extension; unknown values are written as .xlsx. CSV
        /// is written without an export context.
        /// </summary>
        static bool SaveSpread(BelnoRex spread, Stream stream, string format)
        {
            bool result = false;
            bool isDirtiedOld = false;
            // The dirty flag is read before saving and restored in finally, so saving never
            // changes it; callers clear it themselves.
            var window = Window.GetWindow(spread) as MainWindow;
            if (window != null)
            {
                isDirtiedOld = window.IsDirtied;
            }

            try
            {
                switch (format)
                {
                    case ".xlsx":
                        result = spread.Workbook.SaveAs(stream, FileFormat.OpenXMLWorkbook, null, new ExportContext { Options = ExportOptions.ExportReferencedUnboundExternalCellValues });
                        break;
                    case ".xlsm":
                        result = spread.Workbook.SaveAs(stream, FileFormat.OpenXMLWorkbookMacroEnabled, null, new ExportContext { Options = ExportOptions.ExportReferencedUnboundExternalCellValues });
                        break;
                    case ".csv":
                        result = spread.Workbook.SaveAs(stream, FileFormat.CSV, null, null);
                        break;
                    default:
                        result = spread.Workbook.SaveAs(stream, FileFormat.OpenXMLWorkbook, null, new ExportContext { Options = ExportOptions.ExportReferencedUnboundExternalCellValues });
                        break;
                }
            }
            finally
            {
                // The stream is disposed here, so callers cannot use it after this returns.
                stream.Dispose();

                if (window != null)
                {
                    window.IsDirtied = isDirtiedOld;
                }
            }
            return result;
        }


        /// <summary>
        /// Splits "Label|pattern|Label|pattern" and returns the patterns at odd indices:
        /// "Excel|*.xlsx|CSV|*.csv" gives ["*.xlsx", "*.csv"]. An odd number of parts or an empty
        /// filter returns an empty list.
        /// </summary>
        IList<string> GetFilterItems(string filter)
        {
            List<string> result = new List<string>();
            if (String.IsNullOrEmpty(filter))
            {
                return result;
            }
            string[] strs = filter.Split('|');
            if ((strs.Length % 2) != 0)
            {
                return result;
            }
            for (int i = 1; i < strs.Length; i = i + 2)
            {
                result.Add(strs[i]);
            }
            return result;
        }

        /// <summary>
        /// Loads the chosen file directly by name, without IsValidFile or the MainSpread loading
        /// notifications. It marks the window dirty and refreshes the tabs like LoadSpread does.
        /// </summary>
        void OpenFileFromDialog()
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = FileOpenFilter;
            if (openFileDialog.ShowDialog(this.MainWindow) != true)
            {
                return;
            }
            var selectedFileName = openFileDialog.FileName;
            Spread.OpenExcel(selectedFileName, ImportOptions.TruncateEmptyRowsAndColumns);
            _currentFileName = selectedFileName;
            SetMainWindowTitle(selectedFileName);
            Spread.GetDesignMainWindow().IsDirtied = true;
            var recentFiles = EditingContext.Instance.Items.GetValue<CurrentPinnedFile>().PinnedFile.RecentFiles;
            bool result = false;
            for (int i = 0; i < recentFiles.Count; i++)
            {
                if (recentFiles[i].FilePath == selectedFileName)
                {
                    result = true;
                    break;
                }
            }
            if (!result)
            {
                RecentFileHelper.InsertLatestRecentInfoAndPlace(selectedFileName);
            }
            var window = this.MainWindow as MainWindow;
            if (window == null)
                return;

            window.ribbonView.homeTabItem.OnThemeChanged();
            window.ribbonView.viewTabItem.OnThemeChanged();
            window.UpdateFileChanged();
        }

        /// <summary>
        /// Looked up from EditingContext on every access, so it always reflects the current main
        /// spread.
        /// </summary>
        BelnoRex Spread
        {
            get
            {
                return EditingContext.Instance.Items.GetValue<MainSpread>().Spread;
            }
        }

        MainSpread MainSpread
        {
            get
            {
                return EditingContext.Instance.Items.GetValue<MainSpread>();
            }
        }

        RibbonWindow MainWindow
        {
            get
            {
                return EditingContext.Instance.Items.GetValue<AppMainWindow>().MainWindow;
            }
        }



        #endregion //Methods
    }

    #endregion //OpenSaveFileHelper class
}
