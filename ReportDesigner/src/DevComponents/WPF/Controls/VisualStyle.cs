/*
 * Lists six visual styles; the first five share names and values 0 to 4 with AdvTreeVisualStyle,
 * while VisualStudio2010 is 5 and has no counterpart there.
 */
namespace DevComponents.WPF.Controls
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public enum VisualStyle
    {
        Default,
        WindowsExplorer,
        Office2010Blue,
        Office2010Silver,
        Office2010Black,
        VisualStudio2010
    }
}
