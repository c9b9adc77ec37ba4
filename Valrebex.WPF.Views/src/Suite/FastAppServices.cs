/*
 * Builds one shared set of Fast chrome services and exposes it to the suite's views. Initialize
 * runs once: it picks a config folder, copies missing shared workbooks into it, and creates the
 * services with an isolated settings file. It then binds the chrome, writes any blank theme,
 * layout or language keys, and keeps the message-box accent following theme changes. The provider
 * accessors and the plain Attach overloads dereference Services and need Initialize to have run
 * first. ReloadLanguages, ApplyFactoryDefaults, WireChart, InstallShell and AttachHost call
 * Initialize themselves.
 */
using System;
using System.IO;
using System.Windows;
using Fast;
using Fast.Chart.Core;
using Fast.Config;
using Fast.Dock;
using Fast.Flow;
using Fast.Grid;
using Fast.Tree;
using Fast.Wpf;
using Valrebex.Core.Configuration;

namespace Valrebex.WPF.Views.Suite
{
    /// <summary>Suite-wide Fast chrome bootstrap. Wires user profiles to
    /// Valrebex's settings folder and binds the Fast chrome services.</summary>
    public static class FastAppServices
    {
        /// <summary>
        /// Null until Initialize assigns it; the only assignment is in Initialize, so it is set at
        /// most once.
        /// </summary>
        public static FastServices? Services { get; private set; }
        public static bool IsInitialized => Services != null;

        /// <summary>
        /// Read before Initialize, these throw NullReferenceException rather than returning null,
        /// because the null-forgiving operator does not guard the dereference.
        /// </summary>
        public static IThemeProvider? Themes => Services!.Themes;
        public static ILanguageProvider? Languages => Services!.Languages;
        public static ILayoutProvider? Layouts => Services!.Layouts;
        public static IAppSettings? Settings => Services!.Settings;
        public static UiZoom? Zoom => Services!.Zoom;

        /// <summary>Idempotent composition root. App start calls it before MainWindow and
        /// <see cref="ReloadLanguages"/> calls it before reloading the language catalog.</summary>
        public static void Initialize()
        {
            // Later calls return here, so the ThemeChanged subscription below is added only once.
            if (IsInitialized) return;

            // A null or empty public folder falls back to the per-application folder.
            var configDir = string.IsNullOrEmpty(Paths.PublicConfigFolder)
                ? ConfigPaths.ForApplication("Valrebex")
                : Paths.PublicConfigFolder;

            // Seeding comes first so the workbooks are already in configDir when the services are
            // created from it.
            SeedSharedConfig(configDir);
            Services = FastServices.Create(options =>
            {
                options.ApplicationName = "Valrebex";
                options.ConfigDirectory = configDir;
                options.Settings = CreateIsolatedSettings();
            });
            Chrome.Bind(Services);
            // Check items in tool-bar strips are built as LabeledBoolCheck controls through
            // CreateFastCheck.
            ToolBarStrip.CheckFactory = CreateFastCheck;
            // Runs after Services is assigned, because it reads Settings and the providers.
            PersistFactoryDefaults();
            // Applies the current theme's accent once now; the subscription keeps it updated on
            // later theme switches.
            SyncMessageBoxAccent();
            Themes.ThemeChanged += SyncMessageBoxAccent;
            FastChartFont.EnsureDefault();
        }

        public static void ReloadLanguages()
        {
            Initialize();
            Services!.ReloadLanguages();
        }

