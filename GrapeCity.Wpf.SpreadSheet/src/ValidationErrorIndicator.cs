/*
 * Shows a data validation indicator with a tooltip for a cell's validation input or error message.
 * Constructor bindings tie IsActived, IsEditError and IsInvalid to matching properties of the
 * DataContext, which UpdateTooltip expects to be a DataValidationContext. When IsActived or
 * IsEditError changes, UpdateTooltip checks that the indicator's layer belongs to the active or
 * editing pane. It then picks the message and title, works out an offset that keeps the tooltip
 * beside the pane, and defers UpdateToolTipAppearance to ContextIdle priority. If the template's
 * tooltip does not exist yet, the offsets are cached and replayed from OnApplyTemplate. Unloading
 * the indicator, or moving it out of its old layer, clears IsActived.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GrapeCity.Wpf.SpreadSheet.Views;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using GrapeCity.Spreadsheet;
using System.Windows.Data;
using System.Diagnostics.CodeAnalysis;
using GrapeCity.Wpf.SpreadSheet.Controls.Layout;
using GrapeCity.Wpf.SpreadSheet.Data;
using GrapeCity.Wpf.SpreadSheet.Calculation.Evaluator.Excel;
using Color = System.Windows.Media.Color;

namespace GrapeCity.Wpf.SpreadSheet
{
    public class ValidationErrorIndicator : Control
    {
        /// <summary>
        /// Input prompts use these fixed colours; each getter builds a new brush on every read.
        /// </summary>
        private Brush INPUT_BACKGROUND
        {
            get
            {
                return new SolidColorBrush(Color.FromRgb(255, 255, 225));
            }
        }
        private Brush INPUT_FOREGROUND
        {
            get
            {
                return new SolidColorBrush(Color.FromRgb(93, 93, 93));
            }
        }
        private Brush INPUT_BORDERBRUSH
        {
            get
            {
                return new SolidColorBrush(Color.FromRgb(93, 93, 93));
            }
        }
        private Thickness INPUT_BORDERTHICKNESS
        {
            get
            {
                return new Thickness(1);
            }
        }
        /// <summary>
        /// Error colours are only defaults: UpdateToolTipAppearance uses them where no local value
        /// is set on the indicator itself.
        /// </summary>
        private Brush ERROR_BACKGROUND
        {
            get
            {
                return new SolidColorBrush(Color.FromRgb(220, 0, 12));
            }
        }
        private Brush ERROR_FOREGROUND
        {
            get
            {
                return Brushes.White;
            }
        }
        private Brush ERROR_BORDERBRUSH
        {
            get
            {
                return null;
            }
        }
        private Thickness ERROR_BORDERTHICKNESS
        {
            get
            {
                return new Thickness(0);
            }
        }


        #region IsActivedProperty
        /// <summary>
        /// A change to this property or to IsEditError re-runs UpdateTooltip; IsInvalid, Message
        /// and Title have no callback.
        /// </summary>
        public static readonly DependencyProperty IsActivedProperty =
            DependencyProperty.Register("IsActived", typeof(bool), typeof(ValidationErrorIndicator), new UIPropertyMetadata(new PropertyChangedCallback(UpdateTooltip)));

        public bool IsActived
        {
            get { return (bool)GetValue(IsActivedProperty); }
            internal set { this.SetValue(IsActivedProperty, value); }
        }
        #endregion

        #region IsEditErrorProperty
        public static readonly DependencyProperty IsEditErrorProperty =
            DependencyProperty.Register("IsEditError", typeof(bool), typeof(ValidationErrorIndicator), new UIPropertyMetadata(new PropertyChangedCallback(UpdateTooltip)));

        public bool IsEditError
        {
            get { return (bool)GetValue(IsEditErrorProperty); }
            internal set { this.SetValue(IsEditErrorProperty, value); }
        }
        #endregion

         #region IsInvalidProperty
        public static readonly DependencyProperty IsInvalidProperty =
           DependencyProperty.Register("IsInvalid", typeof(bool), typeof(ValidationErrorIndicator), new UIPropertyMetadata());

        /// <summary>
        /// Bound to the DataContext's IsInvalid but never read in this class.
        /// </summary>
        public bool IsInvalid
        {
            get { return (bool)GetValue(IsInvalidProperty); }
            internal set { this.SetValue(IsInvalidProperty, value); }
        }
        #endregion

        #region MessageProperty
        public static readonly DependencyProperty MessageProperty =
         DependencyProperty.Register("Message", typeof(string), typeof(ValidationErrorIndicator), new UIPropertyMetadata());
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            internal set { this.SetValue(MessageProperty, value); }
        }
        #endregion
 
        #region TitleProperty
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(ValidationErrorIndicator), new UIPropertyMetadata());
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            internal set { this.SetValue(TitleProperty, value); }
        }
        #endregion

        /// <summary>
        /// Does nothing unless the indicator's logical Parent is a DataValidationLayer. Messages
        /// and offsets are only refreshed when the indicator is active, has a
        /// DataValidationContext, and its viewport is the pane in use.
        /// </summary>
        private static void UpdateTooltip(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var indicator = dependencyObject as ValidationErrorIndicator;
            if (indicator != null)
            {
                var context = indicator.DataContext as DataValidationContext;
                int x, y;
                var invalid = false;
                var layer = indicator.Parent as DataValidationLayer;
                if (layer != null)
                {
                    var viewport = layer.Viewport;
                    var spread = viewport.Spread;
                    var worksheet = viewport.Worksheet;
                    int row, col;
                    // While editing, the editing pane decides which viewport may show the tooltip;
                    // otherwise the sheet's active pane does.
                    if (spread.IsEditing)
                    {
                        row = spread.EditingPaneRow;
                        col = spread.EditingPaneColumn;
                    }
                    else
                        spread.GetActivePane(worksheet, out row, out col);
                    // Despite its name, this flag is true when the viewport sits in that pane.
                    invalid = viewport.PaneRow == row && viewport.PaneColumn == col;
                    if (invalid && context != null && indicator.IsActived)
                    {
                        var paneContainer = viewport.Pane.Parent as PaneContainer;

                        x = 0; y = 0;
                        // The pane container's corners are mapped into the indicator's own
                        // coordinates. A positive top-left means the pane starts right or below
                        // the indicator; a negative bottom-right means the pane ends left or above
                        // it.
                        var paneLt = paneContainer.TranslatePoint(new Point(0, 0), indicator);
                        var paneRb = paneContainer.TranslatePoint(new Point(paneContainer.ActualWidth, paneContainer.ActualHeight), indicator);
                        // If the indicator lies above the pane, the tooltip is moved down to the
                        // pane's top edge: paneLt.Y of 18.7 gives y = 18. The values are cast to
                        // int, which truncates.
                        if (paneLt.Y > 0)
                        {
                            y = (int)paneLt.Y;
                        }
                        else if (paneRb.Y < 0)
                        {
                            y = (int)paneRb.Y;
                        }
                        // The same rule applies horizontally; when the indicator lies inside the
                        // pane, both offsets stay 0.
                        if (paneLt.X > 0)
                        {
                            x = (int)paneLt.X;
                        }
                        else if (paneRb.X < 0)
                        {
                            x = (int)paneRb.X;
                        }
                        
                        // An editing exception text overrides the configured messages and clears
                        // the title.
                        if (!string.IsNullOrEmpty(context.EditingErrorException))
                        {
                            indicator.Message = context.EditingErrorException;
                            indicator.Title = string.Empty;
                        }
                        else
                        {
                            // In error mode the error text is used, and otherwise the input
                            // prompt; each is blank when the context's matching Show flag is off.
                            indicator.Message = indicator.IsEditError ? (context.ShowError ? context.ErrorMessage : string.Empty) : 
                                                                       (context.ShowInput ? context.InputMessage : string.Empty);
                            indicator.Title   = indicator.IsEditError ? (context.ShowError ? context.ErrorTitle   : string.Empty) :
                                                                       (context.ShowInput ? context.InputTitle   : string.Empty);
                        }

                        // Deferred to ContextIdle, so the tooltip's ActualWidth and ActualHeight
                        // used for negative offsets are measured after layout.
                        indicator.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            indicator.UpdateToolTipAppearance(x, y);
                        })
                        , System.Windows.Threading.DispatcherPriority.ContextIdle);
                    }
                }
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// Places and colours the template's tooltip. Without one, it caches the offsets and asks
        /// the layer to refresh, and OnApplyTemplate applies them later.
        /// </summary>
        private void UpdateToolTipAppearance(int offsetX, int offsetY)
        {
            if (_validationTooltip == null)
            {
                _pendingUpdate = true;
                _pendingToolTipOffsetX = offsetX;  // cache for pending invocation
                _pendingToolTipOffsetY = offsetY;  // cache for pending invocation
                DataValidationLayer layer = Parent as DataValidationLayer;
                if (layer != null)
                {
                    layer.Refresh();
                }
                return;
            }
            // A negative offset puts the tooltip's far edge on the pane edge: offsetX -30 with a
            // tooltip 120 wide gives a HorizontalOffset of -150.
            if (offsetX < 0)
                _validationTooltip.HorizontalOffset = offsetX - _validationTooltip.ActualWidth;
            else
                _validationTooltip.HorizontalOffset = offsetX;
            if (offsetY < 0)
                _validationTooltip.VerticalOffset = offsetY - _validationTooltip.ActualHeight;
            else
                _validationTooltip.VerticalOffset = offsetY;
            if (IsEditError)
            {
                // ReadLocalValue sees only values set directly on the indicator, so a Background
                // set by a style still falls back to ERROR_BACKGROUND.
                _validationTooltip.Background = (ReadLocalValue(ValidationErrorIndicator.BackgroundProperty) != DependencyProperty.UnsetValue) ? Background : ERROR_BACKGROUND;
                _validationTooltip.Foreground = (ReadLocalValue(ValidationErrorIndicator.ForegroundProperty) != DependencyProperty.UnsetValue) ? Foreground : ERROR_FOREGROUND;
                _validationTooltip.BorderBrush = (ReadLocalValue(ValidationErrorIndicator.BorderBrushProperty) != DependencyProperty.UnsetValue) ? BorderBrush : ERROR_BORDERBRUSH;
                _validationTooltip.BorderThickness = (ReadLocalValue(ValidationErrorIndicator.BorderThicknessProperty) != DependencyProperty.UnsetValue) ? BorderThickness : ERROR_BORDERTHICKNESS;
            }
            else
            {
                // Input mode ignores the indicator's own brush and thickness properties.
                _validationTooltip.Background = INPUT_BACKGROUND;
                _validationTooltip.Foreground = INPUT_FOREGROUND;
                _validationTooltip.BorderBrush = INPUT_BORDERBRUSH;
                _validationTooltip.BorderThickness = INPUT_BORDERTHICKNESS;
            }
        }

        

        /// <summary>
        /// Leaving an old parent that the indicator is no longer a descendant of deactivates it;
        /// otherwise it is scaled for zoom inside a layer.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        { 
            var oldLayer = oldParent as DataValidationLayer;
            if (oldParent != null && !IsDescendantOf(oldLayer))
            { 
                IsActived = false;
            }
            else
            {
                var layer = Parent as DataValidationLayer;
                if (layer != null)
                {
                    double zoom = layer.Viewport.Spread.LayoutData.Zoom;
                    // The zoom is a factor, for example 1.25, not a percentage. At 1 no transform
                    // is set, and an earlier transform is left in place.
                    if (zoom != 1)
                    {
                        double indicatorSize = (double)FindResource("IndicatorSize");
                        LayoutTransform = new ScaleTransform(zoom, zoom, indicatorSize, 0);
                    }
                }
            }
            base.OnVisualParentChanged(oldParent);
        }

        /// <summary>
        /// Set by OnApplyTemplate from the template part named "ValidationTooltip"; null until
        /// then, or if the part is missing or not a ToolTip.
        /// </summary>
        private ToolTip _validationTooltip = null;
        private bool _pendingUpdate = false; // set when the template is not applied yet
        /// <summary>
        /// Offsets saved by UpdateToolTipAppearance while the tooltip was missing, reset to 0 once
        /// they are replayed.
        /// </summary>
        private int _pendingToolTipOffsetX = 0;
        private int _pendingToolTipOffsetY = 0;

        /// <summary>
        /// The bindings have no source, so they resolve against the DataContext and update again
        /// whenever it changes.
        /// </summary>
        public ValidationErrorIndicator()
        {
            DefaultStyleKey = typeof(ValidationErrorIndicator);
            IsTabStop = false;
            // bind isFocused when layer refresh.
            Binding bind = new Binding("IsFocused");
            SetBinding(IsActivedProperty, bind);
            Binding editErrorBinding = new Binding("IsEditError");
            SetBinding(IsEditErrorProperty, editErrorBinding);
            Binding invalidBinding = new Binding("IsInvalid");
            SetBinding(IsInvalidProperty, invalidBinding);
        }

        public override void OnApplyTemplate()
        {
            this._validationTooltip = GetTemplateChild("ValidationTooltip") as ToolTip;
            // fix tooltip show position when tooltip placement set right
            if (this._validationTooltip != null && this._validationTooltip.Placement == System.Windows.Controls.Primitives.PlacementMode.Right && SystemParameters.MenuDropAlignment == true)
            {
                this._validationTooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Left;
            }

            // Replays the appearance update that UpdateToolTipAppearance postponed because the
            // template had not been applied yet.
            if (_pendingUpdate)
            {
                UpdateToolTipAppearance(_pendingToolTipOffsetX, _pendingToolTipOffsetY);
                _pendingUpdate = false;
                _pendingToolTipOffsetX = _pendingToolTipOffsetY = 0;
            }
            base.OnApplyTemplate();

            // The handler is attached on each template application.
            this.Unloaded += ValidationErrorIndicator_Unloaded;
        }

        /// <summary>
        /// Deactivating on unload sets IsActived locally, which replaces the IsFocused binding from
        /// the constructor.
        /// </summary>
        private void ValidationErrorIndicator_Unloaded(object sender, RoutedEventArgs e)
        {
            this.IsActived = false;
        }
    }
}
