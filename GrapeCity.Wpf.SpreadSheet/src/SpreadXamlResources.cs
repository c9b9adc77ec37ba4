/*
 * Supplies the colors, brushes and sizes used to draw BelnoRex, letting the control's resources
 * override built-in defaults. Each getter passes a fixed resource key and its default to
 * GetResources<T>. That method returns the resource only when the key is in the control's
 * Resources, the value is non-null and of the requested type, and no exception occurs; in every
 * other case the default is returned. The default brushes are created per instance, so each
 * SpreadXamlResources owns its own brush objects.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal class SpreadXamlResources
    {
        private BelnoRex _spread;
        /// <summary>
        /// Alpha 220 of 255 makes the default border nearly opaque black, while the selection
        /// background below uses alpha 70 and is mostly transparent.
        /// </summary>
        private readonly Color DefaultSelectionBorderColor = Color.FromArgb((byte)220, (byte)0, (byte)0, (byte)0);
        private readonly Brush DefaultSelectionBackgroundBrush = new SolidColorBrush(Color.FromArgb((byte)70, (byte)155, (byte)215, (byte)235));
        private readonly Brush DefaultHeaderSelectionSideBorderBrush = new SolidColorBrush(Colors.Transparent);
        private readonly Brush DefaultFloatingObjectMoveResizeFrameFillBrush = new SolidColorBrush(Color.FromArgb((byte)50, (byte)190, (byte)190, (byte)190));
        private readonly Brush DefaultFloatingObjectMoveResizeFrameStrokeBrush = new SolidColorBrush(Colors.Black);
        private readonly Brush DefaultHeaderHighLightTextBrush = new SolidColorBrush(Colors.Black);
        private readonly Brush DefalutDrageMoveFillFrameStrokeBrush = new SolidColorBrush(Colors.Black);
        private readonly Brush DefaultDragClearFillBrush = new SolidColorBrush(Color.FromArgb((byte)200, (byte)110, (byte)110, (byte)110));
        private readonly Brush DefaultSheetTabeBorderBrush = new SolidColorBrush(Color.FromArgb((byte)255, (byte)171, (byte)171, (byte)171));
        private readonly Brush DefaulGroupBoxBackgroundBrush = new SolidColorBrush(Colors.White);

        public SpreadXamlResources(BelnoRex spread)
        {
            _spread = spread;
        }

        public Color GetSelectionBorderColor()
        {
            return GetResources("SelectionBorderColor", DefaultSelectionBorderColor);
        }

        public Brush GetSelectionBackgroundBrush()
        {
            return GetResources("SelectionBackgroundBrush", DefaultSelectionBackgroundBrush);
        }

        public Brush GetHeaderSelectionSideBorderBrush()
        {
            return GetResources("HeaderSelectionSideBorderBrush", DefaultHeaderSelectionSideBorderBrush);
        }

        public Brush GetFloatingObjectMoveResizeFrameStrokeBrush()
        {
            return GetResources("FloatingObjectMoveResizeFrameStrokeBrush", DefaultFloatingObjectMoveResizeFrameStrokeBrush);
        }

        public Brush GetFloatingObjectMoveResizeFrameFillBrush()
        {
            return GetResources("FloatingObjectMoveResizeFrameFillBrush", DefaultFloatingObjectMoveResizeFrameFillBrush);
        }

        public Brush GetHeaderHighLightTextBrush()
        {
            return GetResources("HeaderHighLightTextBrush", DefaultHeaderHighLightTextBrush);
        }

        /// <summary>
        /// Scroll bar sizes default to 18, and the split bars and tab-strip split box default to 6,
        /// in WPF device-independent units.
        /// </summary>
        public double GetHorizontalScrollBarHeight()
        {
            return GetResources<double>("HorizontalScrollBarHeight", 18);
        }

        public double GetVerticalScrollBarWidth()
        {
            return GetResources<double>("VerticalScrollBarWidth", 18);
        }

        public double GetHorizontalSplitBarWidth()
        {
            return GetResources<double>("HorizontalSplitBarWidth", 6);
        }

        /// <summary>
        /// The key looked up is VerticalSplitBarHeight, not the method's spelling.
        /// </summary>
        public double GetVerticalSplitBarBarHeight()
        {
            return GetResources<double>("VerticalSplitBarHeight", 6);
        }

        public double GetTabStripSplitBoxWidth()
        {
            return GetResources<double>("TabStripSplitBoxWidth", 6);
        }

        /// <summary>
        /// The key looked up is DrageMoveFillFrameStrokeBrush, so an overriding resource must use
        /// exactly that spelling.
        /// </summary>
        public Brush GetDragMoveFillFrameStrokeBrush()
        {
            return GetResources("DrageMoveFillFrameStrokeBrush", DefalutDrageMoveFillFrameStrokeBrush);
        }

        public Brush GetDragClearFillBrush()
        {
            return GetResources<Brush>("DragClearFillBrush", DefaultDragClearFillBrush);
        }

        public Brush GetGroupBoxBackgroundBrush()
        {
            return GetResources("GroupBoxBackgroundBrush", DefaulGroupBoxBackgroundBrush);
        }        

        public Brush GetSheetTabBorderBrush()
        {
            return GetResources("SheetTabBorderBrush", DefaultSheetTabeBorderBrush);
        }

        /// <summary>
        /// Because of the Contains check, only keys in this control's own Resources are looked up;
        /// resources defined only on parent elements or the application are not used. A value of
        /// another type falls back to the default: a boxed int 20 under HorizontalScrollBarHeight
        /// is not a double, so 18 is returned. Any exception raised during lookup is swallowed and
        /// also yields the default.
        /// </summary>
        public T GetResources<T>(string resourceKey, T defalutValue)
        {
            try
            {
                object resource = null;
                if (_spread.Resources.Contains(resourceKey))
                {
                    resource = _spread.FindResource(resourceKey);
                }

                if (resource != null && resource is T)
                {
                    return (T)resource;
                }
            }
            catch { }

            return defalutValue;
        }
    }
}
