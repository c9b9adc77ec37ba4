/*
 * Hosts at most one UIElement as both the visual and the logical child of a light framework
 * element, and sizes itself to that child. Assigning Content swaps the child in both trees and
 * asks for a new layout pass. MeasureOverride and ArrangeOverride then hand the whole available
 * and final size straight to the child. VisualChildrenCount, GetVisualChild and LogicalChildren
 * all report that same single child, or nothing when Content is null.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.ComponentModel.Design.Serialization;
using System.Windows.Automation;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	[System.Windows.LocalizabilityAttribute(System.Windows.LocalizationCategory.None, Readability=System.Windows.Readability.Unreadable), System.ComponentModel.DesignTimeVisibleAttribute(false)]
	public sealed class EditorPresenter : System.Windows.FrameworkElement
	{
		/// <summary>
		/// The single hosted element; while it is null the presenter has no children and measures
		/// to 0x0.
		/// </summary>
		private System.Windows.UIElement _content;
		protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
		{
			System.Windows.UIElement uIElement = this.Content;
			if ((object)uIElement != null)
			{
				// The child is placed at the origin and given the full final size even when it
				// measured smaller: a child wanting 120x22 inside a 200x30 slot is arranged into
				// 200x30.
				uIElement.Arrange(new System.Windows.Rect(default(System.Windows.Point), finalSize));
			}
			return finalSize;
		}
		protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)
		{
			// Stays 0x0 when there is no child.
			System.Windows.Size result;
			result = default(System.Windows.Size);
			System.Windows.UIElement uIElement = this.Content;
			if ((object)uIElement != null)
			{
				uIElement.Measure(availableSize);
				// With availableSize 200x30 and a child wanting 120x22, the presenter asks its
				// parent for exactly 120x22.
				result = uIElement.DesiredSize;
			}
			return result;
		}
		protected override System.Windows.Media.Visual GetVisualChild(int index)
		{
			// Index 0 is the only valid slot, and only while a child exists, which keeps this in
			// step with VisualChildrenCount.
			if ((object)this._content == null || index != 0)
			{
				throw new System.ArgumentOutOfRangeException("index", index, SR.GetString("EditorPresenter.ArgumentOutOfRange", new object[0]));
			}
			return this._content;
		}
		protected override System.Collections.IEnumerator LogicalChildren
		{
			get
			{
				if ((object)this._content != null)
				{
					return new SingleChildEnumerator(this._content);
				}
				return EmptyChildren.Instance;
			}
		}
		internal System.Windows.UIElement Content
		{
			get
			{
				return this._content;
			}
			set
			{
				// This is a reference check, so assigning the same element again does nothing and
				// causes no relayout.
				if ((object)this._content != value)
				{
					// The old child leaves both trees before the new one joins, so the two are
					// never hosted together.
					base.RemoveVisualChild(this._content);
					base.RemoveLogicalChild(this._content);
					this._content = value;
					base.AddLogicalChild(value);
					base.AddVisualChild(value);
					base.InvalidateMeasure();
				}
			}
		}
		protected override System.Int32 VisualChildrenCount
		{
			get
			{
				if ((object)this._content == null)
				{
					return 0;
				}
				return 1;
			}
		}
	}
}
