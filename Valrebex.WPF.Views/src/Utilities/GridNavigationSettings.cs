namespace Valrebex.WPF.Views.Utilities;

/// <summary>Whether a grid follows and publishes the current sample and result selection.</summary>
public sealed class GridNavigationSettings
{
	public bool FollowSampleSelection { get; set; } = true;
	public bool FollowResultSelection { get; set; } = true;
	public bool PublishSampleSelection { get; set; } = true;
	public bool PublishResultSelection { get; set; } = true;

	public GridNavigationSettings Clone() => (GridNavigationSettings)MemberwiseClone();
}
