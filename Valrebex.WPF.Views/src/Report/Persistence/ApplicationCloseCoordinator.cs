/*
 * Decides whether the main window may close by running three save checks in a fixed order:
 * modified report designers, modified method report views, then field editor settings. Each check
 * returns false when the user cancels, and PrepareForApplicationClose stops at the first false, so
 * later checks never prompt. Saves or discards already done by earlier prompts are not undone when
 * a later prompt is cancelled. Views are found through BaseView.AllViews, and settings through
 * AppSettings.Settings.
 */
using Valrebex.Core.Configuration;
using Valrebex.Core.Configuration.Settings;
using Valrebex.WPF.Views.Utilities;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace Valrebex.WPF.Views.Report.Persistence;

/// <summary>
/// Runs save prompts before the main window closes (unsaved designers, report panes, field editor).
/// </summary>
public static class ApplicationCloseCoordinator
{
    /// <summary>
    /// Prompts for unsaved report designers, method reports, and field editor settings.
    /// </summary>
    /// <param name="owner">Parent window for message boxes.</param>
    /// <param name="isFieldEditorOpen">True when the field editor is open.</param>
    /// <returns>True when closing may continue; false when the user cancels.</returns>
    public static bool PrepareForApplicationClose(Window? owner, bool isFieldEditorOpen)
    {
        if (!ConfirmOpenDesignerSave(owner))
            return false;

        if (!ConfirmModifiedMethodReportSave(owner))
            return false;

        if (!ConfirmFieldEditorSettingsSave(owner, isFieldEditorOpen))
            return false;

        return true;
    }

    private static bool ConfirmOpenDesignerSave(Window? owner)
    {
        // ToArray fixes the list of modified designers before any prompt runs, so the save and
        // discard callbacks cannot change what the lazy filter yields mid-loop.
        foreach (var view in GetOpenDesignerViews().ToArray())
        {
            if (!ConfirmDesignerClose(owner, view))
                return false;
        }

        // Reached only when every prompt was answered Yes or No; it then closes each open
        // designer, including unmodified ones that were never prompted.
        foreach (var view in GetAllOpenDesignerViews())
            view.CloseDesignerIfOpen();

        return true;
    }

    internal static bool ConfirmDesignerClose(Window? owner, ReportSpreadView view)
    {
        // Unmodified designers need no prompt and never block closing.
        if (!view.IsDesignerModified)
            return true;

        return ConfirmSave(owner, "Save report designer",
            $"The report designer workbook \"{view.CurrentWorkbookName}\" "
            + $"({view.GetDocumentSourceCaption()}) was modified. Save it to the batch file before closing?",
            view.SaveDesignerDocument, view.DiscardDesignerChanges);
    }

    private static IEnumerable<ReportSpreadView> GetAllOpenDesignerViews()
    {
        foreach (var view in BaseView.AllViews.OfType<ReportSpreadView>())
        {
            if (view.IsDesignerOpen)
                yield return view;
        }
    }

    private static bool ConfirmModifiedMethodReportSave(Window? owner)
    {
        // Every ReportSpreadView counts here, whether or not its designer is open; an empty result
        // returns true without reading settings.
        var modifiedReports = GetOpenReportViews().Where(view => view.IsModified).ToArray();
        if (modifiedReports.Length == 0)
            return true;

        var reportSettings = AppSettings.Settings.ReportSave;
        // Automatic save takes precedence: modified reports are saved with no prompt, even if the
        // skip-prompt setting is also on.
        if (reportSettings.AutomaticSaveMethodSpread)
        {
            SaveReportViews(modifiedReports);
            return true;
        }

        // With the prompt skipped and automatic save off, closing continues and the modified
        // reports are neither saved nor discarded.
        if (reportSettings.SkipMethodSwitchPrompt)
            return true;

        var plural = modifiedReports.Length == 1;
        var message = plural
            ? "The method report was modified. Save it to the batch file before closing?"
            : "Method reports were modified. Save them to the batch file before closing?";

        var result = ReportSavePromptDialog.Show(owner, "Save method report", message,
            out var skipPrompt, out var disableAutomaticSave);

        // The dialog's checkbox choices are applied before the result is handled, so they are kept
        // even when the user cancels.
        ReportSaveCoordinator.ApplyMethodSwitchPreferencesForClose(skipPrompt, disableAutomaticSave);

        switch (result)
        {
            case ReportSavePromptChoice.Save:
                SaveReportViews(modifiedReports);
                return true;
            case ReportSavePromptChoice.DontSave:
                DiscardReportChanges(modifiedReports);
                return true;
            // Any other choice, such as cancel, stops the close; nothing is saved or discarded for
            // these reports.
            default:
                return false;
        }
    }

    private static bool ConfirmFieldEditorSettingsSave(Window? owner, bool isFieldEditorOpen)
    {
        // No prompt unless the editor is open and the settings report unsaved changes.
        if (!isFieldEditorOpen || !AppSettings.Settings.HasUnsavedChanges)
            return true;

        return ConfirmSave(owner, AppSettings.ProductName,
            "Field editor settings were modified. Save them before closing?",
            SaveFieldEditorSettings, DiscardFieldEditorSettings);
    }

    private static void SaveFieldEditorSettings()
    {
        // Flushing comes first so that whatever it writes into the settings is included in the
        // save.
        FieldEditorCloseSupport.FlushPendingEditsIfRegistered();
        AppSettings.Save();
    }

    private static void DiscardFieldEditorSettings()
    {
        // Discarding reloads settings, replacing the unsaved in-memory values.
        AppSettings.ReloadSettings();
    }

    private static bool ConfirmSave(Window? owner, string title, string message, Action onSave, Action onDiscard)
    {
        // Yes runs onSave and No runs onDiscard, both allowing the close; any other result,
        // including Cancel when the box is dismissed, returns false without calling either
        // callback.
        var result = MessageBox.Show(owner, message, title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        switch (result)
        {
            case MessageBoxResult.Yes:
                onSave();
                return true;
            case MessageBoxResult.No:
                onDiscard();
                return true;
            default:
                return false;
        }
    }

    private static IEnumerable<ReportSpreadView> GetOpenDesignerViews()
    {
        foreach (var view in GetAllOpenDesignerViews())
        {
            if (view.IsDesignerModified)
                yield return view;
        }
    }

    private static IEnumerable<ReportSpreadView> GetOpenReportViews()
    {
        // Yields report views regardless of designer state.
        foreach (var baseView in BaseView.AllViews)
        {
            if (baseView is ReportSpreadView reportView)
                yield return reportView;
        }
    }

    private static void SaveReportViews(IEnumerable<ReportSpreadView> views)
    {
        foreach (var view in views)
            view.SaveDocument();
    }

    private static void DiscardReportChanges(IEnumerable<ReportSpreadView> views)
    {
        foreach (var view in views)
            view.DiscardPendingChanges();
    }
}
