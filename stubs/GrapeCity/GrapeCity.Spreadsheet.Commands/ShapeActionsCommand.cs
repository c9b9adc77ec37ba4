// Stand-in for GrapeCity.Spreadsheet.Commands.ShapeActionsCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Commands
{
    /// <summary>
    /// Imitates the shape command, but every constructor ignores its arguments and keeps no state,
    /// so a built command carries no shapes, offsets, anchors or action. Resize, Move and ZOrder
    /// return null here rather than a command. Each static member of the nested Actions class is an
    /// uninitialised property, so it stays null until assigned; passing Actions.Delete to the
    /// constructor therefore passes null.
    /// </summary>
    public class ShapeActionsCommand : global::GrapeCity.Spreadsheet.Commands.Command
    {
        public static global::GrapeCity.Spreadsheet.Commands.Command Resize(global::GrapeCity.Spreadsheet.Drawing.Shape shape, global::GrapeCity.Spreadsheet.Drawing.ResizeAnchor resizeAnchor, global::GrapeCity.Drawing.Size arg2, bool ctrlPress, bool arg4) => default!;
        public ShapeActionsCommand(global::GrapeCity.Spreadsheet.Drawing.Shape shape, object adjustHandleIndex, double value1, object value2) { }
        public void SaveUndoState() { }
        public ShapeActionsCommand(global::GrapeCity.Spreadsheet.Drawing.Shape[] arg0, double movingTranslateX, double movingTranslateY, bool arg3, bool arg4) { }
        public static global::GrapeCity.Spreadsheet.Commands.Command Move(global::GrapeCity.Spreadsheet.Drawing.Shape processingShape, global::GrapeCity.Drawing.Size arg1 = default, bool ctrlPress = default) => default!;
        public ShapeActionsCommand(global::GrapeCity.Spreadsheet.Drawing.Shape[] selectedShapes, double value, bool arg2) { }
        public ShapeActionsCommand(global::GrapeCity.Spreadsheet.Drawing.ConnectionShape connectionShape, global::GrapeCity.Spreadsheet.Drawing.Shape[] arg1, global::GrapeCity.Spreadsheet.Drawing.ResizeAnchor resizeAnchor, double horizontal, double vertical, bool arg5, bool arg6) { }
        public ShapeActionsCommand(global::GrapeCity.Spreadsheet.Drawing.Shape[] shapes, global::GrapeCity.Spreadsheet.Commands.ShapeActionsCommand.Actions delete) { }
        public static global::GrapeCity.Spreadsheet.Commands.ShapeActionsCommand ZOrder(global::GrapeCity.Spreadsheet.Drawing.Shape[] clone, global::GrapeCity.Spreadsheet.Drawing.ZOrderCommand zOrder) => default!;
        public class Actions
        {
            public static object MenuGroup { get; set; }
            public static object MenuRegroup { get; set; }
            public static object MenuUngroup { get; set; }
            public static global::GrapeCity.Spreadsheet.Commands.ShapeActionsCommand.Actions Delete { get; set; }
            public static global::GrapeCity.Spreadsheet.Commands.ShapeActionsCommand.Actions Ungroup { get; set; }
            public static global::GrapeCity.Spreadsheet.Commands.ShapeActionsCommand.Actions DecreaseHeightByPixel { get; set; }
            public static global::GrapeCity.Spreadsheet.Commands.ShapeActionsCommand.Actions DecreaseHeight { get; set; }
            public static global::GrapeCity.Spreadsheet.Commands.ShapeActionsCommand.Actions MoveUp { get; set; }
            public static global::GrapeCity.Spreadsheet.Commands.ShapeActionsCommand.Actions IncreaseWidthByPixel { get; set; }
            public static global::GrapeCity.Spreadsheet.Commands.ShapeActionsCommand.Actions IncreaseWidth { get; set; }
            public static global::GrapeCity.Spreadsheet.Commands.ShapeActionsCommand.Actions MoveRight { get; set; }
            public static global::GrapeCity.Spreadsheet.Commands.ShapeActionsCommand.Actions RotateRightByDegree { get; set; }
            public static global::GrapeCity.Spreadsheet.Commands.ShapeActionsCommand.Actions RotateRight { get; set; }
            public static global::GrapeCity.Spreadsheet.Commands.ShapeActionsCommand.Actions IncreaseHeightByPixel { get; set; }
            public static global::GrapeCity.Spreadsheet.Commands.ShapeActionsCommand.Actions IncreaseHeight { get; set; }
            public static global::GrapeCity.Spreadsheet.Commands.ShapeActionsCommand.Actions MoveDown { get; set; }
            public static global::GrapeCity.Spreadsheet.Commands.ShapeActionsCommand.Actions DecreaseWidthByPixel { get; set; }
            public static global::GrapeCity.Spreadsheet.Commands.ShapeActionsCommand.Actions DecreaseWidth { get; set; }
            public static global::GrapeCity.Spreadsheet.Commands.ShapeActionsCommand.Actions MoveLeft { get; set; }
            public static global::GrapeCity.Spreadsheet.Commands.ShapeActionsCommand.Actions RotateLeftByDegree { get; set; }
            public static global::GrapeCity.Spreadsheet.Commands.ShapeActionsCommand.Actions RotateLeft { get; set; }
        }
    }
}
