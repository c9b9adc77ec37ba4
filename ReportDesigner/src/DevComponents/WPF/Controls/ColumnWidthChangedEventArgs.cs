namespace DevComponents.WPF.Controls
{
  /// <summary>
  /// Provides event data for a <see cref="ColumnDefinition"/> changed event.
  /// </summary>
  public class ColumnWidthChangedEventArgs : ColumnEventArgs
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ColumnWidthChangedEventArgs" /> class.
    /// </summary>
    /// <param name="column"></param>
    /// <param name="oldWidth"></param>
    /// <param name="newWidth"></param>
    public ColumnWidthChangedEventArgs( ColumnDefinition column, double oldWidth, double newWidth ) : base( column )
    {
      // Widths are stored as given; no check is made that they differ.
      OldWidth = oldWidth;
      NewWidth = newWidth;
    }

    /// <summary>
    /// Gets the old width of the column.
    /// </summary>
    /// <value>
    /// The old width.
    /// </value>
    /// <seealso cref="NewWidth" />
    public double OldWidth { get; private set; }
    /// <summary>
    /// Gets the new width of the column.
    /// </summary>
    /// <value>
    /// The new width.
    /// </value>
    /// <seealso cref="OldWidth" />
    public double NewWidth { get; private set; }
  }
}
