/*
 * Builds, for one axis of a worksheet (rows or columns), a compact map from model indices to view
 * indices and pixel positions. Runs whose scaled size is not positive get no view index. The
 * constructor loads the map once from the worksheet's layout manager. It stores runs of equal-size
 * neighbours as LayoutItem intervals, each holding its first view index, first model index, size
 * and starting pixel. Position queries multiply within a run from its BlockStartPosition,
 * FindIndex and FindIndexBackward walk intervals by quick-access key to turn a pixel offset into a
 * view index, and GetViewIndex binary-searches to map a model index to a view index.
 */
using GrapeCity.Spreadsheet;
using System;
using System.Linq;

namespace GrapeCity.Wpf.SpreadSheet.Views
{
    /// <summary>
    /// 记录行列，线段之间的关系
    /// </summary>
    internal sealed class LayoutModel : IntervalArray<LayoutItem>
    {
        private Worksheet _worksheet;

        private bool _isRowModel;

        private double _totalSize = double.NaN;

        private double _zoom;

        /// <summary>
        /// A zoom of exactly 1 keeps the default size as given; any other zoom scales it and rounds
        /// half away from zero, e.g. 21 at zoom 1.5 gives 31.5, stored as 32. The zoom is kept so
        /// LoadData scales each run's size the same way.
        /// </summary>
        public LayoutModel(Worksheet sheet, int defaultSize, double zoom, bool isRowModel, double maxSize)
            : base()
        {
            _worksheet = sheet;
            if (zoom == 1)
            {
                DefaultSize = defaultSize;
                _zoom = 1;
            }
            else
            {
                DefaultSize = Math.Round(defaultSize * zoom, MidpointRounding.AwayFromZero);
                _zoom = zoom;
            }

            _isRowModel = isRowModel;
            LoadData(maxSize);
        }

        /// <summary>
        /// The layout manager calls back once per run of model indices that share a size. Only runs
        /// with a positive scaled size get view indices, so hidden entries leave no gap in view
        /// numbering, and viewPostion accumulates run totals so each item knows its starting pixel.
        /// Example: model runs 0-2 at 20, 3-4 at 0 and 5-7 at 20 give items view 0-2 at pixel 0 and
        /// view 3-5 (model 5-7) at pixel 60.
        /// </summary>
        private void LoadData(double maxSize)
        {
            var sheet = _worksheet;
            var mgr = sheet.LayoutManager;
            var zoom = _zoom;
            double viewPostion = 0;
            int viewIndex = 0;
            int modelCount = _isRowModel ? sheet.RowCount : sheet.ColumnCount;
            mgr.GenerateUILayout(0, modelCount - 1, _isRowModel,
                (startIndex, endIndex, sizeInt, resizable, mergePolicy) =>
                {
                    int count = endIndex - startIndex + 1;
                    if (sizeInt != 0 && count > 0)
                    {
                        // The size is capped at maxSize before the positive check, so a maxSize of
                        // zero or less leaves the model empty.
                        double size = Math.Min(maxSize, zoom == 1 ? sizeInt : Math.Round(sizeInt * zoom, MidpointRounding.AwayFromZero));
                        if (size > 0)
                        {
                            base.Fill(viewIndex, count, new LayoutItem(this, viewIndex, viewIndex + count - 1, startIndex, size, viewPostion, resizable, mergePolicy));
                            viewPostion += count * size;
                            viewIndex += count;
                        }
                    }
                });
            // Count is the number of visible view indices, capped at the row or column count.
            this.Count = Math.Min(viewIndex, modelCount);
        }

        public double DefaultSize { get; set; }

        public int Count { get; private set; }

        internal int GetMaxVisibleIndex()
        {
            // The result is the last view index of the final interval, or -1 when no interval has
            // been filled.
            int quickKey = base.GetIntervalCount() - 1;
            if (quickKey >= 0)
            {
                return base.GetValueFromQuickAccessKey(quickKey).Index2;
            }
            return -1;
        }

