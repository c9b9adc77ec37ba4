/*
 * Decides whether a method switch may go ahead while open report views hold unsaved changes. If no
 * view is modified, it proceeds at once. Otherwise stored preferences either save automatically or
 * skip the prompt and leave the changes in place. Failing both, a modal dialog offers save,
 * discard or cancel. Check box choices from the dialog are persisted into settings before the
 * chosen action runs. ReportSavePromptDialog is that modal window, and its result defaults to
 * Cancel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Valrebex.Core.Configuration;
using Valrebex.WPF.Views.Suite;

namespace Valrebex.WPF.Views.Report.Persistence;

/// <summary>
/// Save and discard prompts for pane layout / method switches.
/// </summary>
public static class ReportSaveCoordinator
{
    /// <summary>Confirms save or discard before loading another method layout.</summary>
    public static bool PrepareForMethodSwitch(Window owner)
        => ConfirmMethodReportSave(owner, isLayoutSwitch: false);

    /// <summary>
    /// Returns false only when the dialog ends with Cancel or is closed without a button.
    /// isLayoutSwitch changes only the message text.
    /// </summary>
    private static bool ConfirmMethodReportSave(Window owner, bool isLayoutSwitch)
    {
        ReportSpreadView[] dirtyViews = GetOpenReportViews()
            .Where(view => view.IsModified)
            .ToArray();

        if (dirtyViews.Length == 0)
        {
            return true;
        }

        var reportPreferences = AppSettings.Settings.ReportSave;
        bool automaticSave = reportPreferences.AutomaticSaveMethodSpread;
        bool skipPrompt = reportPreferences.SkipMethodSwitchPrompt;

        // Checked before skipPrompt, so automatic saving wins when both preferences are set.
        if (automaticSave)
        {
            SaveReportViews(dirtyViews);
            return true;
        }

        if (skipPrompt)
        {
            return true;
        }

        string message = isLayoutSwitch
            ? "The method report was modified. Save it to the batch file before loading another layout?"
            : "The method report was modified. Save it to the batch file before loading another method?";

        var choice = ReportSavePromptDialog.Show(
            owner,
            "Save method report",
            message,
            out bool dontShowAgain,
            out bool wantsAutomatic);

        // Applied whatever button was chosen, including Cancel.
        ApplyMethodSwitchPreferences(dontShowAgain, wantsAutomatic);

        switch (choice)
        {
            case ReportSavePromptChoice.Save:
                SaveReportViews(dirtyViews);
                return true;

            case ReportSavePromptChoice.DontSave:
                DiscardReportChanges(dirtyViews);
                return true;

            default:
                return false;
        }
    }

    internal static void ApplyMethodSwitchPreferencesForClose(bool dontShowAgain, bool automaticSave)
    {
        ApplyMethodSwitchPreferences(dontShowAgain, automaticSave);
    }

    /// <summary>
    /// Preferences are only ever switched on here, never off. Settings are saved only when at least
    /// one box was checked.
    /// </summary>
    private static void ApplyMethodSwitchPreferences(bool dontShowAgain, bool automaticSave)
    {
        if (!dontShowAgain && !automaticSave)
        {
            return;
        }

        var reportPreferences = AppSettings.Settings.ReportSave;
        if (dontShowAgain)
        {
            reportPreferences.SkipMethodSwitchPrompt = true;
        }

        if (automaticSave)
        {
            reportPreferences.AutomaticSaveMethodSpread = true;
        }

        AppSettings.Settings.SetSettingsChanged();
        AppSettings.Save();
    }

    /// <summary>
    /// Lazy: the views are enumerated only when the caller iterates.
    /// </summary>
    private static IEnumerable<ReportSpreadView> GetOpenReportViews()
    {
        foreach (ReportSpreadView reportView in BaseView.AllViews.OfType<ReportSpreadView>())
        {
            yield return reportView;
        }
    }

    private static void SaveReportViews(IEnumerable<ReportSpreadView> views)
    {
        foreach (ReportSpreadView view in views)
        {
            view.SaveDocument();
        }
    }

    private static void DiscardReportChanges(IEnumerable<ReportSpreadView> views)
    {
        foreach (ReportSpreadView view in views)
        {
            view.DiscardPendingChanges();
        }
    }
}

internal partial class ReportSavePromptDialog : Window
{
    /// <summary>
    /// The Cancel default covers the window being closed without pressing a footer button.
    /// </summary>
    public ReportSavePromptChoice Choice { get; private set; } = ReportSavePromptChoice.Cancel;

    private ReportSavePromptDialog(string title, string message)
    {
        InitializeComponent();
        Title = title;
        MessageText.Text = message;

        // Runs after InitializeComponent, which creates the FooterBar and check boxes passed in
        // here.
        FastAppServices.Initialize();
        FastAppServices.InstallShell(this);
        FastAppServices.Attach(FooterBar);
        FastAppServices.Attach(DontShowAgainBox);
        FastAppServices.Attach(AutomaticSaveBox);

        FooterBar.AddSave(() =>
        {
            Choice = ReportSavePromptChoice.Save;
            Close();
        }, primary: true);
        FooterBar.Add("Dialog.DontSave", "Don't save", () =>
        {
            Choice = ReportSavePromptChoice.DontSave;
            Close();
        });
        FooterBar.AddCancel(() =>
        {
            Choice = ReportSavePromptChoice.Cancel;
            Close();
        });
    }

    /// <summary>
    /// ShowDialog blocks until the window closes, so the check box states read afterwards are
    /// final. Owner is set only when one is given.
    /// </summary>
    internal static ReportSavePromptChoice Show(
        Window owner,
        string title,
        string message,
        out bool dontShowAgain,
        out bool automaticSave)
    {
        var dialog = new ReportSavePromptDialog(title, message);
        if (owner != null)
        {
            dialog.Owner = owner;
        }

        dialog.ShowDialog();
        dontShowAgain = dialog.DontShowAgainBox.IsChecked;
        automaticSave = dialog.AutomaticSaveBox.IsChecked;
        return dialog.Choice;
    }
}
