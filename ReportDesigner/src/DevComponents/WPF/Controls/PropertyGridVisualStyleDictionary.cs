/*
 * Empty ResourceDictionary subclass used as the base type for property grid style dictionaries.
 */
using System.Windows;


namespace DevComponents.WPF.Controls
{
    public class PropertyGridVisualStyleDictionary : ResourceDictionary
    {
        public PropertyGridVisualStyleDictionary()
        {
        }
    }
}
