/*
 * Adapts a WPF Binding into a DataField, so that spreadsheet cells read and write a data item's
 * value through the binding engine. The Binding setter stores the binding and drops the cached
 * value accessor. ValueAccessor then builds the accessor lazily from a clone of the binding with
 * validation switched on: a property-path accessor when Path is set, or an XPath accessor when
 * only XPath is set. GetValue and SetValue go through that accessor. A binding with neither Path
 * nor XPath returns the whole item and ignores writes. Validation errors raised by the accessor
 * become this field's ValidationError, which SetValue clears before each write.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using GrapeCity.Wpf.SpreadSheet.Xaml;

namespace GrapeCity.Wpf.SpreadSheet
{
    public class BindingDataField : DataField
    {
        Binding _binding;
        IBindingValueAccessor _valueAccessor;
       
        public Binding Binding
        {
            get
            {
                return _binding;
            }
            set
            {
                // CheckAttached throws once the field is attached, so the binding can only be
                // replaced while the field is detached.
                CheckAttached();
                if (value != _binding)
                {
                    _binding = value;
                    if (_binding != null)
                    {
                        // This changes the caller's own Binding instance, not a copy.
                        _binding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.Default;
                    }
                    // Clearing the cache makes the next ValueAccessor read rebuild the accessor
                    // from the new binding.
                    _valueAccessor = null;
                }
            }
        }
        IBindingValueAccessor ValueAccessor
        {
            get
            {
                if (_valueAccessor == null)
                {
                    // The accessor is built on a clone, so the validation flags below and the
                    // accessor's own rewrites of Source and Path never touch the user's Binding.
                    var binding = BindingHelper.CloneBinding(Binding);
                    binding.NotifyOnValidationError = true;
                    binding.ValidatesOnDataErrors = true;
                    binding.ValidatesOnExceptions = true;
                    // Path takes precedence over XPath. With neither, the accessor stays null and
                    // is retried on every read, but GetValue and SetValue never reach it in that
                    // case.
                    if (Binding.Path != null)
                    {
                        _valueAccessor = new PropertyPathBindingValueAccessor(binding);
                    }
                    else if (!string.IsNullOrEmpty(Binding.XPath))
                    {
                        _valueAccessor = new XPathBindingValueAccessor(binding);
                    }
                    if (_valueAccessor != null)
                    {
                        // The handler is subscribed once per accessor, since a rebuilt accessor
                        // comes only after the cache is cleared.
                        _valueAccessor.BindingValidationError += OnBindingValidationError;
                    }
                }
                return _valueAccessor;
            }
        }
        internal override bool CanGetValue(object dataItem)
        {
            if (Binding == null)
            {
                return false;
            }
            // OneWayToSource never flows from the item to the cell, so only that mode makes the
            // field unreadable.
            return Binding.Mode != BindingMode.OneWayToSource;
        }

        internal override object GetValue(object dataItem)
        {
            if (Binding == null)
            {
                return null;
            }
            if (dataItem == null)
            {
                return null;
            }
            
            // A binding with neither Path nor XPath binds the whole item, as an empty Property does
            // in PropertyDataField.
            return Binding.Path == null && string.IsNullOrEmpty(Binding.XPath) ? dataItem : ValueAccessor.GetValue(dataItem);
        }

        internal override bool CanSetValue(object dataItem)
        {
            // This also returns true for an XPath-only binding, because only Path is checked here.
            if (Binding == null || Binding.Path == null)
            {
                return true;
            }
            return Binding.Mode != BindingMode.OneTime && Binding.Mode != BindingMode.OneWay;
        }

        internal override void SetValue(object dataItem, object value)
        {
            if (Binding == null || (Binding.Path == null && string.IsNullOrEmpty(Binding.XPath)))
            {
                return;
            }

            // The previous error is cleared first, so after the write ValidationError holds only
            // an error raised by this write through OnBindingValidationError.
            ValidationError = null;

            ValueAccessor.SetValue(dataItem, value);
        }

        private void OnBindingValidationError(object sender, ValidationErrorEventArgs e)
        {
            // Only Added is handled; a Removed notification leaves the current ValidationError in
            // place.
            if (e.Action == ValidationErrorEventAction.Added)
            {
                ValidationError = new SpreadValidationError(e.Error.ErrorContent == null ? string.Empty : e.Error.ErrorContent.ToString(), e.Error.Exception, -1, -1);
            }
        }
    }
}
