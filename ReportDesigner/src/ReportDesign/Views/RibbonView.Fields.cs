using System.Windows;

namespace ReportDesign.Views
{
    partial class RibbonView
    {
        /// <summary>
        /// The theme dictionary named rsDictionary in RibbonView.xaml. It sits inside the merged
        /// dictionaries of UserControl.Resources, where the XAML compiler generates no field for
        /// an x:Name, so it is taken from there (it is the only merged dictionary).
        /// </summary>
        internal ResourceDictionary rsDictionary => this.Resources.MergedDictionaries[0];
    }
}
