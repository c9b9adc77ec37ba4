namespace Fast;

/// <summary>How <c>Fast.KeyReview.KeyReviewProcess.BuildReport</c> splits its evaluation
/// results: one <c>BindingGroupSummary</c> per configured key (the default), or one
/// per object with the configured keys batched together as a single list each (flag-driven).</summary>
public enum ListBindingGroupMode {
/// <summary>
/// First member, so the zero value is per-key grouping, the default.
/// </summary>
PerParameter,
PerObject,
}
