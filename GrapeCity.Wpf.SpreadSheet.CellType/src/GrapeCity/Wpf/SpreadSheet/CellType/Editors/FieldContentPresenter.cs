/*
 * Wraps a single UIElement so it can be hosted as a field's content: it is the presenter's only
 * visual and logical child, and layout passes straight through to it. Setting Content detaches the
 * previous element, attaches the new one and invalidates measure. The next measure then reports
 * the child's desired size, and arrange gives the child the whole final rectangle. The
 * child-count, child-lookup and logical-children members read the same field, so they agree at all
 * times.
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
	public sealed class FieldContentPresenter : System.Windows.FrameworkElement
	{
		/// <summary>
		/// Holds the one hosted element, or null when the presenter is empty.
		/// </summary>
		private System.Windows.UIElement _content;
		protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
		{
			System.Windows.UIElement uIElement = this.Content;
			if ((object)uIElement != null)
			{
				// Rect(finalSize) starts at (0,0), so the child always covers the presenter's full
				// area whatever size it measured to.
				uIElement.Arrange(new System.Windows.Rect(finalSize));
			}
			return finalSize;
		}
		protected override System.Windows.Media.Visual GetVisualChild(int index)
		{
			// Any index other than 0, or any call while empty, throws, because VisualChildrenCount
			// reports 1 or 0.
			if ((object)this._content == null || index != 0)
			{
				throw new System.ArgumentOutOfRangeException("index", index, SR.GetString("FieldContentPresenter.ArgumentOutOfRange", new object[0]));
			}
			return this._content;
		}
		protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)
		{
			System.Windows.Size result;
			result = default(System.Windows.Size);
			System.Windows.UIElement uIElement = this.Content;
			if ((object)uIElement != null)
			{
				// Measuring the child first is required, because DesiredSize is only meaningful
				// after Measure.
				uIElement.Measure(availableSize);
				// The presenter adds no padding: a child measuring 80x20 makes the presenter
				// 80x20; with no child the result stays 0x0.
				result = uIElement.DesiredSize;
			}
			return result;
		}
		internal System.Windows.UIElement Content
		{
			get
			{
				return this._content;
			}
			set
			{
				// Compares references, so reassigning the current element skips the remove, add
				// and invalidate steps entirely.
				if ((object)this._content != value)
				{
					base.RemoveVisualChild(this._content);
					base.RemoveLogicalChild(this._content);
					// The field changes between detaching and attaching, so the count and lookup
					// members see the new child by the time layout runs.
					this._content = value;
					base.AddLogicalChild(value);
					base.AddVisualChild(value);
					base.InvalidateMeasure();
				}
			}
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
