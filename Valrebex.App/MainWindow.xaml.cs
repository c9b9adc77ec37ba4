/*
 * Runs the shell window around the docked panels. The constructor ties the shared services to the
 * menu and to both dock hosts, builds the menu, and hands RunPipeline to the batch analysis
 * coordinator as its runner. Menu commands and dropped files go to the batch, method and layout
 * handlers. These ask through dialogs, call the file orchestration services, and show the listed
 * exception kinds as logged error boxes. Two ShellWorkspace instances hold the panels: the main
 * one, made at construction, and the method editor one, made on first need. The visible dock
 * decides which of the two is active.
 */
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Fast.Wpf;
using Microsoft.Win32;
using Valrebex.Core.Configuration;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Data.PersistentServices.Services;
using Valrebex.Services;
using Valrebex.Services.Interfaces;
using Valrebex.WPF.Views;
using Valrebex.WPF.Views.Dialog;
using Valrebex.WPF.Views.Report.Persistence;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Showcase;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.App;

/// <summary>
/// The program's main window: the shell that docks the panels (the main workspace, and the method
/// editor workspace shown instead while the method is edited), opens, creates and saves batches,
/// loads methods, runs the processing and the method updates, and holds the workspace layouts.
/// </summary>
public partial class MainWindow : Window, IWorkspaceLayoutReloadHost, IMethodEditorLayoutHost
{
    /// <summary>
    /// The main workspace over WorkspaceDock, created in the constructor and kept for the window's
    /// whole life.
    /// </summary>
    private readonly ShellWorkspace _workspace;
    /// <summary>
    /// Null until EnsureMethodEditor first runs. Code that must not create the editor tests it for
    /// null instead of calling EnsureMethodEditor.
    /// </summary>
    private ShellWorkspace? _methodEditor;
    /// <summary>
    /// True only inside RunPipeline, so a second request, from the menu or from the coordinator,
    /// returns false instead of starting another run.
    /// </summary>
    private bool _running;

