using System;
using System.Collections.Generic;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>Saves the active Data/Names editor layout before the report designer closes.</summary>
internal static class SpreadDesignerReferencePanelPersistence
{
	private static readonly object _sync = new();
	/// <summary>
	/// A HashSet, so registering the same delegate twice keeps a single entry and one Unregister
	/// removes it.
	/// </summary>
	private static readonly HashSet<Action> _flushHandlers = [];

	internal static void Register( Action flush )
	{
		lock ( _sync )
		{
			_flushHandlers.Add( flush );
		}
	} /* Register */

	internal static void Unregister( Action flush )
	{
		lock ( _sync )
		{
			_flushHandlers.Remove( flush );
		}
	} /* Unregister */

	/// <summary>
	/// Saves all open editor tab layouts (including Data/Names in other document tabs).
	/// </summary>
	internal static void FlushAll()
	{
		Action[] handlers;
		lock ( _sync )
		{
			// Handlers are copied under the lock and run outside it, so a handler may Register or
			// Unregister without deadlock or changing the set mid-loop.
			handlers = [.._flushHandlers];
		}

		foreach ( Action flush in handlers )
		{
			flush();
		}
	} /* FlushAll */
} /* SpreadDesignerReferencePanelPersistence */
