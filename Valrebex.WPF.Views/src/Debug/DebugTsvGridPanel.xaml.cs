/*
 * Shows a list of Item objects in a read-only grid. Its columns are built by reflection for each
 * item type and cached for all instances. Bind swaps in new rows and puts the selection back on
 * the row with the same MasterIndex. The selection is kept as a model row in _selectedRow, which
 * grid selection events and mouse or key input update, and each update raises SelectionChanged.
 * Model rows index straight into _items.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;

using Valrebex.Core.Attributes;
using Valrebex.Core.Models;
using Valrebex.WPF.Views.Suite;

namespace Valrebex.WPF.Views.Debug;

/// <summary>
/// Represents the DebugTsvGridPanel class.
/// </summary>
public partial class DebugTsvGridPanel : System.Windows.Controls.UserControl
{
	/// <summary>
	/// Shared by every panel instance and filled once for each item type through GetOrAdd in Bind.
	/// </summary>
	private static readonly ConcurrentDictionary<Type, IReadOnlyList<FastColumnDefinition>> CatalogCache = new();

	private List<Item> _items = [];
	/// <summary>
	/// Last known model row. The value -1 means none. It is used when the grid reports no current
	/// row.
	/// </summary>
	private int _selectedRow = -1;

	/// <summary>
	/// Initializes a new instance of the <see cref="DebugTsvGridPanel" /> class.
	/// </summary>
	public DebugTsvGridPanel()
	{
		InitializeComponent();
		FastAppServices.Initialize();
		FastAppServices.Attach(GridControl);
		GridControl.Selection.SelectionChanged += OnGridSelectionChanged;
		GridControl.PreviewMouseUp += OnSelectionInput;
		GridControl.PreviewKeyUp += OnSelectionInput;
	}

	/// <summary>
	/// Occurs when SelectionChanged occurs.
	/// </summary>
	public event EventHandler? SelectionChanged;

	/// <summary>
	/// Binds a collection of items to the grid and builds the column catalog from the type's public properties.
	/// </summary>
	public void Bind(Type itemType, IReadOnlyList<Item> items)
	{
		// A List<Item> argument is used as is, so later changes the caller makes to it show up in
		// _items. Any other list is copied.
		var loadedItems = items as List<Item> ?? items.ToList();
		// This must be read before _items is replaced, because GetSelectedItem indexes into the
		// current list.
		var selectedMasterIndex = GetSelectedMasterIndex();

		_items = loadedItems;
		IReadOnlyList<FastColumnDefinition> catalog = CatalogCache.GetOrAdd(itemType, BuildCatalog);
		FastGridBinder.BindRows(GridControl, _items, catalog);
		RestoreSelection(selectedMasterIndex);
	}

	/// <summary>
	/// Returns SelectedItem.
	/// </summary>
	public T? GetSelectedItem<T>() where T : Item
	{
		var viewRow = GetSelectedRowIndex();

		// The remembered row can point past the end after a rebind to a shorter list, so
		// out-of-range rows give null.
		if (viewRow < 0 || viewRow >= _items.Count)
		{
			return null;
		}

		return _items[viewRow] as T;
	}

	/// <summary>
	/// Returns SelectedMasterIndex.
	/// </summary>
	public int GetSelectedMasterIndex()
	{
		return GetSelectedItem<Item>()?.MasterIndex ?? -1;
	}

	/// <summary>
	/// Implements RestoreSelection.
	/// </summary>
	public void RestoreSelection(int masterIndex)
	{
		if (masterIndex < 0 || _items.Count == 0)
		{
			return;
		}

		// Finds the first row with the same MasterIndex. For example, if master index 42 now sits
		// at position 3, row 3 is selected.
		var viewRow = _items.FindIndex(item => item.MasterIndex == masterIndex);

		if (viewRow < 0)
		{
			return;
		}

		_selectedRow = viewRow;
		FastGridRowMap.SetCurrentModelRow(GridControl, viewRow);
	}

	private void OnGridSelectionChanged()
	{
		_selectedRow = GetSelectedRowIndex();
		SelectionChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// This runs on every mouse-up or key-up, so SelectionChanged can fire even when the row did
	/// not change.
	/// </summary>
	private void OnSelectionInput(object sender, System.Windows.Input.InputEventArgs e)
	{
		_selectedRow = GetSelectedRowIndex();
		SelectionChanged?.Invoke(this, EventArgs.Empty);
	}

	private int GetSelectedRowIndex()
	{
		// With no current row (a negative value), the remembered row is returned. Otherwise the
		// view row, which reflects any sorting or filtering, is mapped to a model row.
		var currentRow = GridControl.Selection.Current.Row;

		if (currentRow < 0)
		{
			return _selectedRow;
		}

		return GridControl.Model.ViewToModelRow(currentRow);
	}

	private static IReadOnlyList<FastColumnDefinition> BuildCatalog(Type itemType)
	{
		// Two fixed leading columns come first: IDX (width 56) and IsDeleted (width 72).
		var catalog = new List<FastColumnDefinition>
		{
			Col(itemType, "IDX", "IDX", 56d, item => ((Item)item).MasterIndex),
			Col(itemType, nameof(Item.IsDeleted), nameof(Item.IsDeleted), 72d, item => ((Item)item).IsDeleted),
		};
		// Members declared on Item, indexers and the MasterList and Data properties are skipped.
		// The rest are ordered with names ending in "Index" first, then Tsv-attributed properties,
		// then by ordinal name. For example, Name (Tsv), Color and ParentIndex become ParentIndex,
		// Name, Color.
		IEnumerable<PropertyInfo> publicProperties = itemType.GetProperties(BindingFlags.Instance | BindingFlags.Public)
			.Where(p => p.DeclaringType != typeof(Item))
			.Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
			.Where(p => p.Name is not nameof(Item.MasterList) and not nameof(Item.Data))
			.OrderBy(p => p.Name.EndsWith("Index", StringComparison.Ordinal) ? 0 : 1)
			.ThenBy(p => p.GetCustomAttribute<TsvAttribute>() == null ? 1 : 0)
			.ThenBy(p => p.Name, StringComparer.Ordinal);

		foreach (PropertyInfo? property in publicProperties)
		{
			// The TsvAttribute header is used when one is present, otherwise the property name.
			var header = property.GetCustomAttribute<TsvAttribute>()?.Header ?? property.Name;
			PropertyInfo prop = property;
			catalog.Add(Col(itemType, prop.Name, header, ResolveWidth(prop), item => ReadProperty(prop, item)));
		}

		return catalog;
	}

	/// <summary>
	/// Turns a value into something the grid can show. Enums become text, collections become their
	/// element count, Item, Type and non-simple declared types become ToString, and simple types
	/// are returned unchanged.
	/// </summary>
	private static object? ReadProperty(PropertyInfo property, object item)
	{
		try
		{
			var value = property.GetValue(item);
			if (value == null)
			{
				return null;
			}

			if (value is Enum enumValue)
			{
				return enumValue.ToString();
			}

			if (value is string text)
			{
				return text;
			}

			if (value is ICollection collection)
			{
				return collection.Count;
			}

			if (value is IEnumerable enumerable)
			{
				var count = 0;
				// Non-collection sequences are counted by enumerating them in full.
				foreach (object? unused in enumerable)
				{
					count++;
				}

				return count;
			}

			// The simple-type test uses the declared property type, not the runtime value. A
			// property declared as object that holds an int is therefore shown through ToString.
			if (value is Item || value is Type || !IsSimpleDisplayType(property.PropertyType))
			{
				return value.ToString();
			}

			return value;
		}
		catch (Exception ex)
		{
			// A failure shows as "#" plus the exception type name. A throwing getter reached
			// through reflection surfaces as TargetInvocationException, so it shows
			// "#TargetInvocationException".
			return "#" + ex.GetType().Name;
		}
	}

	private static bool IsSimpleDisplayType(Type type)
	{
		// Nullable types are unwrapped, so int? counts as simple just like int.
		Type actualType = Nullable.GetUnderlyingType(type) ?? type;

		return actualType.IsPrimitive
			|| actualType.IsEnum
			|| actualType == typeof(string)
			|| actualType == typeof(decimal)
			|| actualType == typeof(DateTime)
			|| actualType == typeof(DateTimeOffset)
			|| actualType == typeof(TimeSpan)
			|| actualType == typeof(Guid);
	}

	/// <summary>
	/// Every column is read-only and essential. Its key pairs the item type name with the property
	/// name, or with "IDX" for the index column.
	/// </summary>
	private static FastColumnDefinition Col(Type itemType, string propertyName, string header, double width, Func<object, object?> getter)
		=> new()
		{
			Key = new FastFieldKey(itemType.Name, propertyName),
			Header = header,
			Width = width,
			IsReadOnly = true,
			IsEssential = true,
			Getter = getter,
		};

	/// <summary>
	/// The checks run in order. A bool gives 72, any name ending in "Index" gives 80 whatever its
	/// type, other integers give 80, floating and decimal types give 96, non-string sequences
	/// (shown as counts) give 72, and everything else gives 120. So a string named ParentIndex gets
	/// 80.
	/// </summary>
	private static double ResolveWidth(PropertyInfo property)
	{
		if (property.PropertyType == typeof(bool) || property.PropertyType == typeof(bool?))
		{
			return 72d;
		}

		if (property.Name.EndsWith("Index", StringComparison.Ordinal))
		{
			return 80d;
		}

		Type actualType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;

		if (actualType == typeof(int)
			|| actualType == typeof(short)
			|| actualType == typeof(long))
		{
			return 80d;
		}

		if (actualType == typeof(double)
			|| actualType == typeof(float)
			|| actualType == typeof(decimal))
		{
			return 96d;
		}

		if (typeof(System.Collections.IEnumerable).IsAssignableFrom(actualType) && actualType != typeof(string))
		{
			return 72d;
		}

		return 120d;
	}
}
