/*
 * Loads style dictionaries from Themes\CommonStyle.xaml once, in the static constructor, and swaps
 * them into an element's or the application's merged resources. The AreoStyles and
 * Office2010SliverStyles entries are read by key. Only if the Areo one is found is it extended
 * with a style for BuiltInRuleStylesComboBox and copied into an explicit dictionary keyed by type
 * name. Each Set method treats the single CustomResourceDisctionary in MergedDictionaries as the
 * current skin. It returns if that skin is already the target, and otherwise removes it and adds
 * the new one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


using ReportDesign;
using ReportDesign.Controls;
using GrapeCity.Wpf.SpreadSheet.Controls;
using DevComponents.WpfEditors;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

namespace ReportDesign
{
  static class VisualStyleHelper
  {
    public static readonly CustomResourceDisctionary Office2010SilverVisualStyle;
    public static readonly CustomResourceDisctionary ImplicitAreoVisualStyle;
    public static readonly CustomResourceDisctionary ExplicitAreoVisualStyle;

    static VisualStyleHelper()
    {
      // Setting Source loads the XAML at once, so a missing or invalid file fails here, inside the
      // type initializer and outside the try blocks below.
      var commonStyle = new ResourceDictionary
                          {
                            Source = new Uri("Themes\\CommonStyle.xaml", UriKind.Relative)
                          };          
 
      // A missing key gives null from the indexer, and as gives null for a different type; in
      // either case the field stays null.
      try
      {
        ImplicitAreoVisualStyle = commonStyle["AreoStyles"] as CustomResourceDisctionary;       
      }
      catch { }      
 
      try
      {
        Office2010SilverVisualStyle = commonStyle["Office2010SliverStyles"] as CustomResourceDisctionary;       
      }
      catch { }

      // Without the Areo dictionary, ExplicitAreoVisualStyle is never built and stays null.
      if (ImplicitAreoVisualStyle == null)
        return;

      // BuiltInRuleStylesComboBox gets the same implicit style object as ComboBox.
      ImplicitAreoVisualStyle.Add(typeof(BuiltInRuleStylesComboBox), ImplicitAreoVisualStyle[typeof(ComboBox)]);      

      ExplicitAreoVisualStyle = new CustomResourceDisctionary();
      // Implicit styles are keyed by Type and apply to every control of that type; the explicit
      // copy holds the same styles under string keys, so they apply only where referenced, e.g.
      // the ComboBox style becomes "ComboBox_ExplicitAreoKey".
      ConvertExplicitStyle(ExplicitAreoVisualStyle, ImplicitAreoVisualStyle, new[]
                                                         {
                                                           typeof(ListBox),
                                                           typeof(ListBoxItem),
                                                           typeof(GridViewColumnHeader),
                                                           typeof(ComboBoxItem),
                                                           typeof(Label),
                                                           typeof(TextBox),
                                                           typeof(TextBlock),
                                                           typeof(ComboBox),
                                                           typeof(Button),
                                                           typeof(RadioButton),
                                                           typeof(CheckBox),
                                                           typeof(GroupBox),
                                                           typeof(TabItem),
                                                           typeof(ToggleButton),
                                                           typeof(GcTextBox),
                                                           typeof(GcDateTime),
                                                           typeof(GcMask),
                                                           typeof(GcNumber),
                                                           typeof(ColorInput),        
                                                           typeof(ListView),                                                                                                                                                                 
                                                           typeof(ListViewItem)                                                       
                                                         });
    }

    /// <summary>
    /// Clears the target first, so a second call does not add duplicate keys; a type without a
    /// style in the source is stored with a null value.
    /// </summary>
    static void ConvertExplicitStyle(CustomResourceDisctionary ExplicitAreoVisualStyle, CustomResourceDisctionary ImplicitAreoVisualStyle, Type[] type)
    {
      ExplicitAreoVisualStyle.Clear();
      foreach (var item in type)
      {
        ExplicitAreoVisualStyle.Add(item.Name + "_ExplicitAreoKey", ImplicitAreoVisualStyle[item]);
      }
    }

    /// <summary>
    /// SingleOrDefault throws if more than one CustomResourceDisctionary is merged into the
    /// element, so each element must hold at most one such skin.
    /// </summary>
    public static void SetOffice2010VisualStyle(DependencyObject element)
    {
      element = ElementTreeHelper.GetParentOrSelf<FrameworkElement>(element);
      var oldSkin = (element as FrameworkElement).Resources.MergedDictionaries.OfType<CustomResourceDisctionary>().SingleOrDefault();
      if (oldSkin != null)
      {
        if (oldSkin == Office2010SilverVisualStyle)
          return;

        (element as FrameworkElement).Resources.MergedDictionaries.Remove(oldSkin);
        (element as FrameworkElement).Resources.MergedDictionaries.Add(Office2010SilverVisualStyle);
      }
      else
      {
        (element as FrameworkElement).Resources.MergedDictionaries.Add(Office2010SilverVisualStyle);
      }
    }

    /// <summary>
    /// Same replace-or-add flow as SetOffice2010VisualStyle, with the implicit Areo dictionary as
    /// the target.
    /// </summary>
    public static void SetAreoVisualStyle(DependencyObject element)
    {
      element = ElementTreeHelper.GetParentOrSelf<FrameworkElement>(element);
      var oldSkin = (element as FrameworkElement).Resources.MergedDictionaries.OfType<CustomResourceDisctionary>().SingleOrDefault();
      if (oldSkin != null)
      {
        if (oldSkin == ImplicitAreoVisualStyle)
          return;

        (element as FrameworkElement).Resources.MergedDictionaries.Remove(oldSkin);
        (element as FrameworkElement).Resources.MergedDictionaries.Add(ImplicitAreoVisualStyle);
      }
      else
      {
        (element as FrameworkElement).Resources.MergedDictionaries.Add(ImplicitAreoVisualStyle);
      }
    }

    /// <summary>
    /// Application-wide variant: it returns quietly when there is no current Application, and
    /// installs the explicit, key-based Areo dictionary rather than the implicit one.
    /// </summary>
    public static void SetApplevelAreoVisualStyle()
    {
      var app = Application.Current;
      if (app == null)
        return;
      var oldSkin = app.Resources.MergedDictionaries.OfType<CustomResourceDisctionary>().SingleOrDefault();
      if (oldSkin != null)
      {
        if (oldSkin == ImplicitAreoVisualStyle)
          return;

        app.Resources.MergedDictionaries.Remove(oldSkin);
        app.Resources.MergedDictionaries.Add(ExplicitAreoVisualStyle);
      }
      else
      {
        app.Resources.MergedDictionaries.Add(ExplicitAreoVisualStyle);
      }
    }


  }
}
