using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Threading;
using Fast.Dock.Layout;
using Fast.Dock.Layout.Serialization;
using Fast.Flow;
using Fast.Grid;
using Fast.Model;
using Valrebex.WPF.Views.Suite.KeyReview;
using Valrebex.WPF.Views.Utilities;
using TabItem = Fast.Wpf.TabItem;

#pragma warning disable CA1416
namespace Valrebex.WPF.Views.Suite;

/// <summary>
/// The field lists, the field options tab, the dock contents and the live apply of the grid
/// configuration window: every edit marks the settings pending and is written to the bound view's
/// layout (and toolbar overlay) shortly after, which reloads the grids that show that view.
/// </summary>
public partial class GridConfigurationWindow
{
	/// <summary>One field of the bound grid's catalog: whether and where it is shown, and its presentation options.</summary>
	private sealed class FieldRow
	{
		public FieldRow(FastColumnDefinition definition)
		{
			Definition = definition;
			NotifyLanguage();
		}

		public FastColumnDefinition Definition { get; }

		public FastFieldKey Key => Definition.Key;

		public string SourceObjectName => Key.SourceObjectName;

		public string Header => Definition.Header;

		/// <summary>The header in the current language.</summary>
		public string DisplayHeader { get; private set; } = string.Empty;

		public bool Sel { get; set; }

		public int Order { get; set; }

		public FastFieldChartOptions? Chart { get; set; }

		public FastChartFieldKind ChartKind { get; set; }

		public FastFieldHtmlOptions? Html { get; set; }

		public FastFieldSuperCellOptions? SuperCell { get; set; }

		public void NotifyLanguage() =>
			DisplayHeader = string.IsNullOrWhiteSpace(Definition.CaptionKey) ? Header : DialogChrome.T(Definition.CaptionKey, Header);
	}

	private static readonly Regex QualifierSlotPropertyRegex = new(@"^Q(\d+)", RegexOptions.CultureInvariant);
	private bool _rebindingFieldGrids;
	private bool _sourceFilterHooked;

	/// <summary>Tells an open window that the bound view's grid saved its layout, so the field lists follow its column changes.</summary>
	public static void NotifyHostLayoutSaved(FastLayoutDocument doc)
	{
		// Layouts of any other view are ignored. The class name is matched ordinally and the user
		// name ignoring case. Nothing happens while this window is applying or loading.
		if (_instance is not { } window || window._applying || window._loading
			|| !string.Equals(window._boundViewClass, doc.ViewClassName, StringComparison.Ordinal)
			|| !string.Equals(window._boundViewUser, doc.ViewUserName, StringComparison.OrdinalIgnoreCase))
			return;

		// While this flag is set, ScheduleLiveApply returns, so rebuilding the rows from the
		// host's layout never writes that layout back.
		window._absorbingHostLayout = true;
		try
		{
			window.BuildFieldRows(doc);
			window.RebindFieldGrids();
		}
		finally
		{
			window._absorbingHostLayout = false;
		}
	}

