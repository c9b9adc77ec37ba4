/*
 * Empty abstract ResourceDictionary base; any styles or resources come from subclasses.
 */
using System.Windows;

namespace DevComponents.WPF.Controls
{
    public abstract class AdvTreeVisualStyleDictionary : ResourceDictionary
    {
        
    }
}
