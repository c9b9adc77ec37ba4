// Stand-in for the outside ribbon library's controls (namespace Fluent), written from their callers in Valrebex.WPF.Views and ReportDesigner.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:fluent-ribbon", "Fluent")]
[assembly: XmlnsPrefix("urn:fluent-ribbon", "Fluent")]

namespace Fluent
{
    /// <summary>How large a ribbon control is drawn.</summary>
    public enum RibbonControlSize { Small, Middle, Large }

    /// <summary>The Size / SizeDefinition pair that the ribbon's buttons share: the definition lists the sizes
    /// ("Large, Middle, Small") the control takes as the group shrinks; its first entry is the size it starts with.</summary>
    public static class RibbonProperties
    {
        public static readonly DependencyProperty SizeProperty = DependencyProperty.RegisterAttached(
            "Size", typeof(RibbonControlSize), typeof(RibbonProperties),
            new FrameworkPropertyMetadata(RibbonControlSize.Large, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty SizeDefinitionProperty = DependencyProperty.RegisterAttached(
            "SizeDefinition", typeof(string), typeof(RibbonProperties),
            new PropertyMetadata("Large, Middle, Small", OnSizeDefinitionChanged));

        public static void SetSize(DependencyObject element, RibbonControlSize value) => element.SetValue(SizeProperty, value);

        static void OnSizeDefinitionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var first = ((e.NewValue as string) ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            if (first != null && Enum.TryParse(first, true, out RibbonControlSize size)) SetSize(d, size);
        }
    }
}