	/// <summary>One row per catalog field: shown fields from the saved layout, else the bound grid's columns, else the view's essentials.</summary>
	private void BuildFieldRows(FastLayoutDocument? saved)
	{
		Dictionary<FastFieldKey, FastLayoutColumn> columns = FastGridBinder.IndexLayoutColumns(saved);
		// Grid columns count only when there is no saved layout. A column without a key adds an
		// empty entry.
		List<string> gridKeys = saved is null && _boundSurface is GridControl grid
			? Enumerable.Range(0, grid.Model.ColumnCount).Select(c => grid.Model.GetColumn(c)?.Key ?? string.Empty).ToList()
			: [];
		IReadOnlyList<FastFieldKey> essentials = FastEssentials.ForView(_boundViewClass, _boundViewUser);

		var fields = new List<FieldRow>();
		foreach (FastColumnDefinition definition in _catalog)
		{
			var row = new FieldRow(definition) { ChartKind = FastChartFieldKinds.Of(definition) };
			columns.TryGetValue(definition.Key, out FastLayoutColumn? column);
			// A repeating field without its own column uses the column of its canonical key.
			if (column is null)
				columns.TryGetValue(RepeatingFieldExpansion.ToCanonical(definition.Key), out column);
			if (saved is not null)
			{
				// With a saved layout, fields it lacks are hidden and sort last.
				row.Sel = column?.Visible == true;
				row.Order = column?.Order ?? int.MaxValue;
			}
			else if (gridKeys.Count > 0)
			{
				int index = gridKeys.IndexOf(definition.Key.Identity);
				row.Sel = index >= 0;
				row.Order = index >= 0 ? index : int.MaxValue;
			}
			else
			{
				int index = IndexOfKey(essentials, definition.Key);
				// An essential field is shown even when the essentials list does not hold it. Its
				// Order stays int.MaxValue, so renumbering puts it after the listed ones. For
				// example, listed 0 and 1 and essential MaxValue become 0, 1, 2.
				row.Sel = index >= 0 || definition.IsEssential;
				row.Order = index >= 0 ? index : int.MaxValue;
			}

			// Stored options win. Otherwise the defaults depend on the field's chart kind, summary
			// kind or cell key.
			row.Chart = column?.Chart ?? (row.ChartKind != FastChartFieldKind.None ? FastFieldChartOptions.DefaultsFor(definition.ValueType) : null);
			row.Html = column?.Html ?? (FastHtmlFieldKinds.IsHtmlSummary(definition)
				? FastFieldHtmlOptions.DefaultsFor(definition.Key.SourceObjectName, definition.Key.PropertyName)
				: null);
			row.SuperCell = column?.SuperCell ?? (RepeatingFieldExpansion.IsKeyReviewSuperCellKey(definition.Key) ? FastFieldSuperCellOptions.Defaults() : null);
			fields.Add(row);
		}

		// Orders become 0..n-1 in shown order, so a field checked later goes to the end.
		int order = 0;
		foreach (FieldRow row in fields.Where(f => f.Sel).OrderBy(f => f.Order).ToList())
			row.Order = order++;
		_fields = fields;
		// The active field is found again by key among the new rows, and becomes null if the key
		// is gone.
		if (_activeField is { } active)
			_activeField = _fields.FirstOrDefault(f => f.Key.Equals(active.Key));
	}

	private static int IndexOfKey(IReadOnlyList<FastFieldKey> keys, FastFieldKey key)
	{
		for (int i = 0; i < keys.Count; i++)
			if (keys[i].Equals(key) || keys[i].Equals(RepeatingFieldExpansion.ToCanonical(key)))
				return i;
		return -1;
	}

	/// <summary>The sources whose fields the available list shows: the saved ones, else those of the shown fields.</summary>
	private void RestoreCheckedSources()
	{
		_checkedSources.Clear();
		// An empty saved list counts as none saved.
		IEnumerable<string> sources = _editorUi.CheckedSources is { Count: > 0 } saved
			? saved
			: _fields.Where(f => f.Sel).Select(f => f.SourceObjectName);
		foreach (string source in sources)
			_checkedSources.Add(source);
	}

	private void RebuildSourceFilterStrip()
	{
		// The strip is rebuilt often, but the handler is attached once only. Otherwise every
		// rebuild would add another.
		if (!_sourceFilterHooked)
		{
			_sourceFilterHooked = true;
			SourceFilterStrip.CheckedChanged += item =>
			{
				if (_loading)
					return;
				if (item.IsChecked)
					_checkedSources.Add(item.Id);
				else
					_checkedSources.Remove(item.Id);
				PersistEditorUiState();
				RebindFieldGrids();
			};
		}

		SourceFilterStrip.SetItems(_fields.Select(f => f.SourceObjectName).Distinct(StringComparer.Ordinal)
			.OrderBy(s => s, StringComparer.Ordinal)
			.Select(s => new CheckboxFlowItem { Id = s, Label = s, IsChecked = _checkedSources.Contains(s) })
			.ToList());
	}

	/// <summary>Rebinds both field lists; the row orders match those of the selection handlers.</summary>
	private void RebindFieldGrids()
	{
		// Clearing the flag turns an already queued rebind into a no-op.
		_fieldGridsRebindQueued = false;
		// The flag makes OnSelectedFieldsModelChanged ignore model changes while the rows are
		// being rebound, so rebinding is not taken for a drag.
		_rebindingFieldGrids = true;
		try
		{
			List<FieldRow> selected = _fields.Where(f => f.Sel).OrderBy(f => f.Order).ToList();
			List<FieldRow> available = _fields
				.Where(f => f.Sel || _checkedSources.Contains(f.SourceObjectName))
				.OrderBy(f => f.SourceObjectName).ThenBy(f => f.Header).ToList();
			FastGridBinder.BindRows(SelectedFieldsGrid, selected, FieldGridCatalog());
			FastGridBinder.BindRows(AvailableFieldsGrid, available, FieldGridCatalog());
		}
		finally
		{
			_rebindingFieldGrids = false;
		}
	}

