using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.Security;
using System.Xml;
using System.Xml.Schema;

/// <summary>
/// Section handler for add/remove/clear lists keyed on a single required attribute. It returns a
/// Hashtable that maps each key to a Hashtable of that element's converted attribute values.
/// </summary>
sealed class KeyedSectionHandler : IConfigurationSectionHandler
{
    private const string AddKeyword = "add";
    private const string RemoveKeyword = "remove";
    private const string ClearKeyword = "clear";

    private Hashtable _attributeInfoList;
    private string _keyAttr;
    #region Fields
    /// <summary>
    /// Describes one allowed attribute: its name, whether it is required or prohibited, and an
    /// optional converter applied to its string value.
    /// </summary>
    public class AttributeInfo
    {
        private string _name;
        private XmlSchemaUse _use;
        private TypeConverter _converter;
        /// <summary>Initializes an instance of the AttributeInfo class.</summary>
        /// <exception cref="ArgumentNullException">
        /// The name parameter is null or the empty string.
        /// </exception>
        public AttributeInfo(string name, XmlSchemaUse use) : this(name, use, null)
        {
        }

        /// <summary>Initializes an instance of the AttributeInfo class.</summary>
        /// <exception cref="ArgumentNullException">
        /// The name parameter is null or the empty string.
        /// </exception>
        public AttributeInfo(string name, XmlSchemaUse use, TypeConverter converter)
        {
            if (String.IsNullOrEmpty(name)) { throw new ArgumentNullException("name"); }

            _name = name;
            _use = use;
            _converter = converter;
        }

        /// <summary>Returns the name of the attribute.</summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>Returns the use declaration of the attribute.</summary>
        public XmlSchemaUse Use
        {
            get { return _use; }
        }

        /// <summary>Returns the type converter of the attribute.</summary>
        public TypeConverter Converter
        {
            get { return _converter; }
        }
    }
    #endregion

    #region Constructors
    /// <summary>Initializes an instance of the KeyedSectionHandler class.</summary>
    /// <param name="keyAttributeInfo"> Information for the key attribute.</param>
    /// <param name="additionalAttributeInfo">
    /// Array of additional attribute information.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// The keyAttributeInfo parameter is null.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// The keyAttributeInfo parameter does not have Use property of
    /// XmlSchemaUse.Required value.
    /// </exception>
    public KeyedSectionHandler(AttributeInfo keyAttributeInfo, AttributeInfo[] additionalAttributeInfo)
    {
        if (keyAttributeInfo == null) { throw new ArgumentNullException("keyAttributeInfo"); }
        // The key must always be present, or an add or remove element could not be located in the
        // dictionary.
        if (keyAttributeInfo.Use != XmlSchemaUse.Required)
        {
            throw new ArgumentException("As a key, the use property of the keyAttributeInfo must be XmlSchemaUse.Required.");
        }

        if (additionalAttributeInfo == null) { additionalAttributeInfo = new AttributeInfo[0]; }

        _attributeInfoList = new Hashtable();
        for (int i = 0; i < additionalAttributeInfo.Length; i++)
        {
            _attributeInfoList[additionalAttributeInfo[i].Name] = additionalAttributeInfo[i];
        }
        // Written after the additional attributes, so the key's info wins if one of them shares
        // its name.
        _attributeInfoList[keyAttributeInfo.Name] = keyAttributeInfo;

        _keyAttr = keyAttributeInfo.Name;
    }
    #endregion

    #region IConfigurationSectionHandler Members
    /// <summary>Creates the dictionary information.</summary>
    /// <remarks>
    /// The configuration system calls the Create
    /// method when building dictionary information used at run time by an
    /// application.
    /// </remarks>
    /// <param name="parent">Whatever object returned for the  parent section.</param>
    /// <param name="configContext">Unused.</param>
    /// <param name="section">The XmlNode that contains the configuration information from the configuration file.</param>
    /// <exception cref="XmlSchemaException">The node has invalidated value.</exception>
    public object Create(object parent, object configContext, XmlNode section)
    {
        // Copies the parent's dictionary so that entries inherited from a parent config file can
        // be changed here without changing the parent. A null parent starts empty.
        if (section == null) { return null; }
        IDictionary currentData;
        {
            var temp = parent as IDictionary;
            currentData = temp != null ? new Hashtable(temp) : new Hashtable();
        }

        var attributesList = _attributeInfoList;

        var keyAttrList = new Hashtable();
        // A remove element may carry only the key attribute.
        keyAttrList.Add(_keyAttr, _attributeInfoList[_keyAttr]);

        Hashtable clearAttrList = null;

        for (int i = 0; i < section.ChildNodes.Count; i++)
        {
            if (section.ChildNodes[i].NodeType == XmlNodeType.Element)
            {
                // Elements must be empty. Text or child elements are rejected, while comments and
                // whitespace between elements are skipped.
                if (section.ChildNodes[i].HasChildNodes)
                { throw new XmlSchemaException("The element " + section.ChildNodes[i].Name + " should not have any content.", null); }
                var nodeName = section.ChildNodes[i].Name;
                switch (nodeName)
                {
                    case AddKeyword:
                        var addAttributes = _checkAttribute(section.ChildNodes[i], attributesList);
                        // A duplicate key replaces the earlier entry; later elements override
                        // earlier ones.
                        currentData[addAttributes[_keyAttr]] = addAttributes;
                        break;
                    case RemoveKeyword:
                        var removeAttributes = _checkAttribute(section.ChildNodes[i], keyAttrList);
                        currentData.Remove(removeAttributes[_keyAttr]);
                        break;
                    case ClearKeyword:
                        // The null list means clear accepts no attributes at all.
                        var clearAttributes = _checkAttribute(section.ChildNodes[i], clearAttrList);
                        currentData.Clear();
                        break;
                    default:
                        throw new XmlSchemaException("Invalidated element: " + section.ChildNodes[i].Name + " .", null);
                }
            }
        }

        return currentData;
    }

    /// <summary>
    /// Validates a node's attributes against the allowed list and converts them. A null list
    /// rejects any attribute. A required attribute that is missing throws after all present ones
    /// have been checked.
    /// </summary>
    private Hashtable _checkAttribute(XmlNode node, Hashtable keyword)
    {
        var newData = new Hashtable();
        foreach (XmlAttribute xa in node.Attributes)
        {
            if (keyword == null || !keyword.Contains(xa.Name))
            {
                throw new XmlSchemaException("The " + node.Name + " element should not include the " + xa.Name + " attribute.", null);
            }
            var attrInfo = (AttributeInfo)keyword[xa.Name];
            if (attrInfo.Use == XmlSchemaUse.Prohibited)
            {
                throw new XmlSchemaException("The " + xa.Name + " attribute is prohibited in the" + node.Name + " element.", null);
            }
            var value = (object)xa.Value;
            // A converter that cannot read strings leaves the raw string value in place.
            if (attrInfo.Converter != null && attrInfo.Converter.CanConvertFrom(typeof(string)))
            {
                try
                {
                    value = attrInfo.Converter.ConvertFrom(value);
                }
                catch (Exception ex)
                {
                    throw new XmlSchemaException("The value of the " + xa.Name + " attribute is not right in the" + node.Name + " element.", ex);
                }
            }
            newData[xa.Name] = value;
        }

        if (keyword != null)
        {
            foreach (AttributeInfo ai in keyword.Values)
            {
                if (ai.Use == XmlSchemaUse.Required && !newData.Contains(ai.Name))
                {
                    throw new XmlSchemaException("The " + node.Name + " element must include the " + ai.Name + " attribute.", null);
                }
            }
        }

        return newData;
    }
}
#endregion
