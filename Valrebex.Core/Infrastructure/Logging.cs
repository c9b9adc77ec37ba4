using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Valrebex.Core.Infrastructure;

public enum Severity
{
    Debug = 0,
    Info = 1,
    Warning = 2,
    Error = 3,
    Fatal = 4
}

/// <summary>
/// One entry of the program log. A timed entry (<see cref="Logging.Performance(string, string, string, int)"/>)
/// measures until it is disposed, and enters the log then.
/// </summary>
public sealed class Log : IDisposable
{
    private Stopwatch? _watch;
    private bool _forceLog;
    public DateTime Time { get; init; }

    public Severity Severity { get; init; }

    public string Message { get; init; } = string.Empty;

    public string CallerFile { get; init; } = string.Empty;

    public int? CallerLine { get; init; }

    public string CallerMember { get; init; } = string.Empty;

    /// <summary>Duration of a timed operation.</summary>
    public TimeSpan? Elapsed { get; private set; }

    internal static Log StartTimed(string text, string member, string file, int line, bool forceLog) => new()
    {
        Time = DateTime.Now,
        Severity = Severity.Debug,
        Message = text,
        CallerMember = member,
        CallerFile = file,
        CallerLine = line,
        _watch = Stopwatch.StartNew(),
        _forceLog = forceLog
    };

    public void Dispose()
    {
        if (_watch is null)
            return;
        _watch.Stop();
        Elapsed = _watch.Elapsed;
        _watch = null;
        if (_forceLog || Elapsed >= Logging.PerformanceThreshold)
            Logging.Add(this);
    }

    public override string ToString() => $"{Time:yyyy-MM-dd HH:mm:ss.fff} {Severity} {Message}";
}

/// <summary>
/// The program log: entries kept in memory for the logbook (the newest <see cref="MaxItems"/>) and
/// written to the trace listeners.
/// </summary>
public static class Logging
{
    public const int MaxItems = 5000;

    /// <summary>Timed operations shorter than this are not logged unless forced.</summary>
    public static readonly TimeSpan PerformanceThreshold = TimeSpan.FromMilliseconds(100);

    private static readonly List<Log> _items = [];

    public static IEnumerable<Log> Items
    {
        get
        {
            lock (_items)
                return _items.ToArray();
        }
    }

    public static event EventHandler? ListChanged;

    public static void Clear()
    {
        lock (_items)
            _items.Clear();
        ListChanged?.Invoke(null, EventArgs.Empty);
    }

    public static void Debug(string message, [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) =>
        Add(Severity.Debug, message, member, file, line);

    public static void Info(string message, [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) =>
        Add(Severity.Info, message, member, file, line);

    public static void Warning(string message, [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) =>
        Add(Severity.Warning, message, member, file, line);

    public static void Error(string message, [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) =>
        Add(Severity.Error, message, member, file, line);

    public static void Exception(Exception exception) =>
        Add(Severity.Error, exception.ToString(), exception.TargetSite?.Name ?? string.Empty, string.Empty, 0);

    public static void Exception(this Exception exception, string text) =>
        Add(Severity.Error, $"{text}: {exception}", exception.TargetSite?.Name ?? string.Empty, string.Empty, 0);

    /// <summary>Times the operation until the returned scope is disposed, and logs it when it took long.</summary>
    public static Log Performance(string text, [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) =>
        Log.StartTimed(text, member, file, line, false);

    /// <summary>Times the operation; with <paramref name="forceLog"/> it is logged however short.</summary>
    public static Log Performance(string text, string member, bool forceLog, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) =>
        Log.StartTimed(text, member, file, line, forceLog);

    private static void Add(Severity severity, string message, string member, string file, int line) =>
        Add(new Log { Time = DateTime.Now, Severity = severity, Message = message, CallerMember = member, CallerFile = file, CallerLine = line });

    internal static void Add(Log log)
    {
        lock (_items)
        {
            _items.Add(log);
            if (_items.Count > MaxItems)
                _items.RemoveRange(0, _items.Count - MaxItems);
        }

        Trace.WriteLine(log.ToString());
        ListChanged?.Invoke(null, EventArgs.Empty);
    }
}
