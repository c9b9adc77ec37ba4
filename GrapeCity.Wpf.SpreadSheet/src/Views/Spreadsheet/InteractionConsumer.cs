/*
 * ConsumerInfo carries the state of one mouse gesture: the start point, the moved distance, cell
 * positions, modifier keys and scroll flags. InteractionConsumer is a template for such gestures.
 * StartMouseProcessing and ProcessingMouse call their abstract Core hook first, then copy the
 * info's CurrentRow and CurrentColumn into LastRow and LastColumn, so each Core call still sees
 * the previous step's cell. FinishMouseProcessing calls only its hook. The virtual members supply
 * defaults (no scrolling, cell position required, no cursor, deselect drawing objects), which
 * derived consumers override to change behaviour.
 */
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal class ConsumerInfo
    {
        /// <summary>
        /// Recomputed on every MousePosition assignment as the offset from the start point; it
        /// stays a zero vector until the first assignment.
        /// </summary>
        private System.Windows.Vector _movedDistance;
        private System.Windows.Point _startMousePosition;
        private System.Windows.Point _mousePosition;
        private int _clickCount;

        internal MousePositionOnCellPart MousePositionOnCell;
        internal bool TriggerVolatileCellsAfterFinished;

        public ConsumerInfo(System.Windows.Point startMousePosition, MouseButton button, int clickCount)
        {
            _startMousePosition = startMousePosition;
            MouseButton = button;
            _clickCount = clickCount;
        }

        internal int ClickCount => _clickCount;

        public bool IsAllowAutoHorizontalScroll { get; set; }
        public bool IsAllowAutoVerticalScroll { get; set; }
        public bool ScrolledToTop { get; set; }
        public bool ScrolledToLeft { get; set; }

        public int PaneRow { get; internal set; }
        public int PaneColumn { get; internal set; }

        public int CurrentRow { get; internal set; }
        public int CurrentColumn { get; internal set; }

        public int OriginalRow { get; internal set; }
        public int OriginalColumn { get; internal set; }

        public int IncreaseRows { get; internal set; }
        public int IncreaseColumns { get; internal set; }

        public bool IsRightSide { get; internal set; }
        public bool IsBottomSide { get; internal set; }
        public bool IsCtrlDown { get; internal set; }
        public bool IsShiftDown { get; internal set; }

        public MouseButton MouseButton { get; private set; }

        public System.Windows.Point MousePosition
        {
            get => _mousePosition;
            set
            {
                // Example: start (10,10), then set (25,4), gives a distance of (15,-6).
                _movedDistance = value - _startMousePosition;
                _mousePosition = value;
            }
        }

        public System.Windows.Vector MouseMovedDistance => _movedDistance;

        public bool IsHandled { get; set; }
    }

    internal abstract class InteractionConsumer
    {
        #region Implementation methods

        protected abstract void StartMouseProcessingCore(ConsumerInfo consumerInfo);
        protected abstract void ProcessingMouseCore(ConsumerInfo consumerInfo);
        protected abstract void FinishMouseProcessingCore(ConsumerInfo consumerInfo);
        #endregion


        #region Implementation fields and properties

        protected int LastRow { get; set; }
        protected int LastColumn { get; set; }

        #endregion



        /// <summary>
        /// By default the consumer asks for no automatic scrolling in either direction.
        /// </summary>
        internal virtual bool IsAllowVerticalScroll => false;
        internal virtual bool IsAllowHorizontalScroll => false;

        internal virtual bool IsRequiredCellPosition => true;

        internal virtual bool IsAutoShowTopLeftViewport => false;

        internal virtual void DoScrollTick(ConsumerInfo info)
        {
        }

        /// <summary>
        /// The hook runs before LastRow and LastColumn are updated, so it can compare the new cell
        /// with the previous one.
        /// </summary>
        internal void StartMouseProcessing(ConsumerInfo consumerInfo)
        {
            StartMouseProcessingCore(consumerInfo);
            LastRow = consumerInfo.CurrentRow;
            LastColumn = consumerInfo.CurrentColumn;
        }

        internal void ProcessingMouse(ConsumerInfo consumerInfo)
        {
            ProcessingMouseCore(consumerInfo);
            LastRow = consumerInfo.CurrentRow;
            LastColumn = consumerInfo.CurrentColumn;
        }

        /// <summary>
        /// Unlike the other two steps, finishing leaves LastRow and LastColumn unchanged.
        /// </summary>
        internal void FinishMouseProcessing(ConsumerInfo consumerInfo)
        {
            FinishMouseProcessingCore(consumerInfo);
        }

        internal virtual void ProcessMouseDown(MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Null means this consumer requests no particular cursor.
        /// </summary>
        internal virtual Cursor GetCursor()
        {
            return null;
        }

        internal virtual bool ShouldDeselectDrawingObjects() => true;

        protected internal virtual bool ShouldFinishedByMouseDown(MouseButtonEventArgs e) => false;

        protected internal virtual void OnFinishedByMouseDown(MouseButtonEventArgs e) { }

        protected internal virtual bool IsAllowAfterLastColumn() => false;
        protected internal virtual bool IsAllowAfterLastRow() => false;
    }
}
