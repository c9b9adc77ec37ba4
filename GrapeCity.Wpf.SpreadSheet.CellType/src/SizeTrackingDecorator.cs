/*
 * A decorator that records the last size it was asked to arrange; DropDownResizeGrid compares its
 * own arrange size with this value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

class SizeTrackingDecorator : Decorator
{
    Size _arrangedSize;
    static SizeTrackingDecorator()
    {
        Type t = typeof(SizeTrackingDecorator);
        UIElement.SnapsToDevicePixelsProperty.OverrideMetadata(t, new FrameworkPropertyMetadata(true));
    }
        
    public Size ArrangedSize
    {
        get { return _arrangedSize; }
        set { _arrangedSize = value; }
    }

    protected override Size ArrangeOverride(Size arrangeSize)
    {
        _arrangedSize = arrangeSize;
        return base.ArrangeOverride(arrangeSize);
    }
}
