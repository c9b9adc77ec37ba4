    /*
     * Copies a WPF Binding so that the same settings can be applied to another target.
     */
    namespace GrapeCity.Wpf.SpreadSheet.Xaml
    {
        using System.Windows.Data;
        using System.Windows;

        class BindingHelper
        {
            /// <summary>
            /// A null binding gives null. Only the listed properties carry over; source-selecting
            /// ones such as Source, ElementName and RelativeSource keep their defaults.
            /// </summary>
            public static Binding CloneBinding(Binding binding)
            {
                if (binding == null)
                    return null;

                var ret = new Binding();
                ret.BindsDirectlyToSource = binding.BindsDirectlyToSource;
                ret.Converter = binding.Converter;
                ret.ConverterCulture = binding.ConverterCulture;
                ret.ConverterParameter = binding.ConverterParameter;
                ret.FallbackValue = binding.FallbackValue;
                ret.Mode = binding.Mode;
                ret.NotifyOnValidationError = binding.NotifyOnValidationError;
                ret.Path = binding.Path;
                ret.StringFormat = binding.StringFormat;
                ret.TargetNullValue = binding.TargetNullValue;
                ret.UpdateSourceTrigger = binding.UpdateSourceTrigger;
                ret.ValidatesOnDataErrors = binding.ValidatesOnDataErrors;
                ret.ValidatesOnExceptions = binding.ValidatesOnExceptions;
                ret.XPath = binding.XPath;

                // The copy is always synchronous, whatever the original set.
                ret.IsAsync = false;

                // Rules are added by reference, so the copy and the original share the same rule
                // instances.
                foreach (var item in binding.ValidationRules)
                {
                    ret.ValidationRules.Add(item);
                }

                return ret;
            }
        }
    }
