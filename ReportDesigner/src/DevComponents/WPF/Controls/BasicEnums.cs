/*
 * Enumerations for tree multi-selection rules, node check boxes, expander buttons, column
 * inheritance, search methods and selection boxes; only the multi-select rule is a bit-flag set.
 */
namespace DevComponents.WPF.Controls
{
    using System;

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Members are powers of two so they combine: SameLevel | SameType is 5; AnyNode is 0, so
    /// HasFlag(AnyNode) is true for every value.
    /// </summary>
    [Flags]
    public enum AdvTreeMultiSelectRule
    {
        AnyNode = 0,
        SameLevel = 1,
        SameParent = 2,
        SameType = 4,
        SameColumn = 8
    }

    public enum AdvTreeNodeCheckBoxType
    {
        None,
        TwoState,
        ThreeState
    }

    public enum AdvTreeNodeExpanderButtonType
    {
        Triangle,
        PlusMinus
    }

    public enum AdvTreeNodeInheritsColumnsMode
    {
        IfColumnDataPresent,
        Always,
        Never,
        WhenNoCellDefinitions
    }

    public enum AdvTreeNodeSearchMethod
    {
        DataTraversal,
        NodeTraversal
    }

    public enum AdvTreeSelectionBoxType
    {
        None,
        Full,
        Contained
    }
}