	private void QueueRebindFieldGrids()
	{
		// Many edits in one pass collapse into one background rebind.
		if (_fieldGridsRebindQueued)
			return;
		_fieldGridsRebindQueued = true;
		Dispatcher.BeginInvoke(() =>
		{
			if (_fieldGridsRebindQueued)
				RebindFieldGrids();
		}, DispatcherPriority.Background);
	}

	private List<FastColumnDefinition> FieldGridCatalog() =>
	[
		new()
		{
			Key = new FastFieldKey(nameof(FieldRow), nameof(FieldRow.Sel)),
			Header = DialogChrome.T("Dialog.FieldShown", "Show"),
			Width = 44,
			ValueType = typeof(bool),
			IsReadOnly = false,
			Getter = r => (r as FieldRow)?.Sel == true,
			Setter = (r, v) =>
			{
				if (r is not FieldRow row || row.Sel == v is true)
					return;
				row.Sel = v is true;
				// Unchecking sends the field to int.MaxValue, so it sorts after every shown field.
				row.Order = row.Sel ? _fields.Where(f => f.Sel).Select(f => f.Order).DefaultIfEmpty(-1).Max() + 1 : int.MaxValue;
				// The lists are rebound later on the dispatcher rather than from inside this
				// setter.
				ScheduleLiveApply();
				QueueRebindFieldGrids();
			},
		},
		new()
		{
			Key = new FastFieldKey(nameof(FieldRow), "Source"),
			Header = DialogChrome.T("Dialog.FieldSource", "Source"),
			Width = 90,
			ValueType = typeof(string),
			Getter = r => (r as FieldRow)?.SourceObjectName,
		},
		new()
		{
			Key = new FastFieldKey(nameof(FieldRow), nameof(FieldRow.Header)),
			Header = DialogChrome.T("Dialog.FieldHeader", "Field"),
			Width = 140,
			ValueType = typeof(string),
			Getter = r => (r as FieldRow)?.DisplayHeader,
		},
		new()
		{
			Key = new FastFieldKey(nameof(FieldRow), "Value"),
			Header = DialogChrome.T("Dialog.FieldValue", "Value"),
			Width = 160,
			ValueType = typeof(object),
			Getter = r => r is FieldRow row ? CurrentValueOf(row) : null,
		},
	];

	/// <summary>The field's value in the bound grid's current row, so chart and cell fields preview what they show.</summary>
	private object? CurrentValueOf(FieldRow row)
	{
		if (_boundSurface is not GridControl grid || grid.Selection.Current.Row < 0)
			return null;
		object? record = grid.Model.GetRowItemAtView(grid.Selection.Current.Row);
		if (record is null || row.Definition.Getter is not { } getter)
			return null;
		try
		{
			return getter(record);
		}
		catch (Exception ex) when (ex is InvalidOperationException or NullReferenceException or InvalidCastException)
		{
			return null;
		}
	}

	/// <summary>The cell viewers of the presentation fields, so the Value column draws them as the grid does.</summary>
	private static void RegisterPreviewViewers(GridControl grid)
	{
		grid.Registry.RegisterViewer(new SampleTicCellViewer());
		grid.Registry.RegisterViewer(new AnalyteChromCellViewer());
		grid.Registry.RegisterViewer(new IstdChromCellViewer());
		grid.Registry.RegisterViewer(new QualifierChromCellViewer());
		grid.Registry.RegisterViewer(new CalibrationCurveCellViewer());
		grid.Registry.RegisterViewer(new KeyReviewSuperCellViewer());
	}

	/// <summary>A row dragged in the selected list moves its field in the shown order.</summary>
	private void OnSelectedFieldsModelChanged()
	{
		if (_loading || _rebindingFieldGrids)
			return;
		GridModel model = SelectedFieldsGrid.Model;
		// Rows are read in view order, which after a drag is the new shown order.
		List<FieldRow> rows = Enumerable.Range(0, model.RowCount).Select(model.GetRowItemAtView).OfType<FieldRow>().ToList();
		bool moved = false;
		for (int i = 0; i < rows.Count; i++)
		{
			if (rows[i].Order == i)
				continue;
			rows[i].Order = i;
			moved = true;
		}
		if (moved)
			ScheduleLiveApply();
	}

