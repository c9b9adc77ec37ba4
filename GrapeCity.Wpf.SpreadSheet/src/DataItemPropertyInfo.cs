/*
 * Pairs a property name and type with either a reflected PropertyInfo or a component-model
 * PropertyDescriptor, depending on the constructor used; the other member stays null.
 * PropertyDataField builds one to ask TypeHelper whether a property is read-only.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace GrapeCity.Wpf.SpreadSheet
{
    class DataItemPropertyInfo
    {
        public DataItemPropertyInfo(string name, Type propertyType, PropertyInfo propertyInfo)
        {
            Name = name;
            PropertyInfo = propertyInfo;
            Type = propertyType;
        }
        public PropertyInfo PropertyInfo { get; private set; }
        public string Name { get; private set; }
        public Type Type { get; private set; }
        public PropertyDescriptor PropertyDescriptor { get; private set; }
        public DataItemPropertyInfo(string name, Type propertyType, PropertyDescriptor propertyDescriptor)
        {
            Name = name;
            PropertyDescriptor = propertyDescriptor;
            Type = propertyType;
        }
    }
}