    /// <summary>
    /// The order matters: InitializeComponent creates MainMenu and both docks before they are
    /// attached, and the layout directories exist before the workspace gets its active root. The
    /// active layout is loaded from the Loaded event, not here.
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();
        FastAppServices.InstallShell(this, MainMenu);
        FastAppServices.Attach(WorkspaceDock);
        FastAppServices.Attach(MethodEditorDock);
        WorkspaceLayoutPaths.EnsureDirectoriesExist();
        _workspace = new ShellWorkspace(this, WorkspaceDock, WorkspaceNavigatorScope.MainWindow,
            WorkspaceLayoutPaths.ActiveWorkspaceRoot, ShellPanels.FactoryWorkspace);
        BuildMenu();
        // Pipeline runs started through the coordinator use this window's RunPipeline, so they
        // share the _running guard, the wait cursor and the error handling.
        BatchAnalysisCoordinator.Runner = RunPipeline;
        Drop += OnDrop;
        Closing += OnClosing;
        Loaded += (_, _) => _workspace.LoadActive();
        UpdateTitle();
    }

    /// <summary>
    /// The method editor counts as being edited exactly when its dock is visible. ShowMethodEditor
    /// switches both docks together.
    /// </summary>
    private bool IsEditingMethod => MethodEditorDock.Visibility == Visibility.Visible;

    /// <summary>
    /// Panel opening and method updates act on whichever workspace is shown. While editing, this
    /// creates the method editor if it does not exist yet.
    /// </summary>
    private ShellWorkspace ActiveWorkspace => IsEditingMethod ? EnsureMethodEditor() : _workspace;

    private void BuildMenu() => MainMenu.Build(bar =>
    {
        bar.AddHeader("_File", m =>
        {
            m.Add("New batch…", NewBatch, "Menu.File.NewBatch");
            m.Add("Open batch…", OpenBatch, "Menu.File.OpenBatch");
            m.Add("Save batch", () => SaveBatch(saveAs: false), "Menu.File.SaveBatch");
            m.Add("Save batch as…", () => SaveBatch(saveAs: true), "Menu.File.SaveBatchAs");
            m.AddSeparator();
            m.Add("Add samples…", AddSamples, "Menu.File.AddSamples");
        }, "Menu.File");
        bar.AddHeader("_Method", m =>
        {
            m.Add("Load or import…", LoadOrImportMethod, "Menu.Method.LoadOrImport");
            m.Add("Save method…", SaveMethod, "Menu.Method.Save");
            m.AddSeparator();
            // The check reads IsEditingMethod each time, so its state follows the dock's
            // visibility and not only the last click.
            m.AddCheck("Edit method…", ShowMethodEditor, false, "Menu.Method.Edit", isCheckedLive: () => IsEditingMethod);
        }, "Menu.Method");
        bar.AddHeader("_Analyze", m =>
        {
            // This entry passes no text key, and its status text is the pipeline's name with an
            // ellipsis.
            m.Add(BatchProcessingPipelines.GetSignalsAnalysis.Name, () => RunPipeline(BatchProcessingPipelines.GetSignalsAnalysis.Name + "…", BatchProcessingPipelines.GetSignalsAnalysis));
            m.AddSeparator();
            m.Add("Get signals", () => RunSteps("Get signals", BatchProcessingSteps.GetSignals), "Menu.Analyze.GetSignals");
            m.Add("Integrate", () => RunSteps("Integrate", BatchProcessingSteps.Integrate), "Menu.Analyze.Integrate");
            // Quantitate combines four step flags into one pipeline built on the spot. RunSteps
            // names it and adds the ellipsis for the status text.
            m.Add("Quantitate", () => RunSteps("Quantitate",
                BatchProcessingSteps.Identify | BatchProcessingSteps.Calibrate | BatchProcessingSteps.Quantitate | BatchProcessingSteps.SelectSampleKeys),
                "Menu.Analyze.Quantitate");
        }, "Menu.Analyze");
        bar.AddHeader("_Update", m =>
        {
            // rt true picks the retention time update and false the qualifier ratio update. The
            // scope chooses all analytes or only the selection.
            m.Add("Retention time — all analytes", () => UpdateMethod(rt: true, MethodReferenceUpdateScope.AllAnalytes), "Menu.Update.RtAll");
            m.Add("Retention time — selection", () => UpdateMethod(rt: true, MethodReferenceUpdateScope.SelectedAnalytes), "Menu.Update.RtSelection");
            m.Add("Qualifier ratios — all analytes", () => UpdateMethod(rt: false, MethodReferenceUpdateScope.AllAnalytes), "Menu.Update.QualAll");
            m.Add("Qualifier ratios — selection", () => UpdateMethod(rt: false, MethodReferenceUpdateScope.SelectedAnalytes), "Menu.Update.QualSelection");
        }, "Menu.Update");
        bar.AddHeader("_View", m =>
        {
            // One submenu per group, in the order of ShellPanels.Groups, each listing its panels
            // in their order in ShellPanels.All.
            foreach (string group in ShellPanels.Groups)
            {
                m.AddSubMenu(group, sub =>
                {
                    // A panel's TextKey is passed only when it starts with "Menu."; keys such as
                    // "View.Windows" pass null.
                    foreach (ShellPanel panel in ShellPanels.All.Where(p => p.Group == group))
                        sub.Add(panel.Title, () => Try(panel.Title, () => ActiveWorkspace.Open(panel)), panel.TextKey.StartsWith("Menu.", StringComparison.Ordinal) ? panel.TextKey : null);
                });
            }

            m.AddSubMenu("Galleries", sub =>
            {
                sub.Add("Analyte chromatograms (matrix)", () => WorkspaceShowcaseHarness.Open(ShowcaseKind.Signal, flow: false, this), "Menu.View.AnalyteMatrix");
                sub.Add("Analyte chromatograms (flow)", () => WorkspaceShowcaseHarness.Open(ShowcaseKind.Signal, flow: true, this), "Menu.View.AnalyteFlow");
                sub.Add("Calibration curves (matrix)", () => WorkspaceShowcaseHarness.Open(ShowcaseKind.Calibration, flow: false, this), "Menu.View.CalMatrix");
                sub.Add("Calibration curves (flow)", () => WorkspaceShowcaseHarness.Open(ShowcaseKind.Calibration, flow: true, this), "Menu.View.CalFlow");
            }, "Menu.View.Galleries");
            m.AddSeparator();
            // Reset acts on the shown workspace. The method editor gets its factory panels, while
            // the main workspace goes through ReloadFactoryLayout, which also resets the archive's
            // current entry and clears the active grid layouts.
            m.Add("Reset layout", () => { if (IsEditingMethod) ReloadResetLayout(); else ReloadFactoryLayout(); }, "Menu.View.ResetLayout");
        }, "Menu.View");
        bar.AddHeader("_Settings", m =>
            m.Add("Grid configuration…", () => GridConfigurationWindow.ShowOrFocus(this), "Menu.Settings.GridConfiguration"), "Menu.Settings");
    });

    // ── Batches and methods ──────────────────────────────────────────

    private void NewBatch()
    {
        var dialog = new OpenFolderDialog { Title = "Data folder of the new batch" };
        // The folder dialog is shown only after ConfirmSaveChanges returns true. Canceling either
        // step leaves the current batch untouched.
        if (!ConfirmSaveChanges() || dialog.ShowDialog(this) != true)
            return;
        ReplaceBatch(() => SuiteFileOrchestration.NewBatch(dialog.FolderName));
    }

    private void OpenBatch()
    {
        var dialog = new OpenFileDialog { Filter = $"Batch (*{ZipService.BatchExtension})|*{ZipService.BatchExtension}" };
        if (!ConfirmSaveChanges() || dialog.ShowDialog(this) != true)
            return;
        OpenBatchFile(dialog.FileName);
    }

    /// <summary>
    /// Also used for dropped batch files, so every caller must confirm unsaved changes before
    /// calling it.
    /// </summary>
    private void OpenBatchFile(string path) => ReplaceBatch(() => SuiteFileOrchestration.OpenBatch(path));

    /// <summary>Saves to the batch's file; without one, or for Save as, the file is asked. Returns whether it was saved.</summary>
    private bool SaveBatch(bool saveAs)
    {
        // With no batch it returns false, the same as a canceled dialog.
        if (ApplicationContext.Batch is not { } batch)
            return false;
        string path = batch.BatchInfo.FilePath;
        // A batch that has never been saved has an empty or whitespace path, so plain Save then
        // behaves as Save as. The dialog suggests the batch name as the file name.
        if (saveAs || string.IsNullOrWhiteSpace(path))
        {
            var dialog = new SaveFileDialog { Filter = $"Batch (*{ZipService.BatchExtension})|*{ZipService.BatchExtension}", FileName = batch.BatchInfo.Name };
            if (dialog.ShowDialog(this) != true)
                return false;
            path = dialog.FileName;
        }

        // UpdateTitle runs only when the save did not throw. A listed failure is logged and shown,
        // and false is returned.
        return Try("Save batch", () =>
        {
            SuiteFileOrchestration.SaveBatch(batch, path);
            UpdateTitle();
        });
    }

    private void AddSamples()
    {
        if (ApplicationContext.Batch is not { } batch)
            return;
        // The folder dialog starts in the batch's data folder.
        var dialog = new OpenFolderDialog { Title = "Folder of the samples to add", InitialDirectory = batch.BatchInfo.DataPath };
        if (dialog.ShowDialog(this) != true)
            return;
        Try("Add samples", () =>
        {
            // A batch without a data path takes the chosen folder as its data path before the
            // samples are added. A batch that has one keeps it, even when the samples come from
            // another folder.
            if (string.IsNullOrWhiteSpace(batch.BatchInfo.DataPath))
                batch.BatchInfo.DataPath = dialog.FolderName;
            SuiteFileOrchestration.AddSamples(batch, dialog.FolderName);
        });
    }

    private void LoadOrImportMethod()
    {
        // Two filters: method packages by extension, and any file for vendor methods. The
        // orchestration decides which importer reads it.
        var dialog = new OpenFileDialog { Filter = $"Method package (*{ZipService.MethodExtension})|*{ZipService.MethodExtension}|Vendor method (*.*)|*.*" };
        // Without a batch no dialog opens, since the method is loaded into the batch.
        if (ApplicationContext.Batch is not { } batch || dialog.ShowDialog(this) != true)
            return;
        ImportMethod(batch, dialog.FileName);
    }

    private void ImportMethod(Batch batch, string path) => Try("Load or import method", () =>
    {
        // A null result means no importer read the file. This is shown as information, not as an
        // error.
        if (SuiteFileOrchestration.LoadOrImportMethod(batch, path) is null)
            WpfMessageBox.Show(this, $"No method importer reads {path}.", "Load or import method", MessageBoxButton.OK, MessageBoxImage.Information);
    });

    private void SaveMethod()
    {
        // Nothing happens without a batch or without a method. The null-forgiving GetMethod() call
        // below rests on this check.
        if (ApplicationContext.Batch is not { } batch || batch.GetMethod() is null)
            return;
        var dialog = new SaveFileDialog { Filter = $"Method package (*{ZipService.MethodExtension})|*{ZipService.MethodExtension}", FileName = batch.GetMethod()!.Name };
        if (dialog.ShowDialog(this) == true)
            Try("Save method", () => ZipService.SaveMethod(batch, dialog.FileName));
    }

    /// <summary>The panels follow one batch from their construction, so they are made again for the new one.</summary>
    private void ReplaceBatch(Func<Batch> open)
    {
        // Both workspaces capture before their content is disposed, so they capture while the
        // panels still exist. The method editor takes part only if it was created.
        _workspace.Capture();
        _methodEditor?.Capture();
        _workspace.DisposeAllContent();
        _methodEditor?.DisposeAllContent();
        // Only the listed exception kinds are logged and shown; any other propagates. The finally
        // block runs in both cases.
        try
        {
            open();
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException or System.Text.Json.JsonException or InvalidOperationException)
        {
            Logging.Exception(ex, "Open batch");
            WpfMessageBox.Show(this, ex.Message, "Batch", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            // The panels are rebuilt whether opening succeeded or failed, so the docks are never
            // left empty. After a failure they are rebuilt for whatever batch ApplicationContext
            // still holds.
            _workspace.LoadActive();
            _methodEditor?.LoadActive();
            UpdateTitle();
        }
    }

    /// <summary>Asks to save a changed batch; false when the user cancels.</summary>
    private bool ConfirmSaveChanges()
    {
        // Returns true at once when there is no batch or its data is not marked as changed.
        if (ApplicationContext.Batch is not { Data.IsChanged: true } batch)
            return true;
        MessageBoxResult answer = WpfMessageBox.Show(this, $"Save the changes to {(string.IsNullOrEmpty(batch.BatchInfo.Name) ? "the batch" : batch.BatchInfo.Name)}?",
            "Valrebex", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        // Yes saves and returns whether the save happened, so a canceled Save as dialog or a
        // failed save stops the caller. No goes on without saving. Cancel, or closing the box,
        // returns false.
        return answer switch
        {
            MessageBoxResult.Yes => SaveBatch(saveAs: false),
            MessageBoxResult.No => true,
            _ => false,
        };
    }

    private void UpdateTitle()
    {
        string name = ApplicationContext.Batch?.BatchInfo.Name ?? string.Empty;
        // A batch named "Run 12" gives "Valrebex — Run 12". No batch, or an empty name, gives just
        // "Valrebex".
        Title = string.IsNullOrEmpty(name) ? "Valrebex" : $"Valrebex — {name}";
    }

    // ── Processing and method updates ────────────────────────────────

    private void RunSteps(string name, BatchProcessingSteps steps) => RunPipeline(name + "…", new BatchProcessingPipeline(name, steps));

    /// <summary>
    /// Runs the pipeline's processing steps over the batch's samples, then saves the batch when the
    /// pipeline asks for it and the batch has a file. The views are refreshed by the batch's change.
    /// </summary>
    private bool RunPipeline(string statusText, BatchProcessingPipeline pipeline)
    {
        // Returns false when a run is in progress or there is no batch. Otherwise it returns true,
        // even if the run failed and showed an error.
        if (_running || ApplicationContext.Batch is not { } batch)
            return false;
        _running = true;
        // The finally block restores the saved title, the cursor and the _running flag, whatever
        // happens.
        string title = Title;
        Title = statusText;
        Mouse.OverrideCursor = Cursors.Wait;
        try
        {
            // ProcessBatch receives only the processing steps. The SaveBatch flag is handled here,
            // and only for a batch that already has a file, so a run never opens a save dialog.
            SuiteFileOrchestration.ProcessBatch(batch, BatchProcessingPipelines.ProcessingStepsOnly(pipeline));
            if (pipeline.Steps.HasFlag(BatchProcessingSteps.SaveBatch) && !string.IsNullOrWhiteSpace(batch.BatchInfo.FilePath))
                SuiteFileOrchestration.SaveBatch(batch, batch.BatchInfo.FilePath);
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException or InvalidOperationException)
        {
            Logging.Exception(ex, pipeline.Name);
            WpfMessageBox.Show(this, ex.Message, pipeline.Name, MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            Mouse.OverrideCursor = null;
            Title = title;
            _running = false;
        }

        return true;
    }

    /// <summary>Shows what the update would change, and writes it into the method when confirmed.</summary>
    private void UpdateMethod(bool rt, MethodReferenceUpdateScope scope)
    {
        // The update is prepared from the active content of the shown workspace's dock, so its
        // result depends on which panel is active.
        object? active = ActiveWorkspace.Dock.ActiveContent;
        bool prepared = rt
            ? MethodUpdateCommands.TryPrepareRetentionTimeUpdate(active, scope, out MethodReferenceUpdatePreviewRequest? preview, out string? error)
            : MethodUpdateCommands.TryPrepareQualifierPercentUpdate(active, scope, out preview, out error);
        // A failed preparation, or no preview, shows the error text (empty when there is none) as
        // information and stops.
        if (!prepared || preview is null)
        {
            WpfMessageBox.Show(this, error ?? string.Empty, rt ? "Update method RT" : "Update qualifier ratios", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // Nothing is written unless the user answers OK to the preview's prompt.
        if (WpfMessageBox.Show(this, preview.Prompt, preview.Title, MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
            return;
        // The same rt choice selects the apply call. An apply error is shown under the preview's
        // title.
        bool applied = rt
            ? MethodUpdateCommands.ApplyRetentionTimeUpdate(preview, out error)
            : MethodUpdateCommands.ApplyQualifierPercentUpdate(preview, out error);
        if (!applied)
            WpfMessageBox.Show(this, error ?? string.Empty, preview.Title, MessageBoxButton.OK, MessageBoxImage.Information);
    }

    // ── Dropped files ────────────────────────────────────────────────

    private void OnDrop(object sender, DragEventArgs e)
    {
        // Only file drops are handled. Anything else is ignored.
        if (e.Data.GetData(DataFormats.FileDrop) is not string[] paths)
            return;
        // Paths are grouped by kind. Every licence is installed, each inside its own Try so one
        // failure does not stop the rest. Only the first batch, method and layout file are used.
        ILookup<DroppedFileKind, string> files = DroppedFileClassifier.Group(paths);
        foreach (string license in files[DroppedFileKind.License])
            Try("Install licence", () => SuiteFileOrchestration.InstallLicense(license));
        // The batch is opened before the method is imported, so a method dropped together with a
        // batch goes into the new batch. If the user cancels the save prompt, the batch is skipped
        // and the method goes into the current batch.
        if (files[DroppedFileKind.Batch].FirstOrDefault() is { } batchFile && ConfirmSaveChanges())
            OpenBatchFile(batchFile);
        if (files[DroppedFileKind.Method].FirstOrDefault() is { } methodFile && ApplicationContext.Batch is { } batch)
            ImportMethod(batch, methodFile);
        if (files[DroppedFileKind.Layout].FirstOrDefault() is { } layoutFile)
        {
            Try("Load layout", () =>
            {
                // The layout is copied into the presets folder under its own file name,
                // overwriting a preset of that name. The copy is skipped when the dropped file
                // already is that preset; the full paths are compared ignoring case. The main
                // workspace then reloads from the preset.
                string preset = Path.Combine(WorkspaceLayoutPaths.PresetsDirectory, Path.GetFileName(layoutFile));
                if (!string.Equals(Path.GetFullPath(preset), Path.GetFullPath(layoutFile), StringComparison.OrdinalIgnoreCase))
                    File.Copy(layoutFile, preset, overwrite: true);
                ReloadMainWorkspaceFromPresetArchive(preset);
            });
        }
    }

    /// <summary>
    /// Returns true when the action ran, and false after logging and showing one of the listed
    /// exceptions. Any other exception propagates.
    /// </summary>
    private bool Try(string caption, Action action)
    {
        try
        {
            action();
            return true;
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException or InvalidOperationException or System.Text.Json.JsonException or LicenseException)
        {
            Logging.Exception(ex, caption);
            WpfMessageBox.Show(this, ex.Message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
    }

    private void OnClosing(object? sender, CancelEventArgs e)
    {
        // The report save prompts run first.
        if (!ApplicationCloseCoordinator.PrepareForApplicationClose(this, BaseView.AllViews.OfType<FieldRegistrationGridView>().Any()))
        {
            e.Cancel = true;
            return;
        }

        if (!ConfirmSaveChanges())
        {
            e.Cancel = true;
            return;
        }

        // Layouts are captured only once both prompts have passed. The method editor is captured
        // only if it exists, because PrepareLayoutPresetCapture would otherwise create it just to
        // capture it.
        PrepareWorkspacePresetCapture();
        if (_methodEditor is not null)
            PrepareLayoutPresetCapture();
    }

    // ── Method editor ────────────────────────────────────────────────

    private ShellWorkspace EnsureMethodEditor()
    {
        // Created and loaded on the first call only, with the method editor's own layout root and
        // factory panels.
        if (_methodEditor is null)
        {
            _methodEditor = new ShellWorkspace(this, MethodEditorDock, WorkspaceNavigatorScope.MethodEditor,
                MethodEditorLayoutPaths.ActiveRoot, ShellPanels.FactoryMethodEditor);
            _methodEditor.LoadActive();
        }

        return _methodEditor;
    }

    /// <summary>
    /// The two docks are shown one at a time. The editor is created before its dock becomes
    /// visible.
    /// </summary>
    private void ShowMethodEditor(bool show)
    {
        if (show)
            EnsureMethodEditor();
        MethodEditorDock.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        WorkspaceDock.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// The layout host calls here always go to the method editor, creating it if needed.
    /// </summary>
    public void PrepareLayoutPresetCapture() => EnsureMethodEditor().Capture();

    public void ReloadResetLayout() => EnsureMethodEditor().LoadFactory();

    public void LoadLayoutPreset(string presetFilePathOrMarker, bool useAutoSnapshotIfExists)
    {
        // The factory marker resets the editor's layout. Any other value is passed to
        // LoadPresetToActive, and the editor then reloads its active layout.
        if (string.Equals(presetFilePathOrMarker, WorkspaceLayoutArchiveService.FactoryMarker, StringComparison.Ordinal))
        {
            ReloadResetLayout();
            return;
        }

        MethodEditorLayoutArchiveService.LoadPresetToActive(presetFilePathOrMarker, useAutoSnapshotIfExists);
        EnsureMethodEditor().LoadActive();
    }

    // ── Main workspace layouts ───────────────────────────────────────

    public void PrepareWorkspacePresetCapture() => _workspace.Capture();

    /// <summary>
    /// Extracts the archive into the active workspace, marks the current layout version as saved,
    /// and reloads. Focus goes back to the given view only if it is a UIElement that is still
    /// visible.
    /// </summary>
    public void ReloadMainWorkspaceFromPresetArchive(string zipFilePath, object? preserveFocusOnView = null)
    {
        WorkspaceLayoutArchiveService.ExtractZipToActiveWorkspace(zipFilePath);
        WorkspaceLayoutArchiveService.SetCurrentLayoutVersion(WorkspaceLayoutArchiveService.VersionSaved);
        _workspace.LoadActive();
        if (preserveFocusOnView is UIElement { IsVisible: true } view)
            view.Focus();
    }

    public void ReloadFactoryLayout()
    {
        // The archive's current entry is set to factory and the active grid layouts are cleared
        // before the factory panels load.
        WorkspaceLayoutArchiveService.SetCurrentToFactory();
        WorkspaceLayoutReset.ClearActiveGridLayouts();
        _workspace.LoadFactory();
    }

    public void ReloadDefaultLayout()
    {
        // Falls back to the factory layout when no default preset could be loaded.
        if (WorkspaceLayoutArchiveService.TryLoadDefaultPresetToActive())
            _workspace.LoadActive();
        else
            ReloadFactoryLayout();
    }

    public void LoadLayoutVersion(string presetFilePathOrMarker, bool loadAutoSaved)
    {
        // The factory marker is kept as it is, and any other value is reduced to its file name.
        // For example, "C:\x\My.zip" becomes "My.zip".
        string key = string.Equals(presetFilePathOrMarker, WorkspaceLayoutArchiveService.FactoryMarker, StringComparison.Ordinal)
            ? presetFilePathOrMarker
            : Path.GetFileName(presetFilePathOrMarker);
        WorkspaceLayoutArchiveService.LoadBaseline(key, loadAutoSaved);
        // The factory panels load only when the current layout is factory and the key has no auto
        // snapshot. Otherwise the active layout loads.
        if (WorkspaceLayoutArchiveService.IsCurrentFactory && !WorkspaceLayoutArchiveService.HasAutoSnapshot(key))
            _workspace.LoadFactory();
        else
            _workspace.LoadActive();
    }
}