	/// <summary>Redraws the Value column and the segment previews, for example after the bound row or qualifier slot changed.</summary>
	private void RefreshFieldValues(bool includePreviews)
	{
		SelectedFieldsGrid.Engine.Invalidate();
		AvailableFieldsGrid.Engine.Invalidate();
		if (!includePreviews)
			return;
		foreach (Action refresh in _segmentPreviewRefreshers)
			refresh();
	}

	private static bool TryParseQualifierSlot(string? propertyName, out int slotZeroBased)
	{
		slotZeroBased = -1;
		Match match = QualifierSlotPropertyRegex.Match(propertyName ?? string.Empty);
		// Takes the digits right after a leading "Q". For example, "Q3Area" gives slot 2. "Q0" and
		// digit runs too large for int fail.
		if (!match.Success || !int.TryParse(match.Groups[1].Value, out int oneBased) || oneBased < 1)
			return false;
		slotZeroBased = oneBased - 1;
		return true;
	}

	private void InvalidateFieldOptionsPanel()
	{
		_fieldOptionsBuilt = false;
		_fieldOptionsChart = null;
		_fieldOptionsHtml = null;
		_fieldOptionsKind = FastChartFieldKind.None;
	}

	/// <summary>Leaves the field tab showing only its placeholder.</summary>
	private void HideFieldConfigTab()
	{
		InvalidateFieldOptionsPanel();
		ClearFieldOptions(showPlaceholder: true);
	}

	private void ClearFieldOptions(bool showPlaceholder)
	{
		_segmentPreviewRefreshers.Clear();
		FieldOptionsStrip.Clear();
		FieldIndicatorsStrip.Clear();
		FieldSegmentTabs.Items.Clear();
		FieldOptionsPlaceholder.Visibility = showPlaceholder ? Visibility.Visible : Visibility.Collapsed;
		FieldOptionsStrip.Visibility = Visibility.Collapsed;
		FieldIndicatorsStrip.Visibility = Visibility.Collapsed;
	}

	/// <summary>
	/// Builds the field tab for the active field: the chart options and quality indicators of a
	/// chart field, and one tab per segment list (title, labels, summary, cell).
	/// </summary>
	private void RefreshFieldOptionsPanel()
	{
		FieldRow? field = _activeField;
		bool has = field is not null && HasFieldParameters(field);
		// The placeholder shows only when the field has nothing to configure.
		ClearFieldOptions(showPlaceholder: !has);
		if (!has)
		{
			InvalidateFieldOptionsPanel();
			return;
		}

		if (field!.Chart is { } chart && field.ChartKind != FastChartFieldKind.None)
		{
			FastChartFieldKind kind = field.ChartKind;
			FieldOptionsStrip.Visibility = Visibility.Visible;
			FieldOptionsStrip.Caption = DialogChrome.T("Dialog.ChartOptions", "Chart");
			foreach (var (key, label, get, set) in ChartFlags(kind))
				FieldOptionsStrip.AddCheck(key, DialogChrome.T("Dialog.Chart." + key, label), get(chart), v => { set(chart, v); OnFieldOptionChanged(); });

			// Indicator segments are made to exist for this kind before they are listed.
			chart.EnsureIndicatorSegments(kind);
			if (chart.IndicatorSegments.Count > 0)
			{
				FieldIndicatorsStrip.Visibility = Visibility.Visible;
				FieldIndicatorsStrip.Caption = DialogChrome.T("Dialog.Indicators", "Indicators");
				foreach (FastIndicatorSegment segment in chart.IndicatorSegments)
				{
					FastIndicatorSegment seg = segment;
					string label = string.IsNullOrWhiteSpace(seg.EffectiveHeader) ? seg.Key : seg.EffectiveHeader;
					FieldIndicatorsStrip.AddCheck(seg.Key, label, seg.Enabled, v =>
					{
						seg.Enabled = v;
						// The chart flags are derived again from the segments after each toggle.
						chart.ApplyIndicatorSegmentsToFlags(kind);
						OnFieldOptionChanged();
					});
				}
			}

			AddSegmentTab("Title", DialogChrome.T("Dialog.TitleSegments", "Title"), chart.TitleSegments);
			AddSegmentTab("Labels", DialogChrome.T("Dialog.LabelSegments", "Labels"), chart.MarkerLabelSegments);
		}

		if (field.Html is { } html)
			AddSegmentTab("Summary", DialogChrome.T("Dialog.SummarySegments", "Summary"), html.Segments);
		if (field.SuperCell is { } superCell)
		{
			superCell.EnsureSegments();
			AddSegmentTab("Cell", DialogChrome.T("Dialog.CellSegments", "Cell"), superCell.Segments);
		}

		_fieldOptionsBuilt = true;
		_fieldOptionsChart = field.Chart;
		_fieldOptionsHtml = field.Html;
		_fieldOptionsKind = field.ChartKind;
		// The saved segment tab is selected again. If it is not present, the first tab is used.
		SelectFieldSegmentTab(_editorUi.FieldOptionsTab);
		if (FieldSegmentTabs.SelectedIndex < 0 && FieldSegmentTabs.Items.Count > 0)
			FieldSegmentTabs.SelectedIndex = 0;
		RefreshMainTabHeaders();
	}

