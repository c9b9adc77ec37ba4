/*
 * Wraps one value that is set at construction and read-only afterwards.
 */
using System.Windows;

class ValueHolder<TSource>
{
    TSource _value;

    internal ValueHolder(TSource value)
    {
        _value = value;
    }

    internal TSource Value
    {
        get { return this._value; }
    }
}
