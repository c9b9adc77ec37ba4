/*
 * Checks the sample configuration workbooks end to end. SampleConfigGenerator.EnsureAll writes or
 * updates Themes.xlsx, Languages.xlsx and Layouts.xlsx in a temporary folder. Create stores theme,
 * language and layout choices in a settings file, then builds FastServices on that folder, so
 * every lookup goes through the saved workbooks. Tests cover lookups, English fallback, merging
 * into edited workbooks and reading an older three-column language sheet, and Dispose deletes the
 * folder.
 */
using ClosedXML.Excel;
using Fast;
using Fast.Config;

namespace Fast.Config.Tests;

public sealed class SampleConfigTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "fast-config-" + Guid.NewGuid().ToString("N"));

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>
    /// The settings are saved first and then handed to FastServices.Create together with the config
    /// folder.
    /// </summary>
    private FastServices Create(string theme, string language, string layout)
    {
        var settings = new JsonAppSettings(Path.Combine(_dir, "settings.json"));
        settings.SetString("Fast.Theme", theme);
        settings.SetString("Fast.Language", language);
        settings.SetString("Fast.Layout", layout);
        settings.Save();
        return FastServices.Create(o => { o.ConfigDirectory = _dir; o.Settings = settings; });
    }

    [Fact]
    public void EnsureAll_WritesTheWorkbooks_AndFastServicesReadsThemBack()
    {
        SampleConfigGenerator.EnsureAll(_dir);
        Assert.All(new[] { "Themes.xlsx", "Languages.xlsx", "Layouts.xlsx" }, f => Assert.True(File.Exists(Path.Combine(_dir, f))));

        var services = Create("Dark Ruby", "nl-NL", "Spacious");

        // "Dark Ruby" must resolve SelectionColor to F43F5E.
        Assert.True(services.Themes.TryGetColor("SelectionColor", out var selection));
        Assert.Equal(FastColor.FromHex("F43F5E"), selection);
        Assert.Equal("Kopiëren", services.Languages.Translate("Copy"));
        // A grid header row: title, short title and tooltip land in their own columns.
        Assert.Equal("Verdunning", services.Languages.Translate("Grid.Dil"));
        Assert.Equal("Verd", services.Languages.Translate("Grid.Dil", LocalizedField.ShortTitle));
        // The Spacious layout gives a row height of 32; the 0 is only the fallback.
        Assert.Equal(32, services.Layouts.GetDouble("DefaultRowHeight", 0));
    }

    [Fact]
    public void ExtraLanguages_TakeTheirOwnTranslation_OrFallBackToEnglish()
    {
        SampleConfigGenerator.EnsureAll(_dir);
        var languages = Create("Light", "de-DE", "Compact").Languages;

        // German has its own title and short title for this key.
        Assert.Equal("Qualifier 3 erwarteter Prozent", languages.Translate("Grid.Q3Exp"));
        Assert.Equal("Q3Erw", languages.Translate("Grid.Q3Exp", LocalizedField.ShortTitle));
        Assert.Equal("Dosis", languages.Translate("Grid.Dose", LocalizedField.ShortTitle));
        // A key with no German text falls back to the English "Copy".
        Assert.Equal("Copy", languages.Translate("Copy"));
    }

    [Fact]
    public void EnsureAll_OnExistingWorkbooks_KeepsUserEdits_RestoresMissingKeys_AndLeavesLayoutsAlone()
    {
        SampleConfigGenerator.EnsureAll(_dir);
        var themes = Path.Combine(_dir, "Themes.xlsx");
        var layouts = Path.Combine(_dir, "Layouts.xlsx");
        using (var wb = new XLWorkbook(themes))
        {
            var sheet = wb.Worksheets.First();
            sheet.Cell(2, 7).Value = "#123456";                 // Background of "Light", edited by the user
            sheet.Row(3).Delete();                             // Foreground lost
            wb.Save();
        }
        using (var wb = new XLWorkbook(layouts))
        {
            wb.Worksheets.First().Cell(3, 4).Value = 99;       // DefaultRowHeight, Spacious
            wb.Save();
        }

        // The second run must merge: user values stay, the deleted Foreground row comes back, and
        // Layouts.xlsx is not rewritten.
        SampleConfigGenerator.EnsureAll(_dir);
        var services = Create("Light", "en-US", "Spacious");

        Assert.True(services.Themes.TryGetColor("Background", out var background));
        Assert.Equal(FastColor.FromHex("123456"), background);
        Assert.True(services.Themes.TryGetColor("Foreground", out var foreground));
        // The restored Foreground gets its default value.
        Assert.Equal(FastColor.FromHex("1E293B"), foreground);
        // The user's 99 survives, so the layout workbook was left as edited.
        Assert.Equal(99, services.Layouts.GetDouble("DefaultRowHeight", 0));
    }

    private string WriteOldLanguageWorkbook()
    {
        // The folder may not exist yet, since this runs before EnsureAll.
        Directory.CreateDirectory(_dir);
        var path = Path.Combine(_dir, "Languages.xlsx");
        // Header row Key, en-US, nl-NL with one custom key and no short title or tooltip columns.
        using var wb = new XLWorkbook();
        var sheet = wb.Worksheets.Add("Languages");
        sheet.Cell(1, 1).Value = "Key";
        sheet.Cell(1, 2).Value = "en-US";
        sheet.Cell(1, 3).Value = "nl-NL";
        sheet.Cell(2, 1).Value = "Custom.Vial";
        sheet.Cell(2, 2).Value = "Vial";
        sheet.Cell(2, 3).Value = "Flacon";
        wb.SaveAs(path);
        return path;
    }

    [Fact]
    public void EnsureAll_OnAnOldThreeColumnLanguageWorkbook_KeepsTheDutchTitles()
    {
        WriteOldLanguageWorkbook();

        SampleConfigGenerator.EnsureAll(_dir);

        // Upgrading the workbook keeps the Dutch title of the custom key.
        Assert.Equal("Flacon", Create("Light", "nl-NL", "Compact").Languages.Translate("Custom.Vial"));
    }

    [Fact]
    public void TitleOnlyLanguageColumn_ServesTheTitleAsShortTitleAndTooltip()
    {
        // Reads the old workbook directly, without EnsureAll.
        var languages = new XlsxLanguageProvider(WriteOldLanguageWorkbook(), "nl-NL");

        Assert.Equal("Flacon", languages.Translate("Custom.Vial", LocalizedField.ShortTitle));
        Assert.Equal("Flacon", languages.Translate("Custom.Vial", LocalizedField.Tooltip));
    }
}
