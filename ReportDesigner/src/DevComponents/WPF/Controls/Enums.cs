/*
 * Defines the editor, column, layout, animation and styling enumerations of the controls
 * namespace. Apart from AutoCompleteOptions and TransitionAnimationFlags, which are bit-flag sets,
 * each member is a plain sequential value starting at zero. The first member is therefore the
 * default for any unset field or property of that type.
 */
namespace DevComponents.WPF.Controls
{
    using System;

    /// <summary>
    /// Bits combine: ReadOnly | DontConvertCase gives 5; Off is 0, the value when no bit is set.
    /// </summary>
    [Flags]
    public enum AutoCompleteOptions
    {
        Off = 0,
        ReadOnly = 1,
        FreeText = 2,
        DontConvertCase = 4
    }

    /// <summary>
    /// Members run 0 to 8 in declaration order; inserting one in the middle shifts the numeric
    /// value of every later member, which matters wherever values are stored or compared as
    /// integers.
    /// </summary>
    public enum BeginEditTriggerMode
    {
        Click,
        ClickSelected,
        ClickOrKeyDown,
        ClickOrKeyDownSelected,
        DoubleClick,
        DoubleClickSelected,
        DoubleClickOrKeyDown,
        DoubleClickOrKeyDownSelected,
        Manual
    }

    public enum CircularProgressControlMode
    {
        Percent,
        Endless
    }

    public enum CircularProgressControlType
    {
        Custom,
        Basic,
        Pie,
        Line,
        Line3,
        Dot,
        Dot3,
        Wedge,
        Cone,
        Content,
        Pod,
        VanishingDot
    }

    public enum ColumnHeaderClickBehavior
    {
        Nothing,
        SortByColumn,
        SelectColumn,
        Custom
    }

    public enum ColumnPin
    {
        NotPinned,
        Left,
        Right
    }

    /// <summary>
    /// None is 0, so an unassigned sort value reads as None; Unsortable is 3.
    /// </summary>
    public enum ColumnSort
    {
        None,
        Ascending,
        Descending,
        Unsortable
    }

    /// <summary>
    /// Move is 0, so it is the value an unset drop action holds.
    /// </summary>
    public enum DropAction
    {
        Move,
        Copy
    }

    public enum EnumPickerEmulationMode
    {
        ComboBox,
        ListBox,
        None
    }

    public enum InRowContentRelativePosition
    {
        BelowProperty,
        CategoryEnd
    }

    public enum InsertionAdornerLineCapPosition
    {
        Both,
        Start,
        End,
        None
    }

    public enum InsertionAdornerMode
    {
        InsertAfter,
        InsertBefore,
        InsertInto
    }

    public enum NavigationDirection
    {
        Up,
        Down,
        Left,
        Right
    }

    public enum Office2010SkinColor
    {
        None,
        Blue,
        Silver,
        Black
    }

    public enum PropertyGridExpanderAlignment
    {
        LeftMargin,
        Indented
    }

    public enum RowPin
    {
        NotPinned,
        Top,
        Bottom
    }

    public enum ScrollMode
    {
        Normal,
        ByItem,
        ByItemBottomFlush
    }

    public enum SlidingContentControlState
    {
        Normal,
        DockedLeft,
        DockedRight,
        DockedTop,
        DockedBottom
    }

    public enum TextBoxFocusAction
    {
        None,
        SelectAll,
        DeleteAll
    }

    /// <summary>
    /// FirstTime and SuccessiveRepeat combine to 3; None (0) means neither bit is set.
    /// </summary>
    [Flags]
    public enum TransitionAnimationFlags
    {
        None = 0,
        FirstTime = 1,
        SuccessiveRepeat = 2
    }

    public enum ValidationErrorNotificationType
    {
        None,
        MessageBox,
        ErrorTemplate
    }

    public enum VirtualizingMode
    {
        None,
        Recycling
    }

    public enum VisualStyleLoadOption
    {
        ElementLevel,
        ApplicationLevel
    }
}
