using System.Windows.Media;

namespace Valrebex.WPF.Views.Dialog;

/// <summary>
/// Represents the UsedColorGridView class.
/// </summary>
public partial class UsedColorGridView : BaseView
{
	private readonly Suite.FastGridHost _host;

	/// <summary>
	/// Occurs when ColorSelected occurs.
	/// </summary>
	public event Action<Color>? ColorSelected;

	/// <summary>
	/// Initializes a new instance of the <see cref="UsedColorGridView"/> class.
	/// </summary>
	public UsedColorGridView() : base(string.Empty)
	{
		Suite.FastAppServices.Initialize();
		InitializeComponent();
		// Services are initialised before the host is built; the grid is filled once here and
		// again on every Reload.
		_host = new Suite.FastGridHost(GridControl, "UsedColorGridView", Suite.Catalogs.FastUsedColorCatalog.Create(), () => null, null);
		Reload();
		GridControl.PreviewMouseUp += OnPreviewMouseUp;
	}

	/// <summary>
	/// Executes SubscribeEvents.
	/// </summary>
	public override void SubscribeEvents(bool add)
	{
	}

	/// <summary>
	/// Implements Reload.
	/// </summary>
	public void Reload()
	{
		// Rows are rebuilt from the catalog each time, so colours used since the last call appear.
		_host.SetRows(Suite.Catalogs.FastUsedColorCatalog.CreateRows());
	}

	private void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
	{
		// Only a left-button release picks a colour; right or middle clicks are ignored.
		if (e.ChangedButton != MouseButton.Left)
		{
			return;
		}

		// Nothing is raised when no row is current, for example after a click on a header or on
		// empty space.
		if (TryGetCurrentRecord(out var record))
		{
			ColorSelected?.Invoke(record.MediaColor);
		}
	}

	private bool TryGetCurrentRecord(out Suite.Catalogs.UsedColorRow record)
	{
		record = Suite.FastGridRowMap.GetCurrentRecord<Suite.Catalogs.UsedColorRow>(GridControl)!;
		return record != null;
	}
}
