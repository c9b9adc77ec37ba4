/*
 * Declares the grid selection-unit enum; None has value zero, so an unset field of this type means
 * None.
 */
namespace DevComponents.WPF.Controls
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public enum AdvGridSelectionUnit
    {
        None,
        Cell,
        Row,
        CellOrRowHeader
    }
}