        public double TotalSize
        {
            get
            {
                var size = this._totalSize;
                if (double.IsNaN(size))
                {
                    // The total is the last item's block start plus its entries up to Count-1;
                    // e.g. a last block at 100 starting at view 5, size 20, with Count 8 gives 100
                    // + 3*20 = 160.
                    int count = Count;
                    if (count == 0)
                    {
                        size = 0;
                    }
                    else
                    {
                        int i = count - 1;
                        var item = this[i];
                        size = item.BlockStartPosition + ((i - item.Index + 1) * item.Size);
                    }
                }

                return size;
            }
        }

        public int GetTopRowViewIndex(int paneRow)
        {
            // When the pane row is hidden, the complement branch yields the view index of the next
            // visible row.
            paneRow = _worksheet.LayoutManager.GetPaneRow(paneRow);
            int index = GetViewIndex(paneRow);
            return index >= 0 ? index : ~index;
        }

        public int GetLeftColumnViewIndex(int paneColumn)
        {
            paneColumn = _worksheet.LayoutManager.GetPaneColumn(paneColumn);
            int index = GetViewIndex(paneColumn);
            return index >= 0 ? index : ~index;
        }

        public int GetViewIndex(int modelIndex)
        {
            // The search probes by element position, but each miss jumps past the whole item
            // found, not only the probe. A hit adds the offset inside the run to the item's start.
            // A miss returns the complement of the view index the model index would take, that of
            // the next visible entry. With items view 0-2/model 0-2 and view 3-5/model 5-7, model
            // 4 moves left to 3, then right to 2, and returns ~3.
            int left = 0;
            int right = this.ElementCount - 1;

            while (left <= right)
            {
                int index = (left + right) >> 1;
                if (!base.TryGet(index, out LayoutItem item)) break;

                if (item.ModelIndex > modelIndex)
                {
                    right = Math.Min(item.Index - 1, index - 1);
                }
                else if (item.ModelIndex2 < modelIndex)
                {
                    left = Math.Max(item.Index2 + 1, index + 1);
                }
                else
                {
                    return item.Index + (modelIndex - item.ModelIndex);
                }
            }

            return ~left;
        }

        public bool GetViewIndexes(ref int modelIndex, ref int modelIndex2)
        {
            // Converts an inclusive model range to a view range in place: a hidden start moves to
            // the next visible index, a hidden end to the previous one. Both ends hidden in the
            // same gap, e.g. models 3 and 4 both giving ~3, means no visible entry lies between
            // them, so the result is false.
            modelIndex = GetViewIndex(modelIndex);
            modelIndex2 = GetViewIndex(modelIndex2);
            if (modelIndex < 0)
            {
                if (modelIndex2 < 0)
                {
                    if (modelIndex == modelIndex2)
                    {
                        return false;
                    }
                    modelIndex = ~modelIndex;
                    modelIndex2 = ~modelIndex2 - 1;
                }
                else
                {
                    modelIndex = ~modelIndex;
                }
            }
            else if (modelIndex2 < 0)
            {
                modelIndex2 = ~modelIndex2 - 1;
            }

            return true;
        }

        public int GetModelIndex(int viewIndex)
        {
            // The indexer finds the item covering the view index; the model index is its start
            // model plus the offset inside the run.
            if (viewIndex < 0) return -1;
            var item = this[viewIndex];
            return item.ModelIndex + (viewIndex - item.Index);
        }

        /// <summary>
        /// 获取从最下面开始的可以全部显示的行列号
        /// </summary>
        public int GetFarestPreviousModelIndex(int viewIndex)
        {
            // Returns the model index just after the preceding visible entry, so hidden entries
            // before viewIndex are included; with models 3-4 hidden and view 3 at model 5,
            // GetModelIndex(2) is 2, giving 3.
            if (viewIndex == 0)
            {
                return 0;
            }
            else
            {
                return GetModelIndex(viewIndex - 1) + 1;
            }
        }

        internal double GetStartPostion(int index)
        {
            return GetStartPostion(index, out _);
        }

