using Valrebex.Core.Infrastructure;

namespace Valrebex.Core.CrashRecovery;

/// <summary>Operations that are recorded while they run, so a crash can be traced to them.</summary>
public enum CrashOperationKind
{
    ApplyPreset,
    ReportWorkbookLoad,
    SheetImportFromFile
}

/// <summary>The operations in progress: a crash report names the innermost one and its file.</summary>
public static class CrashContext
{
    private static readonly AsyncLocal<Scope?> CurrentScope = new();

    /// <summary>The innermost operation in progress, or null.</summary>
    public static (CrashOperationKind Kind, string Path)? Current =>
        CurrentScope.Value is { } scope ? (scope.Kind, scope.Path) : null;

    public static IDisposable Begin(CrashOperationKind kind, string path)
    {
        var scope = new Scope(kind, path, CurrentScope.Value);
        CurrentScope.Value = scope;
        Logging.Debug($"Begin {kind}: {path}", nameof(Begin));
        return scope;
    }

    private sealed class Scope(CrashOperationKind kind, string path, Scope? outer) : IDisposable
    {
        public CrashOperationKind Kind { get; } = kind;

        public string Path { get; } = path;

        public void Dispose()
        {
            if (ReferenceEquals(CurrentScope.Value, this))
                CurrentScope.Value = outer;
        }
    }
}
