using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;

namespace Fast.Model;

/// <summary>
/// Binds a cell to a property of an object stored under <see cref="DataKey"/> in the shared
/// data dictionary. When <see cref="Index"/> is set and the stored object is an
/// <c>IList</c>, the element at that index is bound.
/// </summary>
public sealed record CellBinding
{
	// Reflection accessors compile once per (type, property) and are cached.

	public required string DataKey { get; init; }

	public int? Index { get; init; }

	public required string PropertyName { get; init; }

	public CellBinding()
	{
	}

	[SetsRequiredMembers]
	public CellBinding(string dataKey, string propertyName, int? index = null)
	{
		DataKey = dataKey;
		PropertyName = propertyName;
		Index = index;
	}

	public CellBinding WithIndex(int index) => this with { Index = index };

	/// <summary>
	/// Resolves the bound object from <paramref name="data"/>; returns <c>null</c> when the
	/// binding does not resolve (missing key or out-of-range index).
	/// </summary>
	public object? ResolveTarget(IReadOnlyDictionary<string, object?> data)
	{
		// A missing key and a key stored with a null value both leave the binding unresolved.
		if (!data.TryGetValue(DataKey, out var root) || root is null)
		{
			return null;
		}
		// A set Index applies only to IList roots; any other root object is bound directly.
		if (Index is { } index)
		{
			if (root is System.Collections.IList list)
			{
				// A negative or too-large index yields null instead of throwing.
				return index >= 0 && index < list.Count ? list[index] : null;
			}
		}
		return root;
	}

	/// <summary>
	/// Keyed on the runtime type, so two subclasses get separate entries. A missing property caches
	/// a default Accessor whose members are all null, so it is not looked up again.
	/// </summary>
	private static Accessor GetAccessor(Type type, string name)
		=> Accessors.GetOrAdd((type, name), static key =>
		{
			var property = key.Type.GetProperty(key.Name, BindingFlags.Instance | BindingFlags.Public);
			if (property is null)
			{
				return default;
			}
			Func<object, object?>? get = null;
			Action<object, object?>? set = null;
			// Indexed properties are skipped: their getter needs arguments that the single-object
			// lambda has no room for.
			if (property.CanRead && property.GetMethod is not null && property.GetIndexParameters().Length == 0)
			{
				var o = Expression.Parameter(typeof(object), "o");
				get = Expression.Lambda<Func<object, object?>>(
					Expression.Convert(Expression.Property(Expression.Convert(o, key.Type), property), typeof(object)), o).Compile();
			}
			if (property.CanWrite && property.SetMethod is not null && property.GetIndexParameters().Length == 0)
			{
				var o = Expression.Parameter(typeof(object), "o");
				var v = Expression.Parameter(typeof(object), "v");
				// The value is cast to the exact property type, so a wrongly typed value throws
				// InvalidCastException at call time, which SetValue catches.
				set = Expression.Lambda<Action<object, object?>>(
					Expression.Assign(Expression.Property(Expression.Convert(o, key.Type), property), Expression.Convert(v, property.PropertyType)), o, v).Compile();
			}
			return new Accessor(get, set, property.PropertyType);
		});

	/// <summary>Reads the bound value (converted to <c>object</c>), or <c>null</c> if unbound.</summary>
	public object? GetValue(IReadOnlyDictionary<string, object?> data)
	{
		var target = ResolveTarget(data);
		// A write-only or missing property has no getter, giving null.
		return target is null ? null : GetAccessor(target.GetType(), PropertyName).Get?.Invoke(target);
	}

	/// <summary>Writes <paramref name="value"/> coerced to the property type; returns false on failure.</summary>
	public bool SetValue(IReadOnlyDictionary<string, object?> data, object? value)
	{
		var target = ResolveTarget(data);
		if (target is null)
		{
			return false;
		}
		var accessor = GetAccessor(target.GetType(), PropertyName);
		if (accessor.Set is null || accessor.PropertyType is null)
		{
			return false;
		}
		// Exceptions from conversion or from the property setter are reported as false.
		try
		{
			// A null result means failure only when the input was non-null; a null input clears
			// the property.
			var converted = ValueConversion.ConvertTo(value, accessor.PropertyType);
			if (converted is null)
			{
				if (value is not null)
				{
					return false;
				}
				// Null cannot be written to a non-nullable value type, so clearing such a property
				// is refused.
				if (accessor.PropertyType.IsValueType && Nullable.GetUnderlyingType(accessor.PropertyType) is null)
				{
					return false; // cannot safely convert to a non-nullable type
				}
			}
			accessor.Set(target, converted);
			return true;
		}
		catch
		{
			return false;
		}
	}

	public Type? GetPropertyType(IReadOnlyDictionary<string, object?> data)
	{
		var target = ResolveTarget(data);
		return target is null ? null : GetAccessor(target.GetType(), PropertyName).PropertyType;
	}

	/// <summary>
	/// Pre-compiled accessor pair for one <c>(runtime type, property name)</c>.
	/// </summary>
	private readonly record struct Accessor(Func<object, object?>? Get, Action<object, object?>? Set, Type? PropertyType);

	private static readonly ConcurrentDictionary<(Type Type, string Name), Accessor> Accessors = new();
}
