using System.Runtime.CompilerServices;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Applies a grid's navigation settings to the selection coordinators: whether the grid follows
/// sample and result changes made elsewhere, and whether its own selection changes are published.
/// A grid applying a followed selection suppresses its publishing so the change does not echo back.
/// </summary>
internal static class GridNavigationGate
{
	private static readonly ConditionalWeakTable<object, StrongBox<int>> SuppressedGrids = new();

	/// <summary>True when the grid follows sample selection and the change did not come from this view or grid.</summary>
	public static bool CanFollowSample(object? sender, FrameworkElement view, object grid)
		=> GridNavigationSettingsStore.Get(grid).FollowSampleSelection && !CoordinatorSelfOrigin.ShouldSkip(sender!, view, grid);

	/// <summary>True when the grid follows result selection and the change did not come from this view or grid.</summary>
	public static bool CanFollowResult(object? sender, FrameworkElement view, object grid)
		=> GridNavigationSettingsStore.Get(grid).FollowResultSelection && !CoordinatorSelfOrigin.ShouldSkip(sender!, view, grid);

	/// <summary>Until the returned scope is disposed, the grid publishes nothing; scopes nest.</summary>
	public static IDisposable SuppressPublish(object grid)
	{
		StrongBox<int> count = SuppressedGrids.GetOrCreateValue(grid);
		count.Value++;
		return new Scope(count);
	}

	public static void TryPublishSample(object grid, Action publish)
	{
		if (!IsSuppressed(grid) && GridNavigationSettingsStore.Get(grid).PublishSampleSelection)
			publish();
	}

	public static void TryPublishResult(object grid, Action publish)
	{
		if (!IsSuppressed(grid) && GridNavigationSettingsStore.Get(grid).PublishResultSelection)
			publish();
	}

	private static bool IsSuppressed(object grid) => SuppressedGrids.TryGetValue(grid, out var count) && count.Value > 0;

	private sealed class Scope(StrongBox<int> count) : IDisposable
	{
		private bool _disposed;

		public void Dispose()
		{
			if (_disposed)
				return;
			_disposed = true;
			count.Value--;
		}
	}
}
