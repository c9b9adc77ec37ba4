/*
 * Parses an XML description of named formats into FormatSetting objects, and builds sample text
 * from them. A formatSettings root holds definitions and samples sections. In both sections each
 * child element's name keys one FormatSetting in a shared dictionary, so a definition and the
 * samples with the same element name end up in the same object. The loaders are nested readers
 * over one forward-only XmlReader: each reads its element's children until it meets that element's
 * end tag, so the caller's loop carries on with the next sibling. Where a fixed element or
 * attribute name is expected, any other name throws XmlSchemaException.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Xml.Schema;

namespace GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog
{
    public class FormatSetting
    {
        /// <summary>
        /// Tag names are compared exactly, and case-sensitively, against reader.Name.
        /// </summary>
        private const string FormatSettingsTag = "formatSettings";
        private const string DefinitionsTag = "definitions";
        private const string SamplesTag = "samples";
        private const string DescriptionTag = "description";
        private const string ItemTag = "item";
        private const string GroupTag = "group";
        private const string KeywordsTag = "keywords";
        private const string HolderTag = "holder";
        private const string ReplaceAllTag = "replaceAll";
        /// <summary>
        /// Used when an item has no holder attribute; PatternItemClickHandler replaces every
        /// occurrence of it in Keywords with the editor's text.
        /// </summary>
        public const string DEFAULT_HOLDER = "*";
        /// <summary>
        /// Stays null until the samples section has an element with this setting's name; each
        /// sample keeps a reference back to this object.
        /// </summary>
        public List<FormatSample> Samples;
        /// <summary>
        /// Null when only samples were given for this name; FormatSample.GetText then falls back to
        /// name=value output.
        /// </summary>
        public FormatDefinition Definition;

        /// <summary>
        /// The reader is closed in the finally block, so it is released even when parsing throws
        /// XmlSchemaException.
        /// </summary>
        public static FormatSetting[] Parse(string xmlFormatSetting)
        {
            // read the xml format setting
            StringReader stringReader = new StringReader(xmlFormatSetting);
            XmlReader reader = new XmlTextReader(stringReader) { DtdProcessing = DtdProcessing.Prohibit };
            try
            {
                return Parse(reader);
            }
            finally
            {
                reader.Close();
            }
        }

        public static FormatSetting[] Parse(Stream xmlFormatSetting)
        {
            // read the xml format setting
            XmlReader reader = XmlReader.Create(xmlFormatSetting);
            try
            {
                return Parse(reader);
            }
            finally
            {
                reader.Close();
            }
        }
        /// <summary>
        /// The root element must be formatSettings; any other element seen at the outer level
        /// throws.
        /// </summary>
        public static FormatSetting[] Parse(XmlReader reader)
        {
            // Keyed by the child element name under definitions or samples, so same-named entries
            // from both sections merge into one FormatSetting.
            Dictionary<string, FormatSetting> result = new Dictionary<string, FormatSetting>();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == FormatSettingsTag)
                    {
                        while (reader.Read())
                        {
                            // This end tag belongs to formatSettings itself, because the
                            // definitions and samples loops below consume their own end tags.
                            if (reader.NodeType == XmlNodeType.EndElement)
                                break;
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                if (reader.Name == DefinitionsTag)
                                {
                                    while (reader.Read())
                                    {
                                        if (reader.NodeType == XmlNodeType.EndElement)
                                            break;
                                        if (reader.NodeType == XmlNodeType.Element)
                                        {
                                            // A repeated definition name reuses the same
                                            // FormatDefinition, so LoadDefinitionData overwrites
                                            // its Name and Description and merges pattern
                                            // definitions by name.
                                            if (!result.ContainsKey(reader.Name))
                                                result.Add(reader.Name, new FormatSetting());
                                            FormatSetting setting = result[reader.Name];
                                            if (setting.Definition == null)
                                                setting.Definition = new FormatDefinition();
                                            LoadDefinitionData(reader, setting.Definition);
                                        }
                                    }
                                }
                                else if (reader.Name == SamplesTag)
                                {
                                    while (reader.Read())
                                    {
                                        if (reader.NodeType == XmlNodeType.EndElement)
                                            break;
                                        if (reader.NodeType == XmlNodeType.Element)
                                        {
                                            if (!result.ContainsKey(reader.Name))
                                                result.Add(reader.Name, new FormatSetting());
                                            FormatSetting setting = result[reader.Name];
                                            if (setting.Samples == null)
                                                setting.Samples = new List<FormatSample>();

                                            // The owner link lets GetText order this sample's
                                            // values by the setting's pattern definitions.
                                            FormatSample sample = new FormatSample(setting);
                                            LoadSampleData(reader, sample);

                                            setting.Samples.Add(sample);
                                        }
                                    }
                                }
                                else
                                {
                                    // Any child of formatSettings other than definitions or
                                    // samples is rejected.
                                    throw new XmlSchemaException();
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new XmlSchemaException();
                    }
                }
            }

            // One entry per distinct name: a setting may have only a Definition, only Samples, or
            // both.
            FormatSetting[] fss = new FormatSetting[result.Count];
            result.Values.CopyTo(fss, 0);
            return fss;
        }
        private static void LoadDefinitionData(XmlReader reader, FormatDefinition definition)
        {
            // The name has to be read before moving to the attributes, because while the reader is
            // on an attribute, reader.Name returns the attribute's name.
            definition.Name = reader.Name;
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (reader.Name == DescriptionTag)
                    {
                        definition.Description = reader.Value;
                    }
                    else
                    {
                        throw new XmlSchemaException();
                    }
                }
                while (reader.MoveToNextAttribute());
                // Returning to the element is needed so that IsEmptyElement and the next Read act
                // on the element rather than on its last attribute.
                reader.MoveToElement();
            }
            // A self-closing definition has no end tag, so the loop below would otherwise read on
            // into its siblings.
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (definition.PatternDefinitions == null)
                        definition.PatternDefinitions = new List<PatternDefinition>();
                    // Each child element is one pattern definition; the loop stops at this
                    // definition's end tag.
                    LoadPatternDefinitionData(reader, definition.PatternDefinitions);
                }
            }
        }

        private static void LoadPatternDefinitionData(XmlReader reader, List<PatternDefinition> patternDefinitions)
        {
            // Pattern definitions are matched by element name with a linear search, so a repeated
            // pattern element adds to the existing entry instead of creating a second one.
            int patternDefinitionIndex = -1;
            if (patternDefinitions != null)
            {
                for (int i = 0; i < patternDefinitions.Count; i++)
                {
                    if (patternDefinitions[i].Name == reader.Name)
                    {
                        patternDefinitionIndex = i;
                        break;
                    }
                }
            }
            if (patternDefinitionIndex == -1)
            {
                patternDefinitionIndex = patternDefinitions.Count;
                patternDefinitions.Add(new PatternDefinition());
                patternDefinitions[patternDefinitionIndex].Name = reader.Name;
            }
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (reader.Name == DescriptionTag)
                    {
                        patternDefinitions[patternDefinitionIndex].Description = reader.Value;
                    }
                    else
                    {
                        throw new XmlSchemaException();
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
            // The lists are created only once, so a merged pattern keeps the items of earlier
            // elements, and the new groups index into the combined list.
            if (patternDefinitions[patternDefinitionIndex].Groups == null)
                patternDefinitions[patternDefinitionIndex].Groups = new List<PatternItemGroup>();
            if (patternDefinitions[patternDefinitionIndex].Items == null)
                patternDefinitions[patternDefinitionIndex].Items = new List<PatternItem>();
            LoadItemDefinitionData(reader,
                patternDefinitions[patternDefinitionIndex].Items,
                patternDefinitions[patternDefinitionIndex].Groups);
        }

        /// <summary>
        /// Items at every nesting depth go into one flat list, while groups record inclusive index
        /// ranges into it; each recursive call handles one level of groups.
        /// </summary>
        private static void LoadItemDefinitionData(XmlReader reader, List<PatternItem> items, List<PatternItemGroup> itemGroups)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == ItemTag)
                    {
                        items.Add(LoadItem(reader));
                    }
                    else if (reader.Name == GroupTag)
                    {
                        PatternItemGroup group = new PatternItemGroup();
                        itemGroups.Add(group);

                        if (reader.MoveToFirstAttribute())
                        {
                            do
                            {
                                if (reader.Name == DescriptionTag)
                                {
                                    group.Description = reader.Value;
                                }
                                else
                                {
                                    throw new XmlSchemaException();
                                }
                            }
                            while (reader.MoveToNextAttribute());
                            reader.MoveToElement();
                        }

                        // Example: with 2 items already loaded and 3 items inside the group
                        // (directly or in sub-groups), StartItemIndex is 2 and EndItemIndex is 4;
                        // an empty group ends with EndItemIndex one less than StartItemIndex.
                        group.StartItemIndex = items.Count;
                        group.SubGroups = new List<PatternItemGroup>();
                        // Nested items go into the shared items list, while nested groups go into
                        // this group's SubGroups; a self-closing group has no end tag, so it is
                        // not read further.
                        if (!reader.IsEmptyElement)
                            LoadItemDefinitionData(reader, items, group.SubGroups);
                        group.EndItemIndex = items.Count - 1;
                    }
                    else
                    {
                        throw new XmlSchemaException();
                    }
                }
            }
        }

        private static PatternItem LoadItem(XmlReader reader)
        {
            PatternItem item = new PatternItem();
            // These defaults apply when the holder or replaceAll attribute is absent.
            item.Holder = DEFAULT_HOLDER;
            item.ReplaceAll = false;
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (reader.Name == DescriptionTag)
                    {
                        item.Description = reader.Value;
                    }
                    else if (reader.Name == KeywordsTag)
                    {
                        item.Keywords = reader.Value;
                    }
                    else if (reader.Name == HolderTag)
                    {
                        item.Holder = reader.Value;
                    }
                    else if (reader.Name == ReplaceAllTag)
                    {
                        // ReadContentAsBoolean accepts the xs:boolean forms true, false, 1 and 0,
                        // and throws on any other value.
                        item.ReplaceAll = reader.ReadContentAsBoolean();
                    }
                    else
                    {
                        throw new XmlSchemaException();
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
            // keywords and description are required on every item.
            if (item.Keywords == null || item.Description == null)
            {
                throw new XmlSchemaException();
            }
            // An item may hold text or comments, which are skipped, but no child element; the loop
            // ends at the item's end tag.
            if (!reader.IsEmptyElement)
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement)
                        break;
                    if (reader.NodeType == XmlNodeType.Element)
                        throw new XmlSchemaException();
                }
            }

            return item;
        }

        /// <summary>
        /// The sample element's children are pattern names, and the text of each child is that
        /// pattern's value.
        /// </summary>
        private static void LoadSampleData(XmlReader reader, FormatSample sample)
        {
            // Any earlier lists are replaced, so PatternNames and PatternValues always start empty
            // and stay the same length.
            sample.PatternNames = new List<string>();
            sample.PatternValues = new List<string>();
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (reader.Name == DescriptionTag)
                    {
                        sample.Description = reader.Value;
                    }
                    else
                    {
                        throw new XmlSchemaException();
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string name = reader.Name;
                    // A child that is self-closing, or that holds no Text node, never enters
                    // PatternNames.
                    if (!reader.IsEmptyElement)
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.EndElement)
                                break;
                            // Only Text nodes are recorded, so a value written as a CDATA section
                            // is not picked up.
                            if (reader.NodeType == XmlNodeType.Text)
                            {
                                int index = sample.PatternNames.IndexOf(name);
                                // A repeated pattern name overwrites the earlier value but keeps
                                // its first position, e.g. <A>1</A><B>2</B><A>3</A> gives names
                                // [A, B] and values [3, 2].
                                if (index == -1)
                                {
                                    sample.PatternNames.Add(name);
                                    sample.PatternValues.Add(reader.Value);
                                }
                                else
                                {
                                    sample.PatternValues[index] = reader.Value;
                                }
                            }
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                throw new XmlSchemaException();
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// One sample of a format; PatternNames and PatternValues are parallel lists pairing each
    /// pattern name with its value.
    /// </summary>
    public class FormatSample
    {
        private FormatSetting _owner;
        public List<string> PatternNames;
        public List<string> PatternValues;

        public string Description;

        public FormatSetting Owner
        {
            get { return _owner; }
        }

        public FormatSample(FormatSetting owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Joins the sample's values into display text, ordered by the owner's pattern definitions
        /// when there are any.
        /// </summary>
        public string GetText()
        {
            // Taken from the current thread's culture, so the output differs by culture, e.g. a
            // comma under en-US.
            string listSeparator = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
            string text = string.Empty;
            if (PatternNames == null || PatternValues == null)
                return text;
            if(Owner==null
                || Owner.Definition==null
                ||Owner.Definition.PatternDefinitions==null)
            {
                // Stops at the shorter list; e.g. names [A, B] with values [x, y] give A=x,B=y
                // when the separator is a comma.
                for (int i = 0; i < PatternNames.Count && i < PatternValues.Count; i++)
                {
                    if (text != string.Empty)
                        text += listSeparator;
                    text += PatternNames[i] + "=" + PatternValues[i];
                }
            }
            else
            {
                // semicolonCount holds the separators owed, and they are written only when a later
                // value appears. With definitions [A, B, C] and a comma separator: A=x and C=z
                // give x,,z; only C gives ,,z; only A gives x. Sample names that are not in the
                // definitions are dropped.
                int semicolonCount = 0;
                for (int index = 0; index < Owner.Definition.PatternDefinitions.Count; index++)
                {
                    int i = PatternNames.IndexOf(Owner.Definition.PatternDefinitions[index].Name);
                    if (i != -1)
                    {
                        while (semicolonCount > 0)
                        {
                            text += listSeparator;
                            semicolonCount--;
                        }
                        text += PatternValues[i];
                    }
                    semicolonCount++;
                }
            }
            return text;
        }
    }

    /// <summary>
    /// Parsed from one child of definitions; Name is that element's name.
    /// </summary>
    public class FormatDefinition
    {
        public List<PatternDefinition> PatternDefinitions;
        public string Name;
        public string Description;
    }

    /// <summary>
    /// Items lists every item of the pattern, grouped or not, in document order; Groups holds the
    /// top-level groups, which index into Items.
    /// </summary>
    public class PatternDefinition
    {
        public string Name;
        public List<PatternItem> Items;
        public List<PatternItemGroup> Groups;
        public string Description;
    }

    /// <summary>
    /// Keywords is a template whose Holder occurrences are replaced with editor text; ReplaceAll
    /// chooses the whole text over the selection.
    /// </summary>
    public class PatternItem
    {
        public string Keywords;
        public string Holder;
        public bool ReplaceAll;
        public string Description;
    }

    /// <summary>
    /// StartItemIndex and EndItemIndex are inclusive positions in the owning PatternDefinition's
    /// Items; SubGroups index into the same list.
    /// </summary>
    public class PatternItemGroup
    {
        public int StartItemIndex;
        public int EndItemIndex;
        public List<PatternItemGroup> SubGroups;
        public string Description;
    }
}
