/*
 * Hosts the report designer's main ribbon window around a top-level spreadsheet on the design
 * surface. It restores layout from the registry, seeds the shared EditingContext, and routes file
 * opening through OpenSaveFileHelper from keyboard shortcuts, drag and drop, an externally
 * supplied spread or VSIX activation. Once the window has loaded, AttachEvents registers a
 * DesignerUIManager and subscribes to its shape and state events, so spreadsheet changes refresh
 * the ribbon, style galleries and pivot field list. Unhandled exceptions are logged to a file
 * under My Documents and shown in a message box. On close it ends editing, offers to save and
 * writes recent files and window layout back to the registry.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Fluent;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using GrapeCity.Wpf.SpreadSheet.UI;
using ReportDesign.Items;
using ReportDesign.ViewModels;
using ReportDesign.Wrappers;
using ReportDesign.Common;
using GrapeCity.Wpf.SpreadSheet.PivotTable;

namespace ReportDesign.Views
{
    [DesignTimeVisible(false)]
    public partial class MainWindow : RibbonWindow
    {
        /// <summary>
        /// Reassigned from OpenSaveFileHelper.Instance on each key press, because the singleton is
        /// replaced when a window closes.
        /// </summary>
        OpenSaveFileHelper _openSaveFileHelper;
        /// <summary>
        /// Created lazily by AsyncLoadRuntime on the first ShowRuntime call and reused after that.
        /// </summary>
        BelnoRex _runtime;
        /// <summary>
        /// The spread passed to the constructor. When it is non-null, SetupDesignBehavior treats
        /// the window as running behind that spread and sets HasBehindSpread.
        /// </summary>
        readonly BelnoRex _runtimeSpreadsheet;

        #region Properties

        /// <summary>
        /// Set once in the constructor, after the layout has been read from the registry.
        /// </summary>
        internal RibbonViewModel RibbonViewModel { get; private set; }

        /// <summary>
        /// Forwards to the ribbon view, which holds the actual flag; it has no storage of its own
        /// here.
        /// </summary>
        public bool IsDesignTime
        {
            get { return ribbonView.IsDesignTime; }
            set { ribbonView.IsDesignTime = value; }
        }

        /// <summary>
        /// Forwards to the ribbon view. SetupDesignBehavior sets it to true only when an external
        /// spread was supplied.
        /// </summary>
        public bool HasBehindSpread
        {
            get { return ribbonView.HasBehindSpread; }
            set { ribbonView.HasBehindSpread = value; }
        }

        /// <summary>
        /// Created in MainWindow_Loaded from MainSpread. Its updates are passed on to the ribbon
        /// through OnClipboardChanged.
        /// </summary>
        ClipboardMonitor _clipboardMonitor;

        /// <summary>
        /// Defaults to false. In the code shown it is set to true when the Name Manager dialog
        /// closes with a true result.
        /// </summary>
        public static readonly DependencyProperty IsDirtiedProperty =
            DependencyProperty.Register("IsDirtied", typeof(bool), typeof(MainWindow), new PropertyMetadata(false));

        public bool IsDirtied
        {
            get { return (bool)GetValue(IsDirtiedProperty); }
            set
            {
                SetValue(IsDirtiedProperty, value);
            }
        }

        public static readonly DependencyProperty HasDropDownOpenedProperty =
            DependencyProperty.Register("HasDropDownOpened", typeof(bool), typeof(MainWindow), new PropertyMetadata(false));

        public bool HasDropDownOpened
        {
            get { return (bool)GetValue(HasDropDownOpenedProperty); }
            set
            {
                SetValue(HasDropDownOpenedProperty, value);
            }
        }

        #endregion

        #region Constructor
        public MainWindow()
            : this(null)
        {

        }

        /// <summary>
        /// Passing null gives a standalone designer; a non-null spread has its content applied to
        /// the design surface's top spread after the visual tree is built.
        /// </summary>
        public MainWindow(BelnoRex spread)
        {
            _runtimeSpreadsheet = spread;
            // The resource string is formatted with the workbook name followed by " - " when a
            // spread is given, and with an empty string otherwise.
            Title = string.Format(ResourceHelper.GetString("File_GcDesigner", false), spread == null ? "" : spread.Workbook.Name + " - ");
            // A fresh EditingContext replaces any previous one and is seeded before
            // InitializeComponent, so it already exists while the XAML tree is built.
            EditingContext.Instance = new EditingContext();
            EditingContext.Instance.Items.SetValue<AppMainWindow>(new AppMainWindow(this));
            EditingContext.Instance.Items.SetValue<ZoomFactorItem>(new ZoomFactorItem());
            InitializeComponent();
            Icon = BitmapFrame.Create(new Uri("pack://application:,,,/ReportDesigner;component/AppIcon.ico", UriKind.RelativeOrAbsolute));

            // Under the Japanese UI culture the window and its resource defaults switch to the
            // Japanese default font at size 12. Any failure keeps the standard font.
            if (System.Globalization.CultureInfo.CurrentUICulture.Name == "ja-JP")
            {
                try
                {
                    FontFamily FontforJA=FontHelper.DefaultFontforja;
                    Resources["DefaultFontFamily"] = FontforJA;
                    Resources["DefaultFontSize"] = 12.0;
                    this.FontFamily = FontforJA;
                    FontSize = 12.0;
                }
                catch { }
            }
            // Runs before the ribbon view model is created, so the saved size, position and
            // formula bar visibility are applied before the window is first shown.
            LoadLayoutDataFromRegistry();
            RibbonViewModel = new RibbonViewModel();
            InitilizeCommandBindings();
            Loaded += MainWindow_Loaded;
            Closing += MainWindow_Closing;
            Closed += MainWindow_Closed;
            // Removing the handler before adding it keeps this instance subscribed at most once.
            // Without a WPF Application, the AppDomain-level event is used instead.
            if (Application.Current != null)
            {
                Application.Current.DispatcherUnhandledException -= App_DispatcherUnhandledException;
                Application.Current.DispatcherUnhandledException += App_DispatcherUnhandledException;
            }
            else
            {
                AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            }
            // Needs the named elements created by InitializeComponent, so it must follow that
            // call.
            formulaBar.formulaBar.AssociatedSpread = this.MainSpread;
            if (spread != null)
            {
                OpenSaveFileHelper.Instance.MainWindowApplyExternalSpread_Execute(spread, designSurface.TopSpread);
            }
            // Everything below runs only when App reports a VSIX activation; otherwise the
            // constructor ends here.
            var app = Application.Current as App;
            if (app == null || !app.IsVsixActivation)
                return;

            IsDesignTime = true;
            string fileName = app.FileName;
            // A file name that does not exist on disk is passed as isAddNew = true, so it is
            // opened as a new document instead of being read.
            bool loadFile = !File.Exists(fileName);
            OpenFile(fileName, loadFile, false);
            int mode;
            // FocusCellMode arrives as text and is used only if it parses as an integer, which is
            // then cast to the enum. For example, "1" becomes (FocusCellMode)1, while empty or
            // non-numeric text leaves the spread's default in place.
            if (!string.IsNullOrEmpty(app.FocusCellMode) && int.TryParse(app.FocusCellMode, out mode))
            {
                MainSpread.FocusCellMode = (FocusCellMode)mode;
            }
            bool ret;
            // AllowDragFill is applied only when the text parses as a boolean, such as "True" or
            // "false". Any other text leaves the spread's setting unchanged.
            if (string.IsNullOrEmpty(app.AllowDragFill) || !bool.TryParse(app.AllowDragFill, out ret))
                return;
            MainSpread.AllowDragFill = ret;
        }

        // Fluent.RibbonWindow の private フィールド
        static readonly FieldInfo HwndSourceField = typeof(RibbonWindow)
            .GetField("hwndSource", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Looked up once per type by reflection. GetField returns null if the field is not
        /// present, which is why the callers use null-conditional access.
        /// </summary>
        static readonly FieldInfo HwndHandleField = typeof(RibbonWindow)
            .GetField("handle", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// The base call is wrapped so that a NullReferenceException thrown inside it does not
        /// escape the DPI change. The cached handle and source are refreshed on both sides of the
        /// call.
        /// </summary>
        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            // base 呼び出しの前後で HwndHandle/HwndSource を現行ハンドルで再取得しておく。
            RefreshFluentHwndSource();
            try
            {
                base.OnDpiChanged(oldDpi, newDpi);
            }
            catch (NullReferenceException)
            {
            }
            RefreshFluentHwndSource();
        }

        /// <summary>
        /// Writes the window's current native handle, and the HwndSource wrapping it, into the two
        /// private RibbonWindow fields so Fluent's frame code uses the live handle.
        /// </summary>
        void RefreshFluentHwndSource()
        {
            try
            {
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                // A zero handle means the native window has not been created yet, so there is
                // nothing to store.
                if (hwnd == IntPtr.Zero) return;
                HwndHandleField?.SetValue(this, hwnd);
                System.Windows.Interop.HwndSource src = System.Windows.Interop.HwndSource.FromHwnd(hwnd);
                if (src != null) HwndSourceField?.SetValue(this, src);
            }
            catch
            {
                // 再取得失敗時は例外を握りつぶす。
            }
        }

        /// <summary>
        /// Must run after MainSpread exists, which is why MainWindow_Loaded calls it.
        /// RegisterUIManager runs first so that both subscriptions attach to the newly registered
        /// DesignerUIManager.
        /// </summary>
        internal void AttachEvents()
        {
            RegisterUIManager();
            MainSpread.Workbook.WorkbookSet.UIManager.ShapeChanged += UIManager_ShapeChanged;
            MainSpread.Workbook.WorkbookSet.UIManager.StateChanged += UiManager_StateChanged;
        }

        /// <summary>
        /// Handles only the seven listed state types; every other type is ignored. Each listed
        /// change marks the document dirty and refreshes the ribbon, and the two checks below add
        /// further work for pivot and workbook style changes.
        /// </summary>
        void UiManager_StateChanged(object sender, GrapeCity.Spreadsheet.UI.StateEventArgs e)
        {
            switch (e.Type)
            {
                case GrapeCity.Spreadsheet.UI.StateType.RowHeightChanged:
                case GrapeCity.Spreadsheet.UI.StateType.ColumnWidthChanged:
                case GrapeCity.Spreadsheet.UI.StateType.TableChanged:
                case GrapeCity.Spreadsheet.UI.StateType.PivotTableChanged:
                case GrapeCity.Spreadsheet.UI.StateType.NameChanged:
                case GrapeCity.Spreadsheet.UI.StateType.SelectionChanged:
                case GrapeCity.Spreadsheet.UI.StateType.EditingChanged:
                    ((DesignerUIManager)this.MainSpread.Workbook.WorkbookSet.UIManager).SetDirty(true);
                    this.UpdateRibbonItems(true);

                    // A cell state inside a pivot table, or any pivot table state event, updates
                    // the field list window so it tracks the active cell.
                    GrapeCity.Spreadsheet.UI.CellStateEventArgs cellstateEvntArg = e as GrapeCity.Spreadsheet.UI.CellStateEventArgs;
                    if ((cellstateEvntArg != null && cellstateEvntArg.PivotTable) || e is GrapeCity.Spreadsheet.UI.PivotTableStateEventArgs)
                    {
                        UpdateVisibleFieldListWindow();
                    }

                    // Only workbook events that carry a style, styles, theme colour or theme font
                    // change resynchronise the table style galleries.
                    GrapeCity.Spreadsheet.UI.WorkbookStateEventArgs workbookStateEventArgs = e as GrapeCity.Spreadsheet.UI.WorkbookStateEventArgs;
                    if (workbookStateEventArgs != null && (workbookStateEventArgs.Style || workbookStateEventArgs.Styles || workbookStateEventArgs.ThemeColors || workbookStateEventArgs.ThemeFonts))
                    {
                        UpdateTableStylesCollection();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Registers null first and then a new DesignerUIManager bound to this window; AttachEvents
        /// subscribes to whichever manager this leaves registered.
        /// </summary>
        void RegisterUIManager()
        {
            SetupDesignBehavior();

            var workbookSet = (GrapeCity.Spreadsheet.WorkbookSet)this.MainSpread.Workbook.WorkbookSet;
            workbookSet.RegisterUIManager(null);
            workbookSet.RegisterUIManager(new DesignerUIManager(this));
        }

        void SetupDesignBehavior()
        {
            // Design behaviour is set up only in runtime mode, when a spread was passed in, or
            // when VSIX activation supplies a file name. Otherwise the method returns without
            // enabling drop.
            bool isRuntime = _runtimeSpreadsheet != null;
            App app = Application.Current as App;
            string vsixFileName = (app == null || !app.IsVsixActivation) ? null : app.FileName;
            bool isVsix = !string.IsNullOrEmpty(vsixFileName);
            if (!isRuntime && !isVsix)
                return;

            // HasBehindSpread is true only for the runtime case; VSIX activation alone leaves it
            // false.
            HasBehindSpread = isRuntime;

            // In the VSIX-only case the activation file is opened here, as a new document if it
            // does not exist on disk.
            if (!isRuntime)
            {
                App appVsix = Application.Current as App;
                if (appVsix != null && !string.IsNullOrEmpty(appVsix.FileName))
                {
                    IsDesignTime = true;
                    OpenFile(appVsix.FileName, !File.Exists(appVsix.FileName), false);
                }
            }

            // The handlers are added with handledEventsToo = true, so OnDragEnter and OnDrop still
            // run when a child control has already marked the drag event as handled.
            AllowDrop = true;

            AddHandler(DragEnterEvent, (DragEventHandler)((object o, DragEventArgs e) => { OnDragEnter(e); }), true);
            AddHandler(DropEvent, (DragEventHandler)((object o, DragEventArgs e) => { OnDrop(e); }), true);
        }
        void _clipboardMonitor_ClipboardUpdate(object sender, EventArgs e)
        {
            OnClipboardChanged();
        }

        /// <summary>
        /// Always resolves to the design surface's top spread on each access. Most methods in this
        /// window read and update that spread.
        /// </summary>
        internal BelnoRex MainSpread
        {
            get
            {
                return designSurface.TopSpread;
            }
        }

        #endregion

        /// <summary>
        /// Returns a pack URI to the Office 2016 green Fluent style dictionary; the file is not
        /// loaded here.
        /// </summary>
        internal static Uri GetThemeResourceStyles()
        {
            return new Uri("pack://application:,,,/ReportDesigner;component/views/fluentstylesoffice2016green.xaml", UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Reads the saved window state and size. The position is applied only when one was saved,
        /// and the window is centred on screen when none was.
        /// </summary>
        void LoadLayoutDataFromRegistry()
        {
            this.WindowState = RegistryKeyHelper.ReadDesignerWindowStateFromRegistry();
            var size = RegistryKeyHelper.ReadDesignerSizeFromRegistry();
            this.Width = size.Width;
            this.Height = size.Height;
            var start = RegistryKeyHelper.ReadDesignerLocationFromRegistry();
            if (start.HasValue)
            {
                this.WindowStartupLocation = WindowStartupLocation.Manual;
                this.Left = start.Value.X;
                this.Top = start.Value.Y;
            }
            else
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            bool isDisplayFormulaBar;
            // The setting is stored as text with a default of "True". "False" collapses the
            // formula bar, while unparsable text falls back to Visible.
            this.formulaBar.Visibility = bool.TryParse(RegistryKeyHelper.ReadDesignerSettingFromRegistry("ShowFormulaBar", "True"), out isDisplayFormulaBar) ? (isDisplayFormulaBar ? Visibility.Visible : Visibility.Collapsed) : Visibility.Visible;
        }
       
        /// <summary>
        /// A drag is accepted as a copy only while the runtime tab is not active and the data holds
        /// exactly one dropped file. For example, two files or plain text give
        /// DragDropEffects.None.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            if (!ribbonView.LastIsRuntimeTab)
            {
                var o = e.Data as DataObject;
                if (o != null && o.ContainsFileDropList() && o.GetFileDropList().Count == 1)
                    e.Effects = DragDropEffects.Copy;
                else
                    e.Effects = DragDropEffects.None;
            }
            else
                e.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// Repeats the checks made in OnDragEnter because a drop can arrive without them; anything
        /// other than a single file is ignored.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            DataObject dataObject;
            if (ribbonView.LastIsRuntimeTab || ((dataObject = e.Data as DataObject) == null || !dataObject.ContainsFileDropList()))
                return;
            var files = dataObject.GetFileDropList();
            // The dropped file is opened as an existing file (isAddNew false) and without
            // throwOnError.
            if (files.Count != 1) return;
            OpenFile(files[0], false, false);
        }

        /// <summary>
        /// Each shortcut needs Control as the only modifier key, so Ctrl+Shift+N does not match.
        /// New, Open and the Name Manager are skipped while a cell is being edited, but Ctrl+S
        /// saves even during cell editing.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            _openSaveFileHelper = OpenSaveFileHelper.Instance;
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.N && !MainSpread.IsEditing)
            {
                _openSaveFileHelper.OnExecuteNew();
                e.Handled = true;
            }
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.O && !MainSpread.IsEditing)
            {
                _openSaveFileHelper.OnExecuteOpen(null, false);
                e.Handled = true;
            }
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.S)
            {
                _openSaveFileHelper.OnExecuteSave(false);
                e.Handled = true;
            }
            // Ctrl+F3 opens the Name Manager without a modal loop. NaN coordinates are passed for
            // its position, and its Closed handler decides whether the document becomes dirty.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.F3 && !MainSpread.IsEditing)
            {
                var dialog = BuiltInDialogs.NameManager(MainSpread);
                if (dialog != null)
                {
                    ((Window)dialog).Closed += NameMgrDialog_CLosed;
                    dialog.Show(Double.NaN, Double.NaN); // show modelless          
                }
            }

            // Escape is always marked handled, so it does not travel further up the route from
            // this window.
            if (e.Key == Key.Escape)
                e.Handled = true;
        }

        /// <summary>
        /// Marks the document dirty only when the dialog's Value is true, then unsubscribes so the
        /// closed dialog is not kept alive by this window.
        /// </summary>
        void NameMgrDialog_CLosed(object sender, EventArgs e)
        {
            if ((bool)((IDialog)sender).Value)
                IsDirtied = true;
            ((Window)sender).Closed -= NameMgrDialog_CLosed;
        }

        void InitilizeCommandBindings()
        {
            _openSaveFileHelper = OpenSaveFileHelper.Instance;
        }

        static MainWindow()
        {
            InitializeClassCommandBindings();
        }

        static void InitializeClassCommandBindings()
        {
        }
        /// <summary>
        /// Application commands can run only while the runtime tab is not the last active one.
        /// </summary>
        internal void OnCanExecuteApplicationCommmands(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !ribbonView.LastIsRuntimeTab;
        }

        private void AsyncLoaded()
        {

        }

        /// <summary>
        /// Thin wrapper that passes false for the two flags the helper takes before isAddNew.
        /// </summary>
        public void OpenFile(string file, bool isAddNew, bool throwOnError)
        {
            OpenSaveFileHelper.Instance.OpenFile(file, false, false, isAddNew, throwOnError);
        }

        /// <summary>
        /// The load is deferred to ApplicationIdle so it runs only after pending input and
        /// rendering work.
        /// </summary>
        public void ShowRuntime()
        {
            Dispatcher.BeginInvoke(new Action(AsyncLoadRuntime), DispatcherPriority.ApplicationIdle);
        }

        public void HideRuntime()
        {

        }

        /// <summary>
        /// Creates the runtime spread on first use and adds it under surfaceRoot. If surfaceRoot is
        /// null the method returns before showing or focusing it.
        /// </summary>
        private void AsyncLoadRuntime()
        {
            if (_runtime == null)
            {
                _runtime = new BelnoRex();
                if (surfaceRoot == null) return;
                surfaceRoot.Children.Add(_runtime);
            }
            _runtime.Visibility = Visibility.Visible;
            _runtime.Focus();

            // Pushes a nested dispatcher frame that keeps pumping messages until the posted
            // Normal-priority callback clears Continue. If the frame exits before that callback
            // has completed, the pending operation is aborted.
            DispatcherFrame frame = new DispatcherFrame();
            //wait for draw
            DispatcherOperation op = _runtime.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SendOrPostCallback(o => { ((DispatcherFrame)o).Continue = false; }), frame);
            Dispatcher.PushFrame(frame);
            if (op.Status == DispatcherOperationStatus.Completed)
                return;
            op.Abort();
        }

        /// <summary>
        /// Used only when no WPF Application exists. It logs the time and the exception chain to
        /// SpreadsheetErrorLog.txt in My Documents.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The log file listener is added only while fewer than two trace listeners are
            // registered. After the first exception the count reaches two, so later exceptions
            // reuse that listener.
            if (Trace.Listeners.Count < 2)
                Trace.Listeners.Add(new TextWriterTraceListener(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SpreadsheetErrorLog.txt")));
            Trace.Write("Time:" + DateTime.Now.ToString() + "\r\n");
            PrintUndoList();
            TrySaveFile();
            PrintExeption(e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Counts the dispatcher exceptions that App_DispatcherUnhandledException has allowed to
        /// continue; the Fluent frame null references are filtered out before it is incremented.
        /// </summary>
        int _FailedCount;

        /// <summary>
        /// Known null references from Fluent's glass-frame code are marked handled and neither
        /// counted nor logged.
        /// </summary>
        void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Fluent.RibbonWindow.ExtendGlassFrame / UpdateFrameState 内部で発生する
            // NullReferenceException は処理済みとして先へ進む。
            if (IsFluentGlassFrameNullReference(e.Exception))
            {
                e.Handled = true;
                return;
            }

            // The first four counted exceptions are marked handled. The fifth makes the count 5 >
            // 4, so Environment.FailFast ends the process and the logging below never runs for it.
            if (++_FailedCount <= 4)
                e.Handled = true;
            else
                Environment.FailFast("Too many exception.So exit soon.");
            if (Trace.Listeners.Count < 2)
                Trace.Listeners.Add(new TextWriterTraceListener(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SpreadsheetErrorLog.txt")));
            Trace.Write("Time:" + DateTime.Now.ToString() + "\r\n");
            PrintUndoList();
            TrySaveFile();
            PrintExeption(e.Exception);
        }

        /// <summary>
        /// Identifies a NullReferenceException thrown by RibbonWindow.ExtendGlassFrame or
        /// UpdateFrameState. It checks the throwing method first and falls back to searching the
        /// stack trace text.
        /// </summary>
        static bool IsFluentGlassFrameNullReference(Exception ex)
        {
            if (!(ex is NullReferenceException)) return false;
            var mb = ex.TargetSite;
            if (mb?.DeclaringType == typeof(RibbonWindow))
            {
                if (mb.Name == "ExtendGlassFrame" || mb.Name == "UpdateFrameState")
                {
                    return true;
                }
            }
            // The text check still matches when TargetSite points into a deeper method called from
            // those two Fluent members.
            string stack = ex.StackTrace;
            return !string.IsNullOrEmpty(stack)
                && (stack.Contains("Fluent.RibbonWindow.ExtendGlassFrame") || stack.Contains("Fluent.RibbonWindow.UpdateFrameState"));
        }

        private void TrySaveFile()
        {
        }

        private void PrintUndoList()
        {

        }

        /// <summary>
        /// Builds one text block from the exception and every inner exception, outermost first. It
        /// writes that block to the trace listeners after a separator line, flushes it and shows it
        /// in an error message box.
        /// </summary>
        private void PrintExeption(Exception ex)
        {
            if (ex == null)
                return;
            string info = "Exception Type:" + ex.GetType().Name + "\r\nException Message:" + ex.Message + "\r\nStackTrace:\r\n" + ex.StackTrace + "\r\n";
            ex = ex.InnerException;
            while (ex != null)
            {
                info += "Inner Exception Type:" + ex.GetType().Name + "\r\nInner Exception Message:" + ex.Message + "\r\nStackTrace:\r\n" + ex.StackTrace + "\r\n";
                ex = ex.InnerException;
            }
            Trace.Write("*******************************************************************************************************\r\n" + info);
            Trace.Flush();
            MessageBox.Show(info, "Unhandled Exception", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// The clipboard monitor and the UI manager subscriptions need the loaded MainSpread. The
        /// static DocumentSaved subscription made here is removed again in MainWindow_Closed.
        /// </summary>
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _clipboardMonitor = GrapeCity.Wpf.SpreadSheet.UI.ClipboardMonitor.CreateFrom(MainSpread);
            _clipboardMonitor.ClipboardUpdate += _clipboardMonitor_ClipboardUpdate;
            OpenSaveFileHelper.DocumentSaved += OpenSaveFileHelper_DocumentSaved;
            Dispatcher.BeginInvoke(new Action(AsyncLoaded), DispatcherPriority.ContextIdle);
            DesignerWindowHelper.SetModalDialogDevEnv(this);
            AttachEvents();
            UpdateRibbonItems(true);
            UpdateTableStylesCollection();
        }

        void UIManager_ShapeChanged(object sender, GrapeCity.Spreadsheet.Drawing.ShapeEventArgs e)
        {
            ribbonView.OnShapeChanged(sender, e);
        }

        public event EventHandler DocumentSaved;

        /// <summary>
        /// Re-raises the helper's static DocumentSaved event only when the sender is the spread
        /// held by the EditingContext's MainSpread item and this window's event has subscribers.
        /// </summary>
        void OpenSaveFileHelper_DocumentSaved(object sender, EventArgs e)
        {
            if ((EditingContext.Instance.Items.GetValue(typeof(MainSpread)) as MainSpread).Spread != sender || DocumentSaved == null)
                return;
            DocumentSaved(sender, e);
        }
        /// <summary>
        /// Sheet tab editing is stopped first. If that command can still execute afterwards, the
        /// close is cancelled and nothing is saved or persisted.
        /// </summary>
        void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            var spread = MainSpread;
            if (GrapeCity.Wpf.SpreadSheet.BuiltInCommands.StopSheetTabEditing.CanExecute(false, spread))
                GrapeCity.Wpf.SpreadSheet.BuiltInCommands.StopSheetTabEditing.Execute(false, spread);

            if (GrapeCity.Wpf.SpreadSheet.BuiltInCommands.StopSheetTabEditing.CanExecute(false, spread))
            {
                e.Cancel = true;
                return;
            }

            // An open cell edit is committed before SaveBeforeClose runs, which receives the event
            // args and can therefore cancel the close.
            if (spread.IsEditing)
                GrapeCity.Wpf.SpreadSheet.BuiltInCommands.StopEditing.Execute(null, spread);

            var mainSpread = EditingContext.Instance.Items.GetValue(typeof(MainSpread)) as MainSpread;
            // Recent and pinned files and places are written to the registry in separate lists,
            // with the boolean selecting the pinned list.
            OpenSaveFileHelper.Instance.SaveBeforeClose(e);
            RegistryKeyHelper.WriteRecentFileToRegistry(EditingContext.Instance.Items.GetValue<CurrentRecentFile>().RecentFile.RecentFiles, false);
            RegistryKeyHelper.WriteRecentFileToRegistry(EditingContext.Instance.Items.GetValue<CurrentPinnedFile>().PinnedFile.RecentFiles, true);
            RegistryKeyHelper.WriteRecentPlaceToRegistry(EditingContext.Instance.Items.GetValue<CurrentRecentPlace>().RecentPlace.RecentPlaceInfos, false);
            RegistryKeyHelper.WriteRecentPlaceToRegistry(EditingContext.Instance.Items.GetValue<CurrentPinnedPlace>().PinnedPlace.RecentPlaceInfos, true);
            // A minimized state is not saved, so the last normal or maximized state is kept in the
            // registry.
            if (WindowState == WindowState.Maximized || WindowState == WindowState.Normal)
                RegistryKeyHelper.WriteDesignerWindowStateToRegistry(WindowState);
            RegistryKeyHelper.WriteDesignerLocationToRegistry(new Point(Left, Top));
            RegistryKeyHelper.WriteDesignerSizeToRegistry(new Size(Width, Height));           
            RegistryKeyHelper.WriteDesignerSetting("ShowFormulaBar", (formulaBar.Visibility == Visibility.Visible).ToString());
        }

        /// <summary>
        /// Detaches the handlers added in the constructor and on Loaded, and clears the
        /// OpenSaveFileHelper and EditingContext singletons. A new MainWindow therefore starts from
        /// fresh instances.
        /// </summary>
        void MainWindow_Closed(object sender, EventArgs e)
        {
            OpenSaveFileHelper.DocumentSaved -= OpenSaveFileHelper_DocumentSaved;
            if (Application.Current != null)
                Application.Current.DispatcherUnhandledException -= App_DispatcherUnhandledException;
            else
                AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
            OpenSaveFileHelper.Instance = null;
            EditingContext.Instance = null;
            DesignerWindowHelper.ClearModalDialogDevEnv(this);
        }

        internal void UpdateFileChanged()
        {
            // The refresh is deferred to ContextIdle so it runs after the loaded file has been
            // applied. It updates named styles, the name box, the ribbon and the pivot field list
            // in that order.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdateNamedStyles();
                UpdateNameBox();
                UpdateRibbonItems(true);
                UpdateVisibleFieldListWindow();
            }), DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// The ribbon bar is enabled only when the spread is not processing and the workbook has an
        /// active sheet.
        /// </summary>
        internal void UpdateRibbonBar()
        {
            ChangeRibbonBarState(!MainSpread.IsProcessing && MainSpread.Workbook.ActiveSheet != null);
        }

        internal void ChangeRibbonBarState(bool enable)
        {
            ribbonView.UpdateRibbonBar(enable, MainSpread);
        }

        /// <summary>
        /// Tab visibility is corrected before the items are updated, so the item update works on
        /// the current set of visible tabs.
        /// </summary>
        internal void UpdateRibbonItems(bool isEnable = true)
        {
            ribbonView.CorrectRibbonTabVisibility(MainSpread);
            ribbonView.UpdateRibbonItems(isEnable, MainSpread);
        }

        /// <summary>
        /// Copies the workbook's table styles into the preview spreads of the table and pivot
        /// design galleries. The workbook theme is re-applied to both previews only when its name
        /// differs from the table preview's theme, and the named style gallery is then regenerated.
        /// </summary>
        internal void UpdateTableStylesCollection()
        {
            ribbonView.tableTabItem.tableStylesViewerControl.SynchorizeTableStyles(this.MainSpread.Workbook.TableStyles);
            ribbonView.designTabItem.pivotStylesViewerControl.SynchorizeTableStyles(this.MainSpread.Workbook.TableStyles);
            if (ribbonView.tableTabItem.tableStylesViewerControl.spread.Workbook.Theme.Name != this.MainSpread.Workbook.Theme.Name)
            {
                var theme = this.MainSpread.Workbook.Theme;
                ribbonView.tableTabItem.tableStylesViewerControl.spread.Workbook.ApplyTheme(theme);
                ribbonView.designTabItem.pivotStylesViewerControl.spread.Workbook.ApplyTheme(theme);
            }

            ribbonView.homeTabItem.namedStyleViewControl.GenerateCollection(MainSpread, true, "");
        }

        internal void UpdateNamedStyles()
        {
            ribbonView.UpdateNamedStyles();
        }

        internal void OnClipboardChanged()
        {
            ribbonView.OnClipboardChanged(this.MainSpread);
        }

        internal void UpdateNameBox()
        {
            formulaBar.UpdateNameBox(this.MainSpread);
        }

        /// <summary>
        /// Shows the field list when the active sheet's active cell belongs to a pivot table. A
        /// missing sheet, cell or pivot table hides it.
        /// </summary>
        internal void UpdateVisibleFieldListWindow()
        {
            var workSheet = MainSpread.Workbook.ActiveSheet;
            var pivotTable = workSheet != null && workSheet.ActiveCell != null ? workSheet.ActiveCell.PivotTable : null;
            if (pivotTable != null)
            {
                ShowFieldListWindow(pivotTable);
            }
            else
            {
                HideFieldListWindow();
            }
        }

        internal void ShowFieldListWindow(GrapeCity.Spreadsheet.PivotTables.IPivotTable pivotTable)
        {
            PivotTableContextMenu.ShowFieldListWindow(pivotTable);
        }

        /// <summary>
        /// Calls the non-public static HideFieldListWindow on PivotTableContextMenu through
        /// reflection. If that method is not found or throws, the call does nothing.
        /// </summary>
        internal static void HideFieldListWindow()
        {
            try
            {
                MethodInfo mi = typeof(PivotTableContextMenu).GetMethod("HideFieldListWindow", BindingFlags.Static | BindingFlags.NonPublic);
                if (mi != (MethodInfo)null)
                {
                    mi.Invoke(null, null);
                }
            }
            catch (Exception)
            {
            }
        }

        private void formulaBar_ExpandChanged(object sender, EventArgs e)
        {

        }
    }
}
