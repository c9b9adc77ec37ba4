// Stand-in for DevComponents.WPF.Controls.TreeDataTraversalHelper (class) of the DevComponents WPF controls: a depth-first search of a tree of data items, written from its caller in the report designer's copy of the controls.
namespace DevComponents.WPF.Controls
{
    internal class TreeDataTraversalHelper
    {
        /// <summary>
        /// The first item that matches, searching each item before its children (the items of an
        /// item that is itself a collection). The stack holds the path to it, the top-level item on
        /// top; it is left empty when nothing matches.
        /// </summary>
        public object FindItemInTree<T>(global::System.Collections.IEnumerable items, global::System.Predicate<T> match, ref global::System.Collections.Stack stack)
        {
            var path = new global::System.Collections.Generic.List<object>();
            var found = Find(items, match, path);
            stack = new global::System.Collections.Stack();
            if (found != null)
                for (int i = path.Count - 1; i >= 0; i--) stack.Push(path[i]);
            return found;
        }

        static object Find<T>(global::System.Collections.IEnumerable items, global::System.Predicate<T> match, global::System.Collections.Generic.List<object> path)
        {
            if (items == null) return null;
            foreach (var item in items)
            {
                path.Add(item);
                if (item is T typed && match(typed)) return item;
                if (item is global::System.Collections.IEnumerable children && !(item is string))
                {
                    var found = Find(children, match, path);
                    if (found != null) return found;
                }
                path.RemoveAt(path.Count - 1);
            }
            return null;
        }
    }
}
