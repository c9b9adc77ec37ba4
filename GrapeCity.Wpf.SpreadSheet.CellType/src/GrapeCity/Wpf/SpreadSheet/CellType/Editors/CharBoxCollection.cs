/*
 * Holds the character boxes of a GcCharMask and keeps each box's Owner in step with membership.
 * Boxes take the collection's owner when added or swapped in, and lose it when removed, replaced
 * out or cleared. A box that already has an owner is rejected when added. Batch adds run between
 * the owner's SuspendLayout and ResumeLayout. The static getters build preset box layouts, and
 * every call creates new boxes, so each returned array can be added without tripping the owner
 * check.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	/// <summary>
	/// This is a collection of <see cref="CharBoxBase"/>.
	/// </summary>
	internal class CharBoxCollection : NotifyCollection<CharBoxBase>
	{
		/// <summary>
		/// The GcCharMask given to every box that joins this collection, and whose layout is
		/// suspended during batch adds.
		/// </summary>
		private GcCharMask _owner;
		/// <summary>
		/// This method is the constructor.
		/// </summary>
		/// <param name="owner">GcCharMask that will control this instance.</param>
		internal CharBoxCollection(GcCharMask owner)
		{
			this._owner = owner;
		}
		/// <summary>
		/// Get the instance of GcCharMask.
		/// </summary>
		internal GcCharMask Owner
		{
			get
			{
				return this._owner;
			}
		}
		/// <summary>
		/// Adds the elements of the specified collection to the end of <see cref="CharBoxCollection"/>.
		/// </summary>
		/// <param name="value"></param>
		public override void AddRange(CharBoxBase[] value)
		{
			// Items are added only while an owner is set; with no owner the call does nothing.
			if (this._owner != null)
			{
				this._owner.SuspendLayout();
				try
				{
					base.AddRange(value);
				}
				finally
				{
					// The finally runs ResumeLayout even when base.AddRange throws, for example
					// when OnCollectionChanged rejects a box that already has an owner and
					// InsertItems rolls the insert back.
					this._owner.ResumeLayout();
				}
			}
		}
		/// <summary>
		/// Adds the elements of the specified collection to the end of <see cref="CharBoxCollection"/>.
		/// </summary>
		/// <param name="value"></param>
		public override void AddRange(IEnumerable<CharBoxBase> value)
		{
			if (this._owner != null)
			{
				this._owner.SuspendLayout();
				try
				{
					base.AddRange(value);
				}
				finally
				{
					this._owner.ResumeLayout();
				}
			}
		}
		/// <summary>
		/// Occurs when the collection changes.
		/// This method call to this method when the collection is changed.
		/// </summary>
		/// <param name="e">An instance of NotifyCollectionChangedEventArgs.</param>
		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			int i;
			// Ownership is updated before base.OnCollectionChanged, so CollectionChanged
			// subscribers already see the new Owner values. Move needs no change, and Reset from
			// ClearItems is handled in OnClearItems instead.
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					for (i = 0; i < e.NewItems.Count; i++)
					{
						if ((e.NewItems[i] as CharBoxBase).Owner != null)
						{
							// This throws during notification, after the items were inserted;
							// InsertItem and InsertItems catch it, remove the inserted items and
							// rethrow.
							throw (new InvalidOperationException(SR.GetString("CharBoxCollection.BoxOwnerIsNotNull")));
						}
						(e.NewItems[i] as CharBoxBase).Owner = this._owner;
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					for (i = 0; i < e.OldItems.Count; i++)
					{
						(e.OldItems[i] as CharBoxBase).Owner = null;
					}
					break;
				// In a replace, only the incoming boxes are attached; unlike Add, they are not
				// checked for an existing owner.
				case NotifyCollectionChangedAction.Replace:
					for (i = 0; i < e.NewItems.Count; i++)
					{
						(e.NewItems[i] as CharBoxBase).Owner = this._owner;
					}
					for (i = 0; i < e.OldItems.Count; i++)
					{
						(e.OldItems[i] as CharBoxBase).Owner = null;
					}
					break;
			}
			base.OnCollectionChanged(e);
		}
		internal override void OnClearItems(CharBoxBase[] items)
		{
			// ClearItems copies the items before clearing the list, so this array still holds
			// every removed box and their owners can be released after the base class has run.
			base.OnClearItems(items); for (int i = 0; i < items.Length; i++)
			{
				items[i].Owner = null;
			}
		}
		/// <summary>
		/// Add same CharBox.
		/// </summary>
		/// <param name="templateCharBox">An instance of CharBox to add.</param>
		/// <param name="count">Specify the number of the CharBox to add.</param>
		public void Add(CharBoxBase templateCharBox, int count)
		{
			// Each of the count boxes is a separate clone of the template, and the template itself
			// is never added. A count of 0 gives an empty array, which the base AddRange ignores.
			// A negative count makes the List constructor throw ArgumentOutOfRangeException.
			if (templateCharBox == null)
			{
				throw (new ArgumentNullException("templateCharBox"));
			}

			List<CharBoxBase> list = new List<CharBoxBase>(count);
			for (int i = 0; i < count; i++)
			{
				list.Add(templateCharBox.Clone());
			}
			// This calls the override above, so the whole batch is added under one SuspendLayout
			// and ResumeLayout pair.
			this.AddRange(list.ToArray());
		}

		/// <summary>
		/// Six separately created editable boxes with default settings; a new array is built on
		/// each call.
		/// </summary>
		internal static CharBoxBase[] GetDefault()
		{
			List<CharBoxBase> list = new List<CharBoxBase>();

			list.Add(new CharBoxEditable());
			list.Add(new CharBoxEditable());
			list.Add(new CharBoxEditable());
			list.Add(new CharBoxEditable());
			list.Add(new CharBoxEditable());
			list.Add(new CharBoxEditable());

			return list.ToArray();
		}

		/// <summary>
		/// Get default of Pattern1.
		/// </summary>
		public static CharBoxBase[] PostCode1
		{
			get
			{
				// The result is 9 boxes: the literal mark, 3 editable boxes, a "-" literal 8 wide,
				// then 4 editable boxes. Each editable box is 17 by 20 with a margin of 2.
				List<CharBoxBase> list = new List<CharBoxBase>();

				CharBoxLiteral letter = new CharBoxLiteral("〒");
				letter.AllBorderStyle = LineStyle.None;
				letter.VerticalAlignment = VerticalAlignment.Top;
				letter.Margin = new Thickness(0, 2, 0, 2);
				letter.Width = 12;
				letter.Height = 20;
				list.Add(letter);

				CharBoxEditable item = new CharBoxEditable();
				item.Foreground = new SolidColorBrush(Colors.Black);
				item.Margin = new Thickness(2);
				item.Width = 17;
				item.Height = 20;
				// Only clones are added, so none of the boxes in the list is the template object.
				list.Add(item.Clone());
				list.Add(item.Clone());
				list.Add(item.Clone());

				letter = new CharBoxLiteral("-");
				letter.AllBorderStyle = LineStyle.None;
				letter.Margin = new Thickness(0, 2, 0, 2);
				letter.Width = 8;
				letter.Height = 20;
				list.Add(letter);

				list.Add(item.Clone());
				list.Add(item.Clone());
				list.Add(item.Clone());
				list.Add(item.Clone());

				return list.ToArray();
			}
		}
		/// <summary>
		/// Get default of Pattern2.
		/// </summary>
		public static CharBoxBase[] PostCode2
		{
			get
			{
				// The result is 8 boxes: 3 editable, a "-" literal 8 wide, then 4 editable, with
				// no leading mark.
				List<CharBoxBase> list = new List<CharBoxBase>();

				CharBoxEditable item = new CharBoxEditable();
				item.Foreground = new SolidColorBrush(Colors.Black);
				item.Margin = new Thickness(2);
				item.Width = 17;
				item.Height = 20;
				list.Add(item.Clone());
				list.Add(item.Clone());
				list.Add(item.Clone());

				CharBoxLiteral letter = new CharBoxLiteral("-");
				letter.AllBorderStyle = LineStyle.None;
				letter.Margin = new Thickness(0, 2, 0, 2);
				letter.Width = 8;
				letter.Height = 20;
				list.Add(letter);

				list.Add(item.Clone());
				list.Add(item.Clone());
				list.Add(item.Clone());
				list.Add(item.Clone());

				return list.ToArray();
			}
		}
		/// <summary>
		/// Get default of Pattern3.
		/// </summary>
		public static CharBoxBase[] PostCode3
		{
			get
			{
				List<CharBoxBase> list = new List<CharBoxBase>();

				CharBoxEditable item = new CharBoxEditable();
				item.Foreground = new SolidColorBrush(Colors.Black);
				item.Margin = new Thickness(2);
				item.Width = 17;
				item.Height = 20;
				list.Add(item.Clone());
				list.Add(item.Clone());
				list.Add(item.Clone());

				CharBoxLiteral letter = new CharBoxLiteral("-");
				letter.AllBorderStyle = LineStyle.None;
				letter.Margin = new Thickness(0, 2, 0, 2);
				letter.Width = 8;
				letter.Height = 20;
				list.Add(letter);

				// The template is resized only after the first three clones are taken. As a
				// result, the four boxes after the "-" are cloned at 15 by 17, while the first
				// three were cloned at 17 by 20.
				item.Width = 15;
				item.Height = 17;
				list.Add(item.Clone());
				list.Add(item.Clone());
				list.Add(item.Clone());
				list.Add(item.Clone());
				return list.ToArray();
			}
		}
		/// <summary>
		/// Get default of Pattern1.
		/// </summary>
		public static CharBoxBase[] Number1
		{
			get
			{
				// The result is 8 editable boxes in groups of 2, 3 and 3. Each group starts with
				// firstLeft, whose right border is dotted, and ends with left, whose left border
				// is dotted. Middle, dotted on both sides, fills the centre of the groups of
				// three, so dotted lines appear only inside a group.
				List<CharBoxBase> list = new List<CharBoxBase>();

				CharBoxEditable firstLeft = new CharBoxEditable();
				firstLeft.Foreground = new SolidColorBrush(Colors.Black);
				firstLeft.RightBorderStyle = LineStyle.Dotted;
				firstLeft.Width = 20;
				firstLeft.Height = 31;

				CharBoxEditable left = new CharBoxEditable();
				left.Foreground = new SolidColorBrush(Colors.Black);
				left.LeftBorderStyle = LineStyle.Dotted;
				left.Width = 20;
				left.Height = 31;

				CharBoxEditable middle = new CharBoxEditable();
				middle.Foreground = new SolidColorBrush(Colors.Black);
				middle.LeftBorderStyle = LineStyle.Dotted;
				middle.RightBorderStyle = LineStyle.Dotted;
				middle.Width = 20;
				middle.Height = 31;

				list.Add(firstLeft.Clone());
				list.Add(left.Clone());

				int count = 2;
				for (int i = 0; i < count; i++)
				{
					list.Add(firstLeft.Clone());
					list.Add(middle.Clone());
					list.Add(left.Clone());
				}

				return list.ToArray();
			}
		}
		/// <summary>
		/// Get default of Pattern2.
		/// </summary>
		public static CharBoxBase[] Number2
		{
			get
			{
				// The result is 10 items: 2 editable boxes, then twice a separator followed by 3
				// editable boxes. That makes 8 editable boxes grouped as 2, 3 and 3.
				List<CharBoxBase> list = new List<CharBoxBase>();
				CharBoxEditable charBox = new CharBoxEditable();
				charBox.Width = 20;
				charBox.Height = 31;
				charBox.Foreground = new SolidColorBrush(Colors.Black);

				list.Add(charBox.Clone());
				list.Add(charBox.Clone());
				// The separator's shape is sized 0 by 0, so it shows as a gray strip 5 wide and 31
				// high.
				SeparatorShapePresenter sign = new SeparatorShapePresenter();
				sign.Width = 5;
				sign.SeparatorShapeWidth = 0;
				sign.SeparatorShapeHeight = 0;
				sign.Height = 31;
				sign.Background = new SolidColorBrush(Colors.Gray);
				sign.Foreground = new SolidColorBrush(Colors.Black);

				int count = 2;
				for (int i = 0; i < count; i++)
				{
					list.Add(sign.Clone());
					list.Add(charBox.Clone());
					list.Add(charBox.Clone());
					list.Add(charBox.Clone());
				}

				return list.ToArray();
			}
		}
		/// <summary>
		/// Get default of Pattern3.
		/// </summary>
		public static CharBoxBase[] Number3
		{
			get
			{
				// The result is 10 items: 2 editable boxes, then twice a "," literal 10 wide
				// followed by 3 editable boxes, grouped as 2, 3 and 3.
				List<CharBoxBase> list = new List<CharBoxBase>();

				CharBoxEditable charBox = new CharBoxEditable();
				charBox.Width = 20;
				charBox.Height = 31;
				charBox.Foreground = new SolidColorBrush(Colors.Black);
				list.Add(charBox.Clone());
				list.Add(charBox.Clone());

				CharBoxLiteral decimalPoint = new CharBoxLiteral(",");
				decimalPoint.AllBorderStyle = LineStyle.None;
				decimalPoint.Width = 10;
				decimalPoint.Height = 31;

				int count = 2;
				for (int i = 0; i < count; i++)
				{
					list.Add(decimalPoint.Clone());
					list.Add(charBox.Clone());
					list.Add(charBox.Clone());
					list.Add(charBox.Clone());
				}

				return list.ToArray();
			}
		}
		/// <summary>
		/// Get default of Pattern4.
		/// </summary>
		public static CharBoxBase[] Number4
		{
			get
			{
				// The result is 8 items: 6 editable boxes joined by dotted borders, then a
				// separator with a 10 by 5 shape, then 1 plain editable box. The first box is
				// dotted on the right only; the other five are dotted on both sides.
				List<CharBoxBase> list = new List<CharBoxBase>();
				CharBoxEditable firstLeft1 = new CharBoxEditable();
				firstLeft1.Foreground = new SolidColorBrush(Colors.Black);
				firstLeft1.RightBorderStyle = LineStyle.Dotted;
				firstLeft1.Width = 20;
				firstLeft1.Height = 31;
				list.Add(firstLeft1.Clone());
				CharBoxEditable firstLeft2 = new CharBoxEditable();
				firstLeft2.Foreground = new SolidColorBrush(Colors.Black);
				firstLeft2.LeftBorderStyle = LineStyle.Dotted;
				firstLeft2.RightBorderStyle = LineStyle.Dotted;
				firstLeft2.Width = 20;
				firstLeft2.Height = 31;
				list.Add(firstLeft2.Clone());
				list.Add(firstLeft2.Clone());
				list.Add(firstLeft2.Clone());
				list.Add(firstLeft2.Clone());
				list.Add(firstLeft2.Clone());

				SeparatorShapePresenter decimalPoint = new SeparatorShapePresenter();
				decimalPoint.SeparatorShapeWidth = 10;
				decimalPoint.SeparatorShapeHeight = 5;
				decimalPoint.Width = 10;
				decimalPoint.Height = 31;
				decimalPoint.BorderBrush = new SolidColorBrush(Colors.Black);
				decimalPoint.Foreground = new SolidColorBrush(Colors.Black);
				decimalPoint.BorderThickness = new Thickness(0);
				// The separator and the last box are added directly rather than cloned. This is
				// fine here because the getter creates them anew on each call.
				list.Add(decimalPoint);

				CharBoxEditable charBox = new CharBoxEditable();
				charBox.Width = 20;
				charBox.Height = 31;
				charBox.Foreground = new SolidColorBrush(Colors.Black);
				list.Add(charBox);

				return list.ToArray();
			}
		}
	}
}
