/*
 * Selector condition that matches calendar items whose property, named by Property, equals Value.
 * On the first MatchesStyle it binds TargetProperty to a private copy of the item, using Property
 * as the path. Later calls copy the new item's state into that copy, refresh the binding and
 * compare the bound value with Value. When the types differ, the comparison first parses enum
 * names from strings and otherwise converts between types through the value's TypeConverter.
 * ClearBinding discards the binding so the next call builds it again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors;

public class PropertyCondition : SelectorCondition
{
    private string _Property;

    private object _Value;

    private Binding _Binding;

    private BindingExpressionBase _BindingExpression;

    private object _Source;

    /// <summary>
    /// True once ApplyBinding has run for the current kind of item.
    /// </summary>
    private bool _flag;

    /// <summary>
    /// Type used in place of a null value's type during comparison.
    /// </summary>
    private static readonly Type _targetType = typeof(object);

    /// <summary>
    /// Registered with owner type SelectorCondition. It is the binding target that receives the
    /// current value of the bound property.
    /// </summary>
    internal static readonly DependencyProperty TargetProperty = DependencyProperty.Register("TargetProperty", typeof(object), typeof(SelectorCondition), new PropertyMetadata(null));

    public string Property
    {
        get
        {
            return _Property;
        }
        set
        {
            _Property = value;
        }
    }

    private bool ShouldSerializeProperty()
    {
        return Property != null;
    }

    public object Value
    {
        get
        {
            return _Value;
        }
        set
        {
            _Value = value;
        }
    }

    private bool ShouldSerializeValue()
    {
        return Value != null;
    }

    /// <summary>
    /// Binds to a private copy rather than the item itself, so one binding can be reused for many
    /// items by overwriting the copy.
    /// </summary>
    internal void ApplyBinding(object value)
    {
        _Binding = new Binding();
        _Binding.Path = new PropertyPath(Property, new object[0]);
        _Binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
        _Binding.Mode = BindingMode.TwoWay;
        if (value is DayInfo)
        {
            // The placeholder date is overwritten at once by the clone below.
            _Source = new DayInfo(DateTime.Now);
            _CloneDayInfo(_Source as DayInfo, value as DayInfo);
        }
        else if (value is WeekTitleInfo)
        {
            _Source = new WeekTitleInfo(System.DayOfWeek.Sunday);
            _CloneWeekTitleInfo(_Source as WeekTitleInfo, value as WeekTitleInfo);
        }
        _Binding.Source = _Source;
        _BindingExpression = BindingOperations.SetBinding(this, TargetProperty, _Binding);
    }

    internal bool Matches()
    {
        if (_BindingExpression != null)
        {
            // Pulls the value from the source copy, which MatchesStyle has just overwritten, into
            // TargetProperty before reading it.
            _BindingExpression.UpdateTarget();
            bool result = false;
            object value = GetValue(TargetProperty);
            var tt = ((value != null) ? value.GetType() : _targetType);
            object conditionValue = Value;
            var vt = ((conditionValue != null) ? conditionValue.GetType() : _targetType);
            // Condition values written as strings are parsed as enum names of the bound type. For
            // example, a DayOfWeek value with Value "Monday" becomes DayOfWeek.Monday. The parse
            // is case-sensitive, and a failed parse counts as no match.
            if (tt.IsEnum && conditionValue is string)
            {
                try
                {
                    conditionValue = Enum.Parse(tt, (string)conditionValue);
                    vt = tt;
                }
                catch
                {
                    return false;
                }
            }
            if (vt.Equals(tt))
            {
                result = _CompareEquals(value, conditionValue);
            }
            else
            {
                result = _Compare(value, conditionValue);
            }
            return result;
        }
        return false;
    }

    private bool _CompareEquals(object value1, object value2)
    {
        // An IComparable value is compared with CompareTo. Otherwise, two nulls are equal and
        // anything else falls back to Equals.
        IComparable comparable = value1 as IComparable;
        if (comparable != null)
        {
            return comparable.CompareTo(value2) == 0;
        }
        if (value1 == null)
        {
            return value2 == null;
        }
        return value1.Equals(value2);
    }

    private bool _Compare(object value1, object value2)
    {
        Type type = value1?.GetType() ?? _targetType;
        Type type2 = value2?.GetType() ?? _targetType;
        // Uses the converter for the bound value's type. For an int value 5 and a condition "5",
        // Int32Converter converts "5" to 5 and the values compare equal.
        TypeConverter converter = TypeDescriptor.GetConverter(type);
        if (converter != null)
        {
            if (converter.CanConvertFrom(type2))
            {
                try
                {
                    return _CompareEquals(value1, converter.ConvertFrom(value2));
                }
                catch
                {
                }
            }
            // If converting the condition value fails, the bound value is converted to the
            // condition's type and compared in that direction.
            if (converter.CanConvertTo(type2))
            {
                try
                {
                    return _CompareEquals(converter.ConvertTo(value1, type2), value2);
                }
                catch
                {
                }
            }
            return true;
        }
        if (value2 is IConvertible convertible)
        {
            try
            {
                object converted = convertible.ToType(type, System.Globalization.CultureInfo.InvariantCulture);
                if (converted != null)
                {
                    return _CompareEquals(value1, converted);
                }
            }
            catch
            {
            }
        }
        return true;
    }

    /// <summary>
    /// Resets the state so that the next MatchesStyle builds a new copy and binding.
    /// </summary>
    internal void ClearBinding()
    {
        ClearValue(TargetProperty);
        _Binding = null;
        _BindingExpression = null;
        _flag = false;
    }

    internal override bool MatchesStyle(object item, Style targetStyle)
    {
        bool result;
        if (!_flag)
        {
            _flag = true;
            ApplyBinding(item);
        }
        else
        {
            DayInfo day = item as DayInfo;
            WeekTitleInfo weekTitle = item as WeekTitleInfo;
            bool sourceKindChanged = false;
            // Items of the same kind as the copy are cloned into it, so the existing binding sees
            // their state.
            if (day != null)
            {
                if (_Source is DayInfo sourceDay)
                {
                    _CloneDayInfo(sourceDay, day);
                }
                else
                {
                    sourceKindChanged = true;
                }
            }
            else if (weekTitle != null)
            {
                if (_Source is WeekTitleInfo sourceWeekTitle)
                {
                    _CloneWeekTitleInfo(sourceWeekTitle, weekTitle);
                }
                else
                {
                    sourceKindChanged = true;
                }
            }
            // When the item kind switches between day and week title, the binding is rebuilt. The
            // recursive call goes straight through ApplyBinding, so it recurses only once.
            if (sourceKindChanged)
            {
                _flag = false;
                return MatchesStyle(item, targetStyle);
            }
        }
        result = Matches();
        if (result && targetStyle != null)
        {
            Apply(targetStyle.TargetType);
        }
        return result;
    }

    private static void _CloneWeekTitleInfo(WeekTitleInfo wti1, WeekTitleInfo wti2)
    {
        wti1.DayOfWeek = wti2.DayOfWeek;
    }

    private static void _CloneDayInfo(DayInfo d1, DayInfo d2)
    {
        // Every property the binding path might read must be copied here, or the condition sees
        // stale values from a previous item.
        d1.Date = d2.Date;
        d1.CurrentHoliday = d2.CurrentHoliday;
        d1.SelectedHolidaySetting = d2.SelectedHolidaySetting;
        d1.IsBlackedOut = d2.IsBlackedOut;
        d1.IsForceWorkday = d2.IsForceWorkday;
        d1.IsHighlighted = d2.IsHighlighted;
        d1.IsHoliday = d2.IsHoliday;
        d1.IsOverrideHoliday = d2.IsOverrideHoliday;
        d1.IsSelected = d2.IsSelected;
        d1.IsTrailing = d2.IsTrailing;
        d1.IsWeeklyHoliday = d2.IsWeeklyHoliday;
    }

    internal void Apply(global::System.Type targetType) { }
}