	/// <summary>One tab listing the segments; a check turns a segment on or off, a second starts it on a new line.</summary>
	private void AddSegmentTab(string headerKey, string header, List<FastPlotSegment> segments)
	{
		var strip = FastAppServices.Attach(new FloatingOptionStrip());
		for (int i = 0; i < segments.Count; i++)
		{
			FastPlotSegment seg = segments[i];
			string label = string.IsNullOrWhiteSpace(seg.EffectiveHeader) ? $"{seg.SourceObjectName}.{seg.PropertyName}" : seg.EffectiveHeader;
			// Check keys carry the segment index, so segments with equal headers still get
			// distinct keys.
			strip.AddCheck($"{i}.Enabled", label, seg.Enabled, v => { seg.Enabled = v; OnFieldOptionChanged(); });
			strip.AddCheck($"{i}.Break", "↵", seg.AddLineBreakBefore, v => { seg.AddLineBreakBefore = v; OnFieldOptionChanged(); },
				DialogChrome.T("Dialog.SegmentLineBreakTip", "Start this segment on a new line"));
		}

		FieldSegmentTabs.Items.Add(new TabItem
		{
			Header = header,
			HeaderKey = "Dialog." + headerKey + "Segments",
			Content = WrapOptionsScroll(strip),
		});
	}

	private void OnFieldOptionChanged()
	{
		if (_loading)
			return;
		ScheduleLiveApply();
	}

