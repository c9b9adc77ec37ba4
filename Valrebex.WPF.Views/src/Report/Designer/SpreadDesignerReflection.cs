/*
 * Reads and sets members of the report designer window by name through reflection, whether they
 * are public or not. A lookup tries a property first and then a field with the same name.
 * GetEmbeddedReport and GetEmbeddedRibbon throw when the member is missing or has the wrong type,
 * while TryGetDesignerMember returns null instead. The dirty flag and the context-menu switches
 * change only when a writable bool property of the expected name exists; otherwise nothing
 * happens.
 */
using System;
using System.Reflection;
using System.Windows;
using GrapeCity.Wpf.SpreadSheet;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// Reflection access to non-public members of the report designer window.
/// </summary>
internal static class SpreadDesignerReflection
{
	/// <summary>
	/// Only instance members are searched, public and non-public; static members are never found.
	/// </summary>
	private const BindingFlags _designerInstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	/// <summary>Spread hosted in <c>ContentPanel</c> (the report being designed).</summary>
	internal static BelnoRex GetEmbeddedReport( object designerWindow )
	{
		// Throws InvalidOperationException when neither a property nor a field named MainSpread
		// yields a non-null BelnoRex.
		return GetDesignerMember<BelnoRex>( designerWindow, "MainSpread" )
			?? throw new InvalidOperationException( "Designer MainSpread control not found via reflection." );
	} /* GetEmbeddedReport */

	/// <summary>Built-in ribbon of the designer window.</summary>
	internal static UIElement GetEmbeddedRibbon( object designerWindow )
	{
		return GetDesignerMember<UIElement>( designerWindow, "ribbonView" )
			?? throw new InvalidOperationException( "Designer ribbonView control not found via reflection." );
	} /* GetEmbeddedRibbon */

	internal static T? TryGetDesignerMember<T>( object target, string memberName )
		where T : class
	{
		return GetDesignerMember<T>( target, memberName );
	} /* TryGetDesignerMember */

	internal static bool IsDesignerDirtied( Window? designerWindow )
	{
		if ( designerWindow is null )
		{
			return false;
		}

		object? value = designerWindow.GetType().GetProperty( "IsDirtied", _designerInstanceMembers )?.GetValue( designerWindow );
		// A missing property, a null value or a non-bool value all read as not dirty.
		return value is bool b && b;
	} /* IsDesignerDirtied */

	internal static void ClearDesignerDirtied( Window? designerWindow )
	{
		if ( designerWindow is null )
		{
			return;
		}

		PropertyInfo? property = designerWindow.GetType().GetProperty( "IsDirtied", _designerInstanceMembers );
		// The flag is written only when the property exists, is writable and is typed bool; in any
		// other case the call does nothing.
		if ( property is not null && property.CanWrite && property.PropertyType == typeof( bool ) )
		{
			property.SetValue( designerWindow, false );
		}
	} /* ClearDesignerDirtied */

	internal static void DisableBuiltinContextMenus( object designerWindow )
	{
		// The window itself is switched first, then each inner member that is found; absent
		// members are skipped without error.
		TrySetIsContextMenuEnabled( designerWindow, false );

		if ( TryGetDesignerMember<object>( designerWindow, "ColumnDefinitions" ) is { } columnDefinitions )
		{
			TrySetIsContextMenuEnabled( columnDefinitions, false );
		}

		if ( TryGetDesignerMember<BelnoRex>( designerWindow, "MainSpread" ) is { } mainSpread )
		{
			TrySetIsContextMenuEnabled( mainSpread, false );
		}

		if ( TryGetDesignerMember<object>( designerWindow, "designSurface" ) is { } designSurface )
		{
			TrySetIsContextMenuEnabled( designSurface, false );
		}
	} /* DisableBuiltinContextMenus */

	private static void TrySetIsContextMenuEnabled( object? target, bool enabled )
	{
		if ( target is null )
		{
			return;
		}

		PropertyInfo? property = target.GetType().GetProperty( "IsContextMenuEnabled", _designerInstanceMembers );
		if ( property is not null && property.CanWrite && property.PropertyType == typeof( bool ) )
		{
			property.SetValue( target, enabled );
		}
	} /* TrySetIsContextMenuEnabled */

	private static T? GetDesignerMember<T>( object target, string memberName )
		where T : class
	{
		Type type = target.GetType();
		// A property that is missing, null or of the wrong type falls through to a field lookup
		// under the same name.
		T? value = type.GetProperty( memberName, _designerInstanceMembers )?.GetValue( target ) as T;
		if ( value is not null )
		{
			return value;
		}

		return type.GetField( memberName, _designerInstanceMembers )?.GetValue( target ) as T;
	} /* GetDesignerMember */
} /* SpreadDesignerReflection */
