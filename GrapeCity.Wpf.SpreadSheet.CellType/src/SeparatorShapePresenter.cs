/*
 * Presents a separator as one filled shape: a rectangle, an ellipse, or a geometry scaled inside a
 * Viewbox. Dependency properties hold the shape kind, its width and height, and the geometry, and
 * their change callbacks resize or replace the single current element held in the separator field.
 * When the shape is replaced, the presenter is removed from the owner control's render elements,
 * the new element is set up, and the presenter is added back, after which CreateChildElements
 * hands out the new element. The fill comes from Foreground, or from the owner's
 * DisabledForeground while the owner is disabled. GetAppropriateSize falls back to the shape size
 * plus margins and insets whenever a preferred dimension is NaN.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

/// <summary>
/// Represents a separator cell type which is element used to provide visual separation between ComboBox items.
/// </summary>
/// <include file='CellTypes.xml' path='CellTypes/CellType[@name="Separator"]/*'/>
internal class SeparatorShapePresenter : CharBoxBase
{
    #region Static Members
    /// <summary>
    /// Identifies the <see cref="SeparatorShape"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty SeparatorShapeProperty = DependencyProperty.Register("SeparatorShape", typeof(SeparatorShapeKind), typeof(SeparatorShapePresenter), new PropertyMetadata(SeparatorShapeKind.Line, new PropertyChangedCallback(OnSeparatorShapePropertyChanged)), new ValidateValueCallback(IsValidSeparatorShape));

    /// <summary>
    /// A change of kind goes to OnSeparatorShapeChanged, which reads SeparatorShape again itself,
    /// picks the matching element and installs it.
    /// </summary>
    private static void OnSeparatorShapePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
        SeparatorShapePresenter separator = dependencyObject as SeparatorShapePresenter;
        if (separator != null)
        {
            SeparatorShapeKind newValue = (SeparatorShapeKind)e.NewValue;

            separator.OnSeparatorShapeChanged();
        }
    }

    /// <summary>
    /// Identifies the <see cref="SeparatorShapeWidth"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty SeparatorShapeWidthProperty = DependencyProperty.Register("SeparatorShapeWidth",
                                                        typeof(double), typeof(SeparatorShapePresenter), new FrameworkPropertyMetadata(6.0, new PropertyChangedCallback(OnSeparatorShapeWidthPropertyChanged)), new ValidateValueCallback(IsValidSeparatorShapeWidth));

    /// <summary>
    /// Resizes the current element in place without replacing it, and does nothing when no element
    /// exists, for example with the Geometry kind and no Geometry. Only an automatic (NaN)
    /// preferred dimension makes GetAppropriateSize depend on this value, so only then is the
    /// owner's content re-arranged.
    /// </summary>
    private static void OnSeparatorShapeWidthPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
        SeparatorShapePresenter separator = dependencyObject as SeparatorShapePresenter;
        if (separator != null && separator.separator != null)
        {
            double newValue = (double)e.NewValue;
            separator.separator.Width = newValue;

            if (double.IsNaN(separator.PreferredWidth) || double.IsNaN(separator.PreferredHeight))
            {
                if (separator.OwnerControl != null && separator.OwnerControl.Content != null)
                {
                    separator.OwnerControl.Content.InvalidateArrange();
                }
            }
        }
    }

    /// <summary>
    /// Identifies the <see cref="SeparatorShapeHeight"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty SeparatorShapeHeightProperty = DependencyProperty.Register("SeparatorShapeHeight",
                                                       typeof(double), typeof(SeparatorShapePresenter), new FrameworkPropertyMetadata(3.0, new PropertyChangedCallback(OnSeparatorShapeHeightPropertyChanged)), new ValidateValueCallback(IsValidSeparatorShapeHeight));

    /// <summary>
    /// Mirrors the width callback: the current element's Height follows the new value, and the
    /// owner's content is re-arranged only while a preferred dimension is automatic.
    /// </summary>
    private static void OnSeparatorShapeHeightPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
        SeparatorShapePresenter separator = dependencyObject as SeparatorShapePresenter;
        if (separator != null && separator.separator != null)
        {
            double newValue = (double)e.NewValue;
            separator.separator.Height = newValue;

            if (double.IsNaN(separator.PreferredWidth) || double.IsNaN(separator.PreferredHeight))
            {
                if (separator.OwnerControl != null && separator.OwnerControl.Content != null)
                {
                    separator.OwnerControl.Content.InvalidateArrange();
                }
            }
        }
    }

    /// <summary>
    /// Identifies the <see cref="Geometry"/> dependency property.
    /// </summary>
    /// <remarks>The <see cref="SeparatorShapeKind.Geometry"/> field of the <see cref="SeparatorShapeProperty"/> should be set to use this property.</remarks>
    public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register("Geometry",
                                                            typeof(Geometry), typeof(SeparatorShapePresenter), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnGeometryPropertyChanged)));

    /// <summary>
    /// Runs shape selection again, so with the Geometry kind a new geometry is pushed into the
    /// path, and a null geometry leaves no element at all.
    /// </summary>
    static void OnGeometryPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
        SeparatorShapePresenter separator = dependencyObject as SeparatorShapePresenter;
        if (separator != null)
        {
            separator.OnSeparatorShapeChanged();
        }
    }
    #endregion //Static Members

    #region Ctor
    /// <summary>
    /// The ellipse and the Viewbox with its path are created only the first time their kind is
    /// chosen and are reused afterwards, while the rectangle exists from construction as the Line
    /// element.
    /// </summary>
    private Ellipse ellipse;
    private Viewbox viewbox;
    /// <summary>
    /// Whichever of the rectangle, ellipse or Viewbox is currently shown, or null when the Geometry
    /// kind has no Geometry to draw.
    /// </summary>
    private FrameworkElement separator;
    private Path path2;
    private Rectangle rect = new Rectangle();

    /// <summary>
    /// Initializes a new instance of the <see cref="SeparatorShapePresenter"/> class.
    /// </summary>
    public SeparatorShapePresenter()
        : base()
    {
        // The default Line element takes the registered default size, 6 by 3, is centred and is
        // filled with Foreground, before any callback has run.
        this.rect.Width = SeparatorShapeWidth;
        this.rect.Height = SeparatorShapeHeight;
        this.rect.HorizontalAlignment = HorizontalAlignment.Center;
        this.rect.VerticalAlignment = VerticalAlignment.Center;
        this.rect.Fill = this.Foreground;

        // The rectangle is installed directly because the property keeps its Line default, so no
        // change callback runs here to install it.
        this.separator = this.rect;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SeparatorShapePresenter"/> class.
    /// </summary>
    /// <param name="shape">The <see cref="SeparatorShapeKind"/> associated with this <see cref="SeparatorShapePresenter"/>.</param>
    public SeparatorShapePresenter(SeparatorShapeKind shape)
        : this()
    {
        // WPF only raises the change callback when the value actually differs, so passing Line
        // keeps the rectangle that the chained constructor installed.
        this.SeparatorShape = shape;
    }
    #endregion //Ctor

    #region Public Instance Members

    #region SeparatorShape
    /// <summary>
    /// Gets or sets the separator's shape.
    /// </summary>
    /// <value>An<see cref="SeparatorShapeKind"/>. The default value is <see cref="SeparatorShapeKind.Line" />.</value>
    /// <include file='CellTypes.xml' path='CellTypes/CellType[@name="Separator"]/Property[@name="SeparatorShape"]/*'/>
    public SeparatorShapeKind SeparatorShape
    {
        get { return (SeparatorShapeKind)GetValue(SeparatorShapeProperty); }
        set { SetValue(SeparatorShapeProperty, value); }
    }
    #endregion

    #region SeparatorShapeWidth
    /// <summary>
    /// Gets or sets the width of the separator shape.
    /// </summary>
    /// <value>Width of the separator shape. The default value is 6.0.</value>
    /// <include file='CellTypes.xml' path='CellTypes/CellType[@name="Separator"]/Property[@name="SeparatorShapeWidth"]/*'/>
    public double SeparatorShapeWidth
    {
        get { return (double)GetValue(SeparatorShapeWidthProperty); }
        set { SetValue(SeparatorShapeWidthProperty, value); }
    }
    #endregion

    #region SeparatorShapeHeight
    /// <summary>
    /// Gets or sets the height of the separator shape.
    /// </summary>
    /// <value>Height of the separator shape. The default value is 3.0.</value>
    /// <include file='CellTypes.xml' path='CellTypes/CellType[@name="Separator"]/Property[@name="SeparatorShapeHeight"]/*'/>
    public double SeparatorShapeHeight
    {
        get { return (double)GetValue(SeparatorShapeHeightProperty); }
        set { SetValue(SeparatorShapeHeightProperty, value); }
    }
    #endregion

    #region Geometry
    /// <summary>
    /// Gets or sets the geometry for the separator.
    /// </summary>
    /// <value>Geometry for the separator. The default value is null.</value>
    /// <include file='CellTypes.xml' path='CellTypes/CellType[@name="Separator"]/Property[@name="Geometry"]/*'/>
    [Browsable(false)]
    public Geometry Geometry
    {
        get { return (Geometry)GetValue(GeometryProperty); }
        set { SetValue(GeometryProperty, value); }
    }
    #endregion

    #region Not Public Methods

    #region Clone
    /// <summary>
    /// A fresh presenter starts at the registered defaults, and CloneProps then copies only the
    /// values that differ from them.
    /// </summary>
    internal override CharBoxBase Clone()
    {
        SeparatorShapePresenter shape = new SeparatorShapePresenter();

        this.CloneProps(shape);

        return shape;
    }

    /// <summary>
    /// Only values that differ from the registered defaults (Line, 6.0, 3.0) are copied, so the
    /// target keeps its own defaults otherwise. Geometry is copied when it is set.
    /// </summary>
    internal override void CloneProps(CharBoxBase target)
    {
        base.CloneProps(target);

        SeparatorShapePresenter ct = target as SeparatorShapePresenter;

        // Geometry is copied before SeparatorShape so that when the target's kind becomes
        // Geometry, its callback already finds a geometry and builds the Viewbox instead of ending
        // with no element.
        if (this.Geometry != null)
        {
            ct.Geometry = this.Geometry;
        }

        if (this.SeparatorShape != SeparatorShapeKind.Line)
        {
            ct.SeparatorShape = this.SeparatorShape;
        }

        if (this.SeparatorShapeWidth != 6.0)
        {
            ct.SeparatorShapeWidth = this.SeparatorShapeWidth;
        }

        if (this.SeparatorShapeHeight != 3.0)
        {
            ct.SeparatorShapeHeight = this.SeparatorShapeHeight;
        }
    }
    #endregion //Clone

    /// <summary>
    /// The current element is the only child, and its brush is refreshed before it is handed out.
    /// With no element, an empty array is returned.
    /// </summary>
    internal override FrameworkElement[] CreateChildElements()
    {
        if (this.separator != null)
        {
            this.UpdateBrush();
            return new FrameworkElement[] { this.separator };
        }
        else
        {
            return new FrameworkElement[0];
        }
    }

    /// <summary>
    /// The base call computes ContentBounds, and the element is then arranged into that whole
    /// rectangle.
    /// </summary>
    internal override void ArrangeContent(Rect rect)
    {
        base.ArrangeContent(rect);

        Rect childRect = this.ContentBounds;
        if (this.separator != null)
        {
            this.separator.Arrange(childRect);

            // The clip limits the Viewbox's drawing to a rectangle of the content bounds' size
            // anchored at its own origin.
            if (this.separator == this.viewbox)
            {
                this.viewbox.Clip = new RectangleGeometry
                {
                    Rect = new Rect(0, 0, childRect.Width, childRect.Height)
                };
            }
        }
    }

    /// <summary>
    /// A dimension is computed only when its preferred value is NaN. For example, a width of 6 with
    /// margins of 1 and 1 and insets of 0.5 and 0.25 gives 8.75, which is rounded up to 9.
    /// </summary>
    internal override Size GetAppropriateSize(Size availableSize)
    {
        double preferredWidth = this.PreferredWidth;
        double preferredHeight = this.PreferredHeight;

        Thickness insets = this.Insets;

        if (double.IsNaN(preferredWidth))
        {
            preferredWidth = this.SeparatorShapeWidth + this.ContentMargins.Left + this.ContentMargins.Right + insets.Left + insets.Right;
            preferredWidth = Math.Ceiling(preferredWidth);
        }

        if (double.IsNaN(preferredHeight))
        {
            preferredHeight = this.SeparatorShapeHeight + this.ContentMargins.Top + this.ContentMargins.Bottom + insets.Top + insets.Bottom;

            // Height has a floor taken from the owner control's measured height scaled by
            // MinHeightFactor, plus the same margins and insets. For example, if that product is
            // 10 and the extras add 4, a 3-high shape still yields 14 rather than 7.
            double minHeight = ControlMeasure.MeasureControl(this.OwnerControl).Height * MinHeightFactor + this.ContentMargins.Top + this.ContentMargins.Bottom + insets.Top + insets.Bottom;
            preferredHeight = Math.Max(minHeight, preferredHeight);
            preferredHeight = Math.Ceiling(preferredHeight);
        }

        Size size = new Size(preferredWidth, preferredHeight);

        return size;
    }

    /// <summary>
    /// Enabling or disabling switches the fill between Foreground and DisabledForeground, which
    /// UpdateBrush decides.
    /// </summary>
    internal override void OnIsEnabledChanged()
    {
        base.OnIsEnabledChanged();

        if (this.separator != null)
        {
            UpdateBrush();
        }
    }

    /// <summary>
    /// A new disabled brush only matters for the fill, so the current element is simply repainted.
    /// </summary>
    internal override void OnDisabledForegroundChanged()
    {
        if (this.separator != null)
        {
            UpdateBrush();
        }
    }

    /// <summary>
    /// The element always has a fixed width from SeparatorShapeWidth, so Stretch is mapped to
    /// Center, and every other alignment is copied as given.
    /// </summary>
    internal override void OnHorizontalAlignmentChanged()
    {
        base.OnHorizontalAlignmentChanged();

        if (this.separator != null)
        {
            if (this.HorizontalAlignment == HorizontalAlignment.Stretch)
            {
                this.separator.HorizontalAlignment = HorizontalAlignment.Center;
            }
            else
            {
                this.separator.HorizontalAlignment = this.HorizontalAlignment;
            }
        }
    }

    /// <summary>
    /// UpdateBrush checks for a missing element itself, so no guard is needed here.
    /// </summary>
    internal override void OnForegroundChanged()
    {
        UpdateBrush();
    }

    internal override void OnVerticalAlignmentChanged()
    {
        base.OnVerticalAlignmentChanged();

        if (this.separator != null)
        {
            if (this.VerticalAlignment == VerticalAlignment.Stretch)
            {
                this.separator.VerticalAlignment = VerticalAlignment.Center;
            }
            else
            {
                this.separator.VerticalAlignment = this.VerticalAlignment;
            }
        }
    }
    #endregion //Not Public Methods

    #endregion //Public Instance Members

    #region Private Members
    /// <summary>
    /// Only the element currently shown is repainted. For the Geometry kind the path inside the
    /// Viewbox receives the fill, not the Viewbox itself.
    /// </summary>
    private void UpdateBrush()
    {
        Brush stroke = this.Foreground;

        if (this.OwnerControl != null && !this.OwnerControl.IsEnabled)
        {
            stroke = this.OwnerControl.DisabledForeground;
        }

        if (this.separator != null)
        {
            if (this.separator == this.ellipse)
            {
                this.ellipse.Fill = stroke;
            }
            else if (this.separator == this.rect)
            {
                this.rect.Fill = stroke;
            }
            else if (this.separator == this.viewbox)
            {
                this.path2.Fill = stroke;
            }
        }
    }

    /// <summary>
    /// Line maps to the rectangle, Ellipse to the ellipse, and Geometry to the Viewbox wrapping a
    /// path. Geometry without a geometry, or any kind not matched here, leaves no element.
    /// </summary>
    private void OnSeparatorShapeChanged()
    {
        UIElement oldValue = this.separator;
        SeparatorShapeKind newValue = this.SeparatorShape;

        FrameworkElement newSeparator = null;

        if (newValue == SeparatorShapeKind.Line)
        {
            newSeparator = this.rect;
        }
        else if (newValue == SeparatorShapeKind.Ellipse)
        {
            if (this.ellipse == null)
            {
                this.ellipse = new Ellipse();
            }
            newSeparator = this.ellipse;
        }
        else if (newValue == SeparatorShapeKind.Geometry)
        {
            if (this.Geometry != null)
            {
                if (this.path2 == null)
                {
                    this.path2 = new Path();
                    this.viewbox = new Viewbox();
                    this.viewbox.Child = this.path2;
                    // Fill stretches the geometry to the Viewbox's width and height without
                    // keeping its aspect ratio.
                    this.viewbox.Stretch = Stretch.Fill;
                }

                // The data is assigned every time, so switching from one geometry to another still
                // updates the path even though the element stays the same and the swap block below
                // is skipped.
                this.path2.Data = this.Geometry;
                newSeparator = this.viewbox;
            }
            else
            {
                newSeparator = null;
            }
        }

        // When the element is unchanged, nothing further happens, and the size, alignment and
        // owner registration stay as they are.
        if (oldValue != newSeparator)
        {
            if (this.OwnerControl != null)
            {
                // The presenter is removed from the owner before the field changes and added back
                // afterwards, around the swap.
                this.OwnerControl.RemoveRenderElement(this);
            }

            if (newSeparator != null)
            {
                // The incoming element takes the current shape size and alignment, since a lazily
                // created or reused element may still hold older values.
                newSeparator.Width = this.SeparatorShapeWidth;
                newSeparator.Height = this.SeparatorShapeHeight;
                this.UpdateBrush();
                newSeparator.HorizontalAlignment = this.HorizontalAlignment;
                newSeparator.VerticalAlignment = this.VerticalAlignment;
            }

            this.separator = newSeparator;

            // The fill is refreshed again after the field points at the new element, so the brush
            // reaches the element that is now shown.
            this.OnAppearanceChanged();
            this.UpdateBrush();
            if (this.OwnerControl != null)
            {
                this.OwnerControl.AddRenderElement(this);
            }

            if (this.separator != null)
            {
                // The new element is arranged right away within PreferredBorders so it has a
                // layout before the next pass.
                this.ArrangeContent(this.PreferredBorders);
            }
        }
    }

    /// <summary>
    /// Rejects values that are not defined in SeparatorShapeKind, so the casts in the getter and
    /// the callbacks only ever see defined values.
    /// </summary>
    private static bool IsValidSeparatorShape(object value)
    {
        return GrapeCity.Wpf.SpreadSheet.CellType.Editors.ControlBase.IsValidEnumValue(typeof(SeparatorShapeKind), value);
    }

    private static bool IsValidSeparatorShapeWidth(object value)
    {
        return ValidateSeparatorSize(value);
    }

    private static bool IsValidSeparatorShapeHeight(object value)
    {
        return ValidateSeparatorSize(value);
    }

    /// <summary>
    /// Accepts only boxed doubles that are non-NaN and at least zero, so 0 and positive infinity
    /// pass while -1 and NaN fail, and a failed value makes SetValue throw an ArgumentException.
    /// </summary>
    private static bool ValidateSeparatorSize(object value)
    {
        if (value is double)
        {
            double d = (double)value;
            if (!double.IsNaN(d) && (d >= 0))
            {
                return true;
            }
        }

        return false;
    }
    #endregion //Private Members
}
