/*
 * Builds the grid configuration window's docking area and the option panels shown inside it, and
 * keeps that dock arrangement across window instances. ResetFieldsDockLayout builds a fixed
 * default layout with six option tabs above two field-list panes. PersistFieldsDockLayout
 * serializes the live dock into the static s_sessionFieldsDockLayoutJson and writes it to a
 * per-workspace JSON file; EnsureSessionDockLayoutLoaded refills that static from the file only
 * while it is blank. RebuildGridOptionsTabs regenerates every option panel and then calls
 * EnsureAllOptionsPanesPresent, which re-adds any missing option tab. Option callbacks write
 * straight into _appearance, _navigation or _overlay and then request a live apply or refresh.
 */
using Valrebex.WPF.Views.Utilities;
using Valrebex.WPF.Views.Utilities.Configuration;
using Fast.Wpf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Fast.Dock.Layout;
using Fast.Dock.Layout.Serialization;
using Valrebex.Core.Configuration;

namespace Valrebex.WPF.Views.Suite
{
    /// <summary>
    /// Grid appearance editor — same <see cref="FastOverlayOption"/> rows as the overlay popup,
    /// <see cref="FastGridAppearance"/>, and <see cref="FastGridNavigation"/> used at runtime.
    /// </summary>
    public partial class GridConfigurationWindow : Window
    {
        /// <summary>
        /// Discards whatever arrangement FieldsDock holds and builds a new LayoutRoot holding eight
        /// tools. The six option tools share one pane as tabs, and Selected and Available each get
        /// a pane of their own, stacked in a single vertical column.
        /// </summary>
        private void ResetFieldsDockLayout()
        {
            // Runs before any tool is built, so the _xxxContent fields read by the initializers
            // below are read after CaptureDockContents has run.
            CaptureDockContents();

            // Every tool in this method has CanHide and CanClose set to false, so the user cannot
            // remove a pane from the dock.
            var appearanceTool = new LayoutTool
            {
                Title = DialogChrome.T("Dialog.Appearance", AppearanceContentId),
                ContentId = AppearanceContentId,
                Content = _appearanceContent,
                CanHide = false,
                CanClose = false
            };

            var headersTool = new LayoutTool
            {
                Title = DialogChrome.T("Dialog.AppearanceHeaders", HeadersContentId),
                ContentId = HeadersContentId,
                Content = _headersContent,
                CanHide = false,
                CanClose = false
            };

            var layoutTool = new LayoutTool
            {
                Title = DialogChrome.T("Dialog.AppearanceLayout", LayoutContentId),
                ContentId = LayoutContentId,
                Content = _layoutContent,
                CanHide = false,
                CanClose = false
            };

            var interactionTool = new LayoutTool
            {
                Title = DialogChrome.T("Dialog.AppearanceInteraction", InteractionContentId),
                ContentId = InteractionContentId,
                Content = _interactionContent,
                CanHide = false,
                CanClose = false
            };

            var recordsTool = new LayoutTool
            {
                Title = DialogChrome.T("Dialog.Records", RecordsContentId),
                ContentId = RecordsContentId,
                Content = _recordsContent,
                CanHide = false,
                CanClose = false
            };

            var navigationTool = new LayoutTool
            {
                Title = DialogChrome.T("Dialog.Navigation", NavigationContentId),
                ContentId = NavigationContentId,
                Content = _navigationContent,
                CanHide = false,
                CanClose = false
            };

            // Unlike the option tools, which pass their content id as the second argument to
            // DialogChrome.T, the two field tools pass literal text.
            var selectedTool = new LayoutTool
            {
                Title = DialogChrome.T("Dialog.SelectedFields", "Selected fields"),
                ContentId = SelectedContentId,
                Content = _selectedFieldsContent,
                CanHide = false,
                CanClose = false
            };

            var availableTool = new LayoutTool
            {
                Title = DialogChrome.T("Dialog.AvailableFields", "Available fields"),
                ContentId = AvailableContentId,
                Content = _availableFieldsContent,
                CanHide = false,
                CanClose = false
            };

            var layout = new LayoutRoot();

            // One vertical column: the option documents share an auto-height pane,
            // followed by the Selected and Available panes.
            var column = new LayoutPanel { Orientation = System.Windows.Controls.Orientation.Vertical };
            // Auto height sizes the option tabs to their content. The two star panes split
            // whatever height is left in a 1.2 to 1 ratio: with 440 px left over, Selected gets
            // 240 and Available gets 200.
            var optionsPane = new LayoutToolPane
            {
                DockHeight = System.Windows.GridLength.Auto
            };
            // The order of adding sets the tab order. Appearance goes first, and its parent pane
            // is the anchor that EnsureOptionsToolPresent appends missing tabs to.
            optionsPane.Children.Add(appearanceTool);
            optionsPane.Children.Add(headersTool);
            optionsPane.Children.Add(layoutTool);
            optionsPane.Children.Add(interactionTool);
            optionsPane.Children.Add(recordsTool);
            optionsPane.Children.Add(navigationTool);

            var selectedPane = new LayoutToolPane
            {
                DockHeight = new System.Windows.GridLength(1.2, System.Windows.GridUnitType.Star)
            };
            selectedPane.Children.Add(selectedTool);
            var availablePane = new LayoutToolPane
            {
                DockHeight = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star)
            };
            availablePane.Children.Add(availableTool);

