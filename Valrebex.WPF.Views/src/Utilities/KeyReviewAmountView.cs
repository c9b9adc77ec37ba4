using Valrebex.Core.Attributes;
using Valrebex.Core.Interfaces;
using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>One row of the Key Review amount grid: a sum group of the sample key and its group sum.</summary>
public sealed class KeyReviewAmountView : IItemView
{
	private readonly Result? _result;

	public KeyReviewAmountView()
	{
	}

	public KeyReviewAmountView(string sumGroup, double? amount, IReadOnlyList<string> analytes, Result? largestContributor)
	{
		Compound = sumGroup;
		Amount = amount;
		Analytes = string.Join(", ", analytes);
		_result = largestContributor;
	}

	/// <summary>The sum group.</summary>
	[Column("Group")] public string Compound { get; } = string.Empty;

	[Column("Amount"), Format("FinalConcentration")] public double? Amount { get; }

	/// <summary>The analytes whose amounts make up the sum.</summary>
	[Column("Analytes")] public string Analytes { get; } = string.Empty;

	/// <summary>The reported result of the group's largest contributor.</summary>
	public Result? GetResult() => _result;

	public void SetItem(object item)
	{
	}

	public System.Drawing.Color GetColor(string propertyName) => System.Drawing.Color.Empty;
}
