/*
 * Builds and applies updates of method reference values, either retention times or qualifier
 * ratios, from the samples of the open batch. There are two paths. In the first,
 * TryCreateDialogContext builds a dialog context and ApplyUpdate later applies it for a chosen
 * scope. In the second, TryPrepareRetentionTimeUpdate or TryPrepareQualifierPercentUpdate builds a
 * preview request with rows and a count of changes, and ApplyRetentionTimeUpdate or
 * ApplyQualifierPercentUpdate applies that request. Both paths resolve samples and analytes
 * through a TryResolveScope overload and report failure as a false result with a message rather
 * than an exception. Every step reads the shared ApplicationContext.Batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Services;
using Valrebex.WPF.Views.Utilities;


namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Shared implementation for "Update method RT" and "Update qualifier ratios" on the active
/// dock window.
/// </summary>
internal static class MethodUpdateCommands
{
    /// <summary>
    /// Checks in order for an open batch, selected samples and method analytes, and then for at
    /// least one updatable preview value, stopping with a localized message at the first failure.
    /// On every failure path the context is left null.
    /// </summary>
    public static bool TryCreateDialogContext(
        object? activeDockContent,
        MethodReferenceUpdatePreviewKind kind,
        out MethodReferenceUpdateDialogContext context,
        out string errorMessage)
    {
        context = null!;
        errorMessage = null;

        if (ApplicationContext.Batch is null)
        {
            errorMessage = DialogChrome.T("Dialog.OpenBatchFirst", "Open a batch first.");
            return false;
        }

        var selectedSamples = BatchSampleSelection.ResolveFromCoordinator(includeDefaultWhenEmpty: true);
        if (selectedSamples.Count == 0)
        {
            errorMessage = DialogChrome.T("Dialog.SelectSamplesInPane", "Select one or more samples in the Samples pane.");
            return false;
        }

        var methodAnalytes = ActiveDockAnalyteSelection.GetAllMethodAnalytes();
        if (methodAnalytes.Count == 0)
        {
            errorMessage = DialogChrome.T("Dialog.MethodHasNoAnalytes", "The batch method has no analytes.");
            return false;
        }

        // The title and prompt follow the same Kind test, so anything other than RetentionTime
        // gets the qualifier wording. The prompt shows the sample count: with 3 samples it reads
        // "...averaged over 3 selected sample(s)...".
        context = new MethodReferenceUpdateDialogContext
        {
            Kind = kind,
            ActiveDockContent = activeDockContent,
            Samples = selectedSamples,
            Title = kind == MethodReferenceUpdatePreviewKind.RetentionTime
                ? DialogChrome.T("Dialog.UpdateMethodRt", "Update method RT")
                : DialogChrome.T("Dialog.UpdateQualifierRatios", "Update qualifier ratios"),
            Prompt = kind == MethodReferenceUpdatePreviewKind.RetentionTime
                ? string.Format(DialogChrome.T("Dialog.ReviewMethodRtAll", "Review method RT changes averaged over {0} selected sample(s) for all method analytes."), selectedSamples.Count)
                : string.Format(DialogChrome.T("Dialog.ReviewQualAll", "Review qualifier percent changes averaged over {0} selected sample(s) for all method analytes."), selectedSamples.Count)
        };

        // The updatable counts are read only after this refresh, which rebuilds the preview rows
        // for these samples.
        context.RefreshPreviewRows();

        // Fails only when both counts are zero; a context with updatable values in either count is
        // still returned.
        if (context.AllUpdatableCount == 0 && context.SelectedUpdatableCount == 0)
        {
            context = null!;
            errorMessage = kind == MethodReferenceUpdatePreviewKind.RetentionTime
                ? DialogChrome.T("Dialog.NoRtToUpdate", "No method retention times can be updated (missing peak RT values for the selected samples).")
                : DialogChrome.T("Dialog.NoQualToUpdate", "No qualifier ratios can be updated (missing measured qualifier ratios for the selected samples).");
            return false;
        }

        return true;
    }

    public static bool ApplyUpdate(
        MethodReferenceUpdateDialogContext context,
        MethodReferenceUpdateScope scope,
        out string? errorMessage)
    {
        // Without a preview selection, SelectedAnalytes falls back to the context's preview
        // analytes or the active window's selection.
        return ApplyUpdate(context, scope, selectedAnalytesFromPreview: null, out errorMessage);
    }

    /// <summary>
    /// Resolves samples and analytes from the dialog context, then wraps them in a request that is
    /// not shown as a preview. Rows are empty and UpdatableCount is 0 because the apply methods
    /// read only Analytes, Samples and QntKeys.
    /// </summary>
    public static bool ApplyUpdate(
        MethodReferenceUpdateDialogContext context,
        MethodReferenceUpdateScope scope,
        HashSet<Analyte>? selectedAnalytesFromPreview,
        out string? errorMessage)
    {
        if (!TryResolveScope(context, scope, selectedAnalytesFromPreview, out var analytes, out var samples, out errorMessage))
        {
            return false;
        }

        var preview = new MethodReferenceUpdatePreviewRequest
        {
            Title = context.Title,
            Prompt = context.Prompt,
            Kind = context.Kind,
            Rows = System.Array.Empty<object>(),
            UpdatableCount = 0,
            Analytes = analytes,
            Samples = samples,
            QntKeys = context.PreviewQntKeys
        };

        // Any Kind other than RetentionTime takes the qualifier path, which also uses the
        // context's PreviewQntKeys.
        return context.Kind == MethodReferenceUpdatePreviewKind.RetentionTime
            ? ApplyRetentionTimeUpdate(preview, out errorMessage)
            : ApplyQualifierPercentUpdate(preview, out errorMessage);
    }

    public static bool TryPrepareRetentionTimeUpdate(
        object? activeDockContent,
        MethodReferenceUpdateScope scope,
        out MethodReferenceUpdatePreviewRequest? preview,
        out string? errorMessage)
    {
        // The lambdas are static, so they capture no state. Each preview row counts as a change
        // only when its WillUpdate is true.
        return TryPrepareUpdate(
            activeDockContent,
            scope,
            MethodReferenceUpdatePreviewKind.RetentionTime,
            "Update method RT",
            BuildRetentionTimePrompt,
            static (analytes, samples) => MethodReferenceUpdateService.BuildRetentionTimePreview(analytes, samples),
            static row => row.WillUpdate,
            "No method retention times can be updated (missing peak RT values for the selected scope).",
            out preview,
            out errorMessage);
    }

    public static bool TryPrepareQualifierPercentUpdate(
        object? activeDockContent,
        MethodReferenceUpdateScope scope,
        out MethodReferenceUpdatePreviewRequest? preview,
        out string? errorMessage)
    {
        // This request carries no QntKeys, so ApplyQualifierPercentUpdate passes null keys to the
        // service when it is given a preview from here.
        return TryPrepareUpdate(
            activeDockContent,
            scope,
            MethodReferenceUpdatePreviewKind.QualifierPercent,
            "Update qualifier ratios",
            BuildQualifierPercentPrompt,
            static (analytes, samples) => MethodReferenceUpdateService.BuildQualifierPercentPreview(analytes, samples, null),
            static row => row.WillUpdate,
            "No qualifier ratios can be updated (missing measured qualifier ratios for the selected scope).",
            out preview,
            out errorMessage);
    }

    /// <summary>
    /// The null-forgiving Batch expects the caller to have checked for an open batch, as both
    /// TryResolveScope overloads do before returning true. The batcher method group is handed to
    /// the service as a callback.
    /// </summary>
    public static bool ApplyRetentionTimeUpdate(
        MethodReferenceUpdatePreviewRequest preview,
        out string? errorMessage)
    {
        errorMessage = null;
        var updated = MethodReferenceUpdateService.UpdateMethodRetentionTimes(
            ApplicationContext.Batch!,
            preview.Analytes,
            preview.Samples,
            MethodRetentionTimeUpdateBatcher.QueueAfterMethodRetentionTimeChange);
        if (updated == 0)
        {
            errorMessage = "No method retention times were updated.";
            return false;
        }

        // Data is flagged as changed only after at least one value changed, so a run that updates
        // nothing leaves the batch clean.
        ApplicationContext.Batch!.Data.SetDataChanged(typeof(MethodUpdateCommands));
        return true;
    }

    public static bool ApplyQualifierPercentUpdate(
        MethodReferenceUpdatePreviewRequest preview,
        out string? errorMessage)
    {
        errorMessage = null;
        var updated = MethodReferenceUpdateService.UpdateQualifierPercents(preview.Analytes, preview.Samples, preview.QntKeys);
        if (updated == 0)
        {
            errorMessage = "No qualifier ratios were updated.";
            return false;
        }

        // Same rule as the RT path: the change flag is set only when the update count is non-zero.
        ApplicationContext.Batch!.Data.SetDataChanged(typeof(MethodUpdateCommands));
        return true;
    }

    /// <summary>
    /// Shared by both prepare methods. It resolves the scope from the dock content, builds typed
    /// rows, counts the rows that will update, and then boxes them as objects so one request type
    /// serves both row kinds.
    /// </summary>
    private static bool TryPrepareUpdate<TRow>(
        object? activeDockContent,
        MethodReferenceUpdateScope scope,
        MethodReferenceUpdatePreviewKind kind,
        string title,
        Func<MethodReferenceUpdateScope, HashSet<Sample>, int, string> buildPrompt,
        Func<IEnumerable<Analyte>, IEnumerable<Sample>, IReadOnlyList<TRow>> buildPreview,
        Func<TRow, bool> willUpdate,
        string emptyMessage,
        out MethodReferenceUpdatePreviewRequest? preview,
        out string? errorMessage)
    {
        preview = null;
        errorMessage = null;

        if (!TryResolveScope(activeDockContent, scope, out var analytes, out var samples, out errorMessage))
        {
            return false;
        }

        var rows = buildPreview(analytes, samples);
        // For example, with 5 preview rows of which 2 have WillUpdate set, updatableCount is 2,
        // and the prompt ends "2 value(s) will change.".
        var updatableCount = rows.Count(willUpdate);
        if (updatableCount == 0)
        {
            errorMessage = emptyMessage;
            return false;
        }

        preview = new MethodReferenceUpdatePreviewRequest
        {
            Title = title,
            Prompt = buildPrompt(scope, samples, updatableCount),
            Kind = kind,
            Rows = rows.Cast<object>().ToList(),
            UpdatableCount = updatableCount,
            Analytes = analytes,
            Samples = samples
        };

        return true;
    }

    /// <summary>
    /// This overload is used by the dialog path. Samples already held by the context take priority
    /// over the active window.
    /// </summary>
    private static bool TryResolveScope(
        MethodReferenceUpdateDialogContext context,
        MethodReferenceUpdateScope scope,
        HashSet<Analyte>? selectedAnalytesFromPreview,
        out HashSet<Analyte> analytes,
        out HashSet<Sample> samples,
        out string? errorMessage)
    {
        errorMessage = null;
        analytes = new HashSet<Analyte>();
        samples = new HashSet<Sample>();

        if (ApplicationContext.Batch is null)
        {
            errorMessage = "Open a batch first.";
            return false;
        }

        // The active window is consulted only when the context holds no samples. The Key Review
        // hint below depends on which window that is.
        samples = context.Samples.Count > 0
            ? context.Samples
            : ActiveDockAnalyteSelection.ResolveSamples(context.ActiveDockContent);
        if (samples.Count == 0)
        {
            errorMessage = ActiveDockAnalyteSelection.IsKeyReviewActive(context.ActiveDockContent)
                ? "Select one or more SuperCells in the Key Review matrix, or samples in the Samples pane."
                : "Select one or more samples in the Samples pane.";
            return false;
        }

        // When the context has preview analytes, a selected-analytes scope uses only the preview
        // selection. Without one, for example when the grid has no selected rows, the result is an
        // empty set and the "updatable rows" message is shown. There is no fallback to the active
        // window in this case.
        if (context.PreviewAnalytes is { Count: > 0 })
        {
            analytes = scope == MethodReferenceUpdateScope.AllAnalytes
                ? context.PreviewAnalytes
                : selectedAnalytesFromPreview is { Count: > 0 }
                    ? selectedAnalytesFromPreview
                    : new HashSet<Analyte>();
        }
        else
        {
            // Without preview analytes, a selected-analytes scope falls back to the analytes
            // selected in the active window when no preview selection is given.
            analytes = scope == MethodReferenceUpdateScope.AllAnalytes
                ? ActiveDockAnalyteSelection.GetAllMethodAnalytes()
                : selectedAnalytesFromPreview is { Count: > 0 }
                    ? selectedAnalytesFromPreview
                    : ActiveDockAnalyteSelection.GetSelectedAnalytes(context.ActiveDockContent);
        }

        if (analytes.Count == 0)
        {
            errorMessage = scope == MethodReferenceUpdateScope.AllAnalytes
                ? "The batch method has no analytes."
                : "Select one or more updatable rows in the preview grid.";
            return false;
        }

        return true;
    }

    /// <summary>
    /// This overload is used by the prepare path. The scope chooses the sample source: a
    /// selected-analytes scope takes samples from the active dock content, and any other scope
    /// takes them from the sample coordinator.
    /// </summary>
    private static bool TryResolveScope(
        object? activeDockContent,
        MethodReferenceUpdateScope scope,
        out HashSet<Analyte> analytes,
        out HashSet<Sample> samples,
        out string? errorMessage)
    {
        errorMessage = null;
        analytes = new HashSet<Analyte>();
        samples = new HashSet<Sample>();

        if (ApplicationContext.Batch is null)
        {
            errorMessage = "Open a batch first.";
            return false;
        }

        samples = scope == MethodReferenceUpdateScope.SelectedAnalytes
            ? ActiveDockAnalyteSelection.ResolveSamples(activeDockContent)
            : BatchSampleSelection.ResolveFromCoordinator(includeDefaultWhenEmpty: true);
        if (samples.Count == 0)
        {
            // The Key Review hint is shown only for a selected-analytes scope, because only that
            // scope read samples from the active window.
            errorMessage = scope == MethodReferenceUpdateScope.SelectedAnalytes
                && ActiveDockAnalyteSelection.IsKeyReviewActive(activeDockContent)
                ? "Select one or more SuperCells in the Key Review matrix, or samples in the Samples pane."
                : "Select one or more samples in the Samples pane.";
            return false;
        }

        analytes = scope == MethodReferenceUpdateScope.AllAnalytes
            ? ActiveDockAnalyteSelection.GetAllMethodAnalytes()
            : ActiveDockAnalyteSelection.GetSelectedAnalytes(activeDockContent);
        if (analytes.Count == 0)
        {
            errorMessage = scope == MethodReferenceUpdateScope.AllAnalytes
                ? "The batch method has no analytes."
                : "Select one or more analytes in the active window (Results grid, Key Review, or Report selection).";
            return false;
        }

        return true;
    }

    /// <summary>
    /// For example, AllAnalytes with 4 samples and 3 updatable values gives "...averaged over 4
    /// selected sample(s) for all method analytes. 3 value(s) will change.".
    /// </summary>
    private static string BuildRetentionTimePrompt(MethodReferenceUpdateScope scope, HashSet<Sample> samples, int updatableCount)
    {
        return scope == MethodReferenceUpdateScope.AllAnalytes
            ? $"Review method RT changes averaged over {samples.Count} selected sample(s) for all method analytes. {updatableCount} value(s) will change."
            : $"Review method RT changes averaged over {samples.Count} selected sample(s) for the analytes selected in the active window. {updatableCount} value(s) will change.";
    }

    private static string BuildQualifierPercentPrompt(MethodReferenceUpdateScope scope, HashSet<Sample> samples, int updatableCount)
    {
        return scope == MethodReferenceUpdateScope.AllAnalytes
            ? $"Review qualifier percent changes averaged over {samples.Count} selected sample(s) for all method analytes. {updatableCount} value(s) will change."
            : $"Review qualifier percent changes averaged over {samples.Count} selected sample(s) for the analytes selected in the active window. {updatableCount} value(s) will change.";
    }
}
