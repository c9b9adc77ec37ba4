// Stand-in for namespaces that GrapeCity.Wpf.SpreadSheet.CellType's files import but take no type from: declared so the using directives resolve.
// They sit in GrapeCity.Wpf.SpreadSheet.CellType's own compilation because a namespace without types leaves no trace in a referenced assembly.
#nullable disable
namespace GrapeCity.Spreadsheet.Formatting.FormatDisplay { }
namespace GrapeCity.Spreadsheet.Util { }
namespace GrapeCity.Windows.Controls { }
namespace GrapeCity.Windows.Controls.Primitives { }
namespace GrapeCity.Windows.SpreadSheet.Data { }
namespace GrapeCity.Windows.SpreadSheetData { }
namespace GrapeCity.Wpf.Controls.Input { }
namespace GrapeCity.Wpf.SpreadSheet.CellType.Fields { }
namespace GrapeCity.Wpf.SpreadSheet.CellType.UndoActions { }
namespace GrapeCity.Wpf.SpreadSheet.CellType.Utility { }
namespace GrapeCity.Wpf.SpreadSheet.CellTypeInternal { }
namespace GrapeCity.Wpf.SpreadSheet.Chart.Common { }
namespace GrapeCity.Wpf.SpreadSheet.Editing { }
namespace GrapeCity.Wpf.SpreadSheet.Ribbon { }
namespace GrapeCity.Wpf.SpreadSheet.UIAdorners { }
