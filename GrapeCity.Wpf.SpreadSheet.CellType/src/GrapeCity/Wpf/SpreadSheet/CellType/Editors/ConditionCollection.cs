/*
 * Typed collection of SelectorCondition items with no added behaviour.
 */
using System.Collections.ObjectModel;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors;

public class ConditionCollection : Collection<SelectorCondition>
{
}
