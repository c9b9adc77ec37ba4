/*
 * Draws the row or column grouping bar beside one spreadsheet pane, with an optional strip of
 * numbered level buttons. On a measure pass with no children, Draw walks the worksheet outline's
 * blocks and builds nested OutlineGroup elements only for the model range the pane shows. It adds
 * the level buttons first and one OutlineGroupContainer right after them, and MeasureOverride and
 * ArrangeOverride find the container by that position. Clicks from any button inside bubble to one
 * handler, which turns them into a RowColumnActionsCommand run through the workbook's command
 * manager. Refresh empties the panel so that the next measure rebuilds it.
 */
using System;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.Wpf.SpreadSheet.Views;
using System.Windows.Controls.Primitives;
using GrapeCity.Spreadsheet.Commands;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    internal sealed class Outline : Panel
    {
        static Outline()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Outline), new FrameworkPropertyMetadata(typeof(Outline)));
        }

        /// <summary>
        /// horizontal selects the column bar, which uses the column layout model and SummaryColumn;
        /// false selects rows and SummaryRow. Registering the handler with AddHandler catches Click
        /// events that bubble up from level buttons and from group buttons nested at any depth.
        /// </summary>
        public Outline(GrapeCity.Spreadsheet.Outline outline, bool horizontal, SpreadsheetPane pane, bool showLevelButtons = false)
        {
            this.Cursor = Cursors.Arrow;
            _outline = outline;
            _horizontal = horizontal;
            this.VerticalAlignment = VerticalAlignment.Top;
            this.HorizontalAlignment = HorizontalAlignment.Left;
            _pane = pane;
            _spread = pane.Spread;
            _showLevelButtons = showLevelButtons;
            // Aliased edges draw shapes without anti-aliasing, so thin group lines are not blurred
            // across two pixels.
            this.VisualEdgeMode = EdgeMode.Aliased;
            this.AddHandler(Button.ClickEvent, new RoutedEventHandler(ExpandCollapseButton_Click));
        }

        /// <summary>
        /// The clicked button's parent decides the action: an OutlineGroup parent means a group's
        /// expand/collapse button, and an Outline parent means a numbered level button.
        /// </summary>
        private void ExpandCollapseButton_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)e.OriginalSource;
            var op = button.Parent;
            var layoutData = _spread.LayoutData;
            var worksheet = layoutData.Worksheet;
            var layoutManager = worksheet.LayoutManager;
            GrapeCity.Spreadsheet.Commands.Command command = null;
            if (op is OutlineGroup outlineGroup)
            {
                var outline = worksheet.Outline;
                var isHorizontalOutlineGroup = outlineGroup.IsHorizontalOutline();
                // newModelIndex is the group's summary row or column. With the summary below or
                // right it is one past the group's end (rows 3..7 give 8); otherwise it is one
                // before the start (rows 3..7 give 2).
                bool summaryRowColumnEnd = isHorizontalOutlineGroup ? outline.SummaryColumn == GrapeCity.Spreadsheet.SummaryColumn.Right : outline.SummaryRow == GrapeCity.Spreadsheet.SummaryRow.Below;
                int newModelIndex = summaryRowColumnEnd ? outlineGroup.ModelIndex2 + 1 : outlineGroup.ModelIndex - 1;
                // Before acting on a collapsed group, the pane is scrolled back to the group's
                // start if it currently begins past it.
                if (outlineGroup.Collapsed)
                {
                    var freezePanes = worksheet.View.FreezePanes;
                    if (isHorizontalOutlineGroup)
                    {
                        var paneColumn = _pane.PaneColumn;
                        var modelColumn = layoutManager.GetPaneColumn(paneColumn);
                        // With frozen panes, a pane whose first visible column is 0 is not moved.
                        // A scrollable pane (paneColumn > 0) is clamped to SplitColumn so that it
                        // does not scroll into the frozen area: with split 3, a group starting at
                        // 1 and the pane showing from 10, the new start is 3.
                        if (modelColumn > outlineGroup.ModelIndex && (!freezePanes || modelColumn > 0))
                        {
                            modelColumn = outlineGroup.ModelIndex;
                            if (freezePanes)
                            {
                                var splitColumn = worksheet.View.SplitColumn;
                                if (splitColumn > 0 && paneColumn > 0 && modelColumn < splitColumn)
                                {
                                    modelColumn = splitColumn;
                                }
                            }
                            layoutManager.SetPaneColumn(paneColumn, modelColumn);
                        }
                    }
                    else
                    {
                        var paneRow = _pane.PaneRow;
                        var modelRow = layoutManager.GetPaneRow(paneRow);
                        // Same rule as for columns, using SplitRow and the pane's row.
                        if (modelRow > outlineGroup.ModelIndex)
                        {
                            if (!freezePanes || modelRow > 0)
                            {
                                modelRow = outlineGroup.ModelIndex;
                                if (freezePanes)
                                {
                                    var splitRow = worksheet.View.SplitRow;
                                    if (splitRow > 0 && paneRow > 0 && modelRow < splitRow)
                                    {
                                        modelRow = splitRow;
                                    }
                                }
                                layoutManager.SetPaneRow(paneRow, modelRow);
                            }
                        }
                    }

                    // The row arguments are -1 and both column arguments are the summary column;
                    // the last argument is false for a collapsed group and true for an expanded
                    // one.
                    if (isHorizontalOutlineGroup)
                        command = new Spreadsheet.Commands.RowColumnActionsCommand(worksheet, -1, newModelIndex, -1, newModelIndex, false);
                    else
                        command = new Spreadsheet.Commands.RowColumnActionsCommand(worksheet, newModelIndex, -1, newModelIndex, -1, false);
                }
                else
                {
                    if (isHorizontalOutlineGroup)
                        command = new Spreadsheet.Commands.RowColumnActionsCommand(worksheet, -1, newModelIndex, -1, newModelIndex, true);
                    else
                        command = new Spreadsheet.Commands.RowColumnActionsCommand(worksheet, newModelIndex, -1, newModelIndex, -1, true);
                }
            }
            else
            {
                // A level button's Content is the 1-based number text set in Draw, so parsing it
                // gives the level to apply across the whole axis.
                var outline = op as Outline;
                if (outline != null)
                {
                    var currentButton = (Button)e.OriginalSource;
                    int outlineLvl = int.Parse((string)currentButton.Content);
                    command = new Spreadsheet.Commands.RowColumnActionsCommand(outline.IsHorizonal, worksheet, outlineLvl);
                }
            }
            // If the parent is neither kind of element, no command runs, but the event is still
            // marked handled and focus still returns to the spreadsheet.
            if (command != null)
                worksheet.WorkbookSet.CommandManager.Execute(command, null, true);

            e.Handled = true;
            _spread.Focus();
        }

        /// <summary>
        /// The corner area that holds the level buttons. Code outside this file can set it, and
        /// MeasureOverride and ArrangeOverride overwrite it when there are no level buttons.
        /// </summary>
        public Size CornerSize { get; set; }

        /// <summary>
        /// Set in MeasureOverride and read in ArrangeOverride, which relies on WPF measuring before
        /// arranging.
        /// </summary>
        public Size ButtonSize { get; private set; }

        /// <summary>
        /// Tests whether the group's span, widened by one index on its summary side, overlaps
        /// [firstModelIndex, lastModelIndex]. Example: a group 5..9 with the summary at the end
        /// covers 5..10, so a visible range 10..20 counts as an overlap.
        /// </summary>
        private bool IsOutlineGroupCanVisibile(bool summaryAtEnd, int firstModelIndex, int lastModelIndex, OutlineGroup outlineGroup)
        {
            if (summaryAtEnd)
            {
                return outlineGroup.ModelIndex2 + 1 >= firstModelIndex && outlineGroup.ModelIndex <= lastModelIndex;
            }
            else
            {
                return outlineGroup.ModelIndex2 >= firstModelIndex && outlineGroup.ModelIndex - 1 <= lastModelIndex;
            }
        }

        /// <summary>
        /// Builds the whole child tree. Each block from the outline yields block2, used as the
        /// block's outline level, and block1, compared against the last visible index. Its
        /// position2 becomes the end of every open group up to that level. outlineGroups[level]
        /// holds the open group at each level; when the level drops, the deeper groups are closed
        /// and nested into their parents.
        /// </summary>
        private void Draw(Size constraint)
        {
            // While a cell is being edited, the level buttons and the group container are created
            // disabled.
            var editing = _spread.IsEditing;
            var children = this.Children;
            var outline = _outline;
            var maxOutlineLevel = outline.MaxOutlineLevel;
            var buttonMargin = new Thickness(1.0);
            // There is one button per level, including level 0: MaxOutlineLevel 2 gives buttons
            // "1", "2" and "3".
            var buttons = new Button[maxOutlineLevel + 1];

            if (_showLevelButtons)
            {
                // Kept so that ArrangeOverride can place the same buttons.
                _levelButtons = buttons;
                for (int i = 0; i <= maxOutlineLevel; i++)
                {
                    var button = new Button { Content = (i + 1).ToString() };
                    buttons[i] = button;

                    if (editing)
                        button.IsEnabled = false;

                    children.Add(button);
                }
            }

            var layoutData = _spread.LayoutData;
            var isHorizontalOutlineGroup = _horizontal;
            var worksheet = layoutData.Worksheet;
            var worksheetOutline = worksheet.Outline;
            bool summaryAtEnd = isHorizontalOutlineGroup ? worksheetOutline.SummaryColumn == GrapeCity.Spreadsheet.SummaryColumn.Right : worksheetOutline.SummaryRow == GrapeCity.Spreadsheet.SummaryRow.Below;
            var layoutModel = isHorizontalOutlineGroup ? layoutData.GetColumnLayoutModel(ViewportType.Cell) : layoutData.GetRowLayoutModel(ViewportType.Cell);
            // With no cells in the layout model, only the level buttons are added.
            if (layoutModel.Count == 0)
                return;

            int firstModelIndex = isHorizontalOutlineGroup ? worksheet.LayoutManager.GetPaneColumn(_pane.PaneColumn) : worksheet.LayoutManager.GetPaneRow(_pane.PaneRow);
            int firstViewportIndex = layoutModel.GetViewIndex(firstModelIndex);
            // A negative view index means the pane's first model index is not in the view, and its
            // complement is the next view index (-5 gives 4). The model index is then re-read from
            // that view entry.
            if (firstViewportIndex < 0)
            {
                firstViewportIndex = ~firstViewportIndex;
                firstModelIndex = layoutModel.GetModelIndex(firstViewportIndex);
            }

            // FindIndex walks from the first view index across the pane's width or height. A
            // negative result is complemented and then stepped back one, to the last index that
            // fits (for example ~result 12 gives 11).
            int lastViewportIndex = layoutModel.FindIndex(firstViewportIndex, isHorizontalOutlineGroup ? constraint.Width : constraint.Height, true);
            if (lastViewportIndex < 0)
                lastViewportIndex = ~lastViewportIndex - 1;
            int lastModelIndex = layoutModel.GetModelIndex(lastViewportIndex);
            // An empty visible range leaves the container out entirely.
            if (firstModelIndex > lastModelIndex)
                return;

            // Slots run from 1 to maxOutlineLevel and hold the currently open group per level;
            // level 0 means the block is not grouped.
            var outlineGroups = new OutlineGroup[maxOutlineLevel + 1];
            // The model index of the last view entry. A summary-at-end group whose end lies beyond
            // it gets no button.
            var modelIndexCount = layoutModel.GetModelIndex(layoutModel.Count - 1);

            #region Draw Model Index

            int block1;
            int position1;
            int block2;
            int position2;
            bool collapsed;
            var block = outline.GetFirstBlock(0, out block1, out position1, out block2, out position2, out collapsed);
            var arrangePosition = layoutModel.GetStartPostion(0);
            // All group elements go into this clipped container; from here on, children refers to
            // the container's children, not the panel's.
            var outlineContainer = new OutlineGroupContainer(this);
            outlineContainer.ClipToBounds = true;
            if (editing)
                outlineContainer.IsEnabled = false;
            children.Add(outlineContainer);
            children = outlineContainer.Children;
            // A top-level group closed outside the visible range is emptied and kept here, and
            // SetData reuses it for the next new group instead of constructing one.
            OutlineGroup cacheOutlineGroup = null;
            // The level of the last collapsed block. Groups opened or extended at that level are
            // marked collapsed, and a non-collapsed block at or above it (block2 <=
            // collapsedLevel) clears it.
            var collapsedLevel = -1;
            int level = 0;
            do
            {
                // The level dropped, so every group deeper than block2 closes. The deepest one is
                // taken out and each is nested into the open group one level up.
                if (level > block2)
                {
                    var currentOutlineGroup = outlineGroups[level];
                    outlineGroups[level] = null;

                    var lv = level - 1;
                    for (; lv > block2; lv--)
                    {
                        var parentOutlineGroup = outlineGroups[lv];
                        // With the summary at the end, a child that ends where its parent ends
                        // would put its button on the same summary, so it hides the button, and
                        // also the line if the starts match as well. The summary-at-start case
                        // mirrors this using the starts.
                        if (summaryAtEnd)
                        {
                            if (currentOutlineGroup.Index2 == parentOutlineGroup.Index2)
                            {
                                currentOutlineGroup.HideButton = true;
                                if (currentOutlineGroup.Index == parentOutlineGroup.Index)
                                {
                                    currentOutlineGroup.HideLine = true;
                                }
                            }
                        }
                        else
                        {
                            if (currentOutlineGroup.Index == parentOutlineGroup.Index)
                            {
                                currentOutlineGroup.HideButton = true;
                                if (currentOutlineGroup.Index2 == parentOutlineGroup.Index2)
                                {
                                    currentOutlineGroup.HideLine = true;
                                }
                            }
                        }

                        OnBeforeAddOutlineGroup(parentOutlineGroup, currentOutlineGroup, summaryAtEnd);

                        parentOutlineGroup.Children.Add(currentOutlineGroup);
                        currentOutlineGroup = parentOutlineGroup;
                    }

                    // The outermost group closed. It is added to the container only if its display
                    // span overlaps the visible range; otherwise its children are dropped and it
                    // is kept for reuse.
                    if (lv == 0)
                    {
                        var modelIndex = currentOutlineGroup.DisplayIndex;
                        var modelIndex2 = currentOutlineGroup.DisplayIndex2;

                        if (modelIndex2 >= firstModelIndex && modelIndex <= lastModelIndex)
                        {
                            if (summaryAtEnd)
                            {
                                // The summary column or row would fall past the last layout entry,
                                // so there is nothing to attach a button to.
                                if (modelIndex2 > modelIndexCount)
                                {
                                    currentOutlineGroup.HideButton = true;
                                }
                            }
                            else
                            {
                                // With the summary before the group, a group starting at index 0
                                // has no row or column before it, so its button and line are
                                // hidden.
                                if (currentOutlineGroup.Index == 0)
                                {
                                    currentOutlineGroup.HideButton = true;
                                    currentOutlineGroup.HideLine = true;
                                }
                            }

                            OnBeforeAddOutlineGroup(null, currentOutlineGroup, summaryAtEnd);
                            children.Add(currentOutlineGroup);
                        }
                        else
                        {
                            currentOutlineGroup.Children.Clear();
                            cacheOutlineGroup = currentOutlineGroup;
                        }
                    }
                    else if (IsOutlineGroupCanVisibile(summaryAtEnd, firstModelIndex, lastModelIndex, currentOutlineGroup))
                    {
                        OnBeforeAddOutlineGroup(outlineGroups[lv], currentOutlineGroup, summaryAtEnd);
                        outlineGroups[lv].Children.Add(currentOutlineGroup);
                    }
                }
                // A nonzero block2 means this block lies inside a group.
                if (block2 != 0)
                {
                    if (collapsed)
                    {
                        collapsedLevel = block2;
                    }
                    else
                    {
                        if (collapsedLevel >= 0 && block2 <= collapsedLevel)
                            collapsedLevel = -1;
                    }
                    // Going deeper opens one new group per level from level + 1 to block2, all
                    // starting at this block. From level 1 to block2 3, groups 2 and 3 are opened,
                    // and then the already open levels 1..level are stretched to end at position2.
                    if (block2 > level)
                    {
                        for (int i = level + 1; i <= block2; i++)
                        {
                            if (cacheOutlineGroup != null)
                            {
                                cacheOutlineGroup.SetData(block1, position1, i, false, isHorizontalOutlineGroup, summaryAtEnd, layoutData, true);
                                outlineGroups[i] = cacheOutlineGroup;
                                cacheOutlineGroup = null;
                            }
                            else
                            {
                                outlineGroups[i] = new OutlineGroup(this, block1, position1, i, false, isHorizontalOutlineGroup, summaryAtEnd, layoutData);
                            }

                            if (i == collapsedLevel)
                            {
                                outlineGroups[i].Collapsed = true;
                            }
                        }

                        for (int i = 1; i <= level; i++)
                        {
                            var og = outlineGroups[i];
                            if (og != null)
                            {
                                og.Index2 = position2;
                                og.ModelIndex2 = position2;
                                if (i == collapsedLevel)
                                {
                                    og.Collapsed = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // At the same or a shallower level, no group opens; the open groups at
                        // levels 1..block2 are stretched to position2.
                        for (int i = 1; i <= block2; i++)
                        {
                            var og = outlineGroups[i];
                            if (og != null)
                            {
                                og.Index2 = position2;
                                og.ModelIndex2 = position2;
                                if (i == collapsedLevel)
                                {
                                    og.Collapsed = true;
                                }
                            }
                        }
                    }

                }

                level = block2;
                block = outline.GetNextBlock(block, out block1, out position1, out block2, out position2, out collapsed);

                // After an ungrouped block, stop once the next block starts past the visible
                // range. With the summary at the start, one extra index is allowed, because a
                // group starting at lastModelIndex + 1 has its summary on the last visible row or
                // column.
                if (level == 0)
                {
                    if (summaryAtEnd)
                    {
                        if (block1 <= lastModelIndex)
                            continue;
                        else
                            break;
                    }
                    else if (block1 > lastModelIndex + 1)
                    {
                        break;
                    }
                }
            } while (block != int.MaxValue);

            #endregion

            #region Set Container to OutlineGroupContainer

            // Groups still open after the last block are chained: level 1 goes into the container,
            // and each deeper level goes into the one above it.
            for (int i = 1; i <= level; i++)
            {
                if (i == 1)
                {
                    children.Add(outlineGroups[i]);
                }
                else
                {
                    var og = outlineGroups[i - 1];
                    og.Children.Add(outlineGroups[i]);
                }
            }

            #endregion

            OutlineGroup.ConvertToViewIndexes(children, layoutData, _horizontal);
        }

        /// <summary>
        /// Adjusts an expanded group's visuals before it is attached. If its only child is
        /// collapsed and covers the same range, the group itself becomes collapsed instead. With
        /// the summary at the end, the chain of last children that share the group's end lose their
        /// lines; with the summary at the start, the chain of first children that share its start
        /// lose their buttons and lines. HideDot is set on the upper element wherever two linked
        /// elements also share the other end.
        /// </summary>
        private void OnBeforeAddOutlineGroup(OutlineGroup parent, OutlineGroup outlineGroup, bool summaryAtEnd)
        {
            if (!outlineGroup.Collapsed)
            {
                var children = outlineGroup.Children;
                var count = children.Count;
                if (count > 0)
                {
                    var prev = outlineGroup;
                    var child = (OutlineGroup)children[count - 1];
                    if (count == 1 && child.Collapsed && child.Index == outlineGroup.Index && child.Index2 == outlineGroup.Index2)
                    {
                        outlineGroup.Collapsed = true;
                        return;
                    }

                    if (summaryAtEnd)
                    {
                        while (child.Index2 == outlineGroup.Index2)
                        {
                            child.HideLine = true;
                            if (prev != null && prev.Index == child.Index)
                            {
                                prev.HideDot = true;
                            }
                            prev = child;
                            children = child.Children;
                            count = children.Count;
                            if (count <= 0)
                                break;
                            child = (OutlineGroup)children[count - 1];
                        }
                    }
                    else
                    {
                        child = (OutlineGroup)children[0];
                        while (child.Index == outlineGroup.Index)
                        {
                            child.HideButton = true;
                            child.HideLine = true;
                            if (prev != null && prev.Index2 == child.Index2)
                            {
                                prev.HideDot = true;
                            }
                            prev = child;
                            children = child.Children;
                            count = children.Count;
                            if (count <= 0)
                                break;
                            child = (OutlineGroup)children[0];
                        }

                        // A parent that starts at the same index as this group already shows the
                        // button there, so this group's button is hidden.
                        if (parent != null && parent.Index == outlineGroup.Index)
                        {
                            outlineGroup.HideButton = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draw runs only while the panel has no visual children, so the tree is built once and
        /// rebuilt only after Refresh. The bar's thickness comes from GetOutlineButtonSize, and its
        /// length is the constraint minus the corner, floored at 0.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            if (this.VisualChildrenCount == 0)
                Draw(constraint);

            var isHorizontalOutlineGroup = _horizontal;
            var layoutData = _spread.LayoutData;
            var layoutModel = isHorizontalOutlineGroup ? layoutData.GetColumnLayoutModel(ViewportType.Cell) : layoutData.GetRowLayoutModel(ViewportType.Cell);

            var maxOutlineLevel = layoutData.Worksheet.LayoutManager.GetMaxOutlineLevel(!_horizontal);

            GetOutlineButtonSize(isHorizontalOutlineGroup, out double buttonSize, out double outlineSize);

            // Without level buttons, the corner's extent across the bar is zeroed before the
            // length is computed.
            if (!_showLevelButtons)
            {
                if (isHorizontalOutlineGroup)
                    this.CornerSize = new Size(CornerSize.Width, 0);
                else
                    this.CornerSize = new Size(0, CornerSize.Height);
            }
            this.ButtonSize = new Size(buttonSize, buttonSize);

            // The container sits right after the level buttons, or first when there are none.
            var index = _showLevelButtons ? maxOutlineLevel + 1 : 0;

            if (isHorizontalOutlineGroup)
            {
                var height = outlineSize;
                var width = Math.Max(0, constraint.Width - CornerSize.Width);
                // The container is measured only if it exists and the length is positive.
                if (index < base.Children.Count && width > 0)
                {
                    var outlineGroupContainer = (OutlineGroupContainer)base.Children[index];
                    outlineGroupContainer.Measure(new Size(width, height));
                }
                return new Size(width, height);
            }
            else
            {
                var height = Math.Max(0, constraint.Height - CornerSize.Height);
                var width = outlineSize;
                if (index < base.Children.Count && height > 0)
                {
                    var outlineGroupContainer = (OutlineGroupContainer)base.Children[index];
                    outlineGroupContainer.Measure(new Size(width, height));
                }
                return new Size(width, height);
            }
        }

        /// <summary>
        /// The button size is 19 at zoom 1 and is truncated to an int: zoom 1.5 gives 28.5, which
        /// becomes 28. outlineSize holds one button per level plus one, so max level 2 at zoom 1
        /// gives 57.
        /// </summary>
        internal void GetOutlineButtonSize(bool horizontal, out double buttonSize, out double outlineSize)
        {
            var layoutData = _spread.LayoutData;
            var maxOutlineLevel = layoutData.Worksheet.LayoutManager.GetMaxOutlineLevel(!horizontal);

            var zoom = layoutData.Zoom;
            buttonSize = (int)(19 * zoom);
            outlineSize = buttonSize * (maxOutlineLevel + 1);
        }

        /// <summary>
        /// Places the level buttons in the corner and the container next to it. The container is
        /// clipped to its desired size so that groups running past the pane are cut off.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            var horizontal = _horizontal;
            var layoutData = _spread.LayoutData;
            var worksheet = layoutData.Worksheet;
            var layoutManager = worksheet.LayoutManager;
            var layoutModel = horizontal ? layoutData.GetColumnLayoutModel(ViewportType.Cell) : layoutData.GetRowLayoutModel(ViewportType.Cell);
            var pane = _pane;

            var outline = _outline;
            var maxOutlineLevel = outline.MaxOutlineLevel;

            var size = this.ButtonSize;
            double bw = size.Width;
            double bh = size.Height;

            // Without level buttons, the corner becomes one button thick on one axis and zero on
            // the other.
            if (!_showLevelButtons)
            {
                if (horizontal)
                    this.CornerSize = new Size(0, bh);
                else
                    this.CornerSize = new Size(bw, 0);
            }
            else
            {
                var buttons = this._levelButtons;

                if (horizontal)
                {
                    // Column-bar level buttons stack top to bottom and are centred in the corner
                    // after a 3-pixel offset when the other outline is available. Corner width 40,
                    // button 19 and offset 3 give left = 3 + (40 - 3 - 19) / 2 = 12.
                    var offset = layoutManager.IsOutlineAvailable(true) ? 3 : 0;
                    double left = offset + (this.CornerSize.Width - offset - bw) / 2;
                    double top = 0.0;
                    for (int i = 0; i <= maxOutlineLevel; i++)
                    {
                        buttons[i].Arrange(new Rect(left, top, bw, bh));
                        top += bh;
                    }
                }
                else
                {
                    double left = 0.0;
                    // Row-bar level buttons run left to right. A corner shorter than a button
                    // gives a negative top so that the button bottoms line up with the corner's
                    // bottom: height 15 and button 19 give -4.
                    double top = (CornerSize.Height >= bh) ? 0 : (CornerSize.Height - bh);
                    for (int i = 0; i <= maxOutlineLevel; i++)
                    {
                        buttons[i].Arrange(new Rect(left, top, bw, bh));
                        left += bw;
                    }
                }
            }

            var index = _showLevelButtons ? maxOutlineLevel + 1 : 0;

            if (index < this.Children.Count)
            {
                var outlineGroupContainer = (OutlineGroupContainer)this.Children[index];
                var viewport = pane.Viewport;
                var outlineGroupSize = outlineGroupContainer.DesiredSize;
                if (horizontal)
                {
                    if (outlineGroupSize.Width > 0)
                    {
                        outlineGroupContainer.Arrange(new Rect(CornerSize.Width, 0, outlineGroupSize.Width, outlineGroupSize.Height));
                        outlineGroupContainer.Clip = new RectangleGeometry(new Rect(0, 0, outlineGroupSize.Width, outlineGroupSize.Height));
                    }
                }
                else
                {
                    if (outlineGroupSize.Height > 0)
                    {
                        outlineGroupContainer.Arrange(new Rect(0, CornerSize.Height, outlineGroupSize.Width, outlineGroupSize.Height));
                        outlineGroupContainer.Clip = new RectangleGeometry(new Rect(0, 0, outlineGroupSize.Width, outlineGroupSize.Height));
                    }
                }
            }

            return arrangeSize;
        }

        /// <summary>
        /// Read by the click handler to tell a level button which axis to act on.
        /// </summary>
        public bool IsHorizonal
        {
            get
            {
                return _horizontal;
            }
        }

        public int MaxOutlineLevel
        {
            get
            {
                return _outline.MaxOutlineLevel;
            }
        }

        public BelnoRex Spread
        {
            get { return _spread; }
        }

        public SpreadsheetPane Pane
        {
            get { return _pane; }
        }

        public void SetLocation(int index)
        {
            Refresh();
        }

        /// <summary>
        /// Dropping every child makes the next MeasureOverride call Draw again, which rebuilds the
        /// buttons and groups from current data.
        /// </summary>
        internal void Refresh()
        {
            _levelButtons = null;
            this.Children.Clear();
            this.InvalidateMeasure();
            this.InvalidateVisual();
        }

        /// <summary>
        /// Sets only the direct children, meaning the level buttons and the container; group
        /// buttons inside the container follow the container through WPF's IsEnabled inheritance.
        /// </summary>
        internal void SetEnable(bool enable)
        {
            var children = this.Children;
            for (int i = 0, count = children.Count; i < count; i++)
            {
                var child = children[i];
                child.IsEnabled = enable;
            }
        }

        internal static double MARGIN_LEVELBUTTON_OUTLINE_GROUP = 2;

        private SpreadsheetPane _pane;
        private BelnoRex _spread;
        private GrapeCity.Spreadsheet.Outline _outline;
        private bool _horizontal;
        /// <summary>
        /// Filled by Draw only when level buttons are shown, read by ArrangeOverride, and cleared
        /// by Refresh.
        /// </summary>
        private Button[] _levelButtons;
        private bool _showLevelButtons;
    }
}
