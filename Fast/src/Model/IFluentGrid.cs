namespace Fast.Model;

/// <summary>The design of <see cref="GridModel"/>'s fluent configuration methods
/// <c>IFluentGrid{TSelf}</c>: each setter mutates <see cref="Model"/> and returns <typeparamref name="TSelf"/> (<c>this</c>),
/// so calls chain.</summary>
public interface IFluentGrid<TSelf> where TSelf : IFluentGrid<TSelf> {
/// <summary>
/// The grid that every chained setter mutates before returning itself.
/// </summary>
GridModel Model { get; }
}
