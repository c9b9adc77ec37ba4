using System;

/// <summary>
/// Holds an owner, a property type and a name; none of the arguments are checked for null.
/// </summary>
internal class PropertyBinding
{
    private NamedType _owner;
    private Type _propertyType;
    private string _name;

    /// <summary>
    /// Create a new instance of PropertyBinding
    /// </summary>
    /// <param name="owner">The owner</param>
    /// <param name="propertyType">The property type</param>
    /// <param name="name">The property name</param>
    public PropertyBinding(NamedType owner, Type propertyType, string name)
    {
        _owner = owner;
        _propertyType = propertyType;
        _name = name;
    }


    /// <summary>
    /// Get the owner.
    /// </summary>
    public NamedType Owner
    {
        get
        {
            return _owner;
        }
    }

    public Type PropertyType
    {
        get
        {
            return _propertyType;
        }
    }


    /// <summary>
    /// Get the property name.
    /// </summary>
    public string Name
    {
        get
        {
            return _name;
        }
    }
}
