/*
 * Remembers locally set dependency property values of an item's container so they can be applied
 * to another container later. Entries are keyed by the item's hash code, tagged with a parent's
 * hash code as a group, and hold the item only weakly. StoreValues fills or clears an entry,
 * RestoreValues reads it and RemoveRecord drops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DevComponents.WPF.Controls
{
	public class StoredContainerValues
	{
		#region Private Fields

		private Dictionary<int, StoredContainerValueCollection> _StoredValues = new Dictionary<int, StoredContainerValueCollection>();

		#endregion Private Fields

		#region Private Classes

		private class StoredContainerValueCollection : Dictionary<DependencyProperty, object>
		{
			#region Private Fields

			/// <summary>
			/// The reference is weak so the store does not keep the item alive; Item turns null
			/// once the item is collected.
			/// </summary>
			private WeakReference _ItemReference;

			#endregion Private Fields

			#region Constructors

			public StoredContainerValueCollection(object item, int groupId)
			{
				_ItemReference = new WeakReference(item);
				this.GroupId = groupId;
			}

			#endregion Constructors

			public object Item
			{
				get { return _ItemReference.IsAlive ? _ItemReference.Target : null; }
			}

			public int GroupId { get; private set; }
		}

		#endregion Private Classes

		#region Public Methods

		public IEnumerable<object> StoredItems(object itemsParent)
		{
			// A null parent maps to group 0; ToArray snapshots the matches before yielding, and
			// yielded items may be null if collected.
			var parentId = itemsParent != null ? itemsParent.GetHashCode() : 0;

			foreach (var value in _StoredValues.Values.Where(c => c.GroupId == parentId).ToArray())
				yield return value.Item;
		}

		public void StoreValues(object item, FrameworkElement container, params DependencyProperty[] properties)
		{
			StoreValues(item, null, container, properties);
		}

		public void StoreValues(object item, object itemParent, FrameworkElement itemContainer, params DependencyProperty[] properties)
		{
			StoredContainerValueCollection valuesCollection = null;
			var parentId = itemParent != null ? itemParent.GetHashCode() : 0;

			foreach (var property in properties)
			{
				// Only properties with no binding and not flagged by IsUnsetValue are stored;
				// others have any earlier stored value removed, so a restore won't replace a
				// binding.
				if (itemContainer.GetBindingExpression(property) == null && ( !property.IsUnsetValue(itemContainer, false) ))
				{
					// An existing entry keeps the group it was created with, even if another
					// parent is passed now.
					if (valuesCollection == null)
						valuesCollection = GetValuesCollectionForItem(item, parentId);

					valuesCollection[property] = itemContainer.GetValue(property);
				}
				else
				{
					var existing = valuesCollection;

					if (existing == null)
						_StoredValues.TryGetValue(item.GetHashCode(), out existing);

					if (existing != null && existing.ContainsKey(property))
						existing.Remove(property);
				}
			}

			// When nothing was storable, the whole entry goes, including values kept from earlier
			// calls for other properties.
			if (valuesCollection == null)
			{
				var code = item.GetHashCode();

				if (_StoredValues.ContainsKey(code))
					_StoredValues.Remove(code);
			}
		}

		public void RestoreValues(object item, FrameworkElement container)
		{
			var code = item.GetHashCode();

			if (!_StoredValues.ContainsKey(code))
				return;

			var values = _StoredValues[code];

			foreach (var property in values.Keys)
			{
				container.SetValue(property, values[property]);
			}
		}

		public void RemoveRecord(object item)
		{
			if (item != null)
			{
				var code = item.GetHashCode();

				if (_StoredValues.ContainsKey(code))
					_StoredValues.Remove(code);
			}
		}

		#endregion Public Methods

		#region Private Methods

		private StoredContainerValueCollection GetValuesCollectionForItem(object item, int groupId)
		{
			var code = item.GetHashCode();

			if (_StoredValues.ContainsKey(code))
			{
				return _StoredValues[code];
			}
			else
			{
				var coll = new StoredContainerValueCollection(item, groupId);
				_StoredValues[code] = coll;
				return coll;
			}
		}

		#endregion Private Methods
	}
}
