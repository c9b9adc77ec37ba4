/*
 * Evaluates a property-path Binding against any data item through two proxy objects. The binding's
 * Source becomes a BindingDataObject whose SelectedObject is swapped to each item, and its target
 * is the Value or Text property of a BindingValueObject. The constructor rewrites the path to
 * start at SelectedObject, so Path "Price" becomes "SelectedObject.Price". Reads rebind the target
 * and return what the binding put into it. Writes rebind and then assign Value, so a binding whose
 * mode writes back carries the value to the item. Validation errors are reported through WPF's
 * Validation error events on the value proxy.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using GrapeCity.Wpf.SpreadSheet.Xaml;

namespace GrapeCity.Wpf.SpreadSheet
{

    class PropertyPathBindingValueAccessor : IBindingValueAccessor
    {
        public event EventHandler<ValidationErrorEventArgs> BindingValidationError
        {
            add
            {
                // WPF raises these events only for bindings with NotifyOnValidationError set,
                // which BindingDataField turns on.
                Validation.AddErrorHandler(_valueProxy, value);
            }
            remove
            {
                Validation.RemoveErrorHandler(_valueProxy, value);
            }
        }

        Binding _binding;
        BindingValueObject _valueProxy;
        BindingDataObject _dataContextProxy;
        static readonly string BingPathPrefix = "SelectedObject.";

        public PropertyPathBindingValueAccessor(Binding binding)
        {
            _dataContextProxy = new BindingDataObject();
            _valueProxy = new BindingValueObject();

            _binding = binding;
            // This changes the binding passed in, so it must not be shared; BindingDataField
            // passes a clone.
            _binding.Source = _dataContextProxy;
            _binding.Path = new PropertyPath(BingPathPrefix + _binding.Path.Path);
        }

        public object GetValue(object dataContext)
        {
            _dataContextProxy.SelectedObject = dataContext;
            // With a StringFormat the binding targets Text and the result is read from Text;
            // otherwise it targets Value. Clearing first drops the previous binding, so the value
            // read comes only from this item.
            if (string.IsNullOrEmpty(_binding.StringFormat))
            {
                _valueProxy.ClearValue(BindingValueObject.ValueProperty);
                BindingOperations.SetBinding(_valueProxy, BindingValueObject.ValueProperty, _binding);
                return _valueProxy.Value;
            }
            else
            {
                _valueProxy.ClearValue(BindingValueObject.TextProperty);
                BindingOperations.SetBinding(_valueProxy, BindingValueObject.TextProperty, _binding);
                return _valueProxy.Text;
            }
        }

        public void SetValue(object dataContext, object value)
        {
            _dataContextProxy.SelectedObject = dataContext;
            _valueProxy.ClearValue(BindingValueObject.ValueProperty);
            BindingOperations.SetBinding(_valueProxy, BindingValueObject.ValueProperty, _binding);
            // A null written to a non-nullable value-type property becomes that type's default;
            // for example, an int property receives 0.
            if (value == null)
            {
                // Removes the "SelectedObject." prefix to recover the user's own path.
                var t = GetPropertyType(dataContext, _binding.Path.Path.Substring(BingPathPrefix.Length));
                if (t != null && !TypeHelper.IsNullableType(t) && t.IsValueType)
                {
                    value = Activator.CreateInstance(t);
                }
            }
            _valueProxy.Value = value;
        }

        /// <summary>
        /// Walks each path segment through TypeHelper, unwrapping Nullable on intermediate steps
        /// only. For example, "Order.Total" on an item resolves Order's type and then Total's
        /// declared type. An empty path gives null.
        /// </summary>
        private Type GetPropertyType(object dataContext, string propertyName)
        {
            Type finalType = dataContext.GetType();
            if (!string.IsNullOrEmpty(propertyName))
            {
                PropertyInfo propInfo = null;
                List<string> properties = TypeHelper.SplitPropertyPath(propertyName);
                for (int k = 0; k < properties.Count; k++)
                {
                    object[] index;
                    propInfo = TypeHelper.GetPropertyOrIndexer(finalType, properties[k], out index);

                    // dig down for next iteration step
                    if (k < properties.Count - 1)
                    {
                        finalType = TypeHelper.GetNonNullableType(propInfo.PropertyType);
                    }
                    else
                    {
                        finalType = propInfo.PropertyType;
                    }
                }
                return finalType;
            }
            return null;
        }
    }
}
