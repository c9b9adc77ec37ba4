/*
 * Static helpers that walk WPF visual and logical trees to find ancestors, descendants and hit
 * elements, and to test or move keyboard and focus-scope focus. Walks that go upward use
 * GetVisualOrLogicalParent, so they cross into content elements and out of Popup roots where the
 * visual parent alone would stop.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

internal static class VisualTreeFinder
{
	/// <summary>
	/// The source itself is tested first, so a source of type T is returned as is. Returns null
	/// when no ancestor matches.
	/// </summary>
	public static T FindAncestor<T>(DependencyObject source) where T : DependencyObject
	{
		T t = default(T);
		while (t == null && source != null)
		{
			t = (source as T);
			source = VisualTreeHelper.GetParent(source);
		}
		return t;
	}

	public static IEnumerable<T> FindDescendants<T>(DependencyObject root) where T : DependencyObject
	{
		var list = new List<T>();
		VisualTreeFinder.FindDescendants(root, list);
		return list;
	}

	/// <summary>
	/// Depth-first in child order. A child that matches is added but not searched, so matches
	/// nested inside another match are left out. A null root yields an empty list.
	/// </summary>
	private static void FindDescendants<T>(DependencyObject root, List<T> list) where T : DependencyObject
	{
		if (root == null) return;

		var count = VisualTreeHelper.GetChildrenCount(root);
		for (var i = 0; i < count; i++)
		{
			var child = VisualTreeHelper.GetChild(root, i);
			if (child is T)
			{
				list.Add((T)child);
			}
			else
			{
				VisualTreeFinder.FindDescendants(child, list);
			}
		}
	}

	/// <summary>
	/// True when the keyboard-focused element is the target or anything below it, found by walking
	/// up from the focused element.
	/// </summary>
	public static bool IsFocusedWithin(UIElement target)
	{
		var ancestor = VisualTreeFinder.GetKeyboardFocusedElement();
		while (ancestor != null)
		{
			if (ancestor == target) return true;
			ancestor = VisualTreeFinder.GetVisualOrLogicalParent(ancestor);
		}
		return false;
	}

	public static bool IsFocusInScope(UIElement target)
	{
		DependencyObject dummy;
		return VisualTreeFinder.IsFocusInScope(target, out dummy);
	}

	/// <summary>
	/// Same walk as IsFocusedWithin, but it starts from the logical focus of the target's focus
	/// scope, which can stay set while the keyboard focus is somewhere else.
	/// </summary>
	public static bool IsFocusInScope(UIElement target, out DependencyObject focusScope)
	{
		var ancestor = VisualTreeFinder.GetFocusScopeFocusedElement(target, out focusScope);
		while (ancestor != null)
		{
			if (ancestor == target) return true;
			ancestor = VisualTreeFinder.GetVisualOrLogicalParent(ancestor);
		}
		return false;
	}

	public static DependencyObject GetKeyboardFocusedElement()
	{
		return Keyboard.PrimaryDevice.FocusedElement as DependencyObject;
	}

	public static DependencyObject GetFocusScopeFocusedElement(UIElement element)
	{
		DependencyObject dummy;
		return VisualTreeFinder.GetFocusScopeFocusedElement(element, out dummy);
	}

	public static DependencyObject GetFocusScopeFocusedElement(UIElement element, out DependencyObject focusScope)
	{
		focusScope = FocusManager.GetFocusScope(element);
		return FocusManager.GetFocusedElement(focusScope) as DependencyObject;
	}

	/// <summary>
	/// Moves keyboard focus only if oldFocused holds it. Separately, it moves the logical focus
	/// within oldFocused's scope only if oldFocused held that, so both kinds of focus follow the
	/// same element.
	/// </summary>
	public static void TransferFocus(UIElement oldFocused, UIElement newFocused)
	{
		if (VisualTreeFinder.GetKeyboardFocusedElement() == oldFocused)
		{
			newFocused.Focus();
		}
		var element = VisualTreeFinder.GetFocusScopeFocusedElement(oldFocused, out DependencyObject depo);
		if (element == oldFocused)
		{
			FocusManager.SetFocusedElement(depo, newFocused);
		}
	}

	/// <summary>
	/// Content elements have no visual parent, so their logical Parent is used. A visual root whose
	/// logical parent is a Popup returns that Popup, so upward walks continue past popups.
	/// </summary>
	public static DependencyObject GetVisualOrLogicalParent(DependencyObject o)
	{
		if (o is FrameworkContentElement fce) return fce.Parent;
		var parent = VisualTreeHelper.GetParent(o);
		if (parent == null && o is FrameworkElement fe)
		{
			var feParent = fe.Parent;
			if (feParent is Popup)
			{
				return feParent;
			}
		}
		return parent;
	}

	public static T FindLogicalAncestor<T>(DependencyObject source) where T : class
	{
		T t = default(T);
		while (t == null && source != null)
		{
			t = (source as T);
			source = VisualTreeFinder.GetVisualOrLogicalParent(source);
		}
		return t;
	}

	/// <summary>
	/// Depth-first. The first Control with IsTabStop ends the search with the result of its Focus()
	/// call, even when that call fails. Otherwise the search goes down into each child in turn.
	/// </summary>
	public static bool FocusFirstTabStop(DependencyObject root)
	{
		if (root == null) return false;

		var count = VisualTreeHelper.GetChildrenCount(root);
		for (var i = 0; i < count; i++)
		{
			var child = VisualTreeHelper.GetChild(root, i);
			var topLevelControl = child as Control;
			if (topLevelControl != null
				&& topLevelControl.IsTabStop)
				return topLevelControl.Focus();

			if (VisualTreeFinder.FocusFirstTabStop(child)) return true;
		}
		return false;
	}

	public static bool IsFocused(Control c)
	{
		return c.IsFocused;
	}

	/// <summary>
	/// Hits come back topmost first. Elements that are not hit-test visible are skipped with their
	/// children, as is any visual that is not a UIElement. From each hit the walk goes up to the
	/// first T, and point is turned into that element's coordinates through the ref. Returns null
	/// and leaves point unchanged when nothing matches.
	/// </summary>
	public static T HitTestElement<T>(UIElement pElement, ref Point point) where T : UIElement
	{
		var resultList = new List<DependencyObject>();

		VisualTreeHelper.HitTest(pElement,
			new HitTestFilterCallback(d => d is UIElement element && element.IsHitTestVisible
				? HitTestFilterBehavior.Continue
				: HitTestFilterBehavior.ContinueSkipSelfAndChildren),
			new HitTestResultCallback(h => { resultList.Add(h.VisualHit); return HitTestResultBehavior.Continue; }),
			new PointHitTestParameters(point));

		foreach (var visual in resultList)
		{
			for (DependencyObject current = visual; current != null; current = VisualTreeHelper.GetParent(current))
			{
				if (current is T)
				{
					point = pElement.TransformToVisual(current as Visual).Transform(point);
					return current as T;
				}
			}
		}

		return null;
	}
}