        internal double GetStartPostion(int index, out double size)
        {
            // An index equal to Count means the far edge of the last entry, with size 0, and an
            // empty model gives 0. Otherwise the position is the block start plus the whole
            // entries before it, e.g. a block at 100 from view 5 with size 20 puts index 7 at 140.
            if (index == Count)
            {
                size = 0;
                if (index == 0)
                {
                    return 0;
                }
                return GetEndPostion(index - 1);
            }

            var item = this[index];
            size = item.Size;
            return item.BlockStartPosition + ((index - item.Index) * item.Size);
        }

        internal double GetEndPostion(int index)
        {
            var item = this[index];
            return GetStartPostion(index) + (item.Size);
        }

        internal int FindIndexBackward(int includeStartIndex, double offsetSize, bool autoCorrect = true)
        {
            // Walks from includeStartIndex towards index 0, consuming offsetSize pixels interval
            // by interval, and returns the view index where the offset ends. Running out of
            // intervals gives 0 with autoCorrect, otherwise -1.
            if (Count == 0)
            {
                return -1;
            }

            int startIndex = Math.Min(includeStartIndex, Count - 1);
            int quickKey = base.GetQuickAccessKey(startIndex);
            if (quickKey < 0)
            {
                quickKey = ~quickKey;
            }
            var item = base.GetValueFromQuickAccessKey(quickKey);
            double remainSize = offsetSize;
            //find no zero size item
            while (item.Size == 0)
            {
                if (--quickKey < 0)
                {
                    return autoCorrect ? 0 : -1;
                }
                item = base.GetValueFromQuickAccessKey(quickKey);
                startIndex = item.Index2;
            }
            // The first block counts only the entries up to includeStartIndex, not the rest of the
            // run after it.
            int visibleIndex2 = Math.Min(item.Index2, includeStartIndex);
            double blockSize = (visibleIndex2 - item.Index + 1) * item.Size;
            while (remainSize > blockSize)
            {
                remainSize -= blockSize;
                if (--quickKey < 0)
                {
                    return autoCorrect ? 0 : -1;
                }
                item = base.GetValueFromQuickAccessKey(quickKey);
                //try find no zero size item
                while (item.Size == 0)
                {
                    if (--quickKey < 0)
                    {
                        return autoCorrect ? 0 : -1;
                    }
                    item = base.GetValueFromQuickAccessKey(quickKey);
                }

                startIndex = item.Index2;
                blockSize = (item.Index2 - item.Index + 1) * item.Size;
            }

            // The entries fully covered by the leftover offset are stepped back; e.g. one interval
            // view 0-9 at size 20, includeStartIndex 9 and offsetSize 50 leave 50 within the first
            // block of 200, so 9 - 2 gives 7.
            includeStartIndex = startIndex - (int)(remainSize / item.Size);
            return autoCorrect ? Math.Max(0, includeStartIndex) : includeStartIndex;
        }

        internal bool ContainsMergePolicy(int modelIndex, int modelIndex2)
        {
            int index1, index2;
            // A negative modelIndex checks all intervals from view 0; otherwise the model range is
            // narrowed to visible entries as in GetViewIndexes.
            if (modelIndex < 0)
            {
                index1 = 0;
                index2 = Count;
            }
            else
            {
                index1 = GetViewIndex(modelIndex);
                if (index1 < 0) index1 = ~index1;
                if (modelIndex == modelIndex2)
                {
                    index2 = index1;
                }
                else
                {
                    index2 = GetViewIndex(modelIndex2);
                    if (index2 < 0) index2 = ~index2 - 1;
                }
            }

            int count = base.GetIntervalCount();
            int ikey = base.GetQuickAccessKey(index1);
            // The scan stops at the first interval reaching index2, and the result is false when
            // index1 has no interval key.
            if (ikey >= 0)
            {
                do
                {
                    var item = base.GetValueFromQuickAccessKey(ikey);
                    if (item.MergePolicy != MergePolicy.None)
                    {
                        return true;
                    }
                    if (item.Index2 >= index2) break;
                } while (++ikey < count);
            }

            return false;
        }

