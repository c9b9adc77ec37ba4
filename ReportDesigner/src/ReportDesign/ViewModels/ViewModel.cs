/*
 * Maintains a tree of view-model nodes. Each node holds a parent link, a child collection created
 * on demand, an optional container that supplies the editing context, and a bound view. Assigning
 * or clearing the container fires the attach and detach hooks, and child additions and removals
 * are forwarded to the container only while the node is sited. Upward walks follow the links set
 * by SetParent, while downward walks enumerate Children.
 */
namespace ReportDesign.ViewModels
{
    using System.ComponentModel;
    using System.Windows;
    using System.Collections.Generic;

    internal class ViewModel : INotifyPropertyChanged
    {
        private ViewModel _parent;
        private ViewModelCollection _children;
        private ViewModelContainer _container;
        private FrameworkElement _view;

        public event PropertyChangedEventHandler PropertyChanged;

        internal EditingContext Context
        {
            get
            {
                // An unsited node yields a null context rather than throwing.
                if (_container == null)
                    return null;
                else
                    return _container.Context;
            }
        }

        public bool IsSited
        {
            get
            {
                return _container != null;
            }
        }

        public ViewModel Parent
        {
            get { return _parent; }
        }
        
        public ViewModelCollection Children
        {
            get
            {
                // Created on first access, so the descendant walks below allocate an empty
                // collection for every leaf they visit.
                if (_children == null)
                    _children = new ViewModelCollection(this);

                return _children;
            }
        }

        public FrameworkElement View
        {
            get { return _view; }
            set { _view = value; }
        }

        /// <summary>
        /// Depth-first pre-order, excluding this node: root A with children B (which has child D)
        /// and C yields B, D, C.
        /// </summary>
        public IEnumerable<ViewModel> Descendant
        {
            get
            {
                foreach (var child in Children)
                {
                    foreach (var desc in child.SelfAndDescendant)
                    {
                        yield return desc;
                    }
                }
            }
        }

        /// <summary>
        /// Same order as Descendant but starting with this node, so the example above yields A, B,
        /// D, C.
        /// </summary>
        public IEnumerable<ViewModel> SelfAndDescendant
        {
            get
            {
                yield return this;
                foreach (var child in Children)
                {
                    foreach (var desc in child.SelfAndDescendant)
                    {
                        yield return desc;
                    }
                }
            }
        }

        public bool IsDescendantOf(ViewModel ancestor)
        {
            // Starts at Parent, so a node is never its own descendant, and a null ancestor returns
            // false.
            for (var parent = Parent; parent != null; parent = parent.Parent)
            {
                if (parent == ancestor)
                {
                    return true;
                }
            }
            return false;
        }

        public void SetParent(ViewModel parent)
        {
            _parent = parent;
        }

        internal void SetContainer(ViewModelContainer container)
        {
            // Reassigning the same container is a no-op, so the hooks do not fire twice.
            if(_container == container)
                return;

            if(_container != null)
                OnDetaching();

            _container = container;

            // Clearing the container fires only OnDetaching. Moving from one container to another
            // fires OnDetaching, then OnAttached.
            if (_container == null)
                return;

            OnAttached();
        }

        protected virtual void OnAttached()
        {

        }

        protected virtual void OnDetaching()
        {

        }

        public void OnChildAdded(ViewModel child)
        {
            if (_container == null)
                return;

            // Only the child itself is passed, not its descendants.
            _container.OnViewModelAdded(child);
        }

        public void OnChildRemoved(ViewModel child)
        {
            if (_container == null)
                return;

            _container.OnViewModelRemoved(child);
        }

        virtual internal void OnPropertyChanged(string propertyName)
        {
            if(PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public T GetAncestor<T>() where T : class
        {
            // Returns the nearest matching ancestor, skipping this node. Returns null when none
            // matches.
            for (ViewModel parent = Parent; parent != null; parent = parent.Parent)
                 if (parent is T)
                    return (parent as T);
                
            return null;
        }
    }
}
