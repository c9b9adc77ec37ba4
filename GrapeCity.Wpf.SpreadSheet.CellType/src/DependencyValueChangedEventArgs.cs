/*
 * Carries a dependency property with its old and new double values as event data; the constructor
 * sets all three once and they are only read afterwards.
 */
using System;

class DependencyValueChangedEventArgs : EventArgs
{
    double _oldValue;
    double _newValue;
    System.Windows.DependencyProperty _property;

    public DependencyValueChangedEventArgs(System.Windows.DependencyProperty p, double oldValue, double newValue)
    {
        _property = p;
        _oldValue = oldValue;
        _newValue = newValue;
    }

    public double OldValue
    {
        get { return _oldValue; }
    }

    public double NewValue
    {
        get { return _newValue; }
    }
        
    public System.Windows.DependencyProperty Property
    {
        get { return _property; }
    }
}
