/*
 * Builds a control that cannot take focus and whose template, built in code, is a single Popup.
 * When the template is applied, that popup gets the name scope of the first visual child of the
 * drop-down window's templated parent. The static constructor sets the template and turns off tab
 * stop, focus and the input method for every instance. OnApplyTemplate then finds the popup part
 * and exposes it through HostPopup, which is null until a template has been applied.
 */
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

class DropDownHostControl : Control
{
    const string HostPopupPartName = "PART_HostPopup";

    Popup _hostPopup;
    DropDownWindow _window;
    public DropDownHostControl(DropDownWindow window)
    {
        _window = window;
    }

    static DropDownHostControl()
    {
        Type t = typeof(DropDownHostControl);
            
        DefaultStyleKeyProperty.OverrideMetadata(t, new FrameworkPropertyMetadata(t));
        ControlTemplate template = CreateTemplate();
        TemplateProperty.OverrideMetadata(t, new FrameworkPropertyMetadata(template));
        IsTabStopProperty.OverrideMetadata(t, new FrameworkPropertyMetadata(false));
        FocusableProperty.OverrideMetadata(t, new FrameworkPropertyMetadata(false));
        InputMethod.IsInputMethodEnabledProperty.OverrideMetadata(t, new PropertyMetadata(false));
    }
    static ControlTemplate CreateTemplate()
    {
        var f = new FrameworkElementFactory(typeof(Popup), HostPopupPartName);

        var template = new ControlTemplate(typeof(DropDownHostControl));
        template.VisualTree = f;
        // Sealing freezes the template so that all instances can share it as default metadata.
        template.Seal();
        return template;
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _hostPopup = GetTemplateChild(HostPopupPartName) as Popup;

        var c = _window.TemplatedParent;
        if(c != null && VisualTreeHelper.GetChildrenCount(c) > 0)
        {
            var parentRoot = VisualTreeHelper.GetChild(c, 0);
            if (parentRoot != null)
            {
                var nameScopeFromObject = NameScope.GetNameScope(parentRoot);
                NameScope.SetNameScope(_hostPopup, nameScopeFromObject);
            }
        }
    }

    public Popup HostPopup
    {
        get { return _hostPopup; }
    }
}
