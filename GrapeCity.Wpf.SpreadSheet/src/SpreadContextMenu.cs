/*
 * Builds the spreadsheet control's right-click menu in one of three layouts, chosen once in the
 * constructor from the target object: a chart layout, a shape layout, or a cell/row/column layout
 * with paste, clear, filter, sort, format and define-name entries. The constructor classifies the
 * target and creates every item up front. Afterwards only the paste entry is ever replaced,
 * swapped by UpdateMenuState between a submenu version and a single-command version. Each time the
 * menu opens, OnOpened refreshes enabled state, visibility, icons and the clear-filter caption
 * from the current sheet, selection and clipboard. It then raises PropertyChanged so the header
 * binding re-reads ClearFilterColumnText.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Drawing;
using GrapeCity.Spreadsheet.UI;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.Utilities;
using Style = System.Windows.Style;

namespace GrapeCity.Wpf.SpreadSheet
{
	/// <summary>
	/// Implements INotifyPropertyChanged because the clear-filter item's header is bound to this
	/// instance. Raising the event after each refresh is what makes that header show the caption
	/// computed at open time.
	/// </summary>
	internal class SpreadContextMenu : FilterContextMenu, System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// The control whose active sheet, workbook and selection every command and every state
		/// check reads.
		/// </summary>
		private BelnoRex _spread;
		/// <summary>
		/// The paste entry currently sitting in Items. It starts as the submenu version and may be
		/// swapped for a single paste item by UpdateMenuState.
		/// </summary>
		private MenuItem miPaste;
		/// <summary>
		/// Keeps the submenu version of paste so UpdateMenuState can put it back after it has been
		/// swapped out.
		/// </summary>
		private MenuItem miPasteWithSubMenu;
		/// <summary>
		/// The "paste all" child of the paste submenu, set by AddPasteSubMenuItems. The enable loop
		/// in UpdateMenuState leaves this child untouched.
		/// </summary>
		private MenuItem pasteAllMenuItem;
		/// <summary>
		/// The command passed to the constructor. It is handed to the format-cells item as its
		/// CommandParameter.
		/// </summary>
		private ICommand _executedCommand;
		private object _target;
		/// <summary>
		/// Fixed at construction. It decides both which items are built and which refresh routine
		/// runs on open.
		/// </summary>
		private ContextMenuType _menuType;
		/// <summary>
		/// Shared style whose trigger lowers Opacity to 0.65 while an item is disabled. The
		/// constructor fills in the trigger before any builder assigns this style.
		/// </summary>
		private Style _styleOpacity = new Style();
		/// <summary>
		/// These shape-layout fields are assigned only by the Init*SubMenuItems methods and
		/// InitShapeMenuContext. UpdateShapeMenuState dereferences them, so it must only run for
		/// the Shape layout.
		/// </summary>
		private MenuItem miSetDefaultShape;
		private MenuItem miGroup;
		private MenuItem miSubgroup;
		private MenuItem miRegroup;
		private MenuItem miUngroup;
		private MenuItem miBringToFront;
		private MenuItem miSubBringToFront;
		private MenuItem miBringForward;
		private MenuItem miSentToBack;
		private MenuItem miSubSentToBack;
		private MenuItem miSentForward;

		/// <summary>
		/// Header object for the clear-filter item. The same instance is kept for the menu's
		/// lifetime, and UpdateMenuState rewrites its Text on every open.
		/// </summary>
		public AccessTextControl ClearFilterColumnText { get; set; } = new AccessTextControl(string.Empty);

		/// <summary>
		/// Raised by NotifyChange with a null property name, which tells bindings that every
		/// property may have changed.
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Resource set that supplies the two sort captions.
		/// </summary>
		private static System.Resources.ResourceManager FilterContextMenuResource
		{
			get { return GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.FilterContextMenu; }
		}
		/// <summary>
		/// Resource set that supplies most of the menu captions.
		/// </summary>
		private static System.Resources.ResourceManager SpreadContextMenuResource
		{
			get { return GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.SpreadContextMenu; }
		}

		/// <summary>
		/// The opacity trigger is built first because the filter and sort builders, run from
		/// InitMenuContext, assign _styleOpacity. The target decides the layout. For example, a
		/// single chart shape or a one-element array holding a chart gives Chart, while a two-chart
		/// array gives Shape.
		/// </summary>
		internal SpreadContextMenu(BelnoRex belnoRex, object target, ICommand onExecuted)
		{
			// The trigger sets Opacity to 0.65 whenever IsEnabled is false on an item that uses
			// _styleOpacity.
			Trigger trigger = new System.Windows.Trigger();

			trigger.Property = MenuItem.IsEnabledProperty;
			trigger.Value = false;
			trigger.Setters.Add(new Setter(UIElement.OpacityProperty, (double)0.65));
			_styleOpacity.Triggers.Add(trigger);

			{
				_executedCommand = onExecuted;

				_spread = belnoRex;
				_target = target;

				// && binds tighter than ||, so this reads as (single chart shape) or (array of
				// exactly one chart). An IShape, IShape[] or IShapeRange that fails this becomes
				// Shape. Any other target, including null, becomes CellRowColumn.
				if (target is IShape
					&& ((IShape)target).Type == ShapeType.Chart ||
					target is IShape[] && 1 == ((IShape[])target).Length
					&& ((IShape[])target)[0].Type == ShapeType.Chart)
					_menuType = ContextMenuType.Chart;
				else if (target is IShape || target is IShape[] || target is IShapeRange)
					_menuType = ContextMenuType.Shape;
				else
					_menuType = ContextMenuType.CellRowColumn;

				// Must run last, because the builders read _spread, _executedCommand and _menuType
				// set above.
				this.InitMenuContext();
			}
		}

		/// <summary>
		/// Builds a single paste item with no submenu that pastes everything
		/// (ManipulationOptions.All). Its Name "Paste" lets UpdateChartMenuState find it. It is
		/// used by the chart and shape layouts, and by UpdateMenuState when the clipboard holds
		/// only an internal shape.
		/// </summary>
		private MenuItem CreatePasteMenuItem()
		{
			MenuItem createMenuItem = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Paste")),
				Icon = new Image { Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Images/Paste.ico", UriKind.Absolute)) },
			};
			// This local shadows the pasteAllMenuItem field. The field is not changed here, so the
			// UpdateMenuState loop never compares against this item.
			MenuItem pasteAllMenuItem = createMenuItem;
			createMenuItem.Name = "Paste";
			pasteAllMenuItem.CommandParameter = ManipulationOptions.All;
			pasteAllMenuItem.Command = new BuiltInUICommand(_spread, BuiltInCommands.PasteContentFromClipboard);
			return pasteAllMenuItem;
		}

		/// <summary>
		/// Cut and Copy come first in every layout. The switch then appends the layout-specific
		/// items in display order, since each builder adds to the end of Items.
		/// </summary>
		private void InitMenuContext()
		{
			// The active cell is read once, at build time, and passed to the sort builder.
			IRange range = _spread.ActiveSheet.ActiveCell;
			Image cutIcon = new Image();
			cutIcon.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Images/Cut.ico", UriKind.Absolute));
			// Named "Cut" so the chart refresh can find it by name.
			MenuItem miCut = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Cut")),
				Icon = cutIcon,
				CommandParameter = true,
				Command = new BuiltInUICommand(_spread, BuiltInCommands.CutSelectedCells),
				Name = "Cut",
			};
			this.Items.Add(miCut);
			Image copyIcon = new Image();
			copyIcon.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Images/Copy.ico", UriKind.Absolute));
			MenuItem miCopy = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Copy")),
				Icon = copyIcon,
				Command = new BuiltInUICommand(_spread, BuiltInCommands.CopySelectedCells),
				Name = "Copy",
			};
			this.Items.Add(miCopy);
			// Item order here is the order shown on screen. Items added later by helper methods
			// land after everything added before the call.
			switch (_menuType)
			{
				case ContextMenuType.Chart:
					{
						// The named separator lets UpdateChartMenuState hide it together with the
						// clipboard items.
						this.Items.Add(CreatePasteMenuItem());

						// Separator
						this.Items.Add(new Separator { Name = "ClipboardSeparator" });

						this.CreateChartMenuContext();
					}
					break;
				case ContextMenuType.Shape:
					{
						// The shape layout gets the same single paste item, followed by grouping,
						// z-order and default-shape items.
						this.Items.Add(CreatePasteMenuItem());
						InitShapeMenuContext();
					}
					break;
				default:
					{
						Image pasteIcon = new Image();
						pasteIcon.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Images/Paste.ico", UriKind.Absolute));
						// The paste parent is a FilterContextMenuItem whose children are filled by
						// AddPasteSubMenuItems.
						miPaste = new FilterContextMenuItem
						{
							Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Paste")),
							Icon = pasteIcon,
						};
						// AddPasteSubMenuItems adds miPaste to Items itself, so there is no
						// separate Add here.
						this.AddPasteSubMenuItems(miPaste);
						// Remembered so a later swap to the single paste item can be undone on the
						// next open.
						miPasteWithSubMenu = miPaste;

						// Separator
						this.Items.Add(new Separator());

						MenuItem miClearContent = new MenuItem
						{
							Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.ClearContent")),
							Icon = null,
							Command = new BuiltInUICommand(_spread, BuiltInCommands.Delete),
						};
						this.Items.Add(miClearContent);

						// Separator
						this.Items.Add(new Separator());

						// Filter and then sort submenus, both appended after the clear-content
						// block.
						this.AddFilterSubMenuItems();
						this.AddSortSubMenuItems(range);
						// Separator
						this.Items.Add(new Separator());

						Image formatCellsIcon = new Image();
						formatCellsIcon.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Icons16/FormatCells.png", UriKind.Absolute));
						MenuItem miFormatCell = new MenuItem
						{
							Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.FormatCell")),
							Icon = formatCellsIcon,
							CommandParameter = this._executedCommand,
							Command = new BuiltInUICommand(_spread, BuiltInCommands.FormatCells),
						};
						this.Items.Add(miFormatCell);
						MenuItem miDefinedName = new MenuItem
						{
							Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.DefineName")),
							Icon = null,
							Command = new DefineNameDialogCommand(_spread),
						};
						this.Items.Add(miDefinedName);
					}
					break;
			}
		}

		/// <summary>
		/// Fills the paste parent with five children. All run PasteContentFromClipboard and differ
		/// only in the ManipulationOptions passed: All, Values, Formulas, Values|NumberFormats, and
		/// Style. The parent is appended to Items at the end.
		/// </summary>
		private void AddPasteSubMenuItems(MenuItem mnuPaste)
		{
			Image iconPasteAll = new Image();
			Image iconPaste = new Image() { Source = iconPasteAll.Source };
			// The chained assignment stores the first child in the field as well, so
			// UpdateMenuState can skip it when toggling the other children.
			MenuItem miPasteAll = pasteAllMenuItem = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Paste")),
				Icon = iconPaste,
				CommandParameter = ManipulationOptions.All,
				Command = new BuiltInUICommand(_spread, BuiltInCommands.PasteContentFromClipboard),
			};
			mnuPaste.Items.Add(pasteAllMenuItem);
			MenuItem miPasteValues = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Paste.Values")),
				Icon = null,
				CommandParameter = ManipulationOptions.Values,
				Command = new BuiltInUICommand(_spread, BuiltInCommands.PasteContentFromClipboard),
			};
			mnuPaste.Items.Add(miPasteValues);
			MenuItem miPasteFormulas = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Paste.Formulas")),
				CommandParameter = ManipulationOptions.Formulas,
				Command = new BuiltInUICommand(_spread, BuiltInCommands.PasteContentFromClipboard),
			};
			mnuPaste.Items.Add(miPasteFormulas);
			MenuItem miValueAndNumberFormat = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Paste.ValueAndNumberFormat")),
				Icon = null,
				CommandParameter = ManipulationOptions.Values |
						ManipulationOptions.NumberFormats,
				Command = new BuiltInUICommand(_spread, BuiltInCommands.PasteContentFromClipboard),
			};
			mnuPaste.Items.Add(miValueAndNumberFormat);
			MenuItem miFormatting = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Paste.Formatting")),
				Icon = null,
				CommandParameter = ManipulationOptions.Style,
				Command = new BuiltInUICommand(_spread, BuiltInCommands.PasteContentFromClipboard),
			};
			mnuPaste.Items.Add(miFormatting);
			this.Items.Add(mnuPaste);
		}

		/// <summary>
		/// Builds the Filter submenu. It holds clear and reapply (both dimmed by _styleOpacity when
		/// disabled), a separator, then four filter-by entries. Each filter-by entry passes a Tuple
		/// of the control and an AutoFilterOn value to ApplyFilterSelection.
		/// </summary>
		private void AddFilterSubMenuItems()
		{
			FilterContextMenuItem miFilter = new FilterContextMenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Filter")),
			};

			// OneWay binding from this menu's ClearFilterColumnText. The header changes only when
			// NotifyChange raises PropertyChanged.
			Binding clearFilterColumnTextBinding = new Binding();
			clearFilterColumnTextBinding.Source = this;
			clearFilterColumnTextBinding.Path = new PropertyPath("ClearFilterColumnText");
			clearFilterColumnTextBinding.Mode = BindingMode.OneWay;
			clearFilterColumnTextBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

			MenuItem miClearFilter = new MenuItem
			{
				Icon = new Image { Source = SR.GetImage("ClearFilter.png") },
				Command = new BuiltInUICommand(_spread, BuiltInCommands.ClearFilterSelection)
			};

			// The header is bound rather than set directly, so the column-specific caption
			// computed in UpdateMenuState appears when the menu opens.
			BindingOperations.SetBinding(miClearFilter, MenuItem.HeaderProperty, clearFilterColumnTextBinding);
			miClearFilter.Style = _styleOpacity;

			miFilter.Items.Add(miClearFilter);

			MenuItem miReapplyFilter = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Filter.Reapply")),
				Icon = new Image { Source = SR.GetImage("ReapplyFilter.png") },
				CommandParameter = null,
				Command = new BuiltInUICommand(_spread, BuiltInCommands.ReApplySortFilterSelection),
			};
			miReapplyFilter.Style = _styleOpacity;
			miFilter.Items.Add(miReapplyFilter);
			miFilter.Items.Add(new Separator());

			// The filter-by items use SingleSelectionCommand with the control inside the parameter
			// tuple, not BuiltInUICommand holding the control.
			MenuItem miFilterByCellValue = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Filter.CellValue")),
				CommandParameter = new Tuple<UIElement, object>(_spread, AutoFilterOn.Values),
				Command = new SingleSelectionCommand(BuiltInCommands.ApplyFilterSelection),
			};
			miFilter.Items.Add(miFilterByCellValue);

			MenuItem miFilterByCellColor = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Filter.CellColor")),
				CommandParameter = new Tuple<UIElement, object>(_spread, AutoFilterOn.BackgroundColor),
				Command = new SingleSelectionCommand(BuiltInCommands.ApplyFilterSelection)
			};
			miFilter.Items.Add(miFilterByCellColor);

			MenuItem miFilterByCellFontColor = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Filter.CellFontColor")),
				CommandParameter = new Tuple<UIElement, object>(_spread, AutoFilterOn.FontColor),
				Command = new SingleSelectionCommand(BuiltInCommands.ApplyFilterSelection)
			};
			miFilter.Items.Add(miFilterByCellFontColor);

			MenuItem miFilterByCellIcon = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Filter.CellIcon")),
				CommandParameter = new Tuple<UIElement, object>(_spread, AutoFilterOn.FontIcon),
				Command = new SingleSelectionCommand(BuiltInCommands.ApplyFilterSelection),
			};
			miFilter.Items.Add(miFilterByCellIcon);
			this.Items.Add(miFilter);
		}

		/// <summary>
		/// Builds the Sort submenu. Ascending and descending pass SortOrder values; the color and
		/// icon entries pass SortOn values. Each goes in a Tuple with the control to SortSelection.
		/// Custom sort passes the control alone to a wrapper around CheckAutoFilterAvailability.
		/// </summary>
		private void AddSortSubMenuItems(IRange activeCell)
		{
			FilterContextMenuItem miSort = new FilterContextMenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Sort")),
				Icon = null
			};
			// These two captions come from the filter menu's resource set; the rest come from the
			// context menu's own set.
			string sortAscendingNumberKey = FilterContextMenuResource.GetString("ContextMenu.SortAscendingNumber");
			string sortascendingkey = FilterContextMenuResource.GetString("ContextMenu.SortDescendingNumber");

			MenuItem miAscendingSort = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(sortAscendingNumberKey),
				Icon = new Image { Source = SR.GetImage("SortAscending.png") },
				CommandParameter = new Tuple<UIElement, object>(_spread, SortOrder.Ascending),
				Command = new SingleSelectionCommand(BuiltInCommands.SortSelection)
			};
			miAscendingSort.Style = _styleOpacity;
			miSort.Items.Add(miAscendingSort);

			MenuItem miDescendingSort = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(sortascendingkey),
				Icon = new Image { Source = SR.GetImage("SortDescending.png") },
				CommandParameter = new Tuple<UIElement, object>(_spread, SortOrder.Descending),
				Command = new SingleSelectionCommand(BuiltInCommands.SortSelection)
			};
			miDescendingSort.Style = _styleOpacity;
			miSort.Items.Add(miDescendingSort);
			Reference selection = _spread.ActiveSheet.View.GetSelection(0);
			int colDiff = activeCell.Column - selection.Column;
			StyleFormat styleFormat = _spread.ActiveSheet.GetStyleFormat(activeCell.Row, activeCell.Column, false);
			MenuItem miSortByCellColor = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Sort.CellColor")),
				CommandParameter = new Tuple<UIElement, object>(_spread, SortOn.CellColor),
				Command = new SingleSelectionCommand(BuiltInCommands.SortSelection)
			};
			miSort.Items.Add(miSortByCellColor);
			MenuItem miSortByCellFontColor = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Sort.CellFontColor")),
				CommandParameter = new Tuple<UIElement, object>(_spread, SortOn.FontColor),
				Command = new SingleSelectionCommand(BuiltInCommands.SortSelection)
			};
			miSort.Items.Add(miSortByCellFontColor);

			MenuItem miSortByCellIcon = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Sort.CellIcon")),
				CommandParameter = new Tuple<UIElement, object>(_spread, SortOn.FontIcon),
				Command = new SingleSelectionCommand(BuiltInCommands.SortSelection)
			};
			miSort.Items.Add(miSortByCellIcon);
			// This item's parameter is the control itself, not a tuple.
			MenuItem miCustomSort = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Sort.Custom")),
				Icon = new Image { Source = SR.GetImage("CustomSort.png") },
				CommandParameter = _spread,
				Command = new CustomSortWrapperCommand(BuiltInCommands.CheckAutoFilterAvailability)
			};
			miCustomSort.Style = _styleOpacity;
			miSort.Items.Add(miCustomSort);
			this.Items.Add(miSort);
		}

		/// <summary>
		/// Shape layout order after paste: separator, Group submenu, Bring to Front submenu, Send
		/// to Back submenu, separator, Set as Default Shape. None of these items has its state set
		/// here; UpdateShapeMenuState does that on open.
		/// </summary>
		private void InitShapeMenuContext()
		{
			// Separator
			this.Items.Add(new Separator());

			//Init the items of the Group menu
			this.InitGroupSubMenuItems();

			this.InitBringToFrontSubMenuItems();

			this.InitSentToBackSubMenuItems();

			//Separator
			this.Items.Add(new Separator());

			this.miSetDefaultShape = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.SetAsDefaultShape")),
				Icon = null,
				Command = new BuiltInUICommand(_spread, new RelayCommand<BelnoRex>((spread) =>
				{
					// Only the first non-group shape among those being processed is used; the loop
					// stops after it. When every shape is a group, or the array is empty, nothing
					// is changed.
					Shape[] shapes = _spread.ActiveSheet.Drawing.GetProcessingDrawingObjects();
					foreach (IShape shape in shapes)
					{
						if (shape is IGroupShape == false)
						{
							shape.SetShapesDefaultProperties();
							break;
						}
					}
				}))
			};
			this.Items.Add(this.miSetDefaultShape);
		}

		/// <summary>
		/// Builds the Group parent with Group, Regroup, a separator and Ungroup. Each child sends a
		/// ShapeActionsCommand action as its parameter. Enabled state and icons are assigned later
		/// by UpdateShapeMenuState.
		/// </summary>
		private void InitGroupSubMenuItems()
		{
			Worksheet sheet = (Worksheet)_spread.Workbook.ActiveSheet;
			WorksheetDrawing wsp = sheet.Drawing;
			IShapeRange selShapes = sheet.Shapes.SelectedShapes;
			Image iconGroup = new Image();
			iconGroup.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Icons16/Group.png", UriKind.Absolute));
			this.miGroup = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Group")),
				Icon = iconGroup,
				Name = "Group",
			};

			// A separate Image with the same source is needed because one WPF element cannot be
			// the visual child of two menu items.
			Image iconSubgroup = new Image();
			iconSubgroup.Source = iconGroup.Source;
			this.miSubgroup = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Group.Group")),
				Command = new BuiltInUICommand(_spread, BuiltInCommands.ShapeGroup),
				CommandParameter = GrapeCity.Spreadsheet.Commands.ShapeActionsCommand.Actions.MenuGroup,
				Icon = iconSubgroup,
			};
			this.miGroup.Items.Add(this.miSubgroup);

			Image iconRegroup = new Image();
			iconRegroup.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Icons16/Regroup.png", UriKind.Absolute));
			this.miRegroup = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Group.Regroup")),
				Command = new BuiltInUICommand(_spread, BuiltInCommands.ShapeReGroup),
				CommandParameter = GrapeCity.Spreadsheet.Commands.ShapeActionsCommand.Actions.MenuRegroup,
				Icon = iconRegroup,
			};
			this.miGroup.Items.Add(this.miRegroup);

			// Separator
			this.miGroup.Items.Add(new Separator());

			Image iconUngroup = new Image();
			iconUngroup.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Icons16/Ungroup.png", UriKind.Absolute));
			this.miUngroup = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Group.Ungroup")),
				Command = new BuiltInUICommand(_spread, BuiltInCommands.ShapeUnGroup),
				CommandParameter = GrapeCity.Spreadsheet.Commands.ShapeActionsCommand.Actions.MenuUngroup,
				Icon = iconUngroup,
			};
			this.miGroup.Items.Add(this.miUngroup);

			this.Items.Add(this.miGroup);
		}

		/// <summary>
		/// Builds the Bring to Front parent and its two children. The parent's Name lets
		/// UpdateChartMenuState find it when this builder runs for the chart layout.
		/// </summary>
		private void InitBringToFrontSubMenuItems()
		{
			Image iconBringToFront = new Image();
			iconBringToFront.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Icons16/BringToFront.png", UriKind.Absolute));
			this.miBringToFront = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.BringToFront")),
				Icon = iconBringToFront,
				Name = "BringToFront",
			};

			Image iconSubBringToFront = new Image();
			iconSubBringToFront.Source = iconBringToFront.Source;
			this.miSubBringToFront = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.BringToFront.BringToFront")),
				Command = new BuiltInUICommand(_spread, BuiltInCommands.ShapeBringToFront),
				CommandParameter = GrapeCity.Spreadsheet.Drawing.ZOrderCommand.BringToFront,
				Icon = iconSubBringToFront,
			};
			this.miBringToFront.Items.Add(this.miSubBringToFront);

			Image iconBringForward = new Image();
			iconBringForward.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Icons16/BringForward.png", UriKind.Absolute));
			this.miBringForward = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.BringToFront.BringForward")),
				Command = new BuiltInUICommand(_spread, BuiltInCommands.ShapeBringForward),
				CommandParameter = GrapeCity.Spreadsheet.Drawing.ZOrderCommand.BringForward,
				Icon = iconBringForward,
			};
			this.miBringToFront.Items.Add(this.miBringForward);

			this.Items.Add(this.miBringToFront);
		}

		/// <summary>
		/// Mirror of the bring-to-front builder for the send-to-back direction. It stores its items
		/// in the miSentToBack fields, and its parent is named "SentToBack".
		/// </summary>
		private void InitSentToBackSubMenuItems()
		{
			Image iconSentToBack = new Image();
			iconSentToBack.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Icons16/SentToBack.png", UriKind.Absolute));
			this.miSentToBack = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.SentToBack")),
				Icon = iconSentToBack,
				Name = "SentToBack",
			};

			Image iconSubSentToBack = new Image();
			iconSubSentToBack.Source = iconSentToBack.Source;
			this.miSubSentToBack = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.SentToBack.SentToBack")),
				Command = new BuiltInUICommand(_spread, BuiltInCommands.ShapeSendToBack),
				CommandParameter = GrapeCity.Spreadsheet.Drawing.ZOrderCommand.SendToBack,
				Icon = iconSubSentToBack,
			};
			this.miSentToBack.Items.Add(this.miSubSentToBack);

			Image iconSentForward = new Image();
			iconSentForward.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Icons16/SentBackForward.png", UriKind.Absolute));
			this.miSentForward = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.SentToBack.SentBackward")),
				Command = new BuiltInUICommand(_spread, BuiltInCommands.ShapeSendBackward),
				CommandParameter = GrapeCity.Spreadsheet.Drawing.ZOrderCommand.SendBackward,
				Icon = iconSentForward,
			};
			this.miSentToBack.Items.Add(this.miSentForward);

			this.Items.Add(this.miSentToBack);
		}

		/// <summary>
		/// Returns at once for other layouts, because the chart and cell layouts leave the group
		/// fields null.
		/// </summary>
		private void UpdateShapeMenuState()
		{
			if (ContextMenuType.Shape != this._menuType)
				return;

			Worksheet sheet = (Worksheet)_spread.Workbook.ActiveSheet;
			WorksheetDrawing wsp = sheet.Drawing;
			IShapeRange selShapes = sheet.Shapes.SelectedShapes;

			//Enable/Disable Regroup
			bool regroupEnabled = selShapes.Regroupable;
			// Regroup follows the selection's own Regroupable flag. Ungroup depends on hasGroup,
			// which is set when any selected shape has a ParentGroup; the loop stops at the first
			// such shape.
			int selCount = selShapes.Count;
			bool hasGroup = false;
			this.miRegroup.IsEnabled = regroupEnabled;
			for (int i = 0; i < selCount; i++)
			{
				if (null != selShapes[i].ParentGroup)
				{
					hasGroup = true;
					break;
				}
			}
			// Each refresh creates a new Image. The icon file with the "1" suffix is used when the
			// item is disabled, and the plain file when it is enabled.
			Image icon = new Image();
			if (this.miRegroup.IsEnabled)
			{
				icon.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Icons16/Regroup.png", UriKind.Absolute));
			}
			else
			{
				icon.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Icons16/Regroup1.png", UriKind.Absolute));
			}
			this.miRegroup.Icon = icon;

			//Enable/Disable Group
			this.miSubgroup.IsEnabled = selCount > 1;
			icon = new Image();
			if (this.miSubgroup.IsEnabled)
			{
				icon.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Icons16/Group.png", UriKind.Absolute));
			}
			else
			{
				icon.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Icons16/Group1.png", UriKind.Absolute));
			}
			this.miSubgroup.Icon = icon;
			// Opacity is set by hand here, because these items were not given _styleOpacity.
			this.miSubgroup.Opacity = this.miSubgroup.IsEnabled ? 1.0 : 0.65;

			//Enable/Disable Ungroup
			this.miUngroup.IsEnabled = hasGroup;
			icon = new Image();
			if (this.miUngroup.IsEnabled)
			{
				icon.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Icons16/UnGroup.png", UriKind.Absolute));
			}
			else
			{
				icon.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Icons16/UnGroup1.png", UriKind.Absolute));
			}
			this.miUngroup.Icon = icon;

			//Enable/Disable Group
			this.miGroup.IsEnabled = regroupEnabled || hasGroup || selCount > 1;
			icon = new Image();
			if (this.miGroup.IsEnabled)
			{
				icon.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Icons16/Group.png", UriKind.Absolute));
			}
			else
			{
				icon.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Icons16/Group1.png", UriKind.Absolute));
			}
			this.miGroup.Icon = icon;

			// Update Z-order commands
			bool isWhole = sheet.Shapes.Count == 1 && selShapes.Count == 1;
			if (isWhole)
			{
				this.miBringToFront.IsEnabled = false;
				this.miSentToBack.IsEnabled = false;
				IGroupShape groupObj = selShapes[0] as IGroupShape;

				if (null != groupObj)
				{
					int groupCount = groupObj.GroupItems.Count;
					for (int i = 0; i < groupCount; i++)
					{
						if (groupObj.GroupItems[i].Selected)
						{
							this.miBringToFront.IsEnabled = true;
							this.miSentToBack.IsEnabled = true;
							break;
						}
					}
				}
			}
			else
			{
				// With more than one shape on the sheet, or a different selection count, both
				// z-order parents are enabled.
				this.miBringToFront.IsEnabled = true;
				this.miSentToBack.IsEnabled = true;
			}

			icon = new Image();
			if (this.miBringToFront.IsEnabled)
			{
				icon.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Icons16/BringToFront.png", UriKind.Absolute));
			}
			else
			{
				icon.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Icons16/BringToFront1.png", UriKind.Absolute));
			}
			this.miBringToFront.Icon = icon;

			icon = new Image();
			if (this.miSentToBack.IsEnabled)
			{
				icon.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Icons16/SentToBack.png", UriKind.Absolute));
			}
			else
			{
				icon.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Icons16/SentToBack1.png", UriKind.Absolute));
			}
			this.miSentToBack.Icon = icon;

			//SetDefault
			this.miSetDefaultShape.IsEnabled = this.CanSetAsDefaultShape(sheet);

			// UpdateMenuState calls NotifyChange again after this returns, so PropertyChanged
			// fires twice when a shape menu opens.
			this.NotifyChange();
		}

		/// <summary>
		/// Requires exactly one selected shape. A slicer gives false and any other non-group type
		/// gives true. A group gives true only when exactly one of its children is selected and no
		/// selected child reached before the count hits two is a slicer. For example, two selected
		/// children make the count 2, the loop breaks, and the result is false.
		/// </summary>
		private bool CanSetAsDefaultShape(Worksheet worksheet)
		{
			byte subShapeCount = 0;
			IShapeRange selShapes = worksheet.Shapes.SelectedShapes;
			if (1 == selShapes.Count)
			{
				switch (selShapes[0].Type)
				{
					case ShapeType.Group:
						IGroupShape groupObj = (IGroupShape)selShapes[0];
						for (int i = 0; i < groupObj.GroupItems.Count; i++)
						{
							if (groupObj.GroupItems[i].Selected)
							{
								if (ShapeType.Slicer == groupObj.GroupItems[i].Type)
								{
									return false;
								}
								else
								{
									subShapeCount++;
								}
							}
							// Counting stops at two, since any count above one gives the same
							// result.
							if (2 == subShapeCount)
							{
								break;
							}
						}
						return 1 == subShapeCount;
					case ShapeType.Slicer:
						return false;
					default:
						return true;
				}
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Builds the chart-only items: Delete with its separator, change-series-type,
		/// change-chart-type, select-data, a separator, and the shared z-order submenus. Every item
		/// and separator gets a Name because UpdateChartMenuState shows and hides them by name.
		/// </summary>
		private void CreateChartMenuContext()
		{
			MenuItem createDelMenu = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Delete")),
				Command = new BuiltInUICommand(_spread, BuiltInCommands.Delete),
				CommandParameter = this._spread.Workbook.ActiveSheet.Shapes.SelectedShapes[0],
				Name = "Delete",
			};
			MenuItem miDel = createDelMenu;
			this.Items.Add(miDel);

			this.Items.Add(new Separator { Name = "DeleteSeparator" });

			// This item and the next use the same dialog command class and differ only in the
			// boolean passed.
			MenuItem miChange = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.ChangeSeriesChartType")),
				Icon = new Image { Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Images/ChangeChartType.ico", UriKind.Absolute)) },
				Command = new ChangeChartTypeDialogCommand(_spread, true),
				Name = "ChangeSeriesChartType",
			};
			this.Items.Add(miChange);

			MenuItem miChangeType = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.ChangeChartType")),
				Icon = new Image { Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Images/ChangeChartType.ico", UriKind.Absolute)) },
				Command = new ChangeChartTypeDialogCommand(_spread, false),
				Name = "ChangeChartType",
			};
			this.Items.Add(miChangeType);

			MenuItem miChangeData = new MenuItem
			{
				Header = new GrapeCity.Wpf.SpreadSheet.Controls.AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.SelectData")),
				Icon = new Image { Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Images/SelectData.ico", UriKind.Absolute)) },
				Command = new ChartSelectDataDialogCommand(_spread),
				Name = "SelectData",
			};
			this.Items.Add(miChangeData);

			// Separator
			this.Items.Add(new Separator { Name = "ChartSeparator" });

			// In the chart layout these submenus are managed by UpdateChartMenuState through their
			// names, since UpdateShapeMenuState returns early here.
			this.InitBringToFrontSubMenuItems();
			this.InitSentToBackSubMenuItems();
		}

		/// <summary>
		/// A null property name asks every binding on this instance to refresh, including the
		/// clear-filter header.
		/// </summary>
		private void NotifyChange()
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(null));
			}
		}

		/// <summary>
		/// State is refreshed before the base handler runs, so the menu shows current values as it
		/// opens.
		/// </summary>
		protected override void OnOpened(RoutedEventArgs e)
		{
			this.UpdateMenuState();
			base.OnOpened(e);
		}

		/// <summary>
		/// Dispatches to the chart or shape refresh. For cells it updates paste availability,
		/// command states and the clear-filter caption, then notifies bindings.
		/// </summary>
		private void UpdateMenuState()
		{
			switch (_menuType)
			{
				case ContextMenuType.Chart:
					{
						this.UpdateChartMenuState();
					}
					break;
				case ContextMenuType.Shape:
					{
						this.UpdateShapeMenuState();
					}
					break;
				default:
					{
						// An internal-shape payload counts only when no workbook copy is in
						// progress. The two flags are mutually exclusive: canPaste is forced false
						// whenever the internal-shape format is pasteable.
						var workBookCopying = _spread.WorkbookInternal.WorkbookSet.CopyingWorkbook != null;
						var canPasteExcelInternalShape = !workBookCopying && GrapeCity.Spreadsheet.UI.Clipboard.IsAvailable("Excel 2007 Internal Shape");
						var canPaste = !canPasteExcelInternalShape && (GrapeCity.Spreadsheet.UI.Clipboard.IsAvailable(13) || GrapeCity.Spreadsheet.UI.Clipboard.IsAvailable("Biff12"));

						// Three outcomes. Regular clipboard formats restore and enable the submenu
						// paste. An internal shape alone swaps in a single paste item. Neither
						// disables whichever paste entry is present.
						if (canPaste || canPasteExcelInternalShape)
						{
							if (canPaste)
							{
								// Puts the submenu version back at the same index if an earlier
								// open had swapped it out.
								if (this.miPaste != this.miPasteWithSubMenu)
								{
									var subMenuIndex = this.Items.IndexOf(this.miPaste);
									this.Items.Remove(this.miPaste);
									this.miPaste = this.miPasteWithSubMenu;
									this.Items.Insert(subMenuIndex, this.miPaste);
								}
								this.miPaste.IsEnabled = true;
								this.miPaste.Opacity = 1.0;
								// Children other than paste-all take canPaste, which is true on
								// this path.
								foreach (MenuItem item in this.miPaste.Items)
								{
									if (item != this.pasteAllMenuItem)
									{
										item.IsEnabled = canPaste;
									}
								}
							}
							else
							{
								// A new single paste item is created on each such open and placed
								// where the previous entry stood.
								var index = this.Items.IndexOf(this.miPaste);
								this.Items.Remove(this.miPaste);
								this.miPaste = CreatePasteMenuItem();
								this.Items.Insert(index, this.miPaste);
							}
						}
						else
						{
							// Opacity is set by hand, because neither paste entry uses
							// _styleOpacity.
							this.miPaste.IsEnabled = false;
							this.miPaste.Opacity = 0.65;
						}
						// Lets every command in the tree, submenus included, re-evaluate whether
						// it can run.
						this.InvalidateState(this.Items);

						Worksheet ws = _spread.ActiveSheet;
						int row;
						int col;
						ws.View.GetActiveCell(out row, out col);
						AutoFilter filter;
						// A column-specific caption is used only when the sheet has an AutoFilter
						// whose range contains the active cell.
						if (null != (filter = ws.AutoFilter) && filter.Range.Contains(row, col))
						{
							string columnTitle;
							// With a negative range Row, the title comes from SuperHelper.
							// Otherwise it is the text of the filter's header-row cell in the
							// active column. An empty header falls back to the SuperHelper title
							// wrapped in parentheses.
							if (filter.Range.Row < 0)
							{
								columnTitle = SuperHelper.GetColumnFilterTitle(ws, col);
							}
							else
							{
								columnTitle = ws.Cells[filter.Range.Row, col].Text;
								if (string.IsNullOrEmpty(columnTitle))
								{
									columnTitle = "(" + SuperHelper.GetColumnFilterTitle(ws, col) + ")";
								}
							}
							// The resource string is used as a format pattern, with the column
							// title as its single argument.
							this.ClearFilterColumnText.Text = string.Format(GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.CustomAutoFilter.GetString("ContextMenu.ClearMenuStrip"), columnTitle);
						}
						else
						{
							this.ClearFilterColumnText.Text = SpreadContextMenuResource.GetString("SpreadContextMenu.Filter.ClearFilter");
						}
					}
					break;
			}
			this.NotifyChange();
		}

		/// <summary>
		/// Works on the first selected shape, taken as a GraphicFrame holding a ChartObject. A
		/// non-null SelectedElement means an element inside the chart was hit. The loop then shows,
		/// hides and enables items by their Name; items whose name matches no case keep their
		/// state. For example, one chart with a series selected hides Cut/Copy/Paste and the
		/// z-order parents, shows Delete and Change Series Chart Type, and hides Change Chart Type.
		/// </summary>
		private void UpdateChartMenuState()
		{
			IShapes shapes = _spread.Workbook.ActiveSheet.Shapes;
			IShapeRange selShapeIRange = shapes.SelectedShapes;
			GraphicFrame frame = selShapeIRange[0] as GraphicFrame;
			GrapeCity.Spreadsheet.Charts.ChartObject chart = frame.GraphicObject as GrapeCity.Spreadsheet.Charts.ChartObject;
			GrapeCity.Spreadsheet.Charts.ChartHitTestResult htr = chart.SelectedElement;
			bool beSelectedElement = null != htr;
			bool isMultiCharts = selShapeIRange.Count > 1;
			bool isChartEx = Dialogs.ChartSelectDataSource.IsChartEx(chart.Chart);

			// Each entry is treated as either a MenuItem or a Separator, and its Name picks the
			// case below.
			foreach (object item in this.Items)
			{
				var menuItem = item as MenuItem;
				var separator = item as Separator;
				string name = menuItem != null ? menuItem.Name : separator.Name;
				switch (name)
				{
					case "Cut":
					case "Copy":
					case "Paste":
						// Clipboard items are hidden while a chart element is selected, and
						// disabled when several charts are selected.
						menuItem.Visibility = beSelectedElement ? Visibility.Collapsed : Visibility.Visible;
						menuItem.IsEnabled = !isMultiCharts;
						break;
					case "BringToFront":
					case "SentToBack":
						menuItem.Visibility = beSelectedElement ? Visibility.Collapsed : Visibility.Visible;
						// Z-order needs another shape on the sheet and a single selected chart.
						menuItem.IsEnabled = shapes.Count > 1 && !isMultiCharts;
						break;
					case "ClipboardSeparator":
						separator.Visibility = beSelectedElement ? Visibility.Collapsed : Visibility.Visible;
						break;
					case "ChartSeparator":
						// The chart separator hides with either an element selection or a
						// multi-chart selection.
						separator.Visibility = beSelectedElement || isMultiCharts ? Visibility.Collapsed : Visibility.Visible;
						break;
					case "Delete":
						// Delete and its separator appear only when a chart element is selected,
						// the opposite of the clipboard items.
						menuItem.Visibility = beSelectedElement ? Visibility.Visible : Visibility.Collapsed;
						break;
					case "DeleteSeparator":
						separator.Visibility = beSelectedElement ? Visibility.Visible : Visibility.Collapsed;
						break;
					case "ChangeSeriesChartType":
						if (beSelectedElement && htr.Type == GrapeCity.Spreadsheet.Charts.ChartHitTestType.Series)
						{
							menuItem.Visibility = Visibility.Visible;
						}
						else
						{
							menuItem.Visibility = Visibility.Collapsed;
						}
						// The enabled flag depends only on whether the chart is a ChartEx,
						// independent of visibility.
						menuItem.IsEnabled = !isChartEx;
						break;
					case "ChangeChartType":
						// Hidden for multiple charts or a selected series, where the
						// series-specific entry takes its place.
						if (isMultiCharts || beSelectedElement && htr.Type == GrapeCity.Spreadsheet.Charts.ChartHitTestType.Series)
						{
							menuItem.Visibility = Visibility.Collapsed;
						}
						else
						{
							menuItem.Visibility = Visibility.Visible;
						}
						break;
					case "SelectData":
						menuItem.Visibility = isMultiCharts ? Visibility.Collapsed : Visibility.Visible;
						break;
				}
			}
		}

		/// <summary>
		/// Depth-first walk over items and their submenus. Separators and other non-MenuItem
		/// entries are skipped. Only commands that implement IInvokableCanExecuteChanged are asked
		/// to re-evaluate.
		/// </summary>
		private void InvalidateState(ItemCollection items)
		{
			for (int i = 0; i < items.Count; i++)
			{
				MenuItem item = items[i] as MenuItem;
				if (item == null)
				{
					continue;
				}
				IInvokableCanExecuteChanged a = item.Command as IInvokableCanExecuteChanged;
				a?.InvalidateState();

				if (item.Items.Count > 0)
				{
					this.InvalidateState(item.Items);
				}
			}
		}
		/// <summary>
		/// Layout chosen once in the constructor.
		/// </summary>
		private enum ContextMenuType
		{
			CellRowColumn = 0,
			Chart = 1,
			Shape = 2
		}
	}
}
