using Valrebex.Core.Models.Run;
using Valrebex.GridViewModels.Views;
using Valrebex.WPF.Views.Suite.KeyReview;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>The super-cell fields of a result; the segment keys of the Key Review cell layout are its property names.</summary>
public sealed class SuperCellView : ItemViewBase<Result>
{
	public double? Delta => Item?.Candidate?.DeltaTime;

	public double? Width => Finite(Item?.Candidate?[Item.Signal]?.FwAt50);

	public double? Concentration => Item is null ? null : Finite(Item.FinalConcentration) ?? Finite(Item.Concentration);

	public double? QScore => Item is null ? null : Finite(Item.QualifierMatch);

	public double? Mass => Finite(Item?.Signal?.Mass1);

	public string? Istd => KeyReviewDatasetBuilder.FormatIstdAbbrev(Item);

	public string Flags => new KeyReviewSuperCell { Result = Item }.FormatFlags();
}
