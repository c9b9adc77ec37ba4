/*
 * Loads the Japanese era list (name, abbreviation, symbol, start date and input shortcuts) from
 * the first configuration source that yields one, validates it and keeps it as parallel arrays
 * sorted by start date. The constructor tries, in order, the legacy GrapeCityEra section of
 * App.config, an XML fragment stored as a string in the application resources under
 * SpreadSheetEras, the SpreadSheetEras section of App.config, and finally an EraConfig.xml file
 * under the common program files folder. Every source except the legacy one is parsed by the
 * section handler whose type the XML declares, and yields a SectionResult wrapping a Hashtable
 * with one entry per era. If no source yields data, HasEras stays false and every array property
 * returns null.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

/// <summary>構成情報から読み込んだ和暦の元号情報を格納します。</summary>
internal class EraData
{
    /// <summary>
    /// True only after a source produced at least one era; a source with zero eras leaves it false.
    /// </summary>
    private bool _hasEras;
    /// <summary>
    /// These five arrays are parallel. Index i in each one describes the same era, and after
    /// loading they are ordered by ascending start date.
    /// </summary>
    private string[] _names;
    private string[] _abbreviations;
    private string[] _symbols;
    private DateTime[] _startDates;
    private string[][] _shortcuts;
    private int _count;

    private const string SectionName = "SpreadSheetEras";
    /// <summary>
    /// Legacy key/value section. It is read before every other source, and once it loads, the other
    /// sources are never consulted.
    /// </summary>
    private const string LegacySectionName = "GrapeCityEra";
    private const string AbbreviationGroup = "Abbreviation";
    private const string SymbolGroup = "Symbol";
    private const string NameGroup = "Name";
    private const string ShortcutsGroup = "Shortcuts";

    /// <summary>
    /// Used only for legacy values. It needs exactly four non-empty parts separated by underscores,
    /// and no part can itself contain an underscore.
    /// </summary>
    private const string EraPattern = "^(?<Name>[^_]+)_(?<Abbreviation>[^_]+)_(?<Symbol>[^_]+)_(?<Shortcuts>[^_]+)$";
    /// <summary>构成信息是否为正常的值。</summary>
    public bool HasEras
    {
        get
        {
            return _hasEras;
        }
    }

    /// <summary>构成情报的名称。</summary>
    public string[] Names
    {
        get
        {
            // Returns a copy, so callers cannot reorder or replace the shared arrays. Before a
            // successful load this returns null.
            if (_names != null) return (string[])_names.Clone();
            return null;
        }
    }

    /// <summary>构成情报的缩写词。</summary>
    public string[] Abbreviations
    {
        get
        {
            if (_abbreviations != null) return (string[])_abbreviations.Clone();
            return null;
        }
    }

    /// <summary>和历元号的记号。</summary>
    public string[] Symbols
    {
        get
        {
            if (_symbols != null) return (string[])_symbols.Clone();
            return null;
        }
    }

    /// <summary>起始和历的日期。</summary>
    public DateTime[] StartDates
    {
        get
        {
            if (_startDates != null) return (DateTime[])_startDates.Clone();
            return null;
        }
    }

    /// <summary>和历元号的输入快捷字符串。</summary>
    public string[][] Shortcuts
    {
        get
        {
            if (_shortcuts == null) return null;
            string[][] temp = (string[][])_shortcuts.Clone();
            // The outer clone alone would still share each era's shortcut array, so every inner
            // array is cloned as well.
            for (int i = 0; i < temp.Length; i++) temp[i] = temp[i] == null ? null : (string[])temp[i].Clone();
            return temp;
        }
    }

    /// <summary>和历元号的件数。</summary>
    public int Count
    {
        get
        {
            return _count;
        }
    }

    /// <summary>
    /// Splits on the characters in NewLineFilter.NewLineChars and joins the pieces again, which
    /// drops those characters. A null or empty input becomes an empty string rather than null.
    /// </summary>
    private static string RemoveNewLines(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }
        return string.Concat(value.Split(NewLineFilter.NewLineChars.ToArray()));
    }

    private string ConfigFilePath
    {
        [SecuritySafeCritical]
        get
        {
            // This file is the last source tried, and it is used only when the resource and
            // App.config sources produced nothing.
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + "\\GrapeCity\\InputMan\\EraConfig.xml";
        }
    }

    private string SectionXPath
    {
        get
        {
            // Both the wrapped resource fragment and the file are expected to have this element
            // directly under the configuration root.
            return "/configuration/SpreadSheetEras";
        }
    }

    private string SectionDeclarationXPath
    {
        get
        {
            // The type attribute of this declaration names the handler class, so a resource
            // fragment or file without the declaration cannot be parsed.
            return "/configuration/configSections/section[@name='SpreadSheetEras']";
        }
    }

    /// <summary>初始化<see cref="EraData"/> 类。</summary>
    public EraData()
    {
        // A legacy section that loads, even an empty one, ends the constructor here.
        bool loaded = LoadLegacySection();
        if (loaded) return;

        object root = null;
        string data = string.Empty;
        // The resource may be missing or may not be a string. The 'as' cast then yields null,
        // which the empty check below treats as absent.
        if (Application.Current != null && Application.Current.Resources != null)
            data = Application.Current.Resources[SectionName] as string;
        if (!string.IsNullOrEmpty(data))
        {
            var xml = new XmlDocument();
            // With no resolver, loading the XML never fetches external resources such as DTDs.
            xml.XmlResolver = null;
            // The fragment is wrapped in a configuration root so that SectionXPath and
            // SectionDeclarationXPath resolve the same way they do in a full file.
            xml.InnerXml = "<?xml version=\"1.0\"?><configuration>" + data + "</configuration>";
            var sectionHandler = CreateSectionHandler(xml);
            if (sectionHandler != null)
                root = sectionHandler.Create(null, null, xml.SelectSingleNode(SectionXPath));
        }

        if (root == null)
        {
            try
            {
                // Any exception from a malformed App.config is swallowed, so loading falls through
                // to the file source.
                root = ConfigurationManager.GetSection(SectionName);// App.config
            }
            catch
            {
            }
        }

        if (root == null)
        {
            var xml = new XmlDocument();
            xml.XmlResolver = null;
            try
            {
                xml.Load(ConfigFilePath);
            }
            catch
            {
                // A missing or unreadable file ends loading quietly, and the instance is left with
                // no eras.
                return;
            }
            var sectionHandler = CreateSectionHandler(xml);
            if (sectionHandler != null)
                root = sectionHandler.Create(null, null, xml.SelectSingleNode(SectionXPath));

            if (root == null) return;
        }

        var info = root as SectionResult;
        // ErasSectionHandler signs its result with typeof(EraData). A SectionResult carrying any
        // other sign came from a different handler and is rejected.
        if (info != null && (info.Sign as Type) != typeof(EraData))
            throw new FormatException("The section handler of SpreadSheetEras is wrong.");

        // The payload maps each era name to a Hashtable of that era's converted attribute values.
        var eras = info.Payload as Hashtable;
        if (eras == null) return;

        int count = eras.Count;
        DateTime[] startDates = new DateTime[count];
        int[] tempOrders = new int[count];
        string[] names = new string[count];
        string[] abbreviations = new string[count];
        string[] symbols = new string[count];
        string[][] idcodes = new string[count][];
        int index = 0;

        // Hashtable enumeration order is unspecified, so entries are first gathered in arbitrary
        // order and sorted afterwards. tempOrders records each entry's gathering index.
        foreach (Hashtable every in eras.Values)
        {
            // The handler's DateConverter has already turned startDate into a DateTime. Rebuilding
            // it from year, month and day drops any time of day, so comparisons use the date only.
            DateTime temp = (DateTime)every[ErasSectionHandler.StartDateAttributeName];
            temp = new DateTime(temp.Year, temp.Month, temp.Day);
            startDates[index] = temp;
            names[index] = RemoveNewLines(every[ErasSectionHandler.NameAttributeName] as string);
            abbreviations[index] = RemoveNewLines(every[ErasSectionHandler.AbbreviationAttributeName] as string);
            symbols[index] = RemoveNewLines(every[ErasSectionHandler.SymbolAttributeName] as string);
            // The shortcut value is the string array produced by SplitConverter.
            idcodes[index] = every[ErasSectionHandler.ShortcutsAttributeName] as string[];
            tempOrders[index] = index;
            index++;
        }
        // An empty piece, such as the middle entry of "1,,K", fails the whole load.
        for (index = 0; index < count; index++)
        {
            for (int j = 0; j < idcodes[index].Length; j++)
            {
                if (idcodes[index][j] == null || idcodes[index][j].Length == 0)
                    throw new FormatException($"The shortcut key should not be empty in {names[index]}.");
            }
        }
        // Sorts the dates and moves tempOrders alongside them, so tempOrders[p] becomes the
        // original index of the era now at sorted position p.
        Array.Sort(startDates, tempOrders);

        // After sorting, equal start dates are adjacent, so checking neighbours finds every
        // duplicate.
        for (index = 1; index < count; index++)
        {
            if (startDates[index - 1] == startDates[index])
            {
                throw new Exception($"Two eras, {names[tempOrders[index]]} and {names[tempOrders[index - 1]]} have same start date.");
            }
        }

        // Applies the sort permutation to the other four arrays in place by walking each cycle,
        // marking visited slots with -1. Example: dates gathered as A, B, C give tempOrders
        // [1,2,0] after sorting. Starting at 0, names become [B,A,C] and then [B,C,A], and the
        // slot holding 0 ends the cycle.
        for (index = 0; index < count; index++)
        {
            if (tempOrders[index] != -1 && tempOrders[index] != index)
            {
                int i = index;
                while (tempOrders[i] != index)
                {
                    var sth = (object)names[i];
                    names[i] = names[tempOrders[i]];
                    names[tempOrders[i]] = sth as string;
                    sth = (object)symbols[i];
                    symbols[i] = symbols[tempOrders[i]];
                    symbols[tempOrders[i]] = sth as string;
                    sth = (object)abbreviations[i];
                    abbreviations[i] = abbreviations[tempOrders[i]];
                    abbreviations[tempOrders[i]] = sth as string;
                    sth = (object)idcodes[i];
                    idcodes[i] = idcodes[tempOrders[i]];
                    idcodes[tempOrders[i]] = sth as string[];
                    int k = i;
                    i = tempOrders[i];
                    tempOrders[k] = -1;
                }
                tempOrders[i] = -1;
            }
        }

        // Fields are assigned only after every check has passed, so an exception above leaves the
        // instance with no eras.
        _hasEras = (names.Length != 0);
        _count = names.Length;
        _names = names;
        _abbreviations = abbreviations;
        _symbols = symbols;
        _startDates = startDates;
        _shortcuts = idcodes;
    }

    /// <summary>
    /// Returns null on any failure instead of throwing. That covers a missing declaration node, an
    /// unresolvable type, a constructor error, or a type that is not an
    /// IConfigurationSectionHandler.
    /// </summary>
    private IConfigurationSectionHandler CreateSectionHandler(XmlDocument xd)
    {
        try
        {
            string typename = xd.SelectSingleNode(SectionDeclarationXPath).Attributes["type"].Value;
            // Resolves the type name without throwing and ignoring case.
            Type sectionHandlerType = Type.GetType(typename, false, true);
            if (sectionHandlerType == null)
            {
                // If the assembly-qualified name does not resolve, the text before the first comma
                // is retried as a bare type name.
                int index = typename.IndexOf(",");
                if (index != -1)
                {
                    string realTypename = typename.Substring(0, index);
                    sectionHandlerType = Type.GetType(realTypename, false, true);
                }
            }
            if (sectionHandlerType != null)
                return Activator.CreateInstance(sectionHandlerType) as IConfigurationSectionHandler;
        }
        catch
        {
        }
        return null;
    }
    /// <summary>
    /// Returns false when the legacy section is absent, unreadable, or not a NameValueCollection,
    /// which lets the constructor try the other sources.
    /// </summary>
    private bool LoadLegacySection()
    {
        object sectionSetting = null;
        try
        {
            sectionSetting = ConfigurationManager.GetSection(LegacySectionName);// App.config
        }
        catch
        {
        }

        if (sectionSetting == null)
        {
            return false;
        }

        var ns = sectionSetting as NameValueCollection;
        if (ns != null)
        {
            // Each key is a start date and each value has the form
            // Name_Abbreviation_Symbol_Shortcuts. For "仮名_仮_Kana_1,K" this gives name 仮名,
            // abbreviation 仮, symbol Kana and shortcuts ["1","K"].
            Regex reg = new Regex(EraPattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            int count = ns.Keys.Count;
            int index = 0;
            DateTime[] startDates = new DateTime[count];
            int[] tempOrders = new int[count];
            string[] names = new string[count];
            string[] symbols = new string[count];
            string[] abbreviations = new string[count];
            string[][] idcodes = new string[count][];
            foreach (string k in ns.Keys)
            {
                string v = ns[k];
                if (!reg.IsMatch(v)) throw new XmlSchemaException("The value attribute must have the pattern like \"仮名_仮_Kana_1,K\"");
                var m = reg.Match(v);
                names[index] = m.Groups[NameGroup].Value;
                abbreviations[index] = m.Groups[AbbreviationGroup].Value;
                symbols[index] = m.Groups[SymbolGroup].Value;
                string codes = m.Groups[ShortcutsGroup].Value;
                string key = k;
                DateTime t;
                // The key must be exactly four-digit year, two-digit month and two-digit day
                // separated by single spaces, parsed with the invariant culture.
                if (DateTime.TryParseExact(key, "yyyy MM dd", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out t))
                    startDates[index] = t;
                else throw new XmlSchemaException("The start date value within the value attribute has an incorrect format. It must be \"yyyy MM dd\"");
                string[] ids = codes.Split(',');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (String.IsNullOrEmpty(ids[i]))
                        throw new FormatException($"The shortcut key should not be empty in {k}.");
                }
                idcodes[index] = ids;
                // Stores the current index and then increments it, so each slot records its own
                // original position.
                tempOrders[index] = index++;
            }

            // The sort, duplicate check and cycle-walking reorder below work exactly as in the
            // constructor.
            Array.Sort(startDates, tempOrders);

            for (int i = 1; i < count; i++)
            {
                if (startDates[i - 1] == startDates[i])
                {
                    throw new Exception("Two eras, " + names[tempOrders[i]] + " and " +
                        names[tempOrders[i - 1]] + " have the same start date.");
                }
            }

            for (int i = 0; i < count; i++)
            {
                if (tempOrders[i] != -1 && tempOrders[i] != i)
                {
                    index = i;
                    while (tempOrders[index] != i)
                    {
                        var sth = (object)names[index];
                        names[index] = names[tempOrders[index]];
                        names[tempOrders[index]] = sth as string;
                        sth = (object)symbols[index];
                        symbols[index] = symbols[tempOrders[index]];
                        symbols[tempOrders[index]] = sth as string;
                        sth = (object)abbreviations[index];
                        abbreviations[index] = abbreviations[tempOrders[index]];
                        abbreviations[tempOrders[index]] = sth as string;
                        sth = (object)idcodes[index];
                        idcodes[index] = idcodes[tempOrders[index]];
                        idcodes[tempOrders[index]] = sth as string[];
                        int k = index;
                        index = tempOrders[index];
                        tempOrders[k] = -1;
                    }
                    tempOrders[index] = -1;
                }
            }

            _hasEras = (names.Length != 0);
            _count = names.Length;
            _names = names;
            _abbreviations = abbreviations;
            _symbols = symbols;
            _startDates = startDates;
            _shortcuts = idcodes;
            return true;
        }

        return false;
    }
}
