/*
 * Builds the fixed table of grid-column captions for the sample configuration, along with the
 * theme names, the extra language codes and the per-language translation tables. GridHeaderRows
 * starts a new list and key set on every call and sends each caption row through the local Add.
 * Add derives the row key from the English short caption, drops rows whose key is empty or already
 * taken, and copies each title into the tip slots. The first row registered for a key wins, so the
 * order of the Add calls decides which captions survive a clash. BuildExtra and BuildExtraShorts
 * fill the two translation dictionaries once, during type initialization, and ExtraPack holds one
 * optional string per extra language.
 */
namespace Fast.Config;

/// <summary>
///     Builds the sample configuration: grid-header rows with their English and Dutch
///     captions, the extra translation languages and the canonical theme names.
/// </summary>
public static partial class SampleConfigGenerator
{
    /// <summary>
    /// Returns one tuple for each distinct non-empty key, in the order the keys were first
    /// registered. Each tuple holds the key, the English and Dutch titles, the English and Dutch
    /// short captions, and English and Dutch tips that are the same strings as the titles. Nothing
    /// is cached: every call rebuilds the list and key set and returns a new array, so a caller can
    /// change its copy without affecting later calls.
    /// </summary>
    private static (string Key, string TitleEn, string TitleNl, string ShortEn, string ShortNl, string TipEn, string TipNl)[] GridHeaderRows()
    {
        // The tuple elements are unnamed here, but the tuple type converts by identity to the
        // named one in the return type, so ToArray's result is returned as is. The capacity of 400
        // is only a starting size. The method makes 327 explicit Add calls plus 96 from the loop,
        // so up to 423 rows can arrive, and the list grows past 400 when needed.
        var list = new List<(string, string, string, string, string, string, string)>(400);
        // Ordinal comparison matches keys by exact character codes, so two keys that differ only
        // in case or in an accented letter count as separate rows. What actually collides depends
        // on what GridKey returns.
        var seen = new HashSet<string>(StringComparer.Ordinal);

        // Registers a grid-header row, skipping empty or already registered canonical keys.
        void Add(string enShort, string nlShort, string enTitle, string nlTitle)
        {
            // Only the English short caption determines the key. The Dutch captions and both
            // titles play no part in identity, so two calls with different titles but the same
            // derived key still collide.
            string key = Caption.GridKey(enShort);
            // IsNullOrEmpty is tested first, so a null or empty key is never passed to the set and
            // its row is dropped without an error. HashSet.Add returns false for a key that is
            // already present, so this one test both detects a duplicate and records a new key.
            if (string.IsNullOrEmpty(key) || !seen.Add(key))
            {
                // Returning here leaves the earlier row as it was. A later duplicate never
                // replaces it or merges its captions into it.
                return;
            }

            // Argument order and storage order differ. Add takes the short captions first, but the
            // tuple stores the titles first and then repeats them as tips, since there is no
            // separate tip argument. For example, the "Dil" call below stores (GridKey("Dil"),
            // "Dilution", "Verdunning", "Dil", "Verd", "Dilution", "Verdunning").
            list.Add((key, enTitle, nlTitle, enShort, nlShort, enTitle, nlTitle));
        }

        // Each call passes the English short caption, Dutch short caption, English title and Dutch
        // title, in that order. Rows are registered from top to bottom. A new call inserted above
        // an existing one with the same derived key would take that key, and the existing row's
        // captions would disappear from the result.
        Add("Sample", "Sample", "Sample", "Sample");
        Add("SmpKey", "SmpKey", "Sample key", "Samplekey");
        Add("Type", "Type", "Type", "Type");
        Add("Dose", "Dosis", "Dose", "Dosis");
        Add("Comment", "Opm.", "Comment", "Opmerking");
        Add("Acquired", "Verkr.", "Acquired", "Verkregen");
        Add("Dil", "Verd", "Dilution", "Verdunning");
        Add("Dil exp", "Verd exp", "Dilution exponent", "Verdunningsexponent");
        Add("Pos", "Pos", "Position", "Positie");
        Add("AcqKey", "AcqKey", "Acquisition key", "Acquisitiesleutel");
        Add("Acq mth", "Acq mth", "Acquisition method", "Acquisitiemethode");
        Add("Instr", "Instr", "Instrument", "Instrument");
        Add("Serial", "Serie", "Serial number", "Serienummer");
        Add("Method", "Methode", "Method", "Methode");
        Add("Path", "Pad", "Path", "Pad");
        Add("Provider", "Aanbied.", "Provider", "Aanbieder");
        Add("File", "Bestand", "File", "Bestand");
        Add("Folder", "Map", "Folder", "Map");
        Add("Error", "Fout", "Error", "Fout");
        Add("Analyte", "Analyt", "Analyte", "Analyt");
        Add("A cmt", "A opm", "Analyte comment", "Analytopmerking");
        Add("Groups", "Groepen", "Groups", "Groepen");
        Add("Quant", "Quant", "Quantifier", "Quantifier");
        Add("Signal", "Signaal", "Signal", "Signaal");
        Add("ISTD", "ISTD", "Internal standard", "Interne standaard");
        Add("Matrix", "Matrix", "Matrix", "Matrix");
        Add("Amount", "Hoeveel", "Amount", "Hoeveelheid");
        Add("Bkt", "Bkt", "Bracket", "Bracket");
        Add("Operator", "Operator", "Operator", "Operator");
        Add("Status", "Status", "Status", "Status");
        Add("In batch", "In batch", "In batch", "In batch");
        Add("Summary", "Samenv.", "Summary", "Samenvatting");
        Add("Peak sel", "Piek sel", "Peak selected", "Piek geselecteerd");
        Add("Peak rej", "Piek afk", "Peak rejected", "Piek afgekeurd");
        Add("Peak src", "Piek bron", "Peak source", "Piekbron");
        Add("Result sel", "Res sel", "Result selected", "Resultaat geselecteerd");
        Add("Result rej", "Res afk", "Result rejected", "Resultaat afgekeurd");
        Add("Result src", "Res bron", "Result source", "Resultaatbron");
        Add("Key sel", "Key sel", "Key selected", "Key geselecteerd");
        Add("Key rej", "Key afk", "Key rejected", "Key afgekeurd");
        Add("Key src", "Key bron", "Key source", "Keybron");
        Add("Sample rej", "Smp afk", "Sample rejected", "Sample afgekeurd");
        Add("Result app", "Res goed", "Result approved", "Resultaat goedgekeurd");
        Add("Sample app", "Smp goed", "Sample approved", "Sample goedgekeurd");
        Add("Result inj", "Res inj", "Result reinject", "Resultaat herinjecteren");
        Add("Sample inj", "Smp inj", "Sample reinject", "Sample herinjecteren");
        Add("R reason", "R reden", "Result reject reason", "Resultaat afkeurreden");
        Add("S reason", "S reden", "Sample reject reason", "Sample afkeurreden");
        Add("Inj rsn", "Inj rdn", "Sample reinject reason", "Sample herinjectiereden");
        Add("Q val", "Q wrd", "Q value", "Q-waarde");
        Add("ID pass", "ID ok", "Identity check", "Identiteitscontrole");
        Add("Overlay", "Overlay", "Chromatogram overlay", "Chromatogram-overlay");
        Add("Licensed", "Licentie", "Serial licensed", "Serie gelicentieerd");
        Add("Approved", "Goedgek.", "Approved", "Goedgekeurd");
        Add("R inj dil", "R inj verd", "Result reinject dilution", "Resultaat herinjectie-verdunning");
        Add("S inj dil", "S inj verd", "Sample reinject dilution", "Sample herinjectie-verdunning");
        Add("Man int", "Hand int", "Manually integrated", "Handmatig geïntegreerd");
        Add("Man sel", "Hand sel", "Manually selected", "Handmatig geselecteerd");
        Add("Auto sel", "Auto sel", "Automatically selected", "Automatisch geselecteerd");
        Add("RT mth", "RT mth", "Method retention time", "Methode-retentietijd");
        Add("RT exp", "RT verw", "Expected retention time", "Verwachte retentietijd");
        Add("RT corr", "RT corr", "Corrected retention time", "Gecorrigeerde retentietijd");
        Add("RT", "RT", "Retention time", "Retentietijd");
        Add("RT avg", "RT gem", "Average retention time", "Gemiddelde retentietijd");
        Add("dRT", "dRT", "Retention time delta", "Retentietijdverschil");
        // Short captions containing symbols, such as the pipes here, the superscript in R² or the
        // Greek delta further down, go to GridKey unchanged. If GridKey ever returns an empty key
        // for one of them, the guard in Add drops that row without any message.
        Add("|dRT|", "|dRT|", "Absolute retention time delta", "Absoluut retentietijdverschil");
        Add("RT beg", "RT beg", "Peak begin RT", "Piek begin-RT");
        Add("RT end", "RT eind", "Peak end RT", "Piek eind-RT");
        Add("Y beg", "Y beg", "Peak begin Y", "Piek begin-Y");
        Add("Y end", "Y eind", "Peak end Y", "Piek eind-Y");
        Add("Sig beg", "Sig beg", "Peak begin signal", "Piek beginsignaal");
        Add("Sig end", "Sig eind", "Peak end signal", "Piek eindsignaal");
        Add("Sig max", "Sig max", "Peak max signal", "Piek max-signaal");
        Add("Area", "Opp", "Area", "Oppervlakte");
        Add("Height", "Hoogte", "Height", "Hoogte");
        Add("Rsp", "Resp", "Response", "Respons");
        Add("Conc", "Conc", "Concentration", "Concentratie");
        Add("FConc", "EConc", "Final concentration", "Eindconcentratie");
        Add("Acc", "Nauw", "Accuracy", "Nauwkeurigheid");
        Add("FW50", "FW50", "Full width at 50%", "Piekbreedte bij 50%");
        Add("FW5", "FW5", "Full width at 5%", "Piekbreedte bij 5%");
        Add("Sym", "Sym", "Peak symmetry", "Piekasymmetrie");
        Add("Qual n", "Qual n", "Qualifier count", "Aantal qualifiers");
        Add("Q pass", "Q ok", "Qualifiers passed", "Qualifiers geslaagd");
        Add("Q fail", "Q fout", "Qualifiers failed", "Qualifiers mislukt");
        Add("R", "R", "R", "R");
        // R² differs from the R row above only by its superscript. Both rows are kept as long as
        // GridKey gives them different keys under ordinal comparison.
        Add("R²", "R²", "R²", "R²");
        Add("Formula", "Formule", "Formula", "Formule");
        Add("C min", "C min", "Concentration min", "Concentratie min");
        Add("C low", "C laag", "Concentration low", "Concentratie laag");
        Add("C high", "C hoog", "Concentration high", "Concentratie hoog");
        Add("C max", "C max", "Concentration max", "Concentratie max");
        Add("Conc+", "Conc+", "Concentration positive", "Concentratie positief");
        Add("ISTD rsp", "ISTD rsp", "ISTD response", "ISTD-respons");
        Add("ISTD conc", "ISTD conc", "ISTD concentration", "ISTD-concentratie");
        Add("ISTD d%", "ISTD a%", "ISTD deviation", "ISTD-afwijking");
        Add("ISTD dose", "ISTD dosis", "ISTD dose", "ISTD-dosis");
        Add("Mass 1", "Massa 1", "Mass 1", "Massa 1");
        Add("Mass 2", "Massa 2", "Mass 2", "Massa 2");
        Add("CE", "CE", "Collision energy", "Botsingsenergie");
        Add("Frag V", "Frag V", "Fragmentor voltage", "Fragmentorspanning");
        Add("Polarity", "Polarit.", "Polarity", "Polariteit");
        Add("SigName", "SigNaam", "Signal name", "Signaalnaam");
        Add("Title", "Titel", "Title", "Titel");
        Add("TIC", "TIC", "TIC", "TIC");
        Add("C flag", "C vlag", "Concentration flag", "Concentratievlag");
        Add("UY flag", "UY vlag", "Unexpected Y flag", "Onverwachte-Y-vlag");
        Add("CO flag", "CO vlag", "Carry-over flag", "Carry-over-vlag");
        Add("%Dev", "%Afw", "Percent deviation", "Procentuele afwijking");
        Add("|%Dev|", "|%Afw|", "Absolute percent deviation", "Absolute procentuele afwijking");
        Add("Coeff 0", "Coëff 0", "Curve coefficient 0", "Curvecoëfficiënt 0");
        Add("Coeff 1", "Coëff 1", "Curve coefficient 1", "Curvecoëfficiënt 1");
        Add("Coeff 2", "Coëff 2", "Curve coefficient 2", "Curvecoëfficiënt 2");
        Add("Y max", "Y max", "Curve Y max", "Curve Y max");
        Add("%MRR", "%MRR", "Max relative residual", "Max. relatief residu");
        Add("MRR dose", "MRR dosis", "MRR dose", "MRR-dosis");
        Add("Unexp Y", "Onverw Y", "Unexpected Y", "Onverwachte Y");
        Add("Unexp RT", "Onverw RT", "Unexpected RT", "Onverwachte RT");
        Add("Prev rsp", "Vorig rsp", "Previous response", "Vorige respons");
        Add("Use", "Gebruik", "Use", "Gebruik");
        Add("Cal type", "Kal type", "Calibration type", "Kalibratietype");
        Add("Resid %", "Resid %", "Residual percent", "Residu procent");
        Add("Acc %", "Nauw %", "Accuracy percent", "Nauwkeurigheid procent");
        Add("Act conc", "Werk conc", "Actual concentration", "Werkelijke concentratie");
        Add("Sel", "Sel", "Selected", "Geselecteerd");
        Add("Rej", "Afk", "Rejected", "Afgekeurd");
        Add("Action", "Actie", "Action", "Actie");
        Add("Analytes", "Analyten", "Analytes", "Analyten");
        Add("Results", "Result.", "Results", "Resultaten");
        Add("Signals", "Signalen", "Signals", "Signalen");
        Add("Peaks", "Pieken", "Peaks", "Pieken");
        Add("Info", "Info", "Info", "Info");
        Add("Volume", "Volume", "Volume", "Volume");
        Add("Copy", "Kopie", "Copy", "Kopie");
        Add("Convert", "Omzet", "Convert", "Omzetten");
        Add("File time", "Besttijd", "File time", "Bestandstijd");
        Add("Prev", "Vorig", "Prev", "Vorige");
        Add("Version", "Versie", "Version", "Versie");
        Add("User", "Gebr", "User", "Gebruiker");
        Add("Saved", "Opgesl.", "Saved", "Opgeslagen");
        Add("Created", "Aangem.", "Created", "Aangemaakt");
        Add("Batch", "Batch", "Batch", "Batch");
        Add("Name", "Naam", "Name", "Naam");
        Add("Qual", "Qual", "Qualifier", "Qualifier");
        Add("Source", "Bron", "Source", "Bron");
        Add("Regex", "Regex", "Regex", "Regex");
        Add("Color", "Kleur", "Color", "Kleur");
        Add("Field", "Veld", "Field", "Veld");
        Add("Group", "Groep", "Group", "Groep");
        Add("Points", "Punten", "Points", "Punten");
        Add("Modified", "Gewijz.", "Modified", "Gewijzigd");
        Add("Data RT", "Data RT", "Data RT", "Data-RT");
        Add("Beg RT", "Beg RT", "Begin RT", "Begin-RT");
        Add("End RT", "Eind RT", "End RT", "Eind-RT");
        Add("Beg off", "Beg off", "Begin offset", "Begin-offset");
        Add("End off", "Eind off", "End offset", "Eind-offset");
        Add("Data Q%", "Data Q%", "Data qualifier percent", "Data-qualifierprocent");
        Add("Mth Q%", "Mth Q%", "Method qualifier percent", "Methode-qualifierprocent");
        Add("Tol %", "Tol %", "Tolerance percent", "Tolerantieprocent");
        Add("Analysis", "Analyse", "Analysis", "Analyse");
        Add("Cal mode", "Kal modus", "Calibration mode", "Kalibratiemodus");
        Add("Method file", "Mth best", "Method file", "Methodebestand");
        Add("Mth use", "Mth gebr", "Method usage", "Methodegebruik");
        Add("Data src", "Data bron", "Data source", "Databron");
        Add("CO fact", "CO fact", "Carry-over factor", "Carry-over-factor");
        Add("Curve", "Curve", "Curve", "Curve");
        // This single-letter row is registered before the loop at the end, so the numbered Q1 to
        // Q12 rows can only add rows next to it and can never displace it.
        Add("Q", "Q", "Qualifier chromatogram", "Qualifierchromatogram");
        Add("Identify", "Identif.", "Identification", "Identificatie");
        Add("Q conf", "Q bev", "Q confirmation", "Q-bevestiging");
        Add("Gen Q", "Alg Q", "General Q", "Algemene Q");
        Add("Eff Q", "Eff Q", "Effective Q", "Effectieve Q");
        Add("Max cal Y", "Max kal Y", "Max calibration Y", "Max. kalibratie-Y");
        Add("Area %", "Opp %", "Area percent", "Oppervlakteprocent");
        Add("Area dose", "Opp dosis", "Area dose", "Oppervlakte-dosis");
        Add("Borrow", "Leen", "Borrow", "Lenen");
        Add("Use CE", "Gebr CE", "Use CE", "Gebruik CE");
        Add("Use frag", "Gebr frag", "Use fragmentor", "Gebruik fragmentor");
        Add("Calibrated", "Gekal.", "Calibrated", "Gekalibreerd");
        Add("Cal by", "Kal door", "Calibrated by", "Gekalibreerd door");
        Add("Cal ver", "Kal vers", "Calibration version", "Kalibratieversie");
        Add("Doses", "Doses", "Doses", "Doses");
        Add("AcqKeys", "AcqKeys", "Acquisition keys", "Acquisitiesleutels");
        Add("QntKeys", "QntKeys", "Quant keys", "Quant-sleutels");
        Add("Order", "Volgorde", "Order", "Volgorde");
        Add("Channel", "Kanaal", "Channel", "Kanaal");
        Add("Gen tol", "Alg tol", "Use general tolerance", "Algemene tolerantie gebruiken");
        Add("Eff tol", "Eff tol", "Effective tolerance", "Effectieve tolerantie");
        Add("Samples", "Samples", "Samples", "Samples");
        Add("Default", "Standaard", "Default", "Standaard");
        Add("Corr win", "Corr ven", "Correlation window", "Correlatievenster");
        Add("Time win", "Tijd ven", "Time window", "Tijdvenster");
        Add("Time ref", "Tijd ref", "Time reference", "Tijdreferentie");
        Add("By ht", "Op hg", "Quantitate by height", "Kwantificeren op hoogte");
        Add("Units", "Eenheid", "Units", "Eenheden");
        Add("Sum group", "Somgroep", "Sum group", "Somgroep");
        Add("Alt names", "Alt namen", "Alternative names", "Alternatieve namen");
        Add("Detector", "Detector", "Detector", "Detector");
        Add("Code", "Code", "Code", "Code");
        Add("Quants", "Quants", "Quants", "Quants");
        Add("Conc max", "Conc max", "Use concentration max", "Concentratie max gebruiken");
        Add("C max val", "C max wrd", "Concentration max value", "Concentratie max-waarde");
        Add("Gen area", "Alg opp", "Use general area threshold", "Algemene oppervlaktedrempel");
        Add("Area thr", "Opp dremp", "Area threshold", "Oppervlaktedrempel");
        Add("Eff area", "Eff opp", "Effective area threshold", "Effectieve oppervlaktedrempel");
        Add("MSMS", "MSMS", "MS/MS transition", "MS/MS-overgang");
        Add("M1 beg", "M1 beg", "Mass 1 begin offset", "Massa 1 begin-offset");
        Add("M1 end", "M1 eind", "Mass 1 end offset", "Massa 1 eind-offset");
        Add("M2 beg", "M2 beg", "Mass 2 begin offset", "Massa 2 begin-offset");
        Add("M2 end", "M2 eind", "Mass 2 end offset", "Massa 2 eind-offset");
        Add("Integrator", "Integrator", "Integrator", "Integrator");
        Add("SG order", "SG orde", "Savitzky–Golay order", "Savitzky–Golay-orde");
        Add("SG length", "SG lengte", "Savitzky–Golay length", "Savitzky–Golay-lengte");
        Add("Key pins", "Key pins", "Manual key pins", "Handmatige key-pins");
        Add("UY lim", "UY lim", "Unexpected Y limit", "Onverwachte-Y-limiet");
        Add("Rel tol", "Rel tol", "Relative qualifier tolerance", "Relatieve qualifier-tolerantie");
        Add("Has data", "Heeft data", "Has chromatogram data", "Heeft chromatogramgegevens");
        Add("Int set", "Int inst", "Integrator settings", "Integratorinstellingen");
        Add("Cal pts", "Kal pnt", "Has calibration points", "Heeft kalibratiepunten");
        Add("Brackets", "Brackets", "Calibration brackets", "Kalibratiebrackets");
        Add("A type", "A type", "Analyte type", "Analyttype");
        Add("S type", "S type", "Sample type", "Sampletype");
        Add("Def dose", "Std dosis", "Default dose", "Standaarddosis");
        Add("Role", "Rol", "Role", "Rol");
        Add("Layout", "Indeling", "Layout", "Indeling");
        Add("Auto-saved", "Auto-opg.", "Auto-saved", "Automatisch opgeslagen");
        Add("Long hdr", "Lange kpt", "Long header", "Lange koptekst");
        Add("Short hdr", "Korte kpt", "Short header", "Korte koptekst");
        Add("Location", "Locatie", "Location", "Locatie");
        Add("Method Name", "Mth naam", "Method name", "Methodenaam");
        Add("Method Path", "Mth pad", "Method path", "Methodepad");
        // These long forms repeat the titles of the earlier "Dil", "Dil exp" and "Pos" rows under
        // different English short text. Each becomes an extra row only when its derived key
        // differs from the earlier keys; otherwise Add discards it.
        Add("Dilution", "Verdunning", "Dilution", "Verdunning");
        Add("Dilution exponent", "Verd exp", "Dilution exponent", "Verdunningsexponent");
        Add("Position", "Positie", "Position", "Positie");
        Add("Bracket", "Bracket", "Bracket", "Bracket");
        Add("Width", "Breedte", "Width", "Breedte");
        Add("Fill", "Vul", "Fill", "Vulfactor");
        Add("Format", "Formaat", "Format", "Formaat");
        Add("Description", "Beschrijv.", "Description", "Beschrijving");
        Add("Alt", "Alt", "Alternate", "Alternatief");
        Add("Alt title", "Alt titel", "Alternate title", "Alternatieve titel");
        Add("Value", "Waarde", "Value", "Waarde");
        Add("Indicator", "Indicator", "Indicator", "Indicator");
        Add("Wrap", "Terugloop", "Word wrap", "Regelterugloop");
        Add("Edit", "Bewerk", "Editable", "Bewerkbaar");
        // The English and Dutch short captions need not match letter for letter. Only the English
        // one feeds the key, so editing a Dutch short caption never changes which rows are kept.
        Add("LB", "RB", "Line break", "Regelbreuk");
        Add("Res", "Res", "Residual", "Residu");
        Add("IS", "IS", "Internal standard", "Interne standaard");
        // From here on, several rows repeat a title already used above, such as Manually
        // integrated or Average retention time, under another short form. The result can therefore
        // hold the same long caption under more than one key.
        Add("Man-int", "Hand-int", "Manually integrated", "Handmatig geïntegreerd");
        Add("Coe", "Coe", "Coelution", "Co-elutie");
        Add("COFactor", "COFactor", "Carry-over factor", "Carry-over-factor");
        Add("Extra Y", "Extra Y", "Unexpected Y", "Onverwachte Y");
        Add("ISTD resp %", "ISTD rsp %", "ISTD response percent", "ISTD-responsprocent");
        Add("Key", "Sleutel", "Key", "Sleutel");
        Add("Property", "Eigensch.", "Property", "Eigenschap");
        Add("ActRT", "Werk RT", "Actual retention time", "Werkelijke retentietijd");
        Add("Avg RT", "Gem RT", "Average retention time", "Gemiddelde retentietijd");
        Add("Exp RT", "Verw RT", "Expected retention time", "Verwachte retentietijd");
        Add("MRT", "MRT", "Method expected RT", "Methode-verwachte RT");
        Add("AC", "AO", "Analyte comment", "Analytopmerking");
        Add("UseHght", "Gebr hg", "Quantitate by height", "Kwantificeren op hoogte");
        Add("Q confirm", "Q bevest", "Q confirmation", "Q-bevestiging");
        Add("Unexp Y lim", "Onverw Y lim", "Unexpected Y limit", "Onverwachte-Y-limiet");
        Add("General", "Algemeen", "General", "Algemeen");
        Add("Tolerance", "Tolerantie", "Tolerance", "Tolerantie");
        Add("Range", "Bereik", "Range", "Bereik");
        Add("Fit", "Fit", "Curve fit type", "Curvefittype");
        Add("Origin", "Oorsprong", "Curve origin", "Curve-oorsprong");
        Add("Weight", "Gewicht", "Curve weight", "Curvegewicht");
        Add("Pol", "Pol", "Ion polarity", "Ionpolariteit");
        Add("FV", "FV", "Fragmentor voltage", "Fragmentorspanning");
        Add("Conc Above", "Conc boven", "Concentration above curve", "Concentratie boven curve");
        Add("Conc High", "Conc hoog", "Concentration high", "Concentratie hoog");
        Add("Conc Low", "Conc laag", "Concentration low", "Concentratie laag");
        Add("Conc Lower", "Conc lager", "Concentration lower", "Concentratie lager");
        Add("Rel Path", "Rel pad", "Relative path", "Relatief pad");
        Add("DataProvider", "Dataprov.", "Data provider", "Dataprovider");
        Add("AcqMeth", "Acq mth", "Acquisition method", "Acquisitiemethode");
        Add("Total Signal", "Tot.signaal", "Total signal", "Totaal signaal");
        Add("Cal Curve", "Kal curve", "Calibration curve", "Kalibratiecurve");
        Add("ISConc", "ISConc", "ISTD concentration", "ISTD-concentratie");
        Add("ISResp", "ISResp", "ISTD response", "ISTD-respons");
        Add("ISResp d%", "ISResp a%", "ISTD response deviation", "ISTD-responsafwijking");
        Add("ISTD Chrom", "ISTD chrom", "ISTD chromatogram", "ISTD-chromatogram");
        Add("Qualifier Chrom", "Qual chrom", "Qualifier chromatogram", "Qualifierchromatogram");
        Add("Quant Chrom", "Quant chrom", "Quant chromatogram", "Quantchromatogram");
        Add("SelQt", "SelQt", "Selected quant", "Geselecteerde quant");
        Add("QC", "QC", "Qualifier count", "Aantal qualifiers");
        Add("QF", "QF", "Qualifiers failed", "Qualifiers mislukt");
        Add("QP", "QP", "Qualifiers passed", "Qualifiers geslaagd");
        Add("ConcPos", "ConcPos", "Concentration positive", "Concentratie positief");
        Add("MI", "HI", "Manually integrated", "Handmatig geïntegreerd");
        Add("MaxS", "MaxS", "Maximum signal", "Maximumsignaal");
        Add("BegS", "BegS", "Signal at integration begin", "Signaal bij integratiebegin");
        Add("BegX", "BegX", "X at integration begin", "X bij integratiebegin");
        Add("EndS", "EindS", "Signal at integration end", "Signaal bij integratie-einde");
        Add("EndX", "EindX", "X at integration end", "X bij integratie-einde");
        Add("EndB", "EindB", "Y at integration end", "Y bij integratie-einde");
        Add("BegB", "BegB", "Y at integration begin", "Y bij integratiebegin");
        Add("MRRD", "MRRD", "Dose at maximum relative residual", "Dosis bij max. relatief residu");
        Add("R rej rsn", "R afk rdn", "Result reject reason", "Resultaat afkeurreden");
        Add("S rej rsn", "S afk rdn", "Sample reject reason", "Sample afkeurreden");
        Add("S inj rsn", "S inj rdn", "Sample reinject reason", "Sample herinjectiereden");
        Add("Qn", "Qn", "Qualifier chromatogram", "Qualifierchromatogram");
        Add("Resp", "Resp", "Response", "Respons");
        Add("SuperCell", "SuperCell", "SuperCell", "SuperCell");
        // The prefix in the English short text is the only thing that can give each of these rows
        // a key separate from its unprefixed counterpart, for example ISTD AC versus AC above.
        Add("ISTD AcqKey", "ISTD AcqKey", "ISTD acquisition key", "ISTD-acquisitiesleutel");
        Add("ISTD Avg RT", "ISTD gem RT", "ISTD average RT", "ISTD gemiddelde RT");
        Add("ISTD BegOff", "ISTD BegOff", "ISTD begin offset", "ISTD begin-offset");
        Add("ISTD AC", "ISTD AO", "ISTD analyte comment", "ISTD-analytopmerking");
        Add("ISTD CorrWin", "ISTD CorrVen", "ISTD correlation window", "ISTD-correlatievenster");
        Add("ISTD EndOff", "ISTD EindOff", "ISTD end offset", "ISTD eind-offset");
        Add("ISTD Groups", "ISTD groepen", "ISTD groups", "ISTD-groepen");
        Add("ISTD Method RT", "ISTD mth RT", "ISTD method RT", "ISTD-methode-RT");
        Add("ISTD Quants", "ISTD Quants", "ISTD quants", "ISTD-quants");
        Add("ISTD TimeRef", "ISTD TijdRef", "ISTD time reference", "ISTD-tijdreferentie");
        Add("ISTD TimeWin", "ISTD TijdVen", "ISTD time window", "ISTD-tijdvenster");
        Add("ISTD Type", "ISTD Type", "ISTD type", "ISTD-type");
        Add("ISTD Units", "ISTD eenh.", "ISTD units", "ISTD-eenheden");
        Add("ISTD UseHeight", "ISTD gebr hg", "ISTD quantitate by height", "ISTD kwantificeren op hoogte");
        Add("ISTD COFactor", "ISTD COFactor", "ISTD carry-over factor", "ISTD carry-over-factor");
        Add("Category", "Categorie", "Category", "Categorie");
        Add("Update", "Bijwerken", "Update", "Bijwerken");
        Add("Method RT", "Mth RT", "Method RT", "Methode-RT");
        Add("Method %", "Mth %", "Method percent", "Methodeprocent");
        Add("Avg %", "Gem %", "Average percent", "Gemiddeld procent");
        Add("Δ RT", "Δ RT", "Retention time delta", "Retentietijdverschil");
        Add("Δ %", "Δ %", "Percent delta", "Procentverschil");

        // Generates eight rows for each qualifier number from 1 to 12, 96 calls in all. For n = 3,
        // the second call registers key GridKey("Q3Exp") with English title "Qualifier 3 expected
        // percent", Dutch short caption "Q3Verw" and tips equal to the titles. Changing the upper
        // bound changes how many numbered qualifier columns the table gets.
        for (int n = 1; n <= 12; n++)
        {
            // Within each number the plain row comes first. If a suffixed form ever derived the
            // same key, the suffixed row would be the one dropped.
            Add($"Q{n}", $"Q{n}", $"Qualifier {n}", $"Qualifier {n}");
            Add($"Q{n}Exp", $"Q{n}Verw", $"Qualifier {n} expected percent", $"Qualifier {n} verwacht procent");
            Add($"Q{n}Act", $"Q{n}Werk", $"Qualifier {n} actual percent", $"Qualifier {n} werkelijk procent");
            Add($"Q{n}Diff", $"Q{n}Afw", $"Qualifier {n} percent difference", $"Qualifier {n} procentverschil");
            Add($"Q{n}Res", $"Q{n}Res", $"Qualifier {n} residual", $"Qualifier {n} residu");
            Add($"Q{n}Rev", $"Q{n}Beoor", $"Qualifier {n} review", $"Qualifier {n} beoordeling");
            Add($"Q{n}Coe", $"Q{n}Coe", $"Qualifier {n} coelution", $"Qualifier {n} co-elutie");
            Add($"Q{n}CoeR", $"Q{n}CoeB", $"Qualifier {n} coelution review", $"Qualifier {n} co-elutie-beoordeling");
        }

        // ToArray copies the rows into a new array. The list and the set are not kept, so nothing
        // carries over from one call to the next.
        return list.ToArray();
    }

