/*
 * Shows the catalog's named-colour rows in a grid through a grid host, and raises ColorSelected
 * with the current row's colour when the left mouse button is released over the grid.
 */
using System.Windows.Media;

namespace Valrebex.WPF.Views.Dialog;

/// <summary>
/// The named colours; a left click on a row selects its colour.
/// </summary>
public partial class KnownColorGridView : BaseView
{
	private readonly Suite.FastGridHost _host;

	public event Action<Color>? ColorSelected;

	public KnownColorGridView() : base(string.Empty)
	{
		Suite.FastAppServices.Initialize();
		InitializeComponent();
		_host = new Suite.FastGridHost(GridControl, "KnownColorGridView", Suite.Catalogs.FastKnownColorCatalog.Create(), () => null, null);
		_host.SetRows(Suite.Catalogs.FastKnownColorCatalog.CreateRows().ToList());
		// The preview event is raised before the grid's own mouse-up handling runs.
		GridControl.PreviewMouseUp += OnPreviewMouseUp;
	}

	public override void SubscribeEvents(bool add)
	{
	}

	private void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
	{
		if (e.ChangedButton != MouseButton.Left)
		{
			return;
		}

		// When there is no current record, nothing is raised.
		if (Suite.FastGridRowMap.GetCurrentRecord<Suite.Catalogs.KnownColorRow>(GridControl) is { } record)
		{
			ColorSelected?.Invoke(record.MediaColor);
		}
	}
}
