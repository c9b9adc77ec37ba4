/*
 * Evaluates an XPath Binding against a data item. Each call clones the stored binding, sets the
 * clone's Source to the item and binds it to a BindingValueObject's Value. For an XmlNode item
 * with no Path, the clone's Path becomes "/InnerText", so the node's text is read or written.
 * GetValue returns the value the binding produces; SetValue assigns Value after binding so the
 * binding can carry it back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using GrapeCity.Wpf.SpreadSheet.Xaml;

namespace GrapeCity.Wpf.SpreadSheet
{
    class XPathBindingValueAccessor : IBindingValueAccessor
    {
        public event EventHandler<ValidationErrorEventArgs> BindingValidationError
        {
            add
            {
                Validation.AddErrorHandler(_valueProxy, value);
            }
            remove
            {
                Validation.RemoveErrorHandler(_valueProxy, value);
            }
        }

        Binding _binding;
        BindingValueObject _valueProxy;
        public XPathBindingValueAccessor(Binding binding)
        {
            _binding = binding;
            _valueProxy = new BindingValueObject();
        }

        public object GetValue(object dataContext)
        {
           _valueProxy.ClearValue(BindingValueObject.ValueProperty);
            // A fresh clone per call leaves the stored binding untouched and gives each item its
            // own Source.
            var binding = BindingHelper.CloneBinding(_binding);
            binding.Source = dataContext;
            if (dataContext is XmlNode && binding.Path == null)
            {
                binding.Path = new PropertyPath("/InnerText");
            }
            BindingOperations.SetBinding(_valueProxy, BindingValueObject.ValueProperty, binding);
            return _valueProxy.Value;
        }

        public void SetValue(object dataContext, object value)
        {
            _valueProxy.ClearValue(BindingValueObject.ValueProperty);
            var binding = BindingHelper.CloneBinding(_binding);
            binding.Source = dataContext;
            if (dataContext is XmlNode && binding.Path == null)
            {
                binding.Path = new PropertyPath("/InnerText");
            }
            BindingOperations.SetBinding(_valueProxy, BindingValueObject.ValueProperty, binding);
            _valueProxy.Value = value;
        }
    }
}