	/// <summary>The chart switches a field kind offers.</summary>
	private static IEnumerable<(string Key, string Label, Func<FastFieldChartOptions, bool> Get, Action<FastFieldChartOptions, bool> Set)> ChartFlags(FastChartFieldKind kind)
	{
		yield return ("ShowAxes", "Axes", o => o.ShowAxes, (o, v) => o.ShowAxes = v);
		yield return ("ShowAxisTitles", "Axis titles", o => o.ShowAxisTitles, (o, v) => o.ShowAxisTitles = v);
		yield return ("ImmediateChartEdit", "Immediate edit", o => o.ImmediateChartEdit, (o, v) => o.ImmediateChartEdit = v);
		if (kind == FastChartFieldKind.Calibration)
		{
			yield return ("ShowPoints", "Points", o => o.ShowPoints, (o, v) => o.ShowPoints = v);
			yield return ("ShowSamplePoints", "Sample points", o => o.ShowSamplePoints, (o, v) => o.ShowSamplePoints = v);
			yield return ("ShowQcPoints", "QC points", o => o.ShowQcPoints, (o, v) => o.ShowQcPoints = v);
			yield return ("ShowFitCurve", "Fit curve", o => o.ShowFitCurve, (o, v) => o.ShowFitCurve = v);
			yield break;
		}

		if (kind == FastChartFieldKind.SampleTic)
		{
			yield return ("ShowTicScan", "TIC scan", o => o.ShowTicScan, (o, v) => o.ShowTicScan = v);
			yield return ("ShowTicSim", "TIC SIM", o => o.ShowTicSim, (o, v) => o.ShowTicSim = v);
			yield return ("ShowTicMsMs", "TIC MS/MS", o => o.ShowTicMsMs, (o, v) => o.ShowTicMsMs = v);
			yield return ("ShowSelectedAnalyteArrow", "Selected analyte arrow", o => o.ShowSelectedAnalyteArrow, (o, v) => o.ShowSelectedAnalyteArrow = v);
			yield return ("ShowSelectedAnalyteRtLine", "Selected analyte RT line", o => o.ShowSelectedAnalyteRtLine, (o, v) => o.ShowSelectedAnalyteRtLine = v);
		}

		yield return ("ShowPeakFills", "Peak fills", o => o.ShowPeakFills, (o, v) => o.ShowPeakFills = v);
		yield return ("ShowIntegration", "Integration", o => o.ShowIntegration, (o, v) => o.ShowIntegration = v);
		yield return ("ShowExpectedRt", "Expected RT", o => o.ShowExpectedRt, (o, v) => o.ShowExpectedRt = v);
		yield return ("ShowRtWindow", "RT window", o => o.ShowRtWindow, (o, v) => o.ShowRtWindow = v);
		yield return ("ShowAlternatePeakFills", "Other peaks", o => o.ShowAlternatePeakFills, (o, v) => o.ShowAlternatePeakFills = v);
		yield return ("UseSelectionPeakFill", "Selected peak fill", o => o.UseSelectionPeakFill, (o, v) => o.UseSelectionPeakFill = v);
		yield return ("ZoomAcceptedPeak", "Zoom to peak", o => o.ZoomAcceptedPeak, (o, v) => o.ZoomAcceptedPeak = v);
		yield return ("LabelSelectedPeakOnly", "Label selected peak only", o => o.LabelSelectedPeakOnly, (o, v) => o.LabelSelectedPeakOnly = v);
		yield return ("AvoidPeakLabelOverlap", "Avoid label overlap", o => o.AvoidPeakLabelOverlap, (o, v) => o.AvoidPeakLabelOverlap = v);
		if (kind == FastChartFieldKind.QualifierQn)
		{
			yield return ("ShowTOverlay", "T overlay", o => o.ShowTOverlay, (o, v) => o.ShowTOverlay = v);
			yield return ("ShowTSelectedPeakFill", "T peak fill", o => o.ShowTSelectedPeakFill, (o, v) => o.ShowTSelectedPeakFill = v);
			yield return ("LabelTOverlay", "T label", o => o.LabelTOverlay, (o, v) => o.LabelTOverlay = v);
		}
	}

	/// <summary>The pane holding the option tools takes only the height its content needs.</summary>
	private void EnsureOptionsPaneAutoHeight()
	{
		if (FindTool(AppearanceContentId)?.Parent is LayoutToolPane pane)
			pane.DockHeight = GridLength.Auto;
	}

	/// <summary>
	/// Takes the dock panes' contents: those the layout holds, else those kept, else the window's
	/// own hosts, which leave their holder the first time.
	/// </summary>
	private void CaptureDockContents()
	{
		_appearanceContent = Capture(AppearanceContentId, _appearanceContent, AppearanceHost);
		_headersContent = Capture(HeadersContentId, _headersContent, HeadersHost);
		_layoutContent = Capture(LayoutContentId, _layoutContent, LayoutHost);
		_interactionContent = Capture(InteractionContentId, _interactionContent, InteractionHost);
		_recordsContent = Capture(RecordsContentId, _recordsContent, RecordsHost);
		_navigationContent = Capture(NavigationContentId, _navigationContent, NavigationHost);
		_selectedFieldsContent = Capture(SelectedContentId, _selectedFieldsContent, SelectedFieldsGrid);
		_availableFieldsContent = Capture(AvailableContentId, _availableFieldsContent, AvailableFieldsPanel);
	}

	private object Capture(string contentId, object? kept, FrameworkElement own)
	{
		// A pane's current content wins over kept content, and kept content wins over the window's
		// own host.
		object content = FindTool(contentId)?.Content ?? kept ?? own;
		// An element can have only one logical parent, so it leaves the stash before a pane hosts
		// it.
		if (content is FrameworkElement element && ReferenceEquals(element.Parent, DockContentStash))
			DockContentStash.Children.Remove(element);
		return content;
	}