        /// <summary>The suite Reset: identity colours and the appearance stack go
        /// back to their factory defaults. Clearing restores Classic identity and
        /// the Light theme and Compact layout, and the defaults are persisted for
        /// the next application start. Windows/layout data are untouched.</summary>
        public static void ApplyFactoryDefaults()
        {
            Initialize();
            // Clear empties every stored value; the calls below then set each provider from its
            // own list of names, with the given fallbacks.
            Settings!.Clear();
            Themes!.SetTheme(FastDefaults.Resolve(null, Themes.ThemeNames, new[] { "Light" }));
            Layouts!.SetLayout(FastDefaults.Resolve(null, Layouts.LayoutNames, new[] { "Compact" }));
            Languages!.SetLanguage(FastDefaults.Resolve(null, Languages.LanguageCodes, FastDefaults.LanguageCandidates));
            Zoom!.Set(1.0);
            IdentityColorDisplay.Current.Set(IdentityColorMode.Swatch);
            IdentityColorDisplay.Current.SetCheckbox(CheckboxIdentityMode.Swatch);
            FastChartFont.Set(10);
            // After Clear the Fast.Theme, Fast.Layout and Fast.Language keys are blank, so this
            // writes the values just applied.
            PersistFactoryDefaults();
            Settings!.Save();
        }

        private static void PersistFactoryDefaults()
        {
            var s = Settings!;
            // Saves only if at least one key was blank. For example, a stored theme with an empty
            // layout and language writes two keys and saves once.
            var changed = false;
            if (string.IsNullOrWhiteSpace(s.GetString("Fast.Theme")))
            {
                s.SetString("Fast.Theme", Themes!.CurrentTheme);
                changed = true;
            }
            if (string.IsNullOrWhiteSpace(s.GetString("Fast.Layout")))
            {
                s.SetString("Fast.Layout", Layouts!.CurrentLayout);
                changed = true;
            }
            if (string.IsNullOrWhiteSpace(s.GetString("Fast.Language")))
            {
                s.SetString("Fast.Language", Languages!.CurrentLanguage);
                changed = true;
            }
            if (changed) s.Save();
        }

        /// <summary>Valrebex's appearance preferences share the Fast schema but are
        /// isolated into Valrebex's settings folder. An existing file under the old
        /// Fast filename is moved to the new filename.</summary>
        private static IAppSettings CreateIsolatedSettings()
        {
            // Without a configured settings path, the file goes under
            // LocalApplicationData\Valrebex.
            var directory = string.IsNullOrEmpty(Paths.UserSettingsPath)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Valrebex")
                : Paths.UserSettingsPath;
            Directory.CreateDirectory(directory);
            var path = Path.Combine(directory, "appearance-settings.json");
            var oldPath = Path.Combine(directory, "fast-settings.json");
            // Moves only when the new file is absent, so an existing appearance-settings.json is
            // never overwritten; the old file then stays where it is.
            if (!File.Exists(path) && File.Exists(oldPath))
                File.Move(oldPath, path);
            return new JsonAppSettings(path);
        }

        /// <summary>Seeds Valrebex's config folder from Fast's shared files when they
        /// are missing locally, so a separate config folder never begins empty.</summary>
        private static void SeedSharedConfig(string configDir)
        {
            Directory.CreateDirectory(configDir);
            var shared = ConfigPaths.PublicConfigDirectory;
            // Paths are compared fully resolved and case-insensitively; when the two folders are
            // the same, copying would target the source file itself.
            if (string.Equals(Path.GetFullPath(configDir), Path.GetFullPath(shared), StringComparison.OrdinalIgnoreCase))
                return;
            foreach (var file in new[] { "Themes.xlsx", "Languages.xlsx", "Layouts.xlsx" })
            {
                var local = Path.Combine(configDir, file);
                var source = Path.Combine(shared, file);
                // Existing local files are kept as they are, and files missing from the shared
                // folder are skipped.
                if (!File.Exists(local) && File.Exists(source)) File.Copy(source, local);
            }
        }
        private static void SyncMessageBoxAccent()
        {
            // Formats the colour as #AARRGGBB, so A=255, R=14, G=165, B=233 gives "#FF0EA5E9". If
            // the theme has no SelectionColor, the previous accent stays.
            if (Themes!.TryGetColor("SelectionColor", out var accent))
                Fast.Wpf.MessageBox.AccentHex = "#" + accent.A.ToString("X2") + accent.R.ToString("X2") + accent.G.ToString("X2") + accent.B.ToString("X2");
        }
        private static FrameworkElement CreateFastCheck(string caption, bool isChecked, Action<bool>? changed)
        {
            var check = new LabeledBoolCheck { Text = caption, IsChecked = isChecked };
            // The handler reads IsChecked when the event fires, so the callback receives the new
            // state; a null callback attaches no handler.
            if (changed != null) check.IsCheckedChanged += (_, _) => changed(check.IsChecked);
            return check;
        }

