/*
 * Adds controls to a ToolBarStrip that write straight into a shared ShowcaseOptions instance and
 * then invoke a callback from the caller. That options object is the only state the toolbar shares
 * with the window. Checks and radio groups call rebuild after each change they accept, while the
 * count boxes call apply instead. Controls are appended in call order, so the order in which a
 * window calls these helpers is the order they appear on the strip. Each radio group keeps its own
 * exclusivity state in local closures.
 */
using System;
using System.Collections.Generic;
using Fast.Wpf;

namespace Valrebex.WPF.Views.Suite.Showcase;

/// <summary>
/// Toolbar builder shared by the showcase windows. <see cref="AddLayout"/> builds the
/// wrap/transpose checkbuttons; <see cref="AddViewportCounts"/> builds the visible
/// row/column count boxes; <see cref="AddSelectionRadios"/> and <see cref="AddLabelChecks"/>
/// build the selection and field controls, each rebuilding the sheet through the
/// supplied callbacks.
/// </summary>
internal static class ShowcaseToolbar
{
    /// <summary>
    /// The wrap check is always added, while includeTranspose lets a window leave out the transpose
    /// toggle entirely.
    /// </summary>
    public static void AddLayout(ToolBarStrip toolbar, ShowcaseOptions options, Action rebuild, bool includeTranspose)
    {
        toolbar.AddCheck("Showcase.WrapRows", "Wrap rows", options.WrapRows, value =>
        {
            options.WrapRows = value;
            rebuild();
        }, "Showcase.WrapRowsTip", "Wrap titles and headers onto extra lines");
        if (includeTranspose)
        {
            toolbar.AddCheck("Showcase.Transpose", "Transpose", options.Transpose, value =>
            {
                options.Transpose = value;
                rebuild();
            });
        }
    }

    /// <summary>
    /// Visible row/column count boxes; each change is applied through the supplied callback.
    /// </summary>
    public static void AddViewportCounts(ToolBarStrip toolbar, ShowcaseOptions options, Action apply)
    {
        toolbar.AddLabel("Showcase.Rows", "Rows:");
        toolbar.AddControl(MakeCountBox(options.VisibleRows, n =>
        {
            options.VisibleRows = n;
            apply();
        }));
        toolbar.AddLabel("Showcase.Cols", "Cols:");
        toolbar.AddControl(MakeCountBox(options.VisibleCols, n =>
        {
            options.VisibleCols = n;
            apply();
        }));
    }

