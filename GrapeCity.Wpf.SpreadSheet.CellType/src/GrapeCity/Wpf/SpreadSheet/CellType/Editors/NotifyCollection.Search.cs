using System;
using System.Collections.Generic;
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	/// <summary>
	/// Provides a collection that supports the notification of change.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public partial class NotifyCollection<T>
	{
		/// <summary>
		/// A predicate that accepts every element.
		/// </summary>
		/// <typeparam name="TItem">The type of elements to check.</typeparam>
		/// <param name="item">The element to check.</param>
		/// <returns>Always <c>true</c>.</returns>
		internal bool MatchesAny<TItem>(TItem item) where TItem : T
		{
			// Used as the match for the overloads that take no predicate, so only the type test
			// filters.
			return true;
		}

		#region Contains methods
		/// <summary>
		/// Determines whether an element of specified type is in the <see cref="NotifyCollection."/>.
		/// </summary>
		/// <typeparam name="TItem">The type of elements to check for.</typeparam>
		/// <returns>
		/// Returns <c>true</c> if the element of specified type is found; otherwise, <c>false</c>.
		/// </returns>
		internal bool ContainsType<TItem>() where TItem : T
		{
			return this.FindIndex<TItem>() != -1;
		}

		/// <summary>
		/// Determines whether an element of specified type and with specified property value is in the <see cref="NotifyCollection"/>.
		/// </summary>
		/// <typeparam name="TItem">The type of elements to check for.</typeparam>
		/// <param name="match">The predicate delegate that defines the conditions for the element to search for.</param>
		/// <returns>
		/// Returns <c>true</c> if the element of specified type and with specified property value is found; otherwise, <c>false</c>.
		/// </returns>
		/// <exception cref="ArgumentNullException">The predicate parameter is a null reference (Nothing in Visual Basic).</exception>
		internal bool ContainsType<TItem>(Predicate<TItem> match) where TItem : T
		{
			return this.FindIndex<TItem>(match) != -1;
		}
		#endregion

		#region Find() methods
		/// <summary>
		/// Searches for an element of specified type  in the <see cref="NotifyCollection"/>. 
		/// Returns first occurence of an element of specified type if found; otherwise, a null reference (Nothing in Visual Basic).
		/// </summary>
		/// <typeparam name="TItem">The type of elements to search for.</typeparam>
		/// <returns>
		/// Returns first occurence of an element of specified type if found; otherwise, a null reference (Nothing in Visual Basic).
		/// </returns>
		internal TItem FindFirst<TItem>() where TItem : T
		{
			return this.FindFirst<TItem>(MatchesAny<TItem>);
		}

		/// <summary>
		/// Searches for an element of specified type and with specified property value in the <see cref="NotifyCollection"/>. 
		/// Returns first occurence of an element of specified type if found; otherwise, a null reference (Nothing in Visual Basic).
		/// </summary>
		/// <typeparam name="TItem">The type of elements to search for.</typeparam>
		/// <param name="match">The predicate delegate that defines the conditions for the element to search for.</param>
		/// <returns>
		/// Returns first occurence of an element of specified type and with specified property value if found; otherwise, a null reference (Nothing in Visual Basic).
		/// </returns>
		/// <exception cref="ArgumentNullException">The predicate parameter is a null reference (Nothing in Visual Basic).</exception>
		internal TItem FindFirst<TItem>(Predicate<TItem> match) where TItem : T
		{
			if (match == null)
			{
				throw new ArgumentNullException("match");
			}

			for (int i = 0; i < this.Count; i++)
			{
				// Items of other types are skipped before the predicate runs, so the predicate
				// only ever gets a TItem.
				if (this[i] is TItem && match((TItem)this[i]))
				{
					return (TItem)this[i];
				}
			}

			// With no match, reference types give null and value types give their default, which
			// may look like a real hit.
			return default(TItem);
		}

		/// <summary>
		/// Searches for an element of specified type in the <see cref="NotifyCollection"/>. 
		/// Returns all occurence of an element of specified type.
		/// </summary>
		/// <typeparam name="TItem">The type of elements to search for.</typeparam>
		/// <returns>
		/// Returns all occurence of an element of specified type; the list is empty if none is found.
		/// </returns>
		internal List<TItem> FindAll<TItem>() where TItem : T
		{
			return this.FindAll<TItem>(MatchesAny<TItem>);
		}

		/// <summary>
		/// Searches for an element of specified type and with specified property value in the <see cref="NotifyCollection"/>. 
		/// Returns all occurence of an element of specified type.
		/// </summary>
		/// <typeparam name="TItem">The type of elements to search for.</typeparam>
		/// <param name="match">The predicate delegate that defines the conditions for the element to search for.</param>
		/// <returns>
		/// Returns all occurence of an element of specified type and with specified property value; the list is empty if none is found.
		/// </returns>
		/// <exception cref="ArgumentNullException">The predicate parameter is a null reference (Nothing in Visual Basic).</exception>
		internal List<TItem> FindAll<TItem>(Predicate<TItem> match) where TItem : T
		{
			if (match == null)
			{
				throw new ArgumentNullException("match");
			}

			List<TItem> searchedItems = new List<TItem>();
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i] is TItem && match((TItem)this[i]))
				{
					searchedItems.Add((TItem)this[i]);
				}
			}
			return searchedItems;
		}

		/// <summary>
		/// Searches for an element of specified type in the <see cref="NotifyCollection"/>. 
		/// Returns last occurence of an element of specified type if found; otherwise, a null reference (Nothing in Visual Basic).
		/// </summary>
		/// <typeparam name="TItem">The type of elements to search for.</typeparam>
		/// <returns>
		/// Returns last occurence of an element of specified type if found; otherwise, a null reference (Nothing in Visual Basic).
		/// </returns>
		internal TItem FindLast<TItem>() where TItem : T
		{
			return this.FindLast<TItem>(MatchesAny<TItem>);
		}

		/// <summary>
		/// Searches for an element of specified type and with specified property value in the <see cref="NotifyCollection"/>. 
		/// Returns last occurence of an element of specified type if found; otherwise, a null reference (Nothing in Visual Basic).
		/// </summary>
		/// <typeparam name="TItem">The type of elements to search for.</typeparam>
		/// <param name="match">The predicate delegate that defines the conditions for the element to search for.</param>
		/// <returns>
		/// Returns last occurence of an element of specified type if found; otherwise, a null reference (Nothing in Visual Basic).
		/// </returns>
		/// <exception cref="ArgumentNullException">The predicate parameter is a null reference (Nothing in Visual Basic).</exception>
		internal TItem FindLast<TItem>(Predicate<TItem> match) where TItem : T
		{
			if (match == null)
			{
				throw new ArgumentNullException("match");
			}

			for (int i = this.Count - 1; i >= 0; i--)
			{
				if (this[i] is TItem && match((TItem)this[i]))
				{
					return (TItem)this[i];
				}
			}
			return default(TItem);
		}
		#endregion

		#region FindIndex() methods

		/// <summary>
		/// Searches for an element of specified type in the <see cref="NotifyCollection"/>. 
		/// Returns the zero-based index of the first occurrence of an element of specified type if found; otherwise, -1.
		/// </summary>
		/// <typeparam name="TItem">The type of element to search for.</typeparam>
		/// <returns>
		/// Returns the zero-based index of the first occurrence of an element of specified type if found; otherwise, -1.
		/// </returns>
		internal int FindIndex<TItem>() where TItem : T
		{
			return this.FindIndex<TItem>(0, Count, this.MatchesAny<TItem>);
		}

		/// <summary>
		/// Searches for an element of specified type and with specified property value in the <see cref="NotifyCollection"/>. 
		/// Returns the zero-based index of the first occurrence of an element of specified type if found; otherwise, -1.
		/// </summary>
		/// <typeparam name="TItem">The type of element to search for.</typeparam>
		/// <param name="match">The predicate delegate that defines the conditions for the element to search for.</param>
		/// <returns>
		/// Returns the zero-based index of the first occurrence of an element of specified type and with specified property value if found; otherwise, -1.
		/// </returns>
		/// <exception cref="ArgumentNullException">Parameter match is a null reference (Nothing in Visual Basic).</exception>
		internal int FindIndex<TItem>(Predicate<TItem> match) where TItem : T
		{
			return this.FindIndex<TItem>(0, Count, match);
		}

		/// <summary>
		/// Searches for an element of specified type in the <see cref="NotifyCollection"/>. 
		/// Returns the zero-based index of the first occurrence of an element of specified type if found; otherwise, -1.
		/// </summary>
		/// <typeparam name="TItem">The type of element to search for.</typeparam>
		/// <param name="startIndex">The zero-based starting index of the search.</param>
		/// <returns>
		/// Returns the zero-based index of the first occurrence of an element of specified type and with specified property value if found; otherwise, -1.
		/// </returns>
		/// <exception cref="ArgumentNullException">Parameter match is a null reference (Nothing in Visual Basic).</exception>
		internal int FindIndex<TItem>(int startIndex, Predicate<TItem> match) where TItem : T
		{
			// The count is measured from startIndex to the end, so a negative startIndex gives a
			// count larger than Count, and the range is clamped below.
			return this.FindIndex<TItem>(startIndex, Count - startIndex, match);
		}

		/// <summary>
		/// Searches for an element of specified type and with specified property value in the <see cref="NotifyCollection"/>. 
		/// Returns the zero-based index of the first occurrence of an element of specified type if found; otherwise, -1.
		/// </summary>
		/// <typeparam name="TItem">The type of element to search for.</typeparam>
		/// <param name="startIndex">The zero-based starting index of the search.</param>
		/// <param name="count">The number of elements in the section to search.</param>
		/// <param name="match">The predicate delegate that defines the conditions for the element to search for.</param>
		/// <returns>
		/// Returns the zero-based index of the first occurrence of an element of specified type and with specified property value if found; otherwise, -1.
		/// </returns>
		/// <exception cref="ArgumentNullException">Parameter match is a null reference (Nothing in Visual Basic).</exception>
		/// <exception cref="ArgumentOutOfRangeException">Parameter count less than zero.</exception>
		internal int FindIndex<TItem>(int startIndex, int count, Predicate<TItem> match) where TItem : T
		{
			if (match == null)
			{
				throw new ArgumentNullException("match");
			}
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException("count", SR.GetString("ArgumentOutOfRangeException.InvalidLowBoundArgument"
					, "count", count.ToString(), 0));
			}

			// A range lying wholly outside the collection returns -1 instead of throwing; a partly
			// overlapping range is clamped.
			if (count == 0 || startIndex >= this.Count || startIndex + count - 1 < 0)
			{
				return -1;
			}

			int begin = (startIndex < 0) ? 0 : startIndex;
			// Example: Count 5, startIndex 3, count 10 gives end 4, so items 3 and 4 are searched.
			int end = (startIndex + count - 1 >= this.Count) ? this.Count - 1 : (startIndex + count - 1);

			for (int i = begin; i <= end; i++)
			{
				if (this[i] is TItem && match((TItem)this[i]))
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Searches for an element of specified type in the <see cref="NotifyCollection"/>. 
		/// Returns the zero-based index of the last occurrence of an element of specified type if found; otherwise, -1.
		/// </summary>
		/// <typeparam name="TItem">The type of element to search for.</typeparam>
		/// <returns>
		/// Returns the zero-based index of the last occurrence of an element of specified type if found; otherwise, -1.
		/// </returns>
		internal int FindLastIndex<TItem>() where TItem : T
		{
			// Searches backward from the last item over the whole collection; an empty collection
			// gives startIndex -1 and returns -1.
			return this.FindLastIndex<TItem>(Count - 1, Count, MatchesAny<TItem>);
		}

		/// <summary>
		/// Searches for an element of specified type and with specified property value in the <see cref="NotifyCollection"/>. 
		/// Returns the zero-based index of the last occurrence of an element of specified type if found; otherwise, -1.
		/// </summary>
		/// <typeparam name="TItem">The type of element to search for.</typeparam>
		/// <param name="match">The predicate delegate that defines the conditions for the element to search for.</param>
		/// <returns>
		/// Returns the zero-based index of the last occurrence of an element of specified type and with specified property value if found; otherwise, -1.
		/// </returns>
		/// <exception cref="ArgumentNullException">Parameter match is a null reference (Nothing in Visual Basic).</exception>
		internal int FindLastIndex<TItem>(Predicate<TItem> match) where TItem : T
		{
			return this.FindLastIndex<TItem>(Count - 1, Count, match);
		}

		/// <summary>
		/// Searches for an element of specified type and with specified property value in the <see cref="NotifyCollection"/>. 
		/// Returns the zero-based index of the last occurrence of an element of specified type if found; otherwise, -1.
		/// </summary>
		/// <typeparam name="TItem">The type of element to search for.</typeparam>
		/// <param name="startIndex">The zero-based starting index of the search.</param>
		/// <param name="match">The predicate delegate that defines the conditions for the element to search for.</param>
		/// <returns>
		/// Returns the zero-based index of the last occurrence of an element of specified type and with specified property value if found; otherwise, -1.
		/// </returns>
		/// <exception cref="ArgumentNullException">Parameter match is a null reference (Nothing in Visual Basic).</exception>
		internal int FindLastIndex<TItem>(int startIndex, Predicate<TItem> match) where TItem : T
		{
			// The count covers everything from startIndex down to 0.
			return this.FindLastIndex<TItem>(startIndex, startIndex + 1, match);
		}

		/// <summary>
		/// Searches for an element of specified type and with specified property value in the <see cref="NotifyCollection"/>. 
		/// Returns the zero-based index of the last occurrence of an element of specified type if found; otherwise, -1.
		/// </summary>
		/// <typeparam name="TItem">The type of element to search for.</typeparam>
		/// <param name="startIndex">The zero-based starting index of the search.</param>
		/// <param name="count">The number of elements in the section to search.</param>
		/// <param name="match">The predicate delegate that defines the conditions for the element to search for.</param>
		/// <returns>
		/// Returns the zero-based index of the last occurrence of an element of specified type and with specified property value if found; otherwise, -1.
		/// </returns>
		/// <exception cref="ArgumentNullException">Parameter match is a null reference (Nothing in Visual Basic).</exception>
		/// <exception cref="ArgumentOutOfRangeException">Parameter count less than zero.</exception>
		internal int FindLastIndex<TItem>(int startIndex, int count, Predicate<TItem> match) where TItem : T
		{
			if (match == null)
			{
				throw new ArgumentNullException("match");
			}
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException("count", SR.GetString("ArgumentOutOfRangeException.InvalidLowBoundArgument"
						, "count", count.ToString(), 0));
			}

			// The range runs backward from startIndex to startIndex - count + 1; a negative
			// startIndex always returns -1.
			if (count == 0 || startIndex < 0 || startIndex - count + 1 >= this.Count)
			{
				return -1;
			}

			int begin = (startIndex >= this.Count) ? this.Count - 1 : startIndex;
			// Example: Count 5, startIndex 7, count 4 gives begin 4 and end 4, so only item 4 is
			// searched.
			int end = (startIndex - count + 1 < 0) ? 0 : (startIndex - count + 1);

			for (int i = begin; i >= end; i--)
			{
				if (this[i] is TItem && match((TItem)this[i]))
				{
					return i;
				}
			}

			return -1;
		}
		#endregion

	}
}
