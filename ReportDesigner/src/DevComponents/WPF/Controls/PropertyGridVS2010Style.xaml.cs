/*
 * Property grid style resources loaded from XAML; the shared VisualStylesDictionary is merged in
 * first when mergeCommon is true.
 */
using System.Windows;

namespace DevComponents.WPF.Controls
{
    public partial class PropertyGridVS2010Style : PropertyGridVisualStyleDictionary
    {
        public PropertyGridVS2010Style(bool mergeCommon)
        {
            if (mergeCommon)
                this.MergedDictionaries.Add(new VisualStylesDictionary());

            InitializeComponent();
        }
    }
}
