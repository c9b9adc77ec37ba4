/*
 * Chains Accept, Exclusive Accept, Reject and Reset entries onto a grid's context menu. Each entry
 * passes its kind to the caller's apply action and is enabled only while the selection callback
 * returns at least one result.
 */
using System;
using System.Collections.Generic;
using Fast.Grid;
using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Suite.KeyReview;

/// <summary>The Accept / Exclusive Accept / Reject / Reset entries of the Key Review matrix context menu.</summary>
internal static class KeyReviewSuperCellContextMenu
{
	public static void Attach(GridControl grid, Func<IReadOnlyList<Result>> selectedResults, Action<KeyReviewSuperCellClick.Kind> apply)
	{
		// The previous augmentation is kept and run first, so attaching this one keeps entries
		// added before it.
		var previous = grid.AugmentContextMenu;
		grid.AugmentContextMenu = (builder, g) =>
		{
			previous?.Invoke(builder, g);
			Func<bool> any = () => selectedResults().Count > 0;
			builder.AddSeparator();
			builder.Add("Accept", () => apply(KeyReviewSuperCellClick.Kind.Accept), "KeyReview.Accept", isEnabledLive: any);
			builder.Add("Exclusive Accept", () => apply(KeyReviewSuperCellClick.Kind.ExclusiveAccept), "KeyReview.ExclusiveAccept", isEnabledLive: any);
			builder.Add("Reject", () => apply(KeyReviewSuperCellClick.Kind.Reject), "KeyReview.Reject", isEnabledLive: any);
			builder.Add("Reset", () => apply(KeyReviewSuperCellClick.Kind.Reset), "KeyReview.Reset", isEnabledLive: any);
		};
	}
}
