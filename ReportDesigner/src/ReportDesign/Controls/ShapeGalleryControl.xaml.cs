/*
 * Builds a Fluent gallery of drawable shapes grouped under localized headings, and turns item
 * clicks or Enter presses into one bubbling ItemsClickEvent that callers subscribe to through
 * OnItemClick. GenerateItemCollection creates the item list lazily, at most once per control.
 * Handlers on the gallery are attached only after its item containers exist, as reported by the
 * container generator's StatusChanged event. Gaining focus selects the first item, while losing
 * focus or raising a click clears the selection.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Input;
using Fluent;
using ReportDesign.Common;
using System;

namespace ReportDesign.Controls
{
    [Serializable]
    internal partial class ShapeGalleryControl
    {
        /// <summary>
        /// Set by the first GenerateItemCollection call, so later calls return immediately.
        /// </summary>
        private bool isGenerated;

        public ShapeGalleryControl()
        {
            InitializeComponent();
            this.GotFocus += ShapeGalleryControl_GotFocus;
            this.LostFocus += ShapeGalleryControl_LostFocus;
        }

        /// <summary>
        /// Selects the first item when focus arrives, giving a highlighted starting point; before
        /// GenerateItemCollection the gallery has no items, and the guard leaves the selection
        /// alone.
        /// </summary>
        void ShapeGalleryControl_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.btnShapeGallery.Items.Count <= 0)
            {
                return;
            }

            this.btnShapeGallery.SelectedIndex = 0;
        }

        void ShapeGalleryControl_LostFocus(object sender, RoutedEventArgs e)
        {
            // In a WPF Selector, -1 means no item is selected.
            this.btnShapeGallery.SelectedIndex = -1;
        }

        /// <summary>
        /// Resets the selection, then raises ItemsClickEvent from this control with the incoming
        /// event's OriginalSource as the source. A handler therefore receives the element that was
        /// actually clicked or keyed inside the gallery, not the gallery itself. The method is
        /// public, so other code can raise the same event.
        /// </summary>
        public void RaiseItemsChanged(object sender, RoutedEventArgs e)
        {
            this.btnShapeGallery.SelectedIndex = -1;

            base.RaiseEvent(new RoutedEventArgs(ItemsClickEvent, e.OriginalSource));
        }

        /// <summary>
        /// Add/remove handler for the item click event
        /// </summary>
        public event RoutedEventHandler OnItemClick
        {
            // OnItemClick has no backing delegate field; handlers go into the control's
            // routed-event handler store. Because the event bubbles, ancestors can also listen for
            // ItemsClickEvent with AddHandler.
            add
            {
                base.AddHandler(ItemsClickEvent, value);
            }
            remove
            {
                base.RemoveHandler(ItemsClickEvent, value);
            }
        }

        /// <summary>
        /// Assigns ItemsSource, then subscribes to StatusChanged, because the generator makes the
        /// containers later and the item handlers must wait for them. Any call after the first does
        /// nothing.
        /// </summary>
        public void GenerateItemCollection()
        {
            if (isGenerated)
            {
                return;
            }

            this.btnShapeGallery.ItemsSource = GetShapesItemSource();
            this.btnShapeGallery.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
            isGenerated = true;
        }

        /// <summary>
        /// StatusChanged fires on every generator status change, and every status other than
        /// ContainersGenerated returns early. Each pass removes a handler before adding it. WPF
        /// treats a new delegate to the same method on the same target as equal, so repeated passes
        /// still leave exactly one of each. Passing true as handledEventsToo lets the handlers see
        /// clicks and key presses that the gallery items have already marked handled.
        /// </summary>
        void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (this.btnShapeGallery.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                return;
            }

            this.btnShapeGallery.RemoveHandler(GalleryItem.ClickEvent, new RoutedEventHandler(ItemClick_Click));
            this.btnShapeGallery.AddHandler(GalleryItem.ClickEvent, new RoutedEventHandler(ItemClick_Click), true);

            this.btnShapeGallery.RemoveHandler(UIElement.KeyDownEvent, new KeyEventHandler(Item_PreviewKeyDown));
            this.btnShapeGallery.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(Item_PreviewKeyDown), true);
        }

        /// <summary>
        /// Attached to the bubbling KeyDown event despite its name; every key except Enter is
        /// ignored, so Enter on a focused item acts like a click.
        /// </summary>
        private void Item_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
            {
                return;
            }

            RaiseItemsChanged(sender, e);
        }

        void ItemClick_Click(object sender, RoutedEventArgs e)
        {
            RaiseItemsChanged(sender, e);
        }

        /// <summary>
        /// Each entry becomes a CustomGalleryItem built from three strings: the group heading from
        /// ResourceHelper, the shape name prefixed with "gl", and an image key. Groups are added in
        /// a fixed order (lblLineShape, lblRectangle, lblBasicShape, lblBlockArrowShape,
        /// lblEquationShape, lblFlowchart, lblStarBanner, lblCalloutShape), and items keep their
        /// array order within each group.
        /// </summary>
        System.Collections.Generic.List<CustomGalleryItem> GetShapesItemSource()
        {
            System.Collections.Generic.List<CustomGalleryItem> items = new System.Collections.Generic.List<CustomGalleryItem>();
            string groupName = string.Empty;
            groupName = ResourceHelper.GetString(@"lblLineShape.Text");
            string[] s_LineShape = new[]{@"line",
@"straightConnector1TailEnd",
@"straightConnector1HeadEndTailEnd",

@"bentConnector3",
@"bentConnector3TailEnd",
@"bentConnector3HeadEndTailEnd",

@"curvedConnector3",
@"curvedConnector3TailEnd",
@"curvedConnector3HeadEndTailEnd"
};
            // Paired by index with s_LineShape, so both arrays need the same length and order; a
            // shorter image array would throw IndexOutOfRangeException in the loop. For i = 3 the
            // item is named "glbentConnector3" and has the image key "Connector#ConnectorElbow1".
            string[] s_LineImageName = new[]{
"ConnectorStraight1",
"ConnectorStraight2",
"ConnectorStraight3",
"ConnectorElbow1",
"ConnectorElbow2",
"ConnectorElbow3",
"ConnectorCurve1",
"ConnectorCurve2",
"ConnectorCurve3"
};
            for (int i = 0; i < s_LineShape.Length; i++)
            {
                items.Add(new CustomGalleryItem(groupName, @"gl" + s_LineShape[i], @"Connector#" + s_LineImageName[i]));
            }

            groupName = ResourceHelper.GetString(@"lblRectangle.Text");
            string[] s_BasicShape = {
            @"rect",
            @"roundRect",
            @"snip1Rect",
            @"snip2SameRect",
            @"snip2DiagRect",
            @"snipRoundRect",
            @"round1Rect",
            @"round2SameRect",
            @"round2DiagRect",
            };
            // Outside the line group, the image key is the bare shape name: "roundRect" gives the
            // name "glroundRect" and the image key "roundRect".
            for (int i = 0; i < s_BasicShape.Length; i++)
            {
                items.Add(new CustomGalleryItem(groupName, @"gl" + s_BasicShape[i], s_BasicShape[i]));
            }

            #region BasicShape
            groupName = ResourceHelper.GetString(@"lblBasicShape.Text");
            // Reuses the s_BasicShape variable for a new array; the rectangle items are already in
            // the list, so replacing the array does not affect them.
            s_BasicShape = new[]
            {
            @"ellipse",
            @"triangle",
            @"rtTriangle",
            @"parallelogram",
            @"trapezoid",
            @"diamond",
            @"pentagon",
            @"hexagon",
            @"heptagon",
            @"octagon",
            @"decagon",
            @"dodecagon",
            @"pie",
            @"chord",
            @"teardrop",
            @"frame",
            @"halfFrame",
            @"corner",
            @"diagStripe",
            @"plus",
            @"plaque",
            @"can",
            @"cube",
            @"bevel",
            @"donut",
            @"noSmoking",
            @"blockArc",
            @"foldedCorner",
            @"smileyFace",
            @"heart",
            @"lightningBolt",
            @"sun",
            @"moon",
            @"cloud",
            @"arc",
            @"bracketPair",
            @"bracePair",
            @"leftBracket",
            @"rightBracket",
            @"leftBrace",
            @"rightBrace",
            };
            for (int i = 0; i < s_BasicShape.Length; i++)
            {
                items.Add(new CustomGalleryItem(groupName, @"gl" + s_BasicShape[i], s_BasicShape[i]));
            }

            groupName = ResourceHelper.GetString(@"lblBlockArrowShape.Text");
            string[] s_BlockArrowShape = new[]{
            @"rightArrow",
            @"leftArrow",
            @"upArrow",
            @"downArrow",
            @"leftRightArrow",
            @"upDownArrow",
            @"quadArrow",
            @"leftRightUpArrow",
            @"bentArrow",
            @"uturnArrow",
            @"leftUpArrow",
            @"bentUpArrow",
            @"curvedRightArrow",
            @"curvedLeftArrow",
            @"curvedUpArrow",
            @"curvedDownArrow",
            @"stripedRightArrow",
            @"notchedRightArrow",
            @"homePlate",
            @"chevron",
            @"rightArrowCallout",
            @"downArrowCallout",
            @"leftArrowCallout",
            @"upArrowCallout",
            @"leftRightArrowCallout",
            @"quadArrowCallout",
            @"circularArrow",
            };
            for (int i = 0; i < s_BlockArrowShape.Length; i++)
            {
                items.Add(new CustomGalleryItem(groupName, @"gl" + s_BlockArrowShape[i], s_BlockArrowShape[i]));
            }

            groupName = ResourceHelper.GetString(@"lblEquationShape.Text");
            string[] s_EquationShape = {
            @"mathPlus",
            @"mathMinus",
            @"mathMultiply",
            @"mathDivide",
            @"mathEqual",
            @"mathNotEqual",
            };
            for (int i = 0; i < s_EquationShape.Length; i++)
            {
                items.Add(new CustomGalleryItem(groupName, @"gl" + s_EquationShape[i], s_EquationShape[i]));
            }

            groupName = ResourceHelper.GetString(@"lblFlowchart.Text");
            string[] s_FlowchartShape = {
            @"flowChartProcess",
            @"flowChartAlternateProcess",
            @"flowChartDecision",
            @"flowChartInputOutput",
            @"flowChartPredefinedProcess",
            @"flowChartInternalStorage",
            @"flowChartDocument",
            @"flowChartMultidocument",
            @"flowChartTerminator",
            @"flowChartPreparation",
            @"flowChartManualInput",
            @"flowChartManualOperation",
            @"flowChartConnector",
            @"flowChartOffpageConnector",
            @"flowChartPunchedCard",
            @"flowChartPunchedTape",
            @"flowChartSummingJunction",
            @"flowChartOr",
            @"flowChartCollate",
            @"flowChartSort",
            @"flowChartExtract",
            @"flowChartMerge",
            @"flowChartOnlineStorage",
            @"flowChartDelay",
            @"flowChartMagneticTape",
            @"flowChartMagneticDisk",
            @"flowChartMagneticDrum",
            @"flowChartDisplay",
            };
            for (int i = 0; i < s_FlowchartShape.Length; i++)
            {
                items.Add(new CustomGalleryItem(groupName, @"gl" + s_FlowchartShape[i], s_FlowchartShape[i]));
            }

            groupName = ResourceHelper.GetString(@"lblStarBanner.Text");
            string[] s_StarsAndBanners = {
            @"irregularSeal1",
            @"irregularSeal2",
            @"star4",
            @"star5",
            @"star6",
            @"star7",
            @"star8",
            @"star10",
            @"star12",
            @"star16",
            @"star24",
            @"star32",
            @"ribbon2",
            @"ribbon",
            @"ellipseRibbon2",
            @"ellipseRibbon",
            @"verticalScroll",
            @"horizontalScroll",
            @"wave",
            @"doubleWave",
            };
            for (int i = 0; i < s_StarsAndBanners.Length; i++)
            {
                items.Add(new CustomGalleryItem(groupName, @"gl" + s_StarsAndBanners[i], s_StarsAndBanners[i]));
            }

            groupName = ResourceHelper.GetString(@"lblCalloutShape.Text");
            string[] s_Callout = {
            @"wedgeRectCallout",
            @"wedgeRoundRectCallout",
            @"wedgeEllipseCallout",
            @"cloudCallout",
            @"borderCallout1",
            @"borderCallout2",
            @"borderCallout3",
            @"accentCallout1",
            @"accentCallout2",
            @"accentCallout3",
            @"callout1",
            @"callout2",
            @"callout3",
            @"accentBorderCallout1",
            @"accentBorderCallout2",
            @"accentBorderCallout3",
            };
            for (int i = 0; i < s_Callout.Length; i++)
            {
                items.Add(new CustomGalleryItem(groupName, @"gl" + s_Callout[i], s_Callout[i]));
            }

            #endregion
            return items;

        }

        #region Fileds
        /// <summary>
        /// Registered under the name "ItemsClickEvent" with bubble routing and owned by this
        /// control; RaiseItemsChanged raises it and OnItemClick subscribes to it.
        /// </summary>
        public static readonly RoutedEvent ItemsClickEvent = EventManager.RegisterRoutedEvent("ItemsClickEvent", RoutingStrategy.Bubble, typeof(System.Windows.RoutedEventHandler), typeof(ShapeGalleryControl));
        #endregion

    }
}
