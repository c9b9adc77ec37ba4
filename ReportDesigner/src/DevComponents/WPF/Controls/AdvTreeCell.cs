/*
 * Defines the cell used inside tree rows, which gives the Enter key a tree-specific meaning and
 * ties whether the cell can be selected to its owning node. The static constructor points default
 * style lookup at this type, so a theme supplies its template along with the visual state groups
 * listed on the class. ParentNode casts the cell's row to a tree node, and both OnKeyDown and
 * IsSelectableInternal read it. The static resource keys name brushes, styles and templates that a
 * theme can define for these cells.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DevComponents.WPF.Controls
{
    [DesignTimeVisible(false)]
    [TemplateVisualState(GroupName = "EditStates", Name = "Editing")]
    [TemplateVisualState(GroupName = "EditStates", Name = "NotEditing")]
    [TemplateVisualState(GroupName = "FocusStates", Name = "Focused")]
    [TemplateVisualState(GroupName = "FocusStates", Name = "Unfocused")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Normal")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "MouseOver")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Disabled")]
    [TemplateVisualState(GroupName = "HighlightedStates", Name = "Highlighted")]
    [TemplateVisualState(GroupName = "HighlightedStates", Name = "NotHighlighted")]
    [TemplateVisualState(GroupName = "SelectionStates", Name = "Selected")]
    [TemplateVisualState(GroupName = "SelectionStates", Name = "SelectedInactive")]
    [TemplateVisualState(GroupName = "SelectionStates", Name = "Unselected")]
    public class AdvTreeCell : AdvCellControl
    {
        static AdvTreeCell()
        {
            // Overriding the default style key makes WPF look up the implicit style keyed by
            // AdvTreeCell instead of inheriting the base cell type's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvTreeCell), new FrameworkPropertyMetadata(typeof(AdvTreeCell)));
        }

        /// <summary>
        /// Gets the parent node for the cell.
        /// </summary>
        public AdvTreeNode ParentNode
        {
            // The "as" cast yields null when the row is not an AdvTreeNode; OnKeyDown and
            // IsSelectableInternal read ParentNode without a null check, so they rely on the cell
            // sitting in a tree node row.
            get { return ParentRow as AdvTreeNode; }
        }

        /// <summary>
        /// Called before the KeyDown event occurs.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Cell is already displaying an editor control.
            if (IsEditing)
            {
                // While an editor is shown, every key goes to the base handling untouched, so
                // Enter reaches the editor instead of toggling the node.
                base.OnKeyDown(e);
                return;
            }

            // In single row selection mode we support keyboard navigation within the visible tree
            // to expand collapse rows.
            if (e.Key == Key.Enter)
            {
                // Enter toggles expansion only when the table allows single selection, the node
                // has children and the user may collapse it; in any other case it falls through to
                // the base handling below.
                if (ParentRow.ParentTable.SelectionMode == SelectionMode.Single && ParentNode.HasItems && ParentNode.CanUserCollapse)
                {
                    ParentNode.IsExpanded = !ParentNode.IsExpanded;
                    // Marking the event handled and returning keeps the base handling from also
                    // acting on the same Enter press.
                    e.Handled = true;
                    return;
                }
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Gets whether cell is selectable.
        /// </summary>
        protected override bool IsSelectableInternal
        {
            get
            {
                // The non-short-circuit & evaluates both operands; the cell is selectable only
                // when the base rules allow it and the node's CellSelect is true.
                return base.IsSelectableInternal & ParentNode.CellSelect;
            }
        }

        // These are commonly reused properties we define keys for as a reference
        public static readonly ComponentResourceKey PaddingKey = new ComponentResourceKey(typeof(AdvTreeCell), "PaddingKey");
        public static readonly ComponentResourceKey ForegroundKey = new ComponentResourceKey(typeof(AdvTreeCell), "ForegroundKey");

        public static readonly ComponentResourceKey SelectionBoxBorderStyleKey = new ComponentResourceKey(typeof(AdvTreeCell), "SelectionBoxBorderStyleKey");
        public static readonly ComponentResourceKey SelectionBoxBorderBrushKey = new ComponentResourceKey(typeof(AdvTreeCell), "SelectionBoxBorderBrushKey");
        /// <summary>
        /// A resource is matched by owner type and id string, not by field name, and the id given
        /// here is "SelectionBackgroundKey".
        /// </summary>
        public static readonly ComponentResourceKey SelectionBoxBackgroundKey = new ComponentResourceKey(typeof(AdvTreeCell), "SelectionBackgroundKey");

        public static readonly ComponentResourceKey HighlightBoxBorderStyleKey = new ComponentResourceKey(typeof(AdvTreeCell), "HighlightBoxBorderStyleKey");
        public static readonly ComponentResourceKey HighlightBoxBorderBrushKey = new ComponentResourceKey(typeof(AdvTreeCell), "HighlightBoxBorderBrushKey");
        public static readonly ComponentResourceKey HighlightBoxBackgroundKey = new ComponentResourceKey(typeof(AdvTreeCell), "HighlightBoxBackgroundKey");

        public static readonly ComponentResourceKey InactiveSelectionBoxBackgroundKey = new ComponentResourceKey(typeof(AdvTreeCell), "InactiveSelectionBoxBackgroundKey");
        public static readonly ComponentResourceKey InactiveSelectionBoxBorderBrushKey = new ComponentResourceKey(typeof(AdvTreeCell), "InactiveSelectionBoxBorderBrushKey");

        public static readonly ComponentResourceKey ErrorTemplateKey = new ComponentResourceKey(typeof(AdvTreeCell), "ErrorTemplateKey");
    }
}
