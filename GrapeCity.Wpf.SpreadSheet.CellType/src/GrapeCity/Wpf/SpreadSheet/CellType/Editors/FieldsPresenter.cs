/*
 * Presents one UIElement as the whole field area. The Content setter moves that element in and out
 * of the visual and logical trees and invalidates measure. Layout hands the available size to the
 * child and reports the child's desired size back, then arranges the child over the entire final
 * rectangle. The child-count and enumeration members report the same single element, or none.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Media;
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	[System.ComponentModel.DesignTimeVisibleAttribute(false), System.Windows.LocalizabilityAttribute(System.Windows.LocalizationCategory.None, Readability=System.Windows.Readability.Unreadable)]
	public sealed class FieldsPresenter : System.Windows.FrameworkElement
	{
		/// <summary>
		/// The only child; null leaves the presenter empty with a 0x0 desired size.
		/// </summary>
		private System.Windows.UIElement _content;
		protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
		{
			System.Windows.UIElement uIElement = this.Content;
			if ((object)uIElement != null)
			{
				// Arranged at (0,0) across all of finalSize, not just its desired size.
				uIElement.Arrange(new System.Windows.Rect(finalSize));
			}
			return finalSize;
		}
		protected override System.Windows.Media.Visual GetVisualChild(int index)
		{
			// Valid only for index 0 while a child exists, in step with VisualChildrenCount.
			if ((object)this._content == null || index != 0)
			{
				throw new System.ArgumentOutOfRangeException("index", index, SR.GetString("FieldsPresenter.ArgumentOutOfRange", new object[0]));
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
				uIElement.Measure(availableSize);
				// For a child wanting 150x24, the presenter reports 150x24 to its parent.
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
				// Same-instance assignments are ignored, so no relayout happens for them.
				if ((object)this._content != value)
				{
					base.RemoveVisualChild(this._content);
					base.RemoveLogicalChild(this._content);
					this._content = value;
					base.AddLogicalChild(value);
					base.AddVisualChild(value);
					// Required so the new child gets measured and its size reaches the parent.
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
