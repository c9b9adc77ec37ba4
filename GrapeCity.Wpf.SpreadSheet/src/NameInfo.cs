/*
 * Wraps one workbook defined name. Until it is linked to an IName, Name, RefersTo, Comment, Scope
 * and Visible live in local fields; once linked, reads and writes go to the IName. Setting Name or
 * RefersTo calls CreateName, which creates the workbook name only when both strings are non-empty
 * and _spread is set, so the two can be assigned in either order. Once the name exists, Scope can
 * no longer change.
 */
using GrapeCity.Spreadsheet;
using System;
using System.ComponentModel;

namespace GrapeCity.Wpf.SpreadSheet
{
    /// <summary>
    /// Represents a name (sheet scope or book scope) 
    /// </summary>
    public sealed class NameInfo
    {
        /// <summary>
        /// The define name.
        /// </summary>
        internal IName _definedName;
        /// <summary>
        /// These local values are used while _definedName is null. After a write through the IName,
        /// the Name and RefersTo setters refresh them from it.
        /// </summary>
        private string _name;
        private string _refersTo;
        private string _comment;
        private string _scope;
        private bool _visible;
        /// <summary>
        /// The owning collection sets this on insert and clears it on remove. CreateName creates
        /// nothing while it is null.
        /// </summary>
        internal BelnoRex _spread;

        /// <summary>
        /// Initializes a new instance of the NameInfo class.
        /// </summary>
        public NameInfo()
        {
            // A new detached name defaults to visible, and CreateName copies this flag onto the
            // IName it creates.
            _visible = true;
        }

        /// <summary>
        /// Initializes a new instance of the NameInfo class.
        /// </summary>
        /// <param name="name">The name.</param>
        internal NameInfo(IName name)
        {
            _definedName = name;
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get
            {
                if (_definedName != null)
                {
                    return _definedName.Name;
                }
                return _name;
            }
            set
            {
                if (_definedName != null)
                {
                    _definedName.Name = value;
                    // Reads the name back from the IName instead of storing value, so _name holds
                    // what the workbook kept.
                    _name = _definedName.Name;
                }
                else
                {
                    // Null or empty names are rejected only while detached; once attached, the
                    // value goes straight to the IName.
                    if (String.IsNullOrEmpty(value))
                    {
                        throw new ArgumentNullException();
                    }
                    _name = value;
                    // Creates the workbook name if RefersTo and _spread are already set; otherwise
                    // nothing is created yet and creation waits for a later RefersTo set or for
                    // the collection.
                    CreateName();
                }
            }
        }

        /// <summary>
        /// Returns the existing IName, or creates one when Name, RefersTo and _spread are all
        /// available; otherwise it returns null. An empty Scope, or a Scope whose sheet is not an
        /// IWorksheet, leaves ws null, so the name is added at book level.
        /// </summary>
        internal IName CreateName() 
        {
            if (_definedName != null)
            {
                return _definedName;
            }
            if (!string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(RefersTo) && _spread != null)
            {
                IWorksheet ws = string.IsNullOrEmpty(Scope) ? null : _spread.WorkbookInternal.Sheets[Scope] as IWorksheet;
                // Looks for a name with the same text in the same scope before adding one.
                IName definedName = _spread.WorkbookInternal.Names[_name, ws];
                if (definedName == null)
                {
                    if (ws == null)
                    {
                        _definedName = _spread.WorkbookInternal.Names.Add(_name, RefersTo, Comment);
                    }
                    else
                    {
                        _definedName = ws.Names.Add(_name, RefersTo, Comment);
                    }

                    // Applies the visibility chosen before creation to the new IName.
                    _definedName.Visible = _visible;
                }
                else
                {
                    // On a name clash _definedName stays null, so the item remains detached.
                    throw new ArgumentException();
                }
            }

            return _definedName;
        }

        /// <summary>
        /// Gets or sets the refers to.
        /// </summary>
        public string RefersTo
        {
            get
            {
                if (_definedName != null)
                {
                    // Reads and writes both pass 0, 0 as arguments, so a value set here is read
                    // back the same way.
                    return _definedName.GetRefersTo(0, 0);
                }
                return _refersTo;
            }
            set
            {
                if (_definedName != null)
                {
                    _definedName.SetRefersTo(0, 0, value);
                    _refersTo = _definedName.GetRefersTo(0, 0);
                }
                else
                {
                    _refersTo = value;
                    // As with Name, this creates the workbook name only if Name and _spread are
                    // already set.
                    CreateName();
                }
            }
        }

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        public string Comment
        {
            get
            {
                if (_definedName != null)
                {
                    return _definedName.Comment;
                }
                return _comment;
            }
            // Unlike Name, the comment is also kept locally when attached. Before creation it
            // reaches the workbook only through the Add call in CreateName.
            set
            {
                if (_definedName != null)
                {
                    _definedName.Comment = value;
                }
                _comment = value;
            }
        }

        /// <summary>
        /// Gets or sets the scope.
        /// </summary>
        [Browsable(false)]
        public string Scope
        {
            get
            {
                if (_definedName != null)
                {
                    if (_definedName.Worksheet != null)
                    {
                        return _definedName.Worksheet.Name;
                    }
                    // An attached book-level name reports an empty string. A detached name returns
                    // _scope, which may be null.
                    return "";
                }
                return _scope;
            }
            set
            {
                // Once the IName exists, writes are ignored without an error.
                if (_definedName == null)
                {
                    _scope = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the name is visible.
        /// </summary>
        public bool Visible
        {
            get
            {
                if (_definedName != null)
                {
                    return _definedName.Visible;
                }
                return _visible;
            }
            set 
            {
                if (_definedName != null)
                {
                    _definedName.Visible = value;
                }
                _visible = value;
            }
        }
    }
}