    /// <summary>
    /// commit parses the text and clamps it to 1..32, falling back to the creation-time initial
    /// value rather than the last committed one. With initial 8, "0" or "abc" gives 8 and "50"
    /// gives 32.
    /// </summary>
    public static TextBox MakeCountBox(int initial, Action<int> apply)
    {
        var box = FastAppServices.Attach(new TextBox { Text = initial.ToString(), MinWidth = 40 });
        void commit()
        {
            int value = Math.Clamp(ParsePositive(box.Text, initial), 1, 32);
            // Writes the normalized value back so the box shows what was actually applied, for
            // example "50" becomes "32".
            box.Text = value.ToString();
            apply(value);
        }
        // Both LostFocus and Enter commit, so pressing Enter and then leaving the box calls apply
        // twice with the same value.
        box.LostFocus += (_, _) => commit();
        box.KeyDown += (_, e) =>
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                commit();
            }
        };
        return box;
    }

    /// <summary>
    /// Null, non-numeric, zero and negative text all yield the fallback.
    /// </summary>
    private static int ParsePositive(string? text, int fallback)
        => int.TryParse(text, out var n) && n > 0 ? n : fallback;

    public static void AddSelectionRadios(ToolBarStrip toolbar, ShowcaseOptions options, Action rebuild)
    {
        // IsCalibration decides whether the first group edits Bracket or Sample; both groups offer
        // the same three choices.
        if (options.IsCalibration)
        {
            AddExclusiveRadios(toolbar, "Showcase.Bracket", "Bracket:",
                () => options.Bracket, v => options.Bracket = v, rebuild,
                (ShowcaseSelection.Current, "Showcase.Bracket.Current", "Current"),
                (ShowcaseSelection.Selected, "Showcase.Bracket.Selected", "Selected"),
                (ShowcaseSelection.All, "Showcase.Bracket.All", "All"));
        }
        else
        {
            AddExclusiveRadios(toolbar, "Showcase.Sample", "Sample:",
                () => options.Sample, v => options.Sample = v, rebuild,
                (ShowcaseSelection.Current, "Showcase.Sample.Current", "Current"),
                (ShowcaseSelection.Selected, "Showcase.Sample.Selected", "Selected"),
                (ShowcaseSelection.All, "Showcase.Sample.All", "All"));
        }
        toolbar.AddSeparator();
        // The analyte group is added in both cases and always sits after a separator.
        AddExclusiveRadios(toolbar, "Showcase.Analyte", "Analyte:",
            () => options.Analyte, v => options.Analyte = v, rebuild,
            (ShowcaseSelection.Current, "Showcase.Analyte.Current", "Current"),
            (ShowcaseSelection.Selected, "Showcase.Analyte.Selected", "Selected"),
            (ShowcaseSelection.All, "Showcase.Analyte.All", "All"));
    }

    /// <summary>
    /// Each check toggles one boolean on options and rebuilds; separators and the
    /// "Sample:"/"Analyte:" labels split the field checks into two groups.
    /// </summary>
    public static void AddLabelChecks(ToolBarStrip toolbar, ShowcaseOptions options, Action rebuild)
    {
        toolbar.AddCheck("Showcase.LabelsInTitle", "In title", options.LabelsInTitle, v =>
        {
            options.LabelsInTitle = v;
            rebuild();
        });
        toolbar.AddCheck("Showcase.LabelsInHeaders", "In headers", options.LabelsInHeaders, v =>
        {
            options.LabelsInHeaders = v;
            rebuild();
        });
        toolbar.AddSeparator();
        toolbar.AddLabel("Showcase.SampleFields", "Sample:");
        toolbar.AddCheck("Showcase.SampleFile", "File", options.SampleFile, v =>
        {
            options.SampleFile = v;
            rebuild();
        });
        toolbar.AddCheck("Showcase.SampleName", "Name", options.SampleName, v =>
        {
            options.SampleName = v;
            rebuild();
        });
        toolbar.AddCheck("Showcase.SampleType", "Type", options.SampleType, v =>
        {
            options.SampleType = v;
            rebuild();
        });
        toolbar.AddCheck("Showcase.SampleSmpKey", "SmpKey", options.SampleSmpKey, v =>
        {
            options.SampleSmpKey = v;
            rebuild();
        });
        toolbar.AddCheck("Showcase.SampleAcqKey", "Acq Key", options.SampleAcqKey, v =>
        {
            options.SampleAcqKey = v;
            rebuild();
        });
        toolbar.AddSeparator();
        toolbar.AddLabel("Showcase.AnalyteFields", "Analyte:");
        toolbar.AddCheck("Showcase.AnalyteName", "Name", options.AnalyteName, v =>
        {
            options.AnalyteName = v;
            rebuild();
        });
        toolbar.AddCheck("Showcase.AnalyteSumGroup", "Sum group", options.AnalyteSumGroup, v =>
        {
            options.AnalyteSumGroup = v;
            rebuild();
        });
        toolbar.AddCheck("Showcase.AnalyteSmpKey", "SmpKey", options.AnalyteSmpKey, v =>
        {
            options.AnalyteSmpKey = v;
            rebuild();
        });
        toolbar.AddCheck("Showcase.AnalyteAcqKey", "Acq Key", options.AnalyteAcqKey, v =>
        {
            options.AnalyteAcqKey = v;
            rebuild();
        });
        toolbar.AddCheck("Showcase.AnalyteCode", "Code", options.AnalyteCode, v =>
        {
            options.AnalyteCode = v;
            rebuild();
        });
    }

    /// <summary>
    /// Mutually exclusive check groups: a group is a row of check items kept exclusive
    /// here — checking one unchecks its peers, and an attempt to uncheck the active
    /// item snaps straight back.
    /// </summary>
    private static void AddExclusiveRadios<T>(ToolBarStrip toolbar, string groupKey, string groupLabel,
        Func<T> get, Action<T> set, Action rebuild,
        params (T Value, string Key, string Text)[] items)
        where T : struct
    {
        toolbar.AddLabel(groupKey, groupLabel);
        // Maps each value to its check so sync can set every item; a value repeated in items keeps
        // only its last check here.
        var checks = new Dictionary<T, LabeledBoolCheck>();
        // While sync is setting IsChecked, any callbacks it triggers see this flag and return
        // without changing options or rebuilding.
        bool syncing = false;

        void sync()
        {
            syncing = true;
            try
            {
                T current = get();
                foreach ((var value, var check) in checks)
                {
                    check.IsChecked = EqualityComparer<T>.Default.Equals(current, value);
                }
            }
            finally
            {
                // The reset sits in finally so a throwing get cannot leave the group ignoring all
                // later clicks.
                syncing = false;
            }
        }

        foreach ((var value, var key, var text) in items)
        {
            // The initial checked state comes from the current option value; the cast requires
            // AddCheck to return a LabeledBoolCheck.
            var check = (LabeledBoolCheck)toolbar.AddCheck(key, text, EqualityComparer<T>.Default.Equals(get(), value), v =>
            {
                if (syncing)
                {
                    return;
                }
                // An uncheck of the active item is undone by sync, and an uncheck of any other
                // item is ignored.
                if (!v)
                {
                    // Active items stay checked: snap back if this was the active one.
                    if (EqualityComparer<T>.Default.Equals(get(), value))
                    {
                        sync();
                    }
                    return;
                }
                // Checking the item that is already active is a no-op, so it does not trigger a
                // rebuild.
                if (EqualityComparer<T>.Default.Equals(get(), value))
                {
                    return;
                }
                set(value);
                // sync runs after set and before rebuild, so peers are unchecked before the sheet
                // rebuilds. If Current is active and the user checks All, set(All) runs first,
                // then sync leaves only All checked, and rebuild runs once.
                sync();
                rebuild();
            });
            checks[value] = check;
        }
    }
}
