using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Media.Effects;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
}