            column.Children.Add(optionsPane);
            column.Children.Add(selectedPane);
            column.Children.Add(availablePane);

            layout.RootPanel = column;

            // Assigning Layout replaces the whole dock tree. FieldsDock is then passed to
            // FastAppServices.Attach again, after the new tree is in place.
            FieldsDock.Layout = layout;
            FastAppServices.Attach(FieldsDock);
        }

        /// <summary>
        /// Serializes the current dock through JsonLayoutSerializer, stores the text in the static
        /// session field and writes it to disk. If serialization throws, the catch leaves the
        /// previous session text and file unchanged.
        /// </summary>
        private void PersistFieldsDockLayout()
        {
            try
            {
                var serializer = new JsonLayoutSerializer(FieldsDock);
                var sb = new System.Text.StringBuilder();
                using (var writer = new StringWriter(sb))
                {
                    serializer.Serialize(writer);
                    // The static is set before the disk write, so the in-memory copy holds the new
                    // layout even when the write fails. WriteSessionDockLayoutToDisk catches its
                    // own errors.
                    s_sessionFieldsDockLayoutJson = sb.ToString();
                    WriteSessionDockLayoutToDisk();
                }
            }
            catch
            {
                // cosmetic only
            }
        }

        /// <summary>
        /// Reads the file only while the static session text is null, empty or whitespace. Once a
        /// layout is held in memory, later calls return at once and never read the disk again.
        /// </summary>
        private static void EnsureSessionDockLayoutLoaded()
        {
            if (!string.IsNullOrWhiteSpace(s_sessionFieldsDockLayoutJson))
                return;

            try
            {
                var path = GetDockLayoutPath();
                // A missing file or a read error leaves the static field as it was.
                if (File.Exists(path))
                {
                    var text = File.ReadAllText(path);
                    // Drops a leading U+FEFF character if one survives the read, so the stored
                    // text starts with the serialized content. The Length check keeps an empty
                    // file from indexing past the end; empty text is stored as is, and the next
                    // call treats it as not loaded.
                    s_sessionFieldsDockLayoutJson = text.Length > 0 && text[0] == '\uFEFF'
                        ? text.Substring(1)
                        : text;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns without touching the disk when no layout text is held, so a blank session value
        /// never creates or overwrites the file.
        /// </summary>
        private static void WriteSessionDockLayoutToDisk()
        {
            if (string.IsNullOrWhiteSpace(s_sessionFieldsDockLayoutJson))
                return;

            try
            {
                WorkspaceLayoutPaths.EnsureDirectoriesExist();
                var path = GetDockLayoutPath();
                // The file's own directory is also created here, after
                // WorkspaceLayoutPaths.EnsureDirectoriesExist runs.
                var dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                // UTF8Encoding(false) writes the file without a byte order mark.
                File.WriteAllText(path, s_sessionFieldsDockLayoutJson, new System.Text.UTF8Encoding(false));
            }
            catch
            {
            }
        }

        /// <summary>
        /// The path follows whatever WorkspaceLayoutPaths.ActiveWorkspaceRoot returns at call time,
        /// so each workspace root has its own layout file.
        /// </summary>
        private static string GetDockLayoutPath()
        {
            return Path.Combine(WorkspaceLayoutPaths.ActiveWorkspaceRoot, "DockingLayout_GridConfiguration.json");
        }

        /// <summary>
        /// Deletes the saved file and ignores errors, clears the static, rebuilds the default dock,
        /// normalizes it and restores the editor tabs. It then persists the result, so afterwards
        /// both the file and the static hold the default layout instead of being empty.
        /// </summary>
        private void ResetFieldsDockToDefault()
        {
            try
            {
                var path = GetDockLayoutPath();
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch
            {
            }

            // Cleared before the rebuild. PersistFieldsDockLayout at the end of this method fills
            // it again with the default layout.
            s_sessionFieldsDockLayoutJson = null;
            CaptureDockContents();
            ResetFieldsDockLayout();
            // The new layout already contains all five tools this call checks for, so each
            // FindTool lookup succeeds and nothing is added.
            EnsureAllOptionsPanesPresent();
            EnsureOptionsPaneAutoHeight();
            RestoreEditorTabs();
            PersistFieldsDockLayout();
            _dockLayoutRestored = true;
        }

        /// <summary>
        /// Clears the dirty flag. When the catalog lists no overlay options for the bound view
        /// class, the store is skipped and a new GridToolBarOverlaySettings is used.
        /// </summary>
        private void LoadOverlay()
        {
            _overlayDirty = false;
            if (FastOverlayOptionCatalog.ForView(_boundViewClass).Count == 0)
            {
                _overlay = new GridToolBarOverlaySettings();
                return;
            }

            // Fallback order: the saved store entry, then
            // BuiltInLayoutApplication.TryToolBarOverlay, then new settings. A null result from
            // TryLoad is treated the same as a failed load.
            if (!FastToolbarOverlayStore.TryLoad(_boundViewUser, _boundViewClass, out var loaded) || loaded == null)
                loaded = BuiltInLayoutApplication.TryToolBarOverlay(_boundViewClass, _boundViewUser)
                    ?? new GridToolBarOverlaySettings();

            // The working _overlay is whatever FastOverlayOptionCatalog.Clone returns for the
            // loaded settings.
            _overlay = FastOverlayOptionCatalog.Clone(loaded);
        }

        /// <summary>
        /// Rebuilds the content of every options host. The Records host gets a muted label instead
        /// of checkboxes when the view has no overlay options, and every option tab is then
        /// re-added if it is missing from the dock.
        /// </summary>
        private void RebuildGridOptionsTabs()
        {
            CaptureDockContents();
            AppearanceHost.Content = BuildAppearancePanel();
            HeadersHost.Content = BuildHeadersPanel();
            LayoutHost.Content = BuildLayoutPanel();
            InteractionHost.Content = BuildInteractionPanel();
            NavigationHost.Content = BuildNavigationPanel();
            var overlayOptions = FastOverlayOptionCatalog.ForView(_boundViewClass);
            // This is the same catalog check LoadOverlay uses, so the view class that made
            // LoadOverlay fall back to default settings also gets the label here.
            if (overlayOptions.Count == 0)
            {
                RecordsHost.Content = FastAppServices.Attach(new Fast.Wpf.Label
                {
                    Text = DialogChrome.T("Dialog.NoRecordOptions", "No record-include options for this view."),
                    Margin = new Thickness(8),
                    IsMuted = true,
                    TextWrapping = TextWrapping.Wrap,
                    AllowUiZoom = false
                });
            }
            else
            {
                RecordsHost.Content = BuildRecordsPanel(overlayOptions);
            }

            EnsureAllOptionsPanesPresent();
        }

        /// <summary>
        /// Appearance is not checked here because it is the anchor. If it is missing, the first
        /// call that finds its own tool absent falls through to a full ResetFieldsDockLayout. The
        /// content id doubles as the title fallback for each tool.
        /// </summary>
        private void EnsureAllOptionsPanesPresent()
        {
            EnsureOptionsToolPresent(HeadersContentId, "Dialog.AppearanceHeaders", HeadersContentId, _headersContent);
            EnsureOptionsToolPresent(LayoutContentId, "Dialog.AppearanceLayout", LayoutContentId, _layoutContent);
            EnsureOptionsToolPresent(InteractionContentId, "Dialog.AppearanceInteraction", InteractionContentId, _interactionContent);
            EnsureOptionsToolPresent(RecordsContentId, "Dialog.Records", RecordsContentId, _recordsContent);
            EnsureOptionsToolPresent(NavigationContentId, "Dialog.Navigation", NavigationContentId, _navigationContent);
        }

        /// <summary>
        /// Does nothing when a tool with contentId exists. Otherwise it appends a new tab to the
        /// pane holding the Appearance tool. For example, a layout with only Appearance and Headers
        /// gets Layout, Interaction, Records and Navigation appended in that order.
        /// </summary>
        private void EnsureOptionsToolPresent(string contentId, string titleKey, string titleFallback, object content)
        {
            if (FindTool(contentId) != null)
                return;

            CaptureDockContents();
            var tool = new LayoutTool
            {
                Title = DialogChrome.T(titleKey, titleFallback),
                ContentId = contentId,
                Content = content,
                CanHide = false,
                CanClose = false
            };

            // If Appearance is missing or its parent is not a LayoutToolPane, the tool built above
            // is dropped and the whole default layout is rebuilt. That rebuild includes every
            // tool, so the later ensure calls find theirs and return.
            if (FindTool(AppearanceContentId)?.Parent is LayoutToolPane firstPane)
            {
                firstPane.Children.Add(tool);
                return;
            }

            ResetFieldsDockLayout();
        }

        /// <summary>
        /// Searches every descendant of the current layout root for a tool whose ContentId matches
        /// exactly (ordinal, case-sensitive). It returns the first match in Descendents order, or
        /// null when there is no layout or no match.
        /// </summary>
        private LayoutTool FindTool(string contentId)
        {
            var root = FieldsDock.Layout;
            if (root == null)
                return null;

            return root.Descendents().OfType<LayoutTool>()
                .FirstOrDefault(t => string.Equals(t.ContentId, contentId, StringComparison.Ordinal));
        }

        /// <summary>
        /// Groups options by Group in order of first appearance and builds one strip per group. The
        /// first strip has no top margin and each later one sits 6 px lower.
        /// </summary>
        private ScrollViewer BuildRecordsPanel(IReadOnlyList<FastOverlayOption> options)
        {
            var root = new StackPanel { Margin = new Thickness(0, 2, 0, 2) };
            var first = true;
            foreach (var group in options.GroupBy(o => o.Group))
            {
                var panel = new FloatingOptionStrip
                {
                    Caption = group.Key,
                    Margin = first ? new Thickness(0) : new Thickness(0, 6, 0, 0)
                };
                first = false;
                FastAppServices.Attach(panel);

                foreach (var opt in group)
                {
                    // Every text option, whatever its key, reads and writes the single
                    // _overlay.DoseNames property.
                    if (opt.IsText)
                    {
                        panel.AddText(
                            opt.Key,
                            opt.Label,
                            _overlay.DoseNames ?? "",
                            text =>
                            {
                                // While _loading is set, the edit is ignored: _overlay is not
                                // written, the dirty flag keeps its value and no live apply is
                                // scheduled.
                                if (_loading)
                                    return;
                                _overlay.DoseNames = text.Trim();
                                _overlayDirty = true;
                                ScheduleLiveApply();
                            },
                            opt.ToolTip,
                            140);
                        continue;
                    }

                    var key = opt.Key;
                    // The initial state comes from FastOverlayOptionCatalog.GetBool for this key
                    // on the working overlay.
                    panel.AddCheck(key, opt.Label, FastOverlayOptionCatalog.GetBool(_overlay, key), v =>
                    {
                        if (_loading)
                            return;
                        // SyncGridOptionChecks runs after ApplyExclusiveToggle has updated
                        // _overlay, so every checkbox is re-read from the overlay instead of only
                        // reflecting the one that was clicked.
                        FastOverlayOptionCatalog.ApplyExclusiveToggle(_overlay, key, v, _boundViewClass);
                        SyncGridOptionChecks();
                        _overlayDirty = true;
                        ScheduleLiveApply();
                    }, opt.ToolTip);
                }

                // Strip-level Changed is a second path to the same outcome, and it follows the
                // same _loading guard.
                panel.Changed += () =>
                {
                    if (_loading)
                        return;
                    _overlayDirty = true;
                    ScheduleLiveApply();
                };
                root.Children.Add(panel);
            }

            // With horizontal scrolling disabled, WPF measures the content at the viewport width,
            // so wrapping text fits the pane. Vertical scrolling appears only when the content is
            // taller than the pane.
            return new ScrollViewer
            {
                Content = root,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Padding = new Thickness(0, 0, 2, 0)
            };
        }

        /// <summary>
        /// Four checks each set one boolean on _navigation and then call OnNavigationOptionChanged.
        /// These callbacks do not consult _loading.
        /// </summary>
        private ScrollViewer BuildNavigationPanel()
        {
            var strip = new FloatingOptionStrip
            {
                Caption = DialogChrome.T("Dialog.NavigationRecordLink", "Record navigation"),
                Margin = new Thickness(0)
            };
            FastAppServices.Attach(strip);

            strip.AddCheck(
                "FollowSampleSelection",
                DialogChrome.T("Dialog.FollowSampleSelection", "Follow sample selection"),
                _navigation.FollowSampleSelection,
                v => { _navigation.FollowSampleSelection = v; OnNavigationOptionChanged(); },
                DialogChrome.T(
                    "Dialog.FollowSampleSelectionTip",
                    "When another view changes the current/selected sample, reload this grid to match."));

            strip.AddCheck(
                "FollowResultSelection",
                DialogChrome.T("Dialog.FollowResultSelection", "Follow result selection"),
                _navigation.FollowResultSelection,
                v => { _navigation.FollowResultSelection = v; OnNavigationOptionChanged(); },
                DialogChrome.T(
                    "Dialog.FollowResultSelectionTip",
                    "When another view changes the current/selected result, reload this grid to match."));

            strip.AddCheck(
                "PublishSampleSelection",
                DialogChrome.T("Dialog.PublishSampleSelection", "Update sample selection"),
                _navigation.PublishSampleSelection,
                v => { _navigation.PublishSampleSelection = v; OnNavigationOptionChanged(); },
                DialogChrome.T(
                    "Dialog.PublishSampleSelectionTip",
                    "When this grid’s current/selected sample changes, publish it to other views."));

            strip.AddCheck(
                "PublishResultSelection",
                DialogChrome.T("Dialog.PublishResultSelection", "Update result selection"),
                _navigation.PublishResultSelection,
                v => { _navigation.PublishResultSelection = v; OnNavigationOptionChanged(); },
                DialogChrome.T(
                    "Dialog.PublishResultSelectionTip",
                    "When this grid’s current/selected result changes, publish it to other views."));

            // Strip-level Changed also goes to OnNavigationOptionChanged.
            strip.Changed += () => OnNavigationOptionChanged();

            return new ScrollViewer
            {
                Content = strip,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Padding = new Thickness(0, 0, 2, 0)
            };
        }

        /// <summary>
        /// Builds the view title editor and the selection and colors strip, wrapped by
        /// WrapOptionsScroll.
        /// </summary>
        private ScrollViewer BuildAppearancePanel()
        {
            var root = new StackPanel { Margin = new Thickness(0, 2, 0, 2) };

            var titlePanel = new FloatingOptionStrip
            {
                Caption = DialogChrome.T("Dialog.ViewTitle", "View title")
            };
            FastAppServices.Attach(titlePanel);
            var titleTip = DialogChrome.T(
                "Dialog.ViewTitleTip",
                "Dock pane title — same as Change title on the view title bar");
            // onChanged is null, so typing does not update the title. The value is committed only
            // by the focus and key handlers attached below.
            var titleBox = titlePanel.AddText(
                "ViewTitle",
                "",
                ResolveViewTitle(),
                onChanged: null,
                titleTip,
                200);
            // Leaving the box commits with the default arguments, while Enter commits with
            // applyAndClose set to true.
            titleBox.LostFocus += (_, _) => CommitViewTitleFromEditor();
            titleBox.KeyDown += (_, e) =>
            {
                switch (e.Key)
                {
                    case Key.Enter:
                        CommitViewTitleFromEditor(applyAndClose: true);
                        // Marking the routed key event handled stops Enter and Escape from
                        // reaching handlers further up the window's tree.
                        e.Handled = true;
                        break;
                    case Key.Escape:
                        CancelViewTitleEdit();
                        e.Handled = true;
                        break;
                }
            };
            // The strip is kept in _viewTitleStrip for use outside this builder.
            _viewTitleStrip = titlePanel;
            root.Children.Add(titlePanel);

            var colors = new FloatingOptionStrip
            {
                Caption = DialogChrome.T("Dialog.AppearanceColors", "Selection & colors")
            };
            FastAppServices.Attach(colors);
            // Each color check writes one _appearance flag and calls ScheduleLiveApply directly,
            // without the _loading guard used in the records panel.
            colors.AddCheck(
                "ShowSelection",
                DialogChrome.T("Dialog.ShowSelection", "Selection color"),
                _appearance.ShowSelection,
                v =>
                {
                    _appearance.ShowSelection = v;
                    ScheduleLiveApply();
                },
                DialogChrome.T("Dialog.ShowSelectionTip", "Fill selected body cells with the selection color"));
            colors.AddCheck(
                "ShowCurrentCell",
                DialogChrome.T("Dialog.ShowCurrentCell", "Current cell color"),
                _appearance.ShowCurrentCell,
                v =>
                {
                    _appearance.ShowCurrentCell = v;
                    ScheduleLiveApply();
                },
                DialogChrome.T("Dialog.ShowCurrentCellTip", "Draw the current-cell rectangle when not editing"));
            colors.AddCheck(
                "ShowEditBorder",
                DialogChrome.T("Dialog.ShowEditBorder", "Edit color"),
                _appearance.ShowEditBorder,
                v =>
                {
                    _appearance.ShowEditBorder = v;
                    ScheduleLiveApply();
                },
                DialogChrome.T("Dialog.ShowEditBorderTip", "Draw the edit-cell rectangle while editing"));
            colors.AddCheck(
                "HideSelectionWhenInactive",
                DialogChrome.T("Dialog.HideSelectionWhenInactive", "Hide when pane inactive"),
                _appearance.HideSelectionWhenInactive,
                v =>
                {
                    _appearance.HideSelectionWhenInactive = v;
                    ScheduleLiveApply();
                },
                DialogChrome.T(
                    "Dialog.HideSelectionWhenInactiveTip",
                    "Hide selection, current, and edit colors when the dock pane is not active"));
            colors.AddCheck(
                "ShowRowHeaderSelection",
                DialogChrome.T("Dialog.ShowRowHeaderSelection", "Selected row header color"),
                _appearance.ShowRowHeaderSelection,
                v =>
                {
                    _appearance.ShowRowHeaderSelection = v;
                    ScheduleLiveApply();
                },
                DialogChrome.T("Dialog.ShowRowHeaderSelectionTip", "Tint selected row headers"));
            colors.AddCheck(
                "ShowColumnHeaderSelection",
                DialogChrome.T("Dialog.ShowColumnHeaderSelection", "Selected column header color"),
                _appearance.ShowColumnHeaderSelection,
                v =>
                {
                    _appearance.ShowColumnHeaderSelection = v;
                    ScheduleLiveApply();
                },
                DialogChrome.T("Dialog.ShowColumnHeaderSelectionTip", "Tint selected column headers"));
            colors.AddCheck(
                "ShowAlternateRowColors",
                DialogChrome.T("Dialog.AlternateRowColors", "Alternate row colors"),
                _appearance.ShowAlternateRowColors,
                v =>
                {
                    _appearance.ShowAlternateRowColors = v;
                    ScheduleLiveApply();
                },
                DialogChrome.T(
                    "Dialog.AlternateRowColorsTip",
                    "Shade odd rows with the theme alternate-row color"));
            // Unlike the individual checks, strip-level Changed calls Refresh. The 6 px top margin
            // separates this strip from the title strip.
            colors.Changed += () => Refresh();
            colors.Margin = new Thickness(0, 6, 0, 0);
            root.Children.Add(colors);

            return WrapOptionsScroll(root);
        }

        /// <summary>
        /// All four header checks, and the strip's Changed event, go through
        /// OnAppearanceOptionChanged rather than calling ScheduleLiveApply directly.
        /// </summary>
        private ScrollViewer BuildHeadersPanel()
        {
            // The caption uses the same key and content-id fallback as the Headers dock tool
            // title.
            var strip = new FloatingOptionStrip
            {
                Caption = DialogChrome.T("Dialog.AppearanceHeaders", HeadersContentId)
            };
            FastAppServices.Attach(strip);
            strip.AddCheck(
                "ShowRowHeaders",
                DialogChrome.T("Dialog.ShowRowHeaders", "Row headers on"),
                _appearance.ShowRowHeaders,
                v =>
                {
                    _appearance.ShowRowHeaders = v;
                    OnAppearanceOptionChanged();
                },
                DialogChrome.T("Dialog.ShowRowHeadersTip", "Show the row-header gutter"));
            strip.AddCheck(
                "ShowColumnHeaders",
                DialogChrome.T("Dialog.ShowColumnHeaders", "Column headers on"),
                _appearance.ShowColumnHeaders,
                v =>
                {
                    _appearance.ShowColumnHeaders = v;
                    OnAppearanceOptionChanged();
                },
                DialogChrome.T("Dialog.ShowColumnHeadersTip", "Show the column-header band"));
            strip.AddCheck(
                "ShowRowHeaderNumbers",
                DialogChrome.T("Dialog.ShowRowHeaderNumbers", "Row numbers"),
                _appearance.ShowRowHeaderNumbers,
                v =>
                {
                    _appearance.ShowRowHeaderNumbers = v;
                    OnAppearanceOptionChanged();
                },
                DialogChrome.T("Dialog.ShowRowHeaderNumbersTip", "Show 1-based row numbers in the row header"));
            strip.AddCheck(
                "ShowToolBar",
                DialogChrome.T("Dialog.ShowToolBar", "Toolbar on"),
                _appearance.ShowToolBar,
                v =>
                {
                    _appearance.ShowToolBar = v;
                    OnAppearanceOptionChanged();
                },
                DialogChrome.T("Dialog.ShowToolBarTip", "Show the view toolbar when it has tools (empty toolbars stay hidden)"));
            strip.Changed += OnAppearanceOptionChanged;
            return WrapOptionsScroll(strip);
        }
    }
}
