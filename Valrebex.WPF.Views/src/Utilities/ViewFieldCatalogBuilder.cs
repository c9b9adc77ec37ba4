using System.Globalization;
using System.Reflection;
using Valrebex.Core.Attributes;
using Valrebex.Core.Interfaces;
using Valrebex.GridViewModels.Metadata;
using Valrebex.WPF.Views.Suite;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Builds grid columns from a row view type: one column per <see cref="ColumnAttribute"/> property,
/// keyed by the source object name and the property. Labels, tooltips and formats come from the
/// field registrations (with the user's overrides), then from the property's attributes. Each cell
/// resolves the row's model item, wraps it in a fresh view and reads or writes the property.
/// </summary>
public static class ViewFieldCatalogBuilder
{
	/// <param name="sourceObjectName">Source part of every column key, for example "Sample".</param>
	/// <param name="resolveItem">Maps a grid row to the model item the view wraps; null leaves the cells empty.</param>
	/// <param name="exclude">Properties to leave out.</param>
	/// <param name="onEdit">Runs after a cell edit was written.</param>
	public static List<FastColumnDefinition> FromView<TView>(
		string sourceObjectName,
		Func<object, object?> resolveItem,
		Func<PropertyInfo, bool>? exclude = null,
		Action? onEdit = null)
		where TView : IItemView, new()
	{
		var columns = new List<FastColumnDefinition>();
		foreach (PropertyInfo property in typeof(TView).GetProperties(BindingFlags.Public | BindingFlags.Instance))
		{
			if (property.GetCustomAttribute<ColumnAttribute>() is not { } column || exclude?.Invoke(property) == true)
				continue;

			var registration = FieldRegistrationRepository.GetByFieldIdentity(sourceObjectName, property.Name);
			string header = FirstNonBlank(registration?.ShortHeader, column.Value, property.Name)!;
			bool writable = property.SetMethod is { IsPublic: true };
			PropertyInfo p = property;
			columns.Add(new FastColumnDefinition
			{
				Key = new FastFieldKey(sourceObjectName, property.Name),
				Header = header,
				Title = FirstNonBlank(registration?.LongHeader, GridMetadata.TitleFor(header)),
				Tooltip = FirstNonBlank(registration?.Tooltip, property.GetCustomAttribute<ToolTipAttribute>()?.Value,
					GridMetadata.GetTooltip(sourceObjectName, property.Name)),
				FormatString = FirstNonBlank(registration?.FormatReference, property.GetCustomAttribute<FormatAttribute>()?.Value),
				ContentAlignment = registration?.DefaultContentAlignment switch
				{
					TextAlignment.Right => HAlign.Right,
					TextAlignment.Center => HAlign.Center,
					TextAlignment.Left => HAlign.Left,
					_ => null
				},
				IsReadOnly = !writable,
				ValueType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType,
				Getter = row => ReadProperty<TView>(resolveItem(row), p),
				ColorGetter = row => ViewFor<TView>(resolveItem(row)) is { } view && view.GetColor(p.Name) is { IsEmpty: false } color
					? color
					: null,
				Setter = writable
					? (row, value) =>
					{
						if (ViewFor<TView>(resolveItem(row)) is not { } view || !TryConvert(value, p.PropertyType, out object? converted))
							return;
						p.SetValue(view, converted);
						onEdit?.Invoke();
					}
					: null,
			});
		}
		return columns;
	}

	/// <summary>The value of the view property named <paramref name="propertyName"/> (case ignored) over <paramref name="item"/>; null when either is missing.</summary>
	public static object? ReadProperty<TView>(object? item, string propertyName)
		where TView : IItemView, new()
	{
		PropertyInfo? property = typeof(TView).GetProperty(propertyName,
			BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
		return property is null ? null : ReadProperty<TView>(item, property);
	}

	private static object? ReadProperty<TView>(object? item, PropertyInfo property)
		where TView : IItemView, new()
		=> ViewFor<TView>(item) is { } view ? property.GetValue(view) : null;

	private static TView? ViewFor<TView>(object? item)
		where TView : IItemView, new()
	{
		if (item is null)
			return default;
		if (item is TView view)
			return view;
		var wrapped = new TView();
		wrapped.SetItem(item);
		return wrapped;
	}

	/// <summary>Converts an edited cell value to the property type; text that does not parse is rejected.</summary>
	private static bool TryConvert(object? value, Type targetType, out object? converted)
	{
		Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
		bool nullable = !targetType.IsValueType || Nullable.GetUnderlyingType(targetType) != null;
		converted = null;
		if (value is null || (value is string blank && string.IsNullOrWhiteSpace(blank) && type != typeof(string)))
			return nullable;
		if (type.IsInstanceOfType(value))
		{
			converted = value;
			return true;
		}
		try
		{
			if (type.IsEnum)
			{
				converted = value is string name ? Enum.Parse(type, name, ignoreCase: true) : Enum.ToObject(type, value);
				return true;
			}
			converted = type == typeof(string)
				? Convert.ToString(value, CultureInfo.CurrentCulture)
				: Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
			return true;
		}
		catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException or ArgumentException)
		{
			return false;
		}
	}

	private static string? FirstNonBlank(params string?[] values)
		=> values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
}
