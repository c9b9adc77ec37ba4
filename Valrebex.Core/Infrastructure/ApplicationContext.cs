using Valrebex.Core.Models;
using MethodModel = Valrebex.Core.Models.Method.Method;

namespace Valrebex.Core.Infrastructure;

/// <summary>A batch as the views see it.</summary>
public interface IBatch
{
    MethodModel? Method { get; }
}

/// <summary>The state of the running program: the open batch.</summary>
public static class ApplicationContext
{
    private static Batch? _batch;

    /// <summary>The open batch; null until one is created or opened.</summary>
    public static Batch? Batch => _batch;

    /// <summary>Raised after another batch was made the open one.</summary>
    public static event EventHandler? BatchChanged;

    /// <summary>Makes the batch the open one.</summary>
    public static void SetBatch(Batch? batch)
    {
        _batch = batch;
        BatchChanged?.Invoke(null, EventArgs.Empty);
    }
}
