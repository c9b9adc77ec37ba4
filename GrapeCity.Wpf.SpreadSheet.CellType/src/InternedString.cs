using System;
using System.Collections.Generic;
using GrapeCity.Wpf.SpreadSheet.CellType;

/// <summary>
/// A name stored as an index into a static table, so equal names compare by a single integer. Index
/// 0 is reserved for None.
/// </summary>
internal struct InternedString
{
    // Member variables
    private const int InitialCapacity = 1024;
    public readonly int Index;
    private static System.Collections.Hashtable _nameTable;
    private static List<string> _names;
    private static int _nextIndex;


    /// <summary>
    /// Create a new InternedString instance with the given index.
    /// </summary>
    /// <param name="index">Index</param>
    private InternedString(int index)
    {
        Index = index;
    }


    /// <summary>
    /// Identifier Name.
    /// </summary>
    public string Name
    {
        get
        {
            // Reads the shared list without taking the lock.
            return _names[Index];
        }
    }


    /// <summary>
    /// Check whether the instance has a known Id.
    /// (InternedString.None counts as false)
    /// </summary>
    public bool IsValid
    {
        get
        {
            return (Index != 0);
        }
    }
    #region Identifier generation

    /// <summary>
    /// Return an InternedString instance with a specified name
    /// </summary>
    /// <param name="name">Name</param>
    /// <returns>InternedString</returns>
    public static InternedString Intern(string name)
    {
        // A null name is interned the same as an empty string.
        if (name == null)
        {
            name = string.Empty;
        }
        // Looks up without a lock first; the lock is taken only when the name has to be added.
        object interned = _nameTable[name];
        if (interned == null)
        {
            // Not found (the look up was thread safe)
            lock (_nameTable)
            {
                // Confirm not found in a thread-safe way (using a lock)
                interned = _nameTable[name];
                if (interned == null)
                {
                    // Generate the identifier and keep track of its name
                    interned = new InternedString(_nextIndex++);
                    // The new name is appended at the position equal to its index, since indexes
                    // start at 1 after the reserved entry.
                    _names.Add(name);
                    // Allocate the given name
                    _nameTable[name] = interned;
                }
            }
        }
        return (InternedString)interned;
    }
    #endregion


    #region Equality Members


    /// <summary>
    /// Compare Identifier instances.
    /// </summary>
    /// <param name="other">The other InternedString instance to compare to.</param>
    /// <returns>Bool</returns>
    public override bool Equals(object other)
    {
        // Equality depends only on the index, which the table makes unique per name.
        return (other is InternedString && this.Index == ((InternedString)other).Index);
    }


    /// <summary>
    /// Get Identifier instance hash (used for hash tables).
    /// </summary>
    /// <returns>Hash code</returns>
    public override int GetHashCode()
    {
        return this.Index;
    }


    /// <summary>
    /// Compare InternedString instances, overload for == operator
    /// </summary>
    /// <param name="one">one</param>
    /// <param name="two">two</param>
    /// <returns>bool</returns>
    public static bool operator ==(InternedString one, InternedString two)
    {
        return one.Index == two.Index;
    }


    /// <summary>
    /// Compare InternedString instances, overload for != operator
    /// </summary>
    /// <param name="one">one</param>
    /// <param name="two">two</param>
    /// <returns>bool</returns>
    public static bool operator !=(InternedString one, InternedString two)
    {
        return !(one.Index == two.Index);
    }
    #endregion


    #region Helper Methods

    /// <summary>
    /// Output the Identifier name
    /// </summary>
    /// <returns>Name</returns>
    public override string ToString()
    {
        return this.Name;
    }


    /// <summary>
    /// Identifiers can implicitly act as their own name.
    /// </summary>
    /// <param name="identifier">The InternedString to represent as text</param>
    /// <returns>The InternedString name</returns>
    public static implicit operator string(InternedString identifier)
    {
        return identifier.Name;
    }
    #endregion
    #region Static Property Values


    /// <summary>
    /// An InternedString instance with no Id (Unknown Id).
    /// </summary>
    public static InternedString None;
    #endregion
    #region Constructor

    static InternedString()
    {
        // None has index 0, which maps to the placeholder name and makes IsValid false.
        InternedString.None = new InternedString();
        _nameTable = new System.Collections.Hashtable(InitialCapacity);
        _names = new List<string>(InitialCapacity);
        InternedString._nextIndex = 1;
        _names.Add("<Unknown>");
    }
    #endregion
}