        /// <summary>
        /// Does not call Initialize, so Services must already exist.
        /// </summary>
        public static T Attach<T>(T control) where T : ChromeControl
        {
            control.Attach(Services!);
            return control;
        }

        /// <summary>Shared Fast Chart wiring: the chart's theme and localization
        /// take their providers from the suite services.</summary>
        public static T WireChart<T>(T chart) where T : class, IChart
        {
            // Ensures Themes and Languages are set before they are handed to the chart.
            Initialize();
            chart.Theme.Provider = Themes;
            chart.Localization.Provider = Languages;
            return chart;
        }

        /// <summary>
        /// Each overload forwards to the control's own Attach with the shared services and returns
        /// that call's result.
        /// </summary>
        public static LabeledBoolCheck Attach(LabeledBoolCheck check) => check.Attach(Services!);
        public static GridControl Attach(GridControl grid) => grid.Attach(Services!);
        public static TreeControl Attach(TreeControl tree) => tree.Attach(Services!);
        public static Fast.Chart.ChartControl Attach(Fast.Chart.ChartControl chart) => chart.Attach(Services!);
        public static FlowControl Attach(FlowControl flow) => flow.Attach(Services!);
        public static CheckboxFlowControl Attach(CheckboxFlowControl flow) => flow.Attach(Services!);
        public static DockControl Attach(DockControl dock) => dock.Attach(Services!);
        public static ProgressBar Attach(ProgressBar bar) => bar.Attach(Services!);
        public static ButtonBar Attach(ButtonBar bar) => bar.Attach(Services!);
        public static Fast.Wpf.Button Attach(Fast.Wpf.Button button) => button.Attach(Services!);
        public static ToolBarStrip Attach(ToolBarStrip strip) => strip.Attach(Services!);
        public static MenuBar Attach(MenuBar menu) => menu.Attach(Services!);
        public static StatusBarStrip Attach(StatusBarStrip status) => status.Attach(Services!);
        public static ShellFrame Attach(ShellFrame frame) => frame.Attach(Services!);
        public static Fast.Wpf.TabControl Attach(Fast.Wpf.TabControl tabs) => tabs.Attach(Services!);
        public static GridSplitter Attach(GridSplitter splitter) => splitter.Attach(Services!);

        /// <summary>Installs the native shell and binds the supplied bar instances.
        /// With a status bar the title goes to the status bar, otherwise with a
        /// menu it goes to the menu bar.</summary>
        public static ShellFrame InstallShell(System.Windows.Window window, MenuBar? menu = null, StatusBarStrip? statusBar = null, bool bindTitleToStatus = true)
        {
            ArgumentNullException.ThrowIfNull(window);
            Initialize();

            // With no menu, the single-argument Install is used.
            var frame = menu == null ? ShellFrame.Install(window) : ShellFrame.Install(window, menu);
            HostAttachment.Attach(frame, Services!);
            if (menu != null) HostAttachment.Attach(menu, Services!);
            // A status bar takes the title even when a menu is also given. With bindTitleToStatus
            // false, the status bar is explicitly unbound from the window title.
            if (statusBar != null)
            {
                HostAttachment.Attach(statusBar, Services!);
                frame.TitlePlacement = ShellTitlePlacement.StatusBar;
                if (bindTitleToStatus) statusBar.BindWindowTitle(window);
                else statusBar.UnbindWindowTitle();
            }
            else if (menu != null)
            {
                frame.TitlePlacement = ShellTitlePlacement.MenuBar;
            }
            // With neither bar supplied, TitlePlacement stays as ShellFrame.Install left it.
            return frame;
        }

        public static T AttachHost<T>(T host) where T : class, IFastAttachable<T>
        {
            Initialize();
            // Initialize above makes Services non-null for this call.
            return HostAttachment.Attach(host, Services!);
        }
    }


}
