namespace DevComponents.WPF.Controls
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.CodeDom.Compiler;
    
    
    /// <summary>
    /// Office2010UtilityScrollViewerStyle
    /// </summary>
    public class Office2010UtilityScrollViewerStyle : System.Windows.ResourceDictionary, System.Windows.Markup.IComponentConnector {

        private bool _contentLoaded;

        public static readonly ComponentResourceKey ScrollViewerStyleKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "ScrollViewerStyleKey");
        public static readonly ComponentResourceKey ScrollBarStyleKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "ScrollBarStyleKey");

        public static readonly ComponentResourceKey ScrollBarThumbGliffStrokeKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "ScrollBarThumbGliffStrokeKey");
        public static readonly ComponentResourceKey ScrollBarVerticalDecrementRepeatGlyphFillKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "ScrollBarVerticalDecrementRepeatGlyphFillKey");
        public static readonly ComponentResourceKey ScrollBarVerticalIncrementRepeatGlyphFillKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "ScrollBarVerticalIncrementRepeatGlyphFillKey");
        public static readonly ComponentResourceKey ScrollBarHorizontalDecrementRepeatGlyphFillKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "ScrollBarHorizontalDecrementRepeatGlyphFillKey");
        public static readonly ComponentResourceKey ScrollBarHorizontalIncrementRepeatGlyphFillKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "ScrollBarHorizontalIncrementRepeatGlyphFillKey");

        public static readonly ComponentResourceKey ScrollBarThumbNormalBorderBrushKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "ScrollBarThumbNormalBorderBrushKey");
        public static readonly ComponentResourceKey ScrollBarVerticalThumbNormalBackgroundKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "ScrollBarVerticalThumbNormalBackgroundKey");
        public static readonly ComponentResourceKey ScrollBarHorizontalThumbNormalBackgroundKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "ScrollBarHorizontalThumbNormalBackgroundKey");

        public static readonly ComponentResourceKey ScrollBarThumbHoverBorderBrushKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "ScrollBarThumbHoverBorderBrushKey");
        public static readonly ComponentResourceKey ScrollBarVerticalThumbHoverBackgroundKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "ScrollBarVerticalThumbHoverBackgroundKey");
        public static readonly ComponentResourceKey ScrollBarHorizontalThumbHoverBackgroundKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "ScrollBarHorizontalThumbHoverBackgroundKey");

        public static readonly ComponentResourceKey ScrollBarThumbPressedBorderBrushKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "ScrollBarThumbPressedBorderBrushKey");
        public static readonly ComponentResourceKey ScrollBarVerticalThumbPressedBackgroundKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "ScrollBarVerticalThumbPressedBackgroundKey");
        public static readonly ComponentResourceKey ScrollBarHorizontalThumbPressedBackgroundKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "ScrollBarHorizontalThumbPressedBackgroundKey");

        public static readonly ComponentResourceKey ScrollBarTrackBorderBrushKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "ScrollBarTrackBorderBrushKey");
        public static readonly ComponentResourceKey VerticalScrollBarTrackBackgroundKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "VerticalScrollBarTrackBackgroundKey");
        public static readonly ComponentResourceKey HorizontalScrollBarTrackBackgroundKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "HorizontalScrollBarTrackBackgroundKey");
        public static readonly ComponentResourceKey VerticalTrackRepeatButtonPressedBackgroundKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "VerticalTrackRepeatButtonPressedBackgroundKey");
        public static readonly ComponentResourceKey HorizontalTrackRepeatButtonPressedBackgroundKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "HorizontalTrackRepeatButtonPressedBackgroundKey");

        public static readonly ComponentResourceKey ScrollBarSizeKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "ScrollBarSizeKey");
        public static readonly ComponentResourceKey HorizontalScrollBarMarginKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "HorizontalScrollBarMarginKey");
        public static readonly ComponentResourceKey VerticalScrollBarMarginKey = new ComponentResourceKey(typeof(Office2010UtilityScrollViewerStyle), "VerticalScrollBarMarginKey");
        /// <summary>
        /// Office2010UtilityScrollViewerStyle
        /// </summary>
        public Office2010UtilityScrollViewerStyle() {
            this.InitializeComponent();
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.11.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/ReportDesigner;component/devcomponents/devcomponents.wpf.controls/visualstyle/office2" +
                    "010utilityscrollviewerstyle.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.11.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            this._contentLoaded = true;
        }
    }
}
