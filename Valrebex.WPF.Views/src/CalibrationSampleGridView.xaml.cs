/*
 * Shows the current batch method's calibration samples in a grid run by FastGridHost, next to a
 * toolbar strip. The constructor wires the host and toolbar, and the settings overrides store both
 * layouts under a view user name. A blank prefix or title gives the class name instead. Rows are
 * rebuilt when the view loads, when settings load, and on each DataChanged event while subscribed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Fast.Grid;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Run;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;

namespace Valrebex.WPF.Views;

/// <summary>
/// WPF adapter for the calibration-sample grid.
/// </summary>
public partial class CalibrationSampleGridView: BaseView
{
    #region Fields
    private readonly FastGridHost _host;
    #endregion //Fields


    #region Constructors
    /// <summary>
    /// Initializes this instance.
    /// </summary>
    public CalibrationSampleGridView()
        : this(string.Empty)
    {
    }

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    /// <param name="title">Title.</param>
    public CalibrationSampleGridView(string title)
        : base(title)
    {
        FastAppServices.Initialize();
        InitializeComponent();
        // The window is passed as a lambda because Window.GetWindow returns null until the control
        // sits in a window, so the host looks it up only when needed.
        _host = new FastGridHost(
            GridControl,
            nameof(CalibrationSampleGridView),
            FastCalibrationSampleCatalog.Create(),
            () => Window.GetWindow(this),
            title);
        FastAppServices.Attach(ToolBarHost.Strip);
        ToolBarHost.Strip.HeaderKey = "ToolBar.CalibrationSamples";
        ToolBarHost.Strip.HeaderFallback = "Calibration samples";
        Loaded += (_, _) => ReloadRecords();
    }
    #endregion //Constructors


    public override void LoadViewSettings(string settingsPrefix)
    {
        // The name is set before LoadLayout so the layout is read under it.
        _host.SetViewUserName(
            string.IsNullOrWhiteSpace(settingsPrefix)
                ? nameof(CalibrationSampleGridView)
                : settingsPrefix);
        _host.LoadLayout();
        ToolBarHost.Initialize(_host.ViewUserName, nameof(CalibrationSampleGridView), null);
        ReloadRecords();
    }


    public override void RenameViewSettings(string oldTitle, string newTitle)
    {
        // The toolbar is re-initialized because its stored layout key comes from ViewUserName.
        _host.RenameViewUserName(
            string.IsNullOrWhiteSpace(newTitle)
                ? nameof(CalibrationSampleGridView)
                : newTitle);
        ToolBarHost.Initialize(_host.ViewUserName, nameof(CalibrationSampleGridView), null);
    }


    public override void SaveViewSettings()
    {
        _host.SaveLayout(null);
        ToolBarHost.SaveLayout();
    }


    public override void SubscribeEvents(bool add)
    {
        // Each call with true adds one more handler, so calls should be paired or each change
        // reloads more than once.
        if (add)
            ApplicationContext.Batch.Data.DataChanged += DataChanged;
        else
            ApplicationContext.Batch.Data.DataChanged -= DataChanged;
    }

    private void DataChanged(object sender)
    {
        ReloadRecords();
    }

    /// <summary>
    /// Samples are grouped by path, ignoring case. Of two rows for one file calibrated at 10:00 and
    /// 12:00, the 12:00 row is kept; equal times keep the earliest acquisition. Rows are sorted by
    /// acquisition time, then path.
    /// </summary>
    private void ReloadRecords()
    {
        var method = ApplicationContext.Batch?.Method;
        if (method is null)
        {
            // With no batch or method, the grid is cleared rather than left stale.
            _host.SetRows(Array.Empty<CalibrationSample>());
            return;
        }

        // Only calibration samples with an actual file are useful in this
        // overview. When several methods/brackets reference the same
        // physical file, keep one representative row.
        _host.SetRows(method.AnalyteList
            .Where(a => !a.IsDeleted)
            .SelectMany(a => a.QuantList.Where(q => !q.IsDeleted))
            .SelectMany(q => q.BracketList.Where(b => !b.IsDeleted))
            .SelectMany(b => b.CalibrationSampleList.Where(s => !s.IsDeleted &&
                !string.IsNullOrWhiteSpace(s.RelativeFilePath)))
            .GroupBy(s => s.RelativeFilePath, StringComparer.OrdinalIgnoreCase)
            .Select(g => g
                .OrderByDescending(s => s.CalibrationTime)
                .ThenBy(s => s.AcqDateTime)
                .First())
            .OrderBy(s => s.AcqDateTime)
            .ThenBy(s => s.RelativeFilePath, StringComparer.OrdinalIgnoreCase));
    }
}