        internal int FindIndex(int startIndex, double offsetSize, bool autoCorrect = true)
        {
            // Returns the view index in which the point offsetSize pixels past the start of
            // startIndex falls. A zero offset returns startIndex, and a start at or beyond Count
            // returns ~Count.
            var count = Count;
            if (count == 0)
            {
                return -1;
            }

            if (offsetSize == 0)
            {
                return startIndex;
            }

            if (startIndex >= count)
            {
                return ~count;
            }

            int c = base.GetIntervalCount();
            int ikey = base.GetQuickAccessKey(startIndex);
            var item = base.GetValueFromQuickAccessKey(ikey);
            double remainSize = offsetSize;
            //find no zero size item
            while (item.Size == 0)
            {
                if (++ikey >= c)
                {
                    // Running out of intervals gives the last view index with autoCorrect,
                    // otherwise Count.
                    return autoCorrect ? Count - 1 : count;
                }
                item = base.GetValueFromQuickAccessKey(ikey);
                startIndex = item.Index;
            }
            // The first block counts only the entries from startIndex to the end of the item.
            double blockSize = (item.Index2 - startIndex + 1) * item.Size;
            while (remainSize > blockSize)
            {
                remainSize -= blockSize;
                if (++ikey >= c)
                {
                    return autoCorrect ? Count - 1 : count;
                }
                item = base.GetValueFromQuickAccessKey(ikey);
                //try find no zero size item
                while (item.Size == 0)
                {
                    if (++ikey >= c)
                    {
                        return autoCorrect ? Count - 1 : count;
                    }
                    item = base.GetValueFromQuickAccessKey(ikey);
                }

                startIndex = item.Index;
                blockSize = (item.Index2 - startIndex + 1) * item.Size;
            }

            // An offset ending exactly on a boundary belongs to the earlier entry: at size 20 from
            // startIndex 2, offset 40 floors to 2, drops to 1 and gives 3, while offset 41 gives
            // 4.
            int offset = (int)Math.Floor(remainSize / item.Size);
            if (offset * item.Size == remainSize) offset--;
            startIndex += offset;
            return autoCorrect ? Math.Min(startIndex, Count - 1) : startIndex;
        }

        /// <summary>
        /// 获取两个索引之间的Size距离。
        /// </summary>
        internal double GetDistance(int index, int index2)
        {
            // index2 may equal Count, which GetStartPostion maps to the far edge.
            return GetStartPostion(index2) - GetStartPostion(index);
        }

        /// <summary>
        /// 获取两个索引之间的Size和。
        /// </summary>
        internal double GetSize(int index, int index2)
        {
            // Both ends are inclusive: from the start of index to the end of index2.
            return GetEndPostion(index2) - GetStartPostion(index);
        }

        internal double GetSize(int index)
        {
            return this[index].Size;
        }
    }

    /// <summary>
    /// 相邻行或者列之间的关系
    /// </summary>
    internal struct LayoutItem : IEquatable<LayoutItem>
    {

        /// <summary>
        /// Index and Index2 are the inclusive view bounds of a run whose entries share one Size;
        /// ModelIndex is the model index of its first entry.
        /// </summary>
        public int Index { get; }

        public int Index2 { get; }

        public int ModelIndex { get; }

        public double Size { get; }

        public double BlockStartPosition { get; set; }

        /// <summary>
        /// 该行列是否能拉动
        /// </summary>
        public bool Resizable { get; }

        /// <summary>
        /// 合并
        /// </summary>
        public MergePolicy MergePolicy { get; }

        public LayoutItem(LayoutModel owner, int startIndex, int endIndex, int startModelIndex, double size, double blockStartPosition, bool resizable, MergePolicy mergePolicy)
        {
            this.Index = startIndex;
            this.Index2 = endIndex;
            this.ModelIndex = startModelIndex;
            this.Size = size;
            this.Resizable = resizable;
            this.MergePolicy = mergePolicy;
            this.BlockStartPosition = blockStartPosition;
        }

        /// <summary>
        /// Model indices within a run are consecutive, so view 3-5 starting at model 5 ends at
        /// model 7.
        /// </summary>
        public int ModelIndex2 => this.ModelIndex + (this.Index2 - Index);

        /// <summary>
        /// 获取是否此段数据,只需要判断Index
        /// </summary>
        public bool Equals(LayoutItem other)
        {
            // Equality compares only the start view index, not the other fields.
            return this.Index == other.Index;
        }
    }
}
