/// <summary>
/// Command that does nothing: one shared instance, created by the static constructor, with a Clone
/// that returns that instance and empty execute and undo-state steps.
/// </summary>
internal class NoOpCommand : GrapeCity.Spreadsheet.Commands.Command {

    internal static NoOpCommand Instance;

    static NoOpCommand() {
        Instance = new NoOpCommand();
    }

    private NoOpCommand() {
    }

    public override GrapeCity.Spreadsheet.Commands.Command Clone() {
        return Instance;
    }

    protected override void ExecuteCore(ref GrapeCity.Spreadsheet.Commands.CommandResult result, bool flag) {
    }

    protected override void SaveUndoStateCore() {
    }

}
