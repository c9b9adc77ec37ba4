/*
 * Keeps a tree of ViewModel objects consistent. ViewModelCollection is a child list that sets or
 * clears each child's parent and tells the owning parent after every add or remove, while
 * ViewModelContainer keeps a flat set of every view model in a tree, walking subtrees
 * breadth-first to register or unregister each node and raising one event per node, with
 * ViewModelEventArgs carrying that node. The collection refuses items that already have a parent
 * or would form a cycle, so a node must be removed from one parent before it can join another.
 */
using ReportDesign.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ReportDesign.ViewModels
{
    class ViewModelCollection : ObservableCollection<ViewModel>
    {
        private ViewModel _parent;

        /// <summary>
        /// Rejects null, an item that already has a parent, and the owning parent itself or any
        /// ancestor of it, since adding those would create a loop in the tree.
        /// </summary>
        private void Validate(ViewModel item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            if (item.Parent != null)
                throw new ArgumentException("The ModelItem has parent!");

            if ((object)item == (object)_parent || _parent.IsDescendantOf(item))
                throw new ArgumentException("The child is the parent's ancestor!");
        }

        protected void PostAddInternal(ViewModel item)
        {
            this._parent.OnChildAdded(item);
        }

        protected void PostRemoveInternal(ViewModel item)
        {
            this._parent.OnChildRemoved(item);
        }

        public ViewModelCollection(ViewModel parent)
        {
            this._parent = parent;
        }

        protected override void InsertItem(int index, ViewModel item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("The item can not be null!");
            }

            if (item.Parent != null)
            {
                throw new ArgumentException("The item is already a child of another ViewModelItem!");
            }

            this.Validate(item);
            // The parent is set before the base insert, so the item already knows its parent when
            // CollectionChanged fires; OnChildAdded runs only after that.
            item.SetParent(this._parent);
            base.InsertItem(index, item);

            this.PostAddInternal(item);
        }

        protected override void RemoveItem(int index)
        {
            // The item is read before removal because base.RemoveItem drops it from Items, and it
            // is still needed for the notification.
            ViewModel model = this.Items[index];
            model.SetParent(null);
            base.RemoveItem(index);
            this.PostRemoveInternal(model);
        }

        protected override void SetItem(int index, ViewModel item)
        {
            ViewModel model = this.Items[index];
            // Replacing an item with the same reference does nothing: no parent change and no
            // notifications.
            if ((object)model == (object)item)
                return;

            this.Validate(item);
            model.SetParent(null);
            item.SetParent(this._parent);
            base.SetItem(index, item);

            // The parent is told about the removal before the addition.
            this.PostRemoveInternal(model);
            this.PostAddInternal(item);
        }

        protected override void ClearItems()
        {
            // Clearing an empty collection returns early, so no Reset notification is raised.
            if (this.Count <= 0)
                return;

            // A snapshot is needed because base.ClearItems empties Items before the removal
            // notifications run.
            ViewModel[] items = this.ToArray();

            foreach (ViewModel item in this.Items)
                item.SetParent(null);

            base.ClearItems();

            foreach (ViewModel item in items)
                this.PostRemoveInternal(item);
        }
    }

    class ViewModelContainer
    {
        private EditingContext _context;
        private ViewModel _rootViewModel;
        /// <summary>
        /// Used as a set: only the keys matter and every value is null; Add throws
        /// ArgumentException if a view model is already registered.
        /// </summary>
        private Dictionary<ViewModel, object> _viewModels = new Dictionary<ViewModel, object>();

        public event EventHandler<ViewModelEventArgs> ViewModelAdded;
        public event EventHandler<ViewModelEventArgs> ViewModelRemoved;

        public EditingContext Context
        {
            get { return _context; }
        }

        public IEnumerable<ViewModel> ViewModels
        {
            get { return _viewModels.Keys; }
        }

        public ViewModel RootViewModel
        {
            get
            {
                return _rootViewModel;
            }
            // Setting a new root unregisters the old root's whole subtree, then registers the new
            // one; null only clears.
            set
            {
                if ((object)_rootViewModel == (object)value)
                    return;

                if (value != null && value.Parent != null)
                    throw new ArgumentException("The viewModel's parent should be null!");

                if (_rootViewModel != null)
                {
                    OnViewModelRemoved(_rootViewModel);
                }

                if (value == null)
                    return;

                OnViewModelAdded(value);
            }
        }

        public ViewModelContainer(EditingContext context)
        {
            _context = context;
        }

        public void OnViewModelAdded(ViewModel viewModel)
        {
            // The first view model added to an empty container becomes the root, which is also how
            // the RootViewModel setter takes effect.
            if (_viewModels.Count == 0)
                _rootViewModel = viewModel;
            if (viewModel.Children.Count == 0)
            {
                this.AddIntoContainer(viewModel);
                return;
            }

            // The linked list works as a queue, so nodes are registered breadth-first: root A with
            // children B and C, and D under B, gives A, B, C, D, each raising ViewModelAdded.
            LinkedList<ViewModel> linkedList = new LinkedList<ViewModel>();

            linkedList.AddLast(viewModel);
            while (linkedList.Count > 0)
            {
                ViewModel current = linkedList.First.Value;
                if (current.Children.Count > 0)
                {
                    foreach (ViewModel item in current.Children)
                    {
                        linkedList.AddLast(item);
                    }
                }

                this.AddIntoContainer(current);
                linkedList.RemoveFirst();
            }
        }

        public void OnViewModelRemoved(ViewModel viewModel)
        {
            if ((object)_rootViewModel == (object)viewModel)
                _rootViewModel = null;
            if (viewModel.Children.Count == 0)
            {
                this.RemoveFromContainer(viewModel);
                return;
            }

            LinkedList<ViewModel> linkedList = new LinkedList<ViewModel>();

            linkedList.AddLast(viewModel);
            while (linkedList.Count > 0)
            {
                ViewModel current = linkedList.First.Value;
                if (current.Children.Count > 0)
                {
                    foreach (ViewModel item in current.Children)
                    {
                        linkedList.AddLast(item);
                    }
                }

                this.RemoveFromContainer(current);
                linkedList.RemoveFirst();
            }
        }

        private void AddIntoContainer(ViewModel viewModel)
        {
            // The dictionary entry comes before SetContainer, so a duplicate throws before the
            // container is assigned.
            _viewModels.Add(viewModel, null);
            viewModel.SetContainer(this);


            if (this.ViewModelAdded == null)
                return;
            this.ViewModelAdded(this, new ViewModelEventArgs(viewModel));
        }

        private void RemoveFromContainer(ViewModel viewModel)
        {
            // Dictionary.Remove does not throw for a view model that is not present, so removing
            // an unknown node only clears its container and raises the event.
            viewModel.SetContainer(null);
            _viewModels.Remove(viewModel);
            if (this.ViewModelRemoved == null)
                return;
            this.ViewModelRemoved(this, new ViewModelEventArgs(viewModel));
        }
    }

    sealed class ViewModelEventArgs : EventArgs
    {
        private ViewModel _viewModel;

        public ViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public ViewModelEventArgs(ViewModel viewModel)
        {
            _viewModel = viewModel;
        }
    }
}