	/// <summary>Restores the saved pane arrangement with this window's contents, or builds the default one.</summary>
	private void RestoreFieldsDockLayout()
	{
		CaptureDockContents();
		EnsureSessionDockLayoutLoaded();
		bool restored = false;
		if (!string.IsNullOrWhiteSpace(s_sessionFieldsDockLayoutJson))
		{
			try
			{
				var contents = new Dictionary<string, object?>(StringComparer.Ordinal)
				{
					[AppearanceContentId] = _appearanceContent,
					[HeadersContentId] = _headersContent,
					[LayoutContentId] = _layoutContent,
					[InteractionContentId] = _interactionContent,
					[RecordsContentId] = _recordsContent,
					[NavigationContentId] = _navigationContent,
					[SelectedContentId] = _selectedFieldsContent,
					[AvailableContentId] = _availableFieldsContent,
				};
				var serializer = new JsonLayoutSerializer(FieldsDock);
				serializer.LayoutSerializationCallback += (_, e) =>
				{
					// Panes whose id has no content here are dropped from the restored
					// arrangement.
					if (e.Model.ContentId is { } id && contents.TryGetValue(id, out object? content))
						e.Content = content;
					else
						e.Cancel = true;
				};
				using var reader = new StringReader(s_sessionFieldsDockLayoutJson!);
				serializer.Deserialize(reader);
				// The restore counts only if both field lists came back.
				restored = FindTool(SelectedContentId) is not null && FindTool(AvailableContentId) is not null;
			}
			catch (Exception ex) when (ex is IOException or System.Text.Json.JsonException or InvalidOperationException or FormatException)
			{
				restored = false;
			}
		}

		if (!restored)
			ResetFieldsDockLayout();
		FastAppServices.Attach(FieldsDock);
		// The option panes are ensured on both paths.
		EnsureAllOptionsPanesPresent();
		EnsureOptionsPaneAutoHeight();
		RestoreEditorTabs();
		_dockLayoutRestored = true;
	}

	private void ScheduleLiveApply()
	{
		// Edits made while loading or absorbing never mark the settings pending.
		if (_loading || _absorbingHostLayout)
			return;
		// Pending is set even when an apply is already queued, so later edits are taken up by that
		// queued apply.
		_liveApplyPending = true;
		if (_liveApplyQueued)
			return;
		_liveApplyQueued = true;
		Dispatcher.BeginInvoke(() =>
		{
			// CommitViewTitleFromEditor clears the flag when it applies at once, so the queued
			// call then does nothing.
			if (!_liveApplyQueued)
				return;
			_liveApplyQueued = false;
			ApplyCurrent();
		}, DispatcherPriority.Background);
	}

	private void ApplyAppearanceChange(Action<FastGridAppearance> change)
	{
		if (_loading)
			return;
		change(_appearance);
		foreach (FloatingOptionStrip strip in EnumerateOptionStrips(LayoutHost.Content as DependencyObject))
		{
			if (strip.TryGetCheck("RowHeightMaxRows", out _))
				SyncRowHeightVisibility(strip);
		}
		ScheduleLiveApply();
	}

	private void OnAppearanceOptionChanged()
	{
		if (_loading)
			return;
		ScheduleLiveApply();
	}

	private void OnTargetChanged()
	{
		if (_loading)
			return;
		ScheduleLiveApply();
	}

	/// <summary>Navigation takes effect on the bound grid at once and is stored with the layout.</summary>
	private void OnNavigationOptionChanged()
	{
		if (_loading)
			return;
		if (_boundSurface is not null)
			_navigation.ApplyTo(_boundSurface);
		ScheduleLiveApply();
	}

	/// <summary>Re-reads the option checks from the settings and applies them.</summary>
	private void Refresh()
	{
		if (_loading)
			return;
		SyncGridOptionChecks();
		ScheduleLiveApply();
	}

	private void CommitViewTitleFromEditor(bool applyAndClose = false)
	{
		if (_viewTitleStrip?.GetText("ViewTitle") is { } text)
			CommitViewTitle(text);
		if (!applyAndClose)
			return;
		// Cancels the queued apply, since the apply runs here before closing.
		_liveApplyQueued = false;
		ApplyCurrent();
		Close();
	}

	private void CancelViewTitleEdit() => SyncViewTitleBox();

