using Valrebex.Core.Enums;
using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Suite.KeyReview;

/// <summary>One Key Review matrix cell: the result of one analyte for one quant key in one dilution band.</summary>
public sealed class KeyReviewSuperCell
{
	public Result? Result { get; init; }

	/// <summary>The cell shows the result the sample key reports for its row.</summary>
	public bool IsChosen { get; init; }

	public FastFieldSuperCellOptions? Layout { get; init; }

	public bool IsEmpty => Result is not { IsDeleted: false };

	public bool IsQualified => Result is { IsDeleted: false, IsQualified: true };

	public bool IsAboveHighestLevel => Result?.ConcentrationFlag == ReviewFlag.Above;

	public bool IsManuallyAccepted => Result?.IsManualSelectedForSmpKey == true;

	public bool IsManuallyRejected => Result?.IsRejectedForSmpKey == true;

	/// <summary>The flag letters: C chosen, H above the highest level, A accepted, R rejected; empty for none.</summary>
	public string FormatFlags()
	{
		if (IsEmpty)
			return string.Empty;
		string flags = (IsChosen ? "C" : "") + (IsAboveHighestLevel ? "H" : "")
			+ (IsManuallyAccepted ? "A" : IsManuallyRejected ? "R" : "");
		return flags;
	}
}
