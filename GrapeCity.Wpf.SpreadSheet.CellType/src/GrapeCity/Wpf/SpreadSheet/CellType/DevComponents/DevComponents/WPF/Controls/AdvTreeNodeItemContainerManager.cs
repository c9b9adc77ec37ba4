/*
 * Manages containers for one tree node's child items. Lookup checks the node's own items first,
 * then searches depth-first through each child container's manager. Virtualization notifications
 * left unhandled here go on to the owning tree's manager, and realized visible descendants are
 * listed by recursing into expanded nodes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
	public class AdvTreeNodeItemContainerManager : ItemContainerManager
	{
        private AdvTreeItemContainerManager _ParentTreeItemContainerManager;

		public AdvTreeNodeItemContainerManager(AdvTreeNode node)
			: base(node)
		{
            // Holds null when the tree's manager is not an AdvTreeItemContainerManager, and then
            // OnContainerVirtualizing forwards nothing; node.ParentTree must already be set when
            // this runs.
            _ParentTreeItemContainerManager = node.ParentTree.ItemContainerManager as AdvTreeItemContainerManager;
		}

		public override bool IsVirtualizing
		{
			get
			{
				AdvTreeNode hostNode = (AdvTreeNode)HostContainer;

				// A node not connected to a tree reports itself as virtualizing whatever the mode;
				// a connected node virtualizes only under Recycling mode.
				if (!hostNode.IsConnected)
					return true;

				if (hostNode.ParentTree != null && hostNode.ParentTree.VirtualizingMode == VirtualizingMode.Recycling)
					return true;

				return false;
			}
		}

		public override FrameworkElement ContainerFromItem(object item, bool create)
		{
			if (IndexFromItem(item) >= 0)
				return base.ContainerFromItem(item, create);

			// The first pass realizes nothing, so an already-realized container is found without
			// creating others; only if that fails and create is true does a second pass realize
			// containers along the search path.
			AdvTreeNode container = ContainerFromItemRecurse(this, item, false, false);

			if (container == null && create)
				container = ContainerFromItemRecurse(this, item, true, false);

			return container;
		}

		public override object ItemFromContainer(FrameworkElement container)
		{
			return ((AdvTreeNode)container).Item;
		}

        protected override void OnContainerVirtualizing(ItemContainerEventArgs e)
        {
            base.OnContainerVirtualizing(e);

            if (!e.Handled && _ParentTreeItemContainerManager != null)
                _ParentTreeItemContainerManager.NotifyContainerVirtualizing(e);
        }

        /// <summary>
        /// Gets all visible descendant nodes that have been realized.
        /// </summary>
        public IEnumerable<AdvTreeNode> ExistingDescendentNodes
        {
            get
            {
                // Pre-order: each child comes before its own descendants, and a collapsed child's
                // descendants are skipped even if realized.
                foreach (AdvTreeNode child in VisibleContainers.Cast<AdvTreeNode>())
                {
                    yield return child;

                    if (child.IsExpanded)
                    {
                        foreach (AdvTreeNode descendant in ((AdvTreeNodeItemContainerManager)child.ItemContainerManager).ExistingDescendentNodes)
                        {
                            yield return descendant;
                        }
                    }
                }
            }
        }

		internal static AdvTreeNode ContainerFromItemRecurse(ItemContainerManager manager, object item, bool create, bool expandedOnly)
		{
			if (manager.IndexFromItem(item) >= 0)
				return manager.ContainerFromItem(item, create) as AdvTreeNode;

			for (int index = 0; index < manager.ItemCount; index++)
			{
				AdvTreeNode container = manager.ContainerFromIndex(index, create) as AdvTreeNode;

				if (container != null)
				{
					// Passing expandedOnly true skips collapsed branches; a null container also
					// ends that branch.
					if (!expandedOnly || container.IsExpanded)
					{
						AdvTreeNode result = ContainerFromItemRecurse(container.ItemContainerManager, item, create, expandedOnly);

						if (result != null)
							return result;
					}
				}
			}

			return null;
		}

        public int IndexFromContainer(global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.AdvTreeNode lastNode) => default!;
	}
}