	/// <summary>
	/// Writes the pending settings into the bound view's layout (keeping what the layout holds for
	/// fields not listed), publishes it and asks the view's grids to reload; a changed overlay is
	/// stored and announced. The pane arrangement is saved either way.
	/// </summary>
	private void ApplyCurrent()
	{
		// Guards against re-entry. Without a bound class nothing is written, and the pending flag
		// stays set.
		if (_applying || _loading || string.IsNullOrWhiteSpace(_boundViewClass))
			return;
		_applying = true;
		try
		{
			if (_liveApplyPending)
			{
				_liveApplyPending = false;
				FastLayoutDocument doc = BuildLayoutDocument();
				FastLayoutStore.Save(doc);
				FastLayoutLive.Publish(doc);
				FastSurfaceSelection.NotifyLayoutReload(_boundViewUser, _boundViewClass);
			}

			// The overlay is saved separately from the layout, and only when it changed.
			if (_overlayDirty)
			{
				_overlayDirty = false;
				FastToolbarOverlayStore.Save(_boundViewUser, _boundViewClass, _overlay);
				FastSurfaceSelection.NotifyOverlaySettingsChanged();
			}

			// The pane arrangement is saved on every apply, pending or not.
			PersistFieldsDockLayout();
		}
		finally
		{
			_applying = false;
		}
	}

	private FastLayoutDocument BuildLayoutDocument()
	{
		// The stored layout is the base, so its other properties and its columns for unlisted
		// fields are kept. A new document starts with schema version 5.
		FastLayoutDocument doc = FastLayoutStore.TryLoad(_boundViewUser, _boundViewClass, out FastLayoutDocument existing)
			? existing
			: new FastLayoutDocument { SchemaVersion = 5, ViewUserName = _boundViewUser, ViewClassName = _boundViewClass };
		doc.PresetName = _presetName;
		doc.Appearance = _appearance.Clone();
		doc.Navigation = _navigation.Clone();
		doc.EditorUi = _editorUi;
		doc.ShowAlternateRowColors = _appearance.ShowAlternateRowColors;
		doc.FixedColumnCount = _appearance.FixedColumns;

		Dictionary<FastFieldKey, FastLayoutColumn> existingColumns = FastGridBinder.IndexLayoutColumns(doc);
		var columns = new List<FastLayoutColumn>();
		int order = 0;
		// Shown fields come first in their order, then hidden ones. For example, two shown fields
		// take 0 and 1, hidden fields 2 onwards, and leftover layout columns follow.
		foreach (FieldRow field in _fields.OrderBy(f => f.Sel ? 0 : 1).ThenBy(f => f.Order))
		{
			// Matched columns are removed, so what remains is exactly the columns no field
			// claimed.
			if (!existingColumns.Remove(field.Key, out FastLayoutColumn? column))
			{
				column = new FastLayoutColumn
				{
					SourceObjectName = field.Key.SourceObjectName,
					PropertyName = field.Key.PropertyName,
					Width = field.Definition.Width,
				};
			}

			column.Visible = field.Sel;
			column.Order = order++;
			column.Chart = field.Chart;
			column.Html = field.Html;
			column.SuperCell = field.SuperCell;
			columns.Add(column);
		}

		// Columns of the layout that the catalog does not list (canonical or stale keys) stay as they are.
		foreach (FastLayoutColumn rest in existingColumns.Values)
		{
			rest.Order = order++;
			columns.Add(rest);
		}

		doc.Columns = columns;
		return doc;
	}
}

/// <summary>How the grid configuration window names the view it edits.</summary>
internal static class GridConfigurationViewIdentity
{
	/// <summary>The view's title, else its class name.</summary>
	public static string FormatIdentity(string? viewClassName, string? viewTitle) =>
		!string.IsNullOrWhiteSpace(viewTitle) ? viewTitle.Trim() : viewClassName?.Trim() ?? string.Empty;

	public static string FormatWindowTitle(string baseTitle, string? viewClassName, string? viewTitle)
	{
		string identity = FormatIdentity(viewClassName, viewTitle);
		// For example, "Grid configuration — Samples". A blank identity leaves the base title
		// alone.
		return string.IsNullOrEmpty(identity) ? baseTitle : $"{baseTitle} — {identity}";
	}

	/// <summary>A view's user name is its pane title; an empty one falls back to the class name.</summary>
	public static string ViewTitleFromUserName(string? viewUserName, string? viewClassName) =>
		!string.IsNullOrWhiteSpace(viewUserName) ? viewUserName.Trim() : viewClassName?.Trim() ?? string.Empty;
}
