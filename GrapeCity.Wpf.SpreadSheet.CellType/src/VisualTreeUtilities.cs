/*
 * Helpers for walking WPF element trees: upward through visual parents, downward through visual
 * children, and between coordinate spaces. GetVisualParent is the single step used by every upward
 * walk, so ContentElement nodes such as text runs still reach their host through content or
 * logical parents. Downward searches use VisualTreeHelper only, so they see just the visual tree.
 * The point transforms return the default point (0,0) instead of throwing when elements cannot be
 * related.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

internal static class VisualTreeUtilities
	{
		internal static DependencyObject GetVisualParent(DependencyObject dependencyObject)
		{
			DependencyObject result;
			// Visuals use their visual parent. Content elements first try their content host and
			// then their logical Parent. Any other object has no parent.
			if (dependencyObject is Visual || dependencyObject is Visual3D)
			{
				result = System.Windows.Media.VisualTreeHelper.GetParent(dependencyObject);
			}
			else
			{
				ContentElement contentElement = dependencyObject as ContentElement;
				if (contentElement != null)
				{
					DependencyObject parent = System.Windows.ContentOperations.GetParent(contentElement);
					if (parent != null)
					{
						result = parent;
					}
					else
					{
						FrameworkContentElement frameworkContentElement = contentElement as FrameworkContentElement;
						if (frameworkContentElement != null)
						{
							result = frameworkContentElement.Parent;
						}
						else
						{
							result = null;
						}
					}
				}
				else
				{
					result = null;
				}
			}
			return result;
		}

		public static bool IsAncestorOf(DependencyObject ancestor, DependencyObject element)
		{
			bool result;
			// The walk starts at element itself, so an element counts as its own ancestor.
			for (DependencyObject dependencyObject = element; dependencyObject != null; dependencyObject = VisualTreeUtilities.GetVisualParent(dependencyObject))
			{
				if (dependencyObject == ancestor)
				{
					result = true;
					return result;
				}
			}
			result = false;
			return result;
		}

		public static T FindAncestor<T>(this DependencyObject element) where T : DependencyObject
		{
			// Returns element itself when it is already a T, and default(T), which is null, when
			// no ancestor matches.
			for (DependencyObject dependencyObject = element; dependencyObject != null; dependencyObject = VisualTreeUtilities.GetVisualParent(dependencyObject))
			{
				if (dependencyObject is T)
				{
					return (T)((object)dependencyObject);
				}
			}
			return default(T);
		}

		/// <summary>
		/// Same walk as IsAncestorOf, written as an extension with the ancestor as the receiver.
		/// </summary>
		public static bool IsAncestorOfElement(this DependencyObject ancestor, DependencyObject element)
		{
			bool result;
			for (DependencyObject dependencyObject = element; dependencyObject != null; dependencyObject = VisualTreeUtilities.GetVisualParent(dependencyObject))
			{
				if (dependencyObject == ancestor)
				{
					result = true;
					return result;
				}
			}
			result = false;
			return result;
		}

    public static List<T> FindDescendants<T>(this DependencyObject root) where T : DependencyObject
    {
      var list = new List<T>();
      // A matching node is returned without searching below it, so matches nested inside a match
      // are not reported.
      if (!(root is T))
      {
        var childrenCount = System.Windows.Media.VisualTreeHelper.GetChildrenCount(root);
        for (var i = 0; i < childrenCount; i++)
        {
          var child = System.Windows.Media.VisualTreeHelper.GetChild(root, i);
          list.AddRange(child.FindDescendants<T>());
        }
      }
      else
      {
        list.Add((T)root);
      }

      return list;
    }

    /// <summary>
    /// Checks the root (when includeSelf is set), then all direct children, then recurses into each
    /// child. With firstOnly, a match among the direct children wins over deeper ones. Example: if
    /// child 2 is a T and child 1 only has a T as a grandchild, firstOnly returns child 2.
    /// </summary>
    public static List<T> FindDescendantsMatching<T>(this DependencyObject root, bool includeSelf, bool firstOnly) where T : DependencyObject
    {
      var result = new List<T>();
      if (includeSelf && root is T)
      {
        result.Add((T)root);
        if (firstOnly)
        {
          return result;
        }
      }

      int childrenCount = System.Windows.Media.VisualTreeHelper.GetChildrenCount(root);
      for (var i = 0; i < childrenCount; i++)
      {
        var child = System.Windows.Media.VisualTreeHelper.GetChild(root, i);
        if (child is T)
        {
          result.Add((T)child);
          if (firstOnly)
          {
            return result;
          }
        }
      }

      for (var i = 0; i < childrenCount; i++)
      {
        var child = System.Windows.Media.VisualTreeHelper.GetChild(root, i);
        // Recursion passes includeSelf false because the direct children were already checked
        // above. Without firstOnly, the subtrees of matched children are searched as well.
        result.AddRange(child.FindDescendantsMatching<T>(false, firstOnly));
        if (firstOnly && result.Count > 0)
        {
          return result;
        }
      }

      return result;
    }
		public static Visual FindVisualAncestor(DependencyObject element)
		{
			Visual visual = null;
			// Returns element itself when it is a Visual; otherwise the nearest Visual ancestor,
			// or null if there is none.
			while (element != null)
			{
				visual = (element as Visual);
				if (visual != null)
				{
					break;
				}
				element = VisualTreeUtilities.GetVisualParent(element);
			}
			return visual;
		}

    public static FrameworkElement FindNamedElement(this FrameworkElement root, string name)
    {
      FrameworkElement frameworkElement = null;
      // FindName searches the root's name scope first. Failing that, visual children are searched
      // depth-first, each through its own FindName.
      frameworkElement = (FrameworkElement)root.FindName(name);
      if (frameworkElement != null)
      {
        return frameworkElement;
      }

      var childrenCount = System.Windows.Media.VisualTreeHelper.GetChildrenCount(root);
      for (var i = 0; i < childrenCount; ++i)
      {
        var childElement = System.Windows.Media.VisualTreeHelper.GetChild(root, i) as FrameworkElement;
        if (childElement != null)
        {
          frameworkElement = childElement.FindNamedElement(name);
          if (frameworkElement != null)
          {
            return frameworkElement;
          }
        }
      }

      return null;
    }

    public static Point TransformPointBetween(UIElement source, UIElement target, Point point)
    {
      try
      {
        // TransformToVisual throws when the two elements share no visual ancestor. That exception,
        // or any other, yields (0,0).
        var transform = source.TransformToVisual(target);
        return transform.Transform(point);
      }
      catch
      {
        return default;
      }
    }

    public static Point TransformPointViaWindow(UIElement source, UIElement target, UIElement window, Point point)
    {
      // Without a window, the application's main window is used; if there is none, (0,0) is
      // returned.
      if (window == null)
      {
        window = Application.Current.MainWindow;
      }

      if (window == null)
      {
        return default;
      }

      // Maps the point from source into window coordinates, then from the window to target.
      return VisualTreeUtilities.TransformPointBetween(window, target, VisualTreeUtilities.TransformPointBetween(source, window, point));
    }
	}
