using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
  /// <summary>
  /// Represents a panel that can be used to represent an <see cref="AdvTabularControl"/> column presenter
  /// as items on a <see cref="Canvas"/>.
  /// </summary>
  /// <seealso cref="System.Windows.Controls.Canvas" />
  [DesignTimeVisible(false)]
  public class ColumnsPresenterPanel : Canvas
  {
    #region Private

    private ColumnsPresenter _ColumnsPresenter;
    private PinnedColumnsSeparator _LeftPinSeparator;
    private PinnedColumnsSeparator _RightPinSeparator;

    #endregion

    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="ColumnsPresenterPanel"/> class.
    /// </summary>
    public ColumnsPresenterPanel()
    {
      // Column headers scrolled under the pinned areas or past the viewport are drawn outside
      // their slots, so clipping keeps them inside the panel.
      ClipToBounds = true;
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized" /> event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized" /> is set to true internally.
    /// </summary>
    /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs" /> that contains the event data.</param>
    protected override void OnInitialized( EventArgs e )
    {
      base.OnInitialized( e );
      // The panel is only useful as the items host of a ColumnsPresenter; hosted anywhere else it
      // subscribes to nothing and finds no separators.
      _ColumnsPresenter = ItemsControl.GetItemsOwner( this ) as ColumnsPresenter;
      if ( _ColumnsPresenter == null )
      {
        return;
      }
      _ColumnsPresenter.AddHandler( ColumnPresenter.PinChangedEvent, new RoutedEventHandler( HandleColumnPinChanged ) );
      if ( _ColumnsPresenter.ColumnScroll != null )
      {
        _ColumnsPresenter.ColumnScroll.ScrollChanged += HandleScrollChanged;
      }
      if ( _ColumnsPresenter.ColumnDefinitions != null )
      {
        // Passing null as the old collection only subscribes to the current definitions; no
        // earlier handlers exist to remove at this point.
        NotifyColumnDefinitionsChanged( null, _ColumnsPresenter.ColumnDefinitions );
      }
      EnsureColumnPinSeparators();
    }

    #endregion

    #region Layout

    /// <summary>
    /// Provides the behavior for the Measure pass of Silverlight layout. Classes can override this method to define their own Measure pass behavior.
    /// </summary>
    /// <param name="availableSize">The available size that has been given by the parent. Child elements can decide amongst themselves how to distribute this in the event that they don't know their size yet.</param>
    /// <returns>The size that this <see cref="T:System.Windows.UIElement" /> determined it needs during layout, based on its calculations of child element sizes.</returns>
    protected override Size MeasureOverride( Size availableSize )
    {
      int nextAlternationIndex = 0;
      // An alternation count of 0 or 1 means no alternation, so every column has its
      // AlternationIndex cleared below.
      int alternationCount     = _ColumnsPresenter.ColumnDefinitions != null ? _ColumnsPresenter.ColumnDefinitions.AlternationCount : 0;

      double totalWidth  = 0d;
      double totalHeight = 0d;

      double maxHeaderHeight = 0d;

      foreach ( var column in InternalChildren.OfType<ColumnPresenter>() )
      {
        if ( column.Visibility == Visibility.Collapsed )
        {
          continue;
        }
        MeasureColumn( column, availableSize.Height );
        totalHeight = Math.Max( column.DesiredSize.Height, totalHeight );
        maxHeaderHeight = Math.Max( column.HeaderHeight, maxHeaderHeight );

        // A fixed pixel width wins over the measured size; NaN marks a column whose width comes
        // from its content.
        if ( !double.IsNaN( column.ColumnDefinition.PixelWidth ) )
        {
          totalWidth += column.ColumnDefinition.PixelWidth;
        }
        else
        {
          totalWidth += column.DesiredSize.Width;
        }

        if ( alternationCount > 1 )
        {
          // Indices cycle through 0 to alternationCount - 1 over visible columns only, so
          // collapsed columns do not break the pattern. With a count of 3 the visible columns get
          // 0, 1, 2, 0, 1.
          column.AlternationIndex = nextAlternationIndex++;
          if ( nextAlternationIndex >= alternationCount )
          {
            nextAlternationIndex = 0;
          }
        }
        else
        {
          column.ClearValue( ColumnPresenter.AlternationIndexProperty );
        }
      }

      // The tallest header is pushed to the presenter so that all headers can share one height.
      _ColumnsPresenter.HeaderHeight = maxHeaderHeight;
      if ( _LeftPinSeparator != null )
      {
        // Separator widths are stored on the definitions here because ArrangeOverride reads them
        // back from there rather than from the separators.
        _LeftPinSeparator.Measure( new Size( double.PositiveInfinity, double.PositiveInfinity ) );
        totalWidth += _LeftPinSeparator.DesiredSize.Width;
        _ColumnsPresenter.ColumnDefinitions.LeftPinSeparatorWidth = _LeftPinSeparator.DesiredSize.Width;
      }

      if ( _RightPinSeparator != null )
      {
        _RightPinSeparator.Measure( new Size( double.PositiveInfinity, double.PositiveInfinity ) );
        totalWidth += _RightPinSeparator.DesiredSize.Width;
        _ColumnsPresenter.ColumnDefinitions.RightPinSeparatorWidth = _RightPinSeparator.DesiredSize.Width;
      }

      // The desired width is capped at a finite available width; any overflow is handled by
      // scrolling and clipping in ArrangeOverride.
      if ( !double.IsPositiveInfinity( availableSize.Width ) && availableSize.Width < totalWidth )
      {
        totalWidth = availableSize.Width;
      }

      return new Size( totalWidth, totalHeight );
    }

    /// <summary>
    /// Measures the column.
    /// </summary>
    /// <param name="column">The column.</param>
    /// <param name="measureHeight">Height of the measure.</param>
    private void MeasureColumn( ColumnPresenter column, double measureHeight )
    {
      double width         = column.ColumnDefinition.PixelWidth;
      bool   autoSizing    = column.ColumnDefinition.IsAutoSizing;
      // Auto-sizing and NaN-width columns are measured unconstrained so that their full content
      // width is reported.
      double measureWidth  = autoSizing || double.IsNaN( width ) ? double.PositiveInfinity : width;
      column.Measure( new Size( measureWidth, measureHeight ) );
      if ( !autoSizing )
      {
        return;
      }
      // Only auto-sizing columns report their measured width back to the definition.
      column.ColumnDefinition.RegisterWidthForAutoSize( column.DesiredSize.Width );
    }

    /// <summary>
    /// Gets the height of the viewport pixels.
    /// </summary>
    /// <returns></returns>
    private double GetViewportHeightPixels()
    {
      double usableHeight = 0d;
      var    owner        = this.GetVisualParent<AdvTabularControl>( null, true );
      if ( owner != null )
      {
        var panel = owner.ItemsHost as AdvTabularControlPanel;
        if ( panel != null )
        {
          usableHeight = panel.AvailableHeight;
        }
      }
      // Zero means no owning panel value was found, so the scroll viewer's usable height is used
      // instead.
      if ( usableHeight == 0d )
      {
        usableHeight = _ColumnsPresenter.ColumnScroll.UsableActualHeight();
      }

      return usableHeight;
    }

    /// <summary>
    /// Gets the width of the viewport pixels.
    /// </summary>
    /// <returns></returns>
    private double GetViewportWidthPixels()
    {
      double usableWidth = 0d;
      var    owner       = this.GetVisualParent<AdvTabularControl>( null, true );
      if ( owner != null )
      {
        var panel = owner.ItemsHost as AdvTabularControlPanel;
        if ( panel != null )
        {
          usableWidth = panel.AvailableWidth;
        }
      }

      // Zero means no owning panel value was found, so the scroll viewer's usable width is used
      // instead.
      if ( usableWidth == 0d )
      {
        usableWidth = _ColumnsPresenter.ColumnScroll.UsableActualWidth();
      }

      return usableWidth;
    }

    /// <summary>
    /// Arranges the column presenters.
    /// </summary>
    /// <param name="finalSize">Size of the final.</param>
    /// <returns></returns>
    protected override Size ArrangeOverride( Size finalSize )
    {
      // The order of the steps matters. Right-pinned columns are placed from the right edge first
      // to find pinnedRightLeft, then left-pinned ones from 0 to find maxWidth, and the scrollable
      // columns are clipped between those two bounds.
      var columnPresenters = InternalChildren.OfType<ColumnPresenter>().ToList();

      var layoutRect = new Rect( 0d, 0d, 0d, finalSize.Height );

      double maxWidth        = 0d;
      double pinnedRightLeft = finalSize.Width;
      double scrollableMinLeft = double.MinValue;
      // Walking the right-pinned columns in reverse places the last one at the right edge and
      // works leftward, keeping their visual order.
      foreach ( var column in columnPresenters.Where( c => c.ColumnDefinition.Pin == ColumnPin.Right ).Reverse() )
      {
        column.ClearValue( ClipProperty );
  
        if ( scrollableMinLeft == double.MinValue )
        {
          // The right edge is the presenter's desired width less the part of the scroll viewer not
          // used by the viewport, such as a vertical scrollbar. For example 500 - (500 - 483) =
          // 483.
          scrollableMinLeft = _ColumnsPresenter.DesiredSize.Width;
          scrollableMinLeft -= ( _ColumnsPresenter.ColumnScroll.ActualWidth - GetViewportWidthPixels() );
          layoutRect.X = scrollableMinLeft;
        }
        layoutRect.Width = double.IsNaN( column.ColumnDefinition.PixelWidth ) ? column.DesiredSize.Width : column.ColumnDefinition.PixelWidth;
        layoutRect.X -= layoutRect.Width;
        column.Arrange( layoutRect );
        pinnedRightLeft = layoutRect.X;
      }

      // need to determine the height of the columns scroll area as the right pin separator should only extend that length
      double viewportHeight = 0d;

      if ( _RightPinSeparator != null )
      {
        layoutRect.X -= _ColumnsPresenter.ColumnDefinitions.RightPinSeparatorWidth;
        _RightPinSeparator.RenderTransform = new TranslateTransform( layoutRect.X, 0d );
        viewportHeight = finalSize.Height - ( _ColumnsPresenter.ColumnScroll.ActualHeight - GetViewportHeightPixels() );
        // The clip is limited to the viewport height so the separator does not reach into the
        // horizontal scrollbar area; its X range of -10 to 90 leaves room for a separator drawn
        // around its origin.
        _RightPinSeparator.Clip = new RectangleGeometry( new Rect( -10, 0d, 100, viewportHeight ) );
        pinnedRightLeft = layoutRect.X;
      }

      layoutRect.X = 0d;
      foreach ( var column in columnPresenters.Where( c => c.ColumnDefinition.Pin == ColumnPin.Left ) )
      {
        column.ClearValue( ClipProperty );
        layoutRect.Width = double.IsNaN( column.ColumnDefinition.PixelWidth ) ? column.DesiredSize.Width : column.ColumnDefinition.PixelWidth;
        column.Arrange( layoutRect );
        layoutRect.X += layoutRect.Width;
        maxWidth =  layoutRect.X;
      }

      if ( _LeftPinSeparator != null )
      {
        _LeftPinSeparator.RenderTransform = new TranslateTransform( layoutRect.X, 0d );
        // The viewport height is computed once and shared when both separators are present.
        if ( viewportHeight == 0d )
        {
          viewportHeight = finalSize.Height - ( _ColumnsPresenter.ColumnScroll.ActualHeight - GetViewportHeightPixels() );
        }
        _LeftPinSeparator.Clip = new RectangleGeometry( new Rect( -10, 0d, 100, viewportHeight ) );
        layoutRect.X += _ColumnsPresenter.ColumnDefinitions.LeftPinSeparatorWidth;
        maxWidth = layoutRect.X;
      }

      // Only scrollable columns are shifted by the horizontal offset; pinned columns stay put.
      double horizontalOffset = _ColumnsPresenter == null || _ColumnsPresenter.ColumnScroll == null ? 0d : _ColumnsPresenter.ColumnScroll.HorizontalOffset;
      layoutRect.X -= horizontalOffset;

      var scrollableColumns = columnPresenters.Where( c => c.ColumnDefinition.Pin == ColumnPin.NotPinned );
      ColumnPresenter lastScrollableColumn = null;
      // The last scrollable column is tracked only when right-pinned columns take space, so it can
      // be stretched up to them.
      if ( pinnedRightLeft < finalSize.Width )
      {
        lastScrollableColumn = scrollableColumns.LastOrDefault();
      }

      foreach ( var column in scrollableColumns )
      {
        double width = 0d;
        if ( column.ColumnDefinition.Visibility != Visibility.Collapsed )
        {
          width = column.ColumnDefinition.PixelWidth;
          if ( double.IsNaN( width ) )
          {
            width = column.DesiredSize.Width;
          }
        }

        if ( width == 0d )
        {
          // do this so that HitTest will return the parent column presenter
          column.Measure( Size.Empty );
          continue;
        }

        layoutRect.Width = width;

        var clipRect = new Rect( 0d, 0d, width, layoutRect.Height );

        // pinnedRightLeft stays below scrollableMinLeft only when right-pinned content exists.
        if ( pinnedRightLeft < scrollableMinLeft )
        {
          if ( layoutRect.X + width > pinnedRightLeft )
            clipRect.Width = Math.Max( 0, ( pinnedRightLeft - layoutRect.X ) );
          else if ( column == lastScrollableColumn ) 
          {
            // When the last scrollable column ends short of the right-pinned area, it is widened
            // to fill the gap.
            layoutRect.Width = Math.Max( 0, pinnedRightLeft - layoutRect.X );
            clipRect.Width = layoutRect.Width;
          }
        }

        if ( maxWidth > 0d && layoutRect.X < maxWidth ) 
        {
          // A column scrolled under the left-pinned area has its left part clipped, so it shows
          // only to the right of maxWidth.
          clipRect.X = maxWidth - layoutRect.Left;
          clipRect.Width = Math.Max( 0, clipRect.Width - clipRect.X );
        }

        // A clip is set only when something is actually cut off; otherwise any old clip is
        // cleared.
        if ( clipRect.X > 0d || clipRect.Width < layoutRect.Width )
          column.Clip = new RectangleGeometry( clipRect );
        else
          column.ClearValue( ClipProperty );

        column.Arrange( layoutRect );
        layoutRect.X += layoutRect.Width;
      }

      return finalSize;
    }

    /// <summary>
    /// Notifies the column definitions changed.
    /// </summary>
    /// <param name="oldDefinitions">The old definitions.</param>
    /// <param name="newDefinitions">The new definitions.</param>
    internal void NotifyColumnDefinitionsChanged( ColumnDefinitionCollection oldDefinitions, ColumnDefinitionCollection newDefinitions )
    {
      // Handlers are removed from the old collection so a replaced collection no longer triggers
      // layout on this panel.
      if ( oldDefinitions != null )
      {
        oldDefinitions.ColumnPixelWidthChanged -= HandleColumnPixelWidthChanged;
        oldDefinitions.PropertyChanged -= HandleColumnDefinitionsPropertyChanged;
      }

      if ( newDefinitions == null )
      {
        return;
      }

      newDefinitions.ColumnPixelWidthChanged += HandleColumnPixelWidthChanged;
      newDefinitions.PropertyChanged += HandleColumnDefinitionsPropertyChanged;
    }

    /// <summary>
    /// Handles changes to a column definitions collection properties changes.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">An <see cref="T:System.Windows.DependencyPropertyChangedEventArgs" /> that contains the event data.</param>
    private void HandleColumnDefinitionsPropertyChanged(  object sender, DependencyPropertyChangedEventArgs e  )
    {
      // Only AlternationCount affects this panel, because alternation indices are assigned during
      // measure.
      if ( e.Property != ColumnDefinitionCollection.AlternationCountProperty )
      {
        return;
      }
      InvalidateMeasure();
    }

    /// <summary>
    /// Handles columns changes to a column width.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="ColumnEventArgs" /> instance containing the event data.</param>
    private void HandleColumnPixelWidthChanged( object sender, ColumnEventArgs e )
    {
      // Width changes made before loading are ignored; the first layout pass will pick them up.
      if ( !IsLoaded )
      {
        return;
      }
      InvalidateMeasure();
    }

    /// <summary>
    /// Handles the column scroll changed.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="ScrollChangedEventArgs" /> instance containing the event data.</param>
    private void HandleScrollChanged( object sender, ScrollChangedEventArgs e )
    {
      // Scroll events that bubble up from nested scroll viewers are ignored, and so are
      // vertical-only changes, since only horizontal position and viewport width affect arrange.
      if (e.OriginalSource != _ColumnsPresenter.ColumnScroll || ( e.HorizontalChange == 0d && e.ViewportWidthChange == 0d ) )
      {
        return;
      }
      InvalidateArrange();
    }

    /// <summary>
    /// Handles the column pin changed.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void HandleColumnPinChanged( object sender, RoutedEventArgs e )
    {
      // Separators are updated before measuring because MeasureOverride includes their widths.
      EnsureColumnPinSeparators();
      InvalidateMeasure();
    }

    /// <summary>
    /// Ensures the pin column separators exist and are shown or hidden depending on the pin state.
    /// </summary>
    private void EnsureColumnPinSeparators()
    {
      if ( _ColumnsPresenter == null || _ColumnsPresenter.ColumnDefinitions == null )
      {
        return;
      }

      var gridLineVisibility = _ColumnsPresenter.ColumnDefinitions.ShowGridLines ? Visibility.Visible : Visibility.Collapsed;
      foreach ( var column in _ColumnsPresenter.ColumnDefinitions )
      {
        column.GridLineVisibility =  gridLineVisibility;
      }

      var leftPinColumns = _ColumnsPresenter.ColumnDefinitions.Where( c => c.Pin == ColumnPin.Left );
      var rightPinColumns = _ColumnsPresenter.ColumnDefinitions.Where( c => c.Pin == ColumnPin.Right );
      bool leftColumns = leftPinColumns.HasItems();
      bool rightColumns = rightPinColumns.HasItems();
      // Separators are looked up once inside the owning control's visual tree and then cached; if
      // there is no owner they stay null.
      if ( ( leftColumns || rightColumns ) && ( _LeftPinSeparator == null || _RightPinSeparator == null ) )
      {
        var owner = _ColumnsPresenter.GetVisualParent<AdvTabularControl>( null, true );
        if ( owner != null )
        {
          var seps = owner.GetVisuals<PinnedColumnsSeparator>();

          _LeftPinSeparator = seps.Where( p => p.Pin == ColumnPin.Left ).FirstOrDefault();
          _RightPinSeparator = seps.Where( p => p.Pin == ColumnPin.Right ).FirstOrDefault();
        }
      }
      if ( _RightPinSeparator != null ) _RightPinSeparator.Visibility = rightColumns ? Visibility.Visible : Visibility.Collapsed;
      if ( _LeftPinSeparator != null ) _LeftPinSeparator.Visibility = leftColumns ? Visibility.Visible : Visibility.Collapsed;
      if ( leftColumns && gridLineVisibility == Visibility.Visible )
      {
        // The last left-pinned column's grid line is hidden, not collapsed, so the separator
        // stands in for it while the layout space is kept.
        leftPinColumns.Last().GridLineVisibility = Visibility.Hidden;
      }
    }
    #endregion
  }
}