    /// <summary>
    /// Eleven names: seven single words, then four two-word names that each start with Dark. The
    /// array is public, so the order and spelling here are exactly what other code reads.
    /// </summary>
    public static readonly string[] CanonicalThemeNames =
        ["Ruby", "Forest", "Desert", "Sun", "Sky", "Light", "Dark", "Dark Ruby", "Dark Forest", "Dark Purple", "Dark Gold"];

    /// <summary>
    /// Six culture codes, listed in the same order as the six members of ExtraPack: De, Fr, Es, It,
    /// ZhHans, ZhHant. The last two are script tags for Simplified and Traditional Chinese with no
    /// region part.
    /// </summary>
    private static readonly string[] ExtraLanguageCodes = ["de-DE", "fr-FR", "es-ES", "it-IT", "zh-Hans", "zh-Hant"];

    /// <summary>
    /// Maps string keys to packs of optional translations. BuildExtra builds it once as part of the
    /// class's static initialization. An exception thrown there would surface as a
    /// TypeInitializationException on first use of the class, which would also make GridHeaderRows
    /// unusable.
    /// </summary>
    private static readonly Dictionary<string, ExtraPack> Extra = BuildExtra();

    /// <summary>
    /// A second dictionary with the same value type, filled by BuildExtraShorts under the same
    /// static-initialization rule as Extra. Nothing in this code ties its keys to those of Extra.
    /// </summary>
    private static readonly Dictionary<string, ExtraPack> ExtraShorts = BuildExtraShorts();

    /// <summary>Optional translations into the extra languages.</summary>
    private readonly partial record struct ExtraPack(string? De, string? Fr, string? Es, string? It, string? ZhHans, string? ZhHant);
}
