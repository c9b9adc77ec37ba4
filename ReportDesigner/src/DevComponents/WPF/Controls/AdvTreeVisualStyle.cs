/*
 * Lists five tree visual styles; Default has value zero and is what an uninitialized field holds.
 */
namespace DevComponents.WPF.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    public enum AdvTreeVisualStyle
    {
        Default,
        WindowsExplorer,
        Office2010Blue,
        Office2010Silver,
        Office2010Black
    }
}
