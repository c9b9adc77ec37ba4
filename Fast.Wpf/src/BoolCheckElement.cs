/*
 * Draws a checkbox or radio mark by handing its state and geometry to BoolCheckRender.Render, and
 * toggles it on a click, Space or Enter. All visual state lives in dependency properties flagged
 * AffectsRender, so setting any of them repaints. The cell rectangle comes from CellLogicalWidth
 * and CellLogicalHeight scaled by Zoom when both are set, otherwise from RenderSize. The same
 * rectangle feeds drawing, hit testing and click handling, so the clickable area matches what is
 * drawn. Changes to IsChecked, whether from Toggle or a direct set, are reported through
 * IsCheckedChanged.
 */
using System.Windows;
using System.Windows.Media;

namespace Fast.Wpf;

/// <summary>
/// Interactive checkbox/radio drawn through `BoolCheckRender`. Click, Space and Enter toggle it;
/// zoom and cell geometry are supplied by the caller.
/// </summary>
public sealed class BoolCheckElement : FrameworkElement
{
	/// <summary>
	/// The logical cell's origin sits this many units up and to the left of the element, so with a
	/// cell size the drawing starts outside the element's own box.
	/// </summary>
	public const double CellInset = 2;

	/// <summary>
	/// The callback fires only when the value really changes, so setting IsChecked to its current
	/// value raises no IsCheckedChanged.
	/// </summary>
	public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
		nameof(IsChecked),
		typeof(bool),
		typeof(BoolCheckElement),
		new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender,
			static (d, _) =>
			{
				((BoolCheckElement)d).IsCheckedChanged?.Invoke(d, EventArgs.Empty);
			}));

	public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register(
		nameof(IsIndeterminate),
		typeof(bool),
		typeof(BoolCheckElement),
		new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

	public static readonly DependencyProperty IsRadioProperty = DependencyProperty.Register(
		nameof(IsRadio),
		typeof(bool),
		typeof(BoolCheckElement),
		new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

	public static readonly DependencyProperty HAlignProperty = DependencyProperty.Register(
		nameof(HAlign),
		typeof(HAlign),
		typeof(BoolCheckElement),
		new FrameworkPropertyMetadata(HAlign.Center, FrameworkPropertyMetadataOptions.AffectsRender));

	public static readonly DependencyProperty PaddingXProperty = DependencyProperty.Register(
		nameof(PaddingX),
		typeof(double),
		typeof(BoolCheckElement),
		new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));

	public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register(
		nameof(Zoom),
		typeof(double),
		typeof(BoolCheckElement),
		new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.AffectsRender));

	public static readonly DependencyProperty CheckForegroundProperty = DependencyProperty.Register(
		nameof(CheckForeground),
		typeof(Brush),
		typeof(BoolCheckElement),
		new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));

	public static readonly DependencyProperty CheckBorderBrushProperty = DependencyProperty.Register(
		nameof(CheckBorderBrush),
		typeof(Brush),
		typeof(BoolCheckElement),
		new FrameworkPropertyMetadata(Brushes.Gray, FrameworkPropertyMetadataOptions.AffectsRender));

	public static readonly DependencyProperty CheckBackgroundProperty = DependencyProperty.Register(
		nameof(CheckBackground),
		typeof(Brush),
		typeof(BoolCheckElement),
		new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

	public static readonly DependencyProperty CheckHaloBrushProperty = DependencyProperty.Register(
		nameof(CheckHaloBrush),
		typeof(Brush),
		typeof(BoolCheckElement),
		new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

	/// <summary>
	/// Zero means no logical cell. DeviceCellBounds uses the cell size only when both width and
	/// height are above zero.
	/// </summary>
	public static readonly DependencyProperty CellLogicalWidthProperty = DependencyProperty.Register(
		nameof(CellLogicalWidth),
		typeof(double),
		typeof(BoolCheckElement),
		new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));

	public static readonly DependencyProperty CellLogicalHeightProperty = DependencyProperty.Register(
		nameof(CellLogicalHeight),
		typeof(double),
		typeof(BoolCheckElement),
		new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));

	public BoolCheckElement()
	{
		// Focusable lets Space and Enter reach OnKeyDown. The default focus rectangle is removed,
		// leaving focus indication to the halo brush handed to the renderer.
		Focusable = true;
		FocusVisualStyle = null;
		Cursor = System.Windows.Input.Cursors.Hand;
		// Clipping stays off because the cell bounds can start at negative offsets and reach
		// beyond the element.
		ClipToBounds = false;
		SnapsToDevicePixels = true;
		UseLayoutRounding = true;
	}

	public event EventHandler? IsCheckedChanged;

	public bool IsChecked
	{
		get => (bool)GetValue(IsCheckedProperty);
		set => SetValue(IsCheckedProperty, value);
	}

	public bool IsIndeterminate
	{
		get => (bool)GetValue(IsIndeterminateProperty);
		set => SetValue(IsIndeterminateProperty, value);
	}

	public bool IsRadio
	{
		get => (bool)GetValue(IsRadioProperty);
		set => SetValue(IsRadioProperty, value);
	}

	public HAlign HAlign
	{
		get => (HAlign)GetValue(HAlignProperty);
		set => SetValue(HAlignProperty, value);
	}

	/// <summary>Logical horizontal padding passed to `BoolCheckRender`.</summary>
	public double PaddingX
	{
		get => (double)GetValue(PaddingXProperty);
		set => SetValue(PaddingXProperty, value);
	}

	/// <summary>Logical-to-device scale passed to `BoolCheckRender`.</summary>
	public double Zoom
	{
		get => (double)GetValue(ZoomProperty);
		set => SetValue(ZoomProperty, value);
	}

	/// <summary>Mark color.</summary>
	public Brush? CheckForeground
	{
		get => (Brush?)GetValue(CheckForegroundProperty);
		set => SetValue(CheckForegroundProperty, value);
	}

	public Brush? CheckBorderBrush
	{
		get => (Brush?)GetValue(CheckBorderBrushProperty);
		set => SetValue(CheckBorderBrushProperty, value);
	}

	public Brush? CheckBackground
	{
		get => (Brush?)GetValue(CheckBackgroundProperty);
		set => SetValue(CheckBackgroundProperty, value);
	}

	public Brush? CheckHaloBrush
	{
		get => (Brush?)GetValue(CheckHaloBrushProperty);
		set => SetValue(CheckHaloBrushProperty, value);
	}

	/// <summary>
	/// Logical cell width. When zero (standalone use) the <see cref="RenderSize"/> is used instead.
	/// </summary>
	public double CellLogicalWidth
	{
		get => (double)GetValue(CellLogicalWidthProperty);
		set => SetValue(CellLogicalWidthProperty, value);
	}

	public double CellLogicalHeight
	{
		get => (double)GetValue(CellLogicalHeightProperty);
		set => SetValue(CellLogicalHeightProperty, value);
	}

	/// <summary>
	/// A disabled element ignores the call. A radio only ever becomes checked, never unchecked, and
	/// an indeterminate checkbox resolves to checked. Any other checkbox flips, so true becomes
	/// false.
	/// </summary>
	public void Toggle()
	{
		if (!IsEnabled)
			return;
		if (IsRadio)
		{
			// Indeterminate is cleared before IsChecked is set, so IsCheckedChanged handlers
			// already see the final, determinate state.
			IsIndeterminate = false;
			IsChecked = true;
			return;
		}
		if (IsIndeterminate)
		{
			IsIndeterminate = false;
			IsChecked = true;
			return;
		}
		IsChecked = !IsChecked;
	}

	protected override Size MeasureOverride(Size availableSize)
	{
		// With unbounded space the element asks for 16 by 16; otherwise it takes all the space
		// offered.
		var width = double.IsInfinity(availableSize.Width) ? 16 : availableSize.Width;
		var height = double.IsInfinity(availableSize.Height) ? 16 : availableSize.Height;
		return new Size(Math.Max(0, width), Math.Max(0, height));
	}

	protected override void OnRender(DrawingContext dc)
	{
		// A zero or negative zoom is treated as 1, as in the hit-test helpers.
		var z = Zoom > 0 ? Zoom : 1;
		var bounds = DeviceCellBounds(z);
		if (bounds.Width <= 0 || bounds.Height <= 0)
			return;

		// Null brushes fall back to the same gray border and black mark that the properties
		// default to.
		var border = CheckBorderBrush ?? Brushes.Gray;
		var foreground = CheckForeground ?? Brushes.Black;
		BoolCheckRender.Render(dc, bounds, IsChecked, border, foreground, HAlign, PaddingX, z,
			paintCellBackground: true, cellBackground: CheckBackground,
			showIndeterminate: IsIndeterminate, focusHaloBrush: CheckHaloBrush, circular: IsRadio);
	}

	protected override HitTestResult? HitTestCore(PointHitTestParameters hitTestParameters)
	{
		if (!TryGetHitBounds(out var bounds))
			return null;
		// Returning null outside the cell makes those points transparent to hit testing, so clicks
		// there reach whatever lies beneath.
		return bounds.Contains(hitTestParameters.HitPoint)
			? new PointHitTestResult(this, hitTestParameters.HitPoint)
			: null;
	}

	protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
	{
		// Rechecks the press position against the same bounds, then toggles, marks the event
		// handled and takes focus so a later Space or Enter toggles again.
		if (!TryGetHitBounds(out var bounds) || !bounds.Contains(e.GetPosition(this)))
			return;
		Toggle();
		e.Handled = true;
		Focus();
	}

	/// <summary>Space and Enter toggle the check.</summary>
	protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
	{
		if (e.Key is System.Windows.Input.Key.Space or System.Windows.Input.Key.Enter)
		{
			Toggle();
			e.Handled = true;
			return;
		}
		base.OnKeyDown(e);
	}

	/// <summary>
	/// Yields the cell rectangle used for hit testing. It reports false with an empty rect when the
	/// cell has no area, as with a standalone element before layout.
	/// </summary>
	private bool TryGetHitBounds(out Rect bounds)
	{
		var z = Zoom > 0 ? Zoom : 1;
		bounds = DeviceCellBounds(z);
		if (bounds.Width <= 0 || bounds.Height <= 0)
		{
			bounds = default;
			return false;
		}
		// Without a cell size or render size, fall back to the checkbox's own rect.
		if (CellLogicalWidth <= 0 && (RenderSize.Width <= 0 || RenderSize.Height <= 0))
			return TryGetDeviceCheckboxRect(out bounds);
		return true;
	}

	/// <summary>
	/// For example, a 40 by 20 cell at zoom 1.5 gives Rect(-2, -2, 60, 30). A cell with only one
	/// side set uses RenderSize instead.
	/// </summary>
	private Rect DeviceCellBounds(double z)
	{
		// With a logical cell size: origin at (-CellInset, -CellInset), extents scaled by zoom;
		// otherwise the render size.
		return CellLogicalWidth > 0 && CellLogicalHeight > 0
			? new Rect(-CellInset, -CellInset, CellLogicalWidth * z, CellLogicalHeight * z)
			: new Rect(0, 0, RenderSize.Width, RenderSize.Height);
	}

	/// <summary>
	/// Asks BoolCheckRender for the mark's own rectangle inside the cell. It returns false when the
	/// cell has no area or the renderer finds no rectangle.
	/// </summary>
	private bool TryGetDeviceCheckboxRect(out Rect rect)
	{
		var z = Zoom > 0 ? Zoom : 1;
		var bounds = DeviceCellBounds(z);
		rect = default;
		return bounds.Width > 0 && bounds.Height > 0
			&& BoolCheckRender.TryGetVisualRect(bounds, HAlign, PaddingX, z, out rect, true);
	}
}
