/*
 * Provides the payload when tree nodes are dragged and removes that payload from the source tree
 * after a move. Data is computed on first read and then cached. GetData finds the node under the
 * drag source, records it as SourceNode, and returns either that node's item or the tree's
 * SelectedItems collection when several items are selected. RemoveDataFromSource branches on
 * whether the cached payload is enumerable. A single item is removed from its parent node's or
 * tree's items, while a collection is walked and each item's container node is removed from the
 * tree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace DevComponents.WPF.Controls
{
    public class AdvTreeDragHandler : DragHandler
    {
        private object _Data = null;
        /// <summary>
        /// Gets the data associated with drag and drop operation.
        /// </summary>
        public override object Data
        {
            get
            {
                // A null result from GetData is not cached, so the lookup runs again on each read
                // until it produces a payload.
                if (_Data == null)
                    _Data = GetData();
                return _Data;
            }
        }

        public AdvTreeNode SourceNode { get; private set; }

        protected override void RemoveDataFromSource()
        {
            if (!Data.GetType().IsEnumerable())
            {
                // Ensure we get control for parent node if in the scrolling host
                AdvTreeNode sourceNode = OriginalDragSource.GetVisualParent<AdvTreeNode>(null, true);
                // Root-level nodes have no parent node, so the item is removed from the tree's own
                // Items instead.
                var items = sourceNode.ParentNode != null ? sourceNode.ParentNode.Items : sourceNode.ParentTree.Items;
                items.Remove(Data);
            }
            else
            {
                AdvTree parent = OriginalDragSource.GetVisualParent<AdvTree>(null, true);
                // Data is typed as object, so dynamic is used to iterate it as a collection.
                foreach (dynamic item in (dynamic)Data)
                {
                    dynamic container = parent.ItemContainerManager.ContainerFromItem(item, false);
                    // Items that have no container node are skipped.
                    if (container != null)
                    {
                        AdvTreeNode node = (AdvTreeNode)container;
                        parent.Remove(node);
                    }
                }
            }
        }
        private object GetData()
        {
            SourceNode = OriginalDragSource.GetVisualParent<AdvTreeNode>(null, true);
            if (SourceNode == null)
                return null;

            AdvTree tree = this.SourceNode.ParentTree;

            // Dragging an unselected node moves only that node's item, even when other nodes are
            // selected.
            if (!SourceNode.IsSelected)
            {
                return SourceNode.Item;
            }

            // In single selection mode, or when at most one item is selected, the payload is the
            // lone item; otherwise it is the tree's whole SelectedItems collection.
            if (tree.SelectionMode == SelectionMode.Single || tree.SelectedItems.Count <= 1)
            {
                return SourceNode.Item;
            }

            // Return only selected items in collection
            return tree.SelectedItems;
        }
    }
}
