/*
 * Turns a spreadsheet Fill into a WPF Brush. Solid and automatic fills become a SolidColorBrush or
 * one of the predefined brushes, linear gradients become a LinearGradientBrush, and hatch patterns
 * become a tiled DrawingBrush that draws a frozen geometry over a background square. ConvertCore
 * resolves every color through the owner's workbook and stores each result in a per-instance LRU
 * cache keyed by the Fill, except for fills that carry a gradient effect. Pattern geometries are
 * built once per pattern index into static arrays that all instances share, so each one is frozen
 * before it is stored. A static CreatePatternBrush overload serves the drawing PatternType enum,
 * takes a scale and a transparency, and keeps its geometry in separate arrays. ClearCache empties
 * only the per-instance brush cache and leaves the static geometry arrays alone.
 */
using System;
using System.Windows;
using System.Windows.Media;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Core;
using Color = System.Windows.Media.Color;
using GradientStop = System.Windows.Media.GradientStop;

namespace GrapeCity.Wpf.SpreadSheet
{
	/// <summary>
	/// Each instance is bound to one BelnoRex, whose workbook supplies colors and gradient effects,
	/// and owns its own brush cache. Geometry is shared statically across instances.
	/// </summary>
	internal class FillToBrushConverter : ConverterBase<Brush, Fill>
	{
		/// <summary>
		/// Length of every static geometry array. The pattern enum value cast to int is used
		/// directly as the index, so each pattern handled here must have a numeric value below 54,
		/// or the array access throws IndexOutOfRangeException.
		/// </summary>
		const int PatternCount = 54;

		/// <summary>
		/// Capacity passed to the LruCache, which bounds how many Fill-to-Brush pairs one converter
		/// keeps at once.
		/// </summary>
		private const int CACHED_SIZE = 32;

		/// <summary>
		/// Holds one frozen GeometryGroup per pattern index at scale 1. It is static, so every
		/// converter instance shares it. Entries are created lazily and are
		/// never removed.
		/// </summary>
		private static GeometryGroup[] _geometryGroups = new GeometryGroup[PatternCount];
		/// <summary>
		/// Holds the scale 1 geometries for the drawing PatternType used by the static overload.
		/// </summary>
		private static GeometryGroup[] _drawingGeometryGroups = new GeometryGroup[PatternCount];
		/// <summary>
		/// Geometry array that the static overload uses for any scale other than exactly 1. It is
		/// allocated on the first such call and is wiped with Array.Clear whenever a call's scale
		/// differs from _unawarenessScale, so entries built for one scale are never read back at
		/// another.
		/// </summary>
		private static GeometryGroup[] _unawarenessGeometryGroups;
		/// <summary>
		/// A call's scale is compared against this value to decide whether a stored entry in
		/// _unawarenessGeometryGroups may be reused, or whether the array must be cleared and the
		/// geometry rebuilt.
		/// </summary>
		private static double _unawarenessScale;
		/// <summary>
		/// The 16 by 16 square that each pattern brush fills with the background color beneath the
		/// pattern. At scale 1, tiles here are at most 8 by 8, so the square covers the whole
		/// viewbox. It is one shared instance, frozen in the static constructor.
		/// </summary>
		private static readonly RectangleGeometry _backgroundPatternGeometry = new RectangleGeometry(new Rect(0, 0, 16, 16));

		/// <summary>
		/// Supplies WorkbookInternal, which is passed to every ToPlatformColor call and used for
		/// the Styles lookup of gradient effects.
		/// </summary>
		private BelnoRex owner;

		/// <summary>
		/// Memo from a Fill to the brush built for it. ConvertCore fills it at the end of a
		/// successful build, and ClearCache empties it.
		/// </summary>
		private LruCache<Fill, Brush> _recentUsedBrushes;

		/// <summary>
		/// Freezes the shared background rectangle once, before any brush can reference it. A
		/// frozen Freezable is read-only and can be shared by many brushes and used across threads
		/// without change tracking.
		/// </summary>
		static FillToBrushConverter()
		{
			_backgroundPatternGeometry.Freeze();
		}

		/// <summary>
		/// The cache starts empty with room for CACHED_SIZE entries. The owner is kept for the
		/// lifetime of the converter.
		/// </summary>
		internal FillToBrushConverter(BelnoRex belnoRex)
		{
			owner = belnoRex;
			_recentUsedBrushes = new LruCache<Fill, Brush>(CACHED_SIZE);
		}

		/// <summary>
		/// Cached brushes keep the colors they were built with. Call this whenever the colors that
		/// ToPlatformColor resolves through the workbook may have changed, so that the next
		/// ConvertCore call rebuilds each brush.
		/// </summary>
		internal void ClearCache()
		{
			_recentUsedBrushes.Clear();
		}

		/// <summary>
		/// Works in three stages. A None pattern returns null at once. A cache hit returns the
		/// stored brush. Otherwise the pattern type picks the build path: solid, linear gradient,
		/// rectangular gradient, or hatch pattern. The result is then cached unless the fill has a
		/// gradient effect. All colors pass through SpreadsheetHelper.ToPlatformColor with the
		/// owner's workbook, so the same Fill can give different colors under different workbooks.
		/// </summary>
		public override Brush ConvertCore(ref Fill fill)
		{
			var patternType = fill.PatternType;

			// This check runs before the cache lookup, so None fills never read from or add to the
			// cache.
			if (patternType == PatternType.None)
				return null;

			Brush brush;
			// The Fill value itself is the key, so any two fills that the cache treats as equal
			// receive the same brush instance.
			if (_recentUsedBrushes.TryGetValue(fill, out brush))
				return brush;

			switch(patternType)
			{
				// Automatic and Solid share one solid-color path. They differ only in what happens
				// when the pattern color is automatic.
				case PatternType.Automatic:
				case PatternType.Solid:
					{
						Color color;
						// For Automatic, the pattern color is used unless it is auto. In that case
						// the background color is used instead. When both are auto, the method
						// returns null before reaching the cache step, so that Fill is evaluated
						// again on every call.
						if (patternType == PatternType.Automatic)
						{
							if (fill.PatternColor.IsAutoColor())
							{
								if (!fill.BackgroundColor.IsAutoColor())
									color = SpreadsheetHelper.ToPlatformColor(fill.BackgroundColor, owner.WorkbookInternal);
								else
									return null;
							}
							else
							{
								color = SpreadsheetHelper.ToPlatformColor(fill.PatternColor, owner.WorkbookInternal);
							}
						}
						else if (fill.PatternColor.IsAutoColor())
							color = SpreadsheetHelper.ToPlatformColor(GrapeCity.Spreadsheet.Color.FromIndexedColor(57), owner.WorkbookInternal);
						else
							color = SpreadsheetHelper.ToPlatformColor(fill.PatternColor, owner.WorkbookInternal);
						// An exact match with White, Black or Transparent reuses the predefined
						// frozen brush from Brushes instead of allocating a new one. Any other
						// value, even one that differs from white only in alpha, gets its own
						// SolidColorBrush.
						if (color == Colors.White)
							brush = Brushes.White;
						else if (color == Colors.Black)
							brush = Brushes.Black;
						else if (color == Colors.Transparent)
							brush = Brushes.Transparent;
						else
							brush = new SolidColorBrush(color);
						break;
					}
				case PatternType.LinearGradient:
					{
						// The gradient definition is looked up in the workbook styles for this
						// fill, not read from the Fill directly. Because gradient fills skip the
						// cache, this lookup runs on every call.
						brush = GetLinearGradientBrush(owner.WorkbookInternal.Styles.GetGradientEffect(fill));
						break;
					}
				case PatternType.RectangularGradient:
					{
						brush = this.RectangularGradient(owner.WorkbookInternal.Styles.GetGradientEffect(fill));
						break;
					}
				// Every remaining pattern type is treated as a hatch pattern. Its foreground and
				// background colors are resolved first, and then the tiled brush is built by the
				// instance CreatePatternBrush.
				default:
					{
						Color patternColor, backgroundColor;
                        // The fallback here depends on IsNoDefinedColor, not IsAutoColor as in the
                        // solid branch. An undefined pattern color becomes indexed color 56, and
                        // an undefined background color becomes indexed color 57.
                        if(fill.PatternColor.IsNoDefinedColor())
                            patternColor = SpreadsheetHelper.ToPlatformColor(GrapeCity.Spreadsheet.Color.FromIndexedColor(56), owner.WorkbookInternal);
						else
							patternColor = SpreadsheetHelper.ToPlatformColor(fill.PatternColor, owner.WorkbookInternal);
                        if(fill.BackgroundColor.IsNoDefinedColor())
                            backgroundColor = SpreadsheetHelper.ToPlatformColor(GrapeCity.Spreadsheet.Color.FromIndexedColor(57), owner.WorkbookInternal);
						else
							backgroundColor = SpreadsheetHelper.ToPlatformColor(fill.BackgroundColor, owner.WorkbookInternal);
						// Returns null for any pattern type that has no geometry case, and that
						// null still reaches the cache step below.
						brush = CreatePatternBrush(patternType, patternColor, backgroundColor);
						break;
					}
			}
			// Fills with a gradient effect are never stored. Each call for such a fill fetches the
			// effect again and builds a fresh brush.
			if (!fill.HasGradientEffect)
				_recentUsedBrushes.Add(fill, brush);
			return brush;
		}

        private Brush RectangularGradient(GradientFillEffect gradientFillEffect)
        {
            return null;
        }

		/// <summary>
		/// Copies each gradient stop into a GradientStopCollection in the effect's own order,
		/// converting its color through the workbook and keeping its position. The effect's Degree
		/// then decides the start and end points. The brush keeps the default relative mapping
		/// mode, so the points are read against the filled area's bounding box.
		/// </summary>
		private System.Windows.Media.Brush GetLinearGradientBrush(GradientFillEffect GradientFillDetails)
		{
			GradientStopCollection gradientColorStops = new GradientStopCollection();
			double Angle;
			Point StartPointFill;
			Point EndPointFill;
			// The count is read once, before the loop starts, and the stops are added in index
			// order. An effect with zero stops yields a brush with an empty stop collection.
			for (int i = 0, iCount = GradientFillDetails.Count; i < iCount; i++)
			{
				GradientStop g = new GradientStop(SpreadsheetHelper.ToPlatformColor(GradientFillDetails[i].Color, owner.WorkbookInternal), GradientFillDetails[i].Position);
				gradientColorStops.Add(g);
			}
			Angle = GradientFillDetails.Degree;
			// A negative angle is shifted by one full turn before the points are computed. For
			// example, -45 becomes 315, which points the same way.
			if (Angle < 0)
			{  
				Angle += 360;
			}
			SpreadsheetHelper.GetLinearGradientPoints(Angle, out StartPointFill, out EndPointFill);
			return new System.Windows.Media.LinearGradientBrush(gradientColorStops, StartPointFill, EndPointFill);
		}

		/// <summary>
		/// Builds a tiled DrawingBrush in two steps. First it fetches or builds the scale-1
		/// geometry for the pattern, and then a second switch picks the tile size and pen
		/// thickness. Any pattern missing from either switch returns null. The geometry comes from
		/// the shared static _geometryGroups array, so only the color brushes, the pen and the
		/// DrawingBrush are created on each call.
		/// </summary>
		private System.Windows.Media.Brush CreatePatternBrush(PatternType patternType, Color patternColor, Color backgroundColor)
		{
			int width, height, penThickness;

			// The geometry is looked up by the enum value cast to int. The static overload keeps
			// its geometries in separate arrays.
			GeometryGroup patternGeometry = _geometryGroups[(int)patternType];
			// The first request for a pattern, from any instance, builds its geometry. Later
			// requests reuse the stored frozen group.
			if (patternGeometry == null)
			{
				patternGeometry = new System.Windows.Media.GeometryGroup();
				//背景の柄の作成
				switch (patternType)
				{
					// Coordinates are in tile units, and the tile size comes from the switch
					// further down. For example, Gray50 strokes one diagonal across a 2 by 2 tile.
					case PatternType.Gray50:
						patternGeometry.Children.Add(new LineGeometry(new Point(0, 0), new Point(2, 2)));
						break;
					// Gray75 combines a filled 2 by 2 square with a short line in a 4 by 2 tile.
					// Its pen thickness is 1, so the square is outlined rather than filled,
					// because the whole group shares one pen and no fill brush.
					case PatternType.Gray75:
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(1, 1, 2, 2)));
						patternGeometry.Children.Add(new LineGeometry(new Point(3, 2), new Point(4, 2)));
						break;
					// Gray25 places two 1 by 1 dots in a 4 by 2 tile. That covers 2 of 8 units,
					// filled without a pen.
					case PatternType.Gray25:
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(2, 0, 1, 1)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 1, 1, 1)));
						break;
					case PatternType.Horizontal:
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 1, 4, 2)));
						break;
					case PatternType.Vertical:
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(2, 0, 3, 4)));
						break;
					// Down strokes a near-full diagonal plus a short corner segment that continues
					// it across the tile edge. Up mirrors this. Both are stroked at thickness 2 on
					// a 4 by 4 tile.
					case PatternType.Down:
						patternGeometry.Children.Add(new LineGeometry(new Point(0.5, 0), new Point(4, 3.5)));
						patternGeometry.Children.Add(new LineGeometry(new Point(0.5, 3.5), new Point(1, 4)));
						break;
					case PatternType.Up:
						patternGeometry.Children.Add(new LineGeometry(new Point(0.5, 4), new Point(4, 0.5)));
						patternGeometry.Children.Add(new LineGeometry(new Point(0.5, 0.5), new Point(1, 1)));
						break;
					case PatternType.Checker:
						patternGeometry.Children.Add(new LineGeometry(new Point(0, 0), new Point(4, 4)));
						patternGeometry.Children.Add(new LineGeometry(new Point(0, 4), new Point(4, 0)));
						break;
					case PatternType.SemiGray75:
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(1, 1, 3, 2)));
						patternGeometry.Children.Add(new LineGeometry(new Point(1, 4), new Point(3, 4)));
						break;
					case PatternType.LightHorizontal:
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 0, 4, 1)));
						break;
					case PatternType.LightVertical:
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(2, 0, 1, 4)));
						break;
					// LightDown and LightUp use a single corner-to-corner line stroked at
					// thickness 1, where Down and Up use two segments at thickness 2.
					case PatternType.LightDown:
						patternGeometry.Children.Add(new LineGeometry(new Point(0, 0), new Point(4, 4)));
						break;
					case PatternType.LightUp:
						patternGeometry.Children.Add(new LineGeometry(new Point(0, 4), new Point(4, 0)));
						break;
					case PatternType.Grid:
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 0, 4, 1)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(3, 1, 1, 4)));
						break;
					// CrissCross differs from Checker only in its second line, which runs from (3,
					// 0) to (0, 3) instead of corner to corner.
					case PatternType.CrissCross:
						patternGeometry.Children.Add(new LineGeometry(new Point(0, 0), new Point(4, 4)));
						patternGeometry.Children.Add(new LineGeometry(new Point(3, 0), new Point(0, 3)));
						break;
					// Gray16 and Gray8 both place two dots. In the 4 by 4 tile of Gray16 that
					// covers 2 of 16 units, and in the 8 by 4 tile of Gray8 it covers 2 of 32.
					case PatternType.Gray16:
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(2, 0, 1, 1)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 2, 1, 1)));
						break;
					case PatternType.Gray8:
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(6, 0, 1, 1)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(2, 2, 1, 1)));
						break;
					// A pattern without a case returns null before anything is stored, so its slot
					// stays empty and the same switch runs again on the next request.
					default:
						return null;
				}
				// The group is frozen before it enters the shared static array, because brushes
				// from every instance will reference the same object.
				patternGeometry.Freeze();
				_geometryGroups[(int)patternType] = patternGeometry;
			}


			// Width and height set both the Viewport and the Viewbox below, so one geometry unit
			// maps to one device-independent unit. A pen thickness of 0 means the geometry is
			// filled, and a value above 0 means it is stroked.
			switch (patternType)
			{
				case PatternType.Gray50:
					width = height = 2;
					penThickness = 1;
					break;
				case PatternType.Gray75:
					width = 4;
					height = 2;
					penThickness = 1;
					break;
				case PatternType.Gray25:
					width = 4;
					height = 2;
					penThickness = 0;
					break;
				case PatternType.Horizontal:
				case PatternType.Vertical:
				case PatternType.LightHorizontal:
				case PatternType.LightVertical:
				case PatternType.Grid:
				case PatternType.Gray16:
					width = height = 4;
					penThickness = 0;
					break;
				case PatternType.Down:
				case PatternType.Up:
					width = height = 4;
					penThickness = 2;
					break;
				// These five patterns are all built from lines or from lines plus a rectangle, and
				// they share a 4 by 4 tile with a 1-unit pen.
				case PatternType.Checker:
				case PatternType.SemiGray75:
				case PatternType.LightDown:
				case PatternType.LightUp:
				case PatternType.CrissCross:
					width = height = 4;
					penThickness = 1;
					break;
				case PatternType.Gray8:
					width = 8;
					height = 4;
					penThickness = 0;
					break;
				default:
					return null;
			}

			// The pattern color brush is frozen up front, because it ends up either as the fill
			// brush or inside the pen.
			SolidColorBrush colorBrush = new SolidColorBrush(patternColor);
			colorBrush.Freeze();
			// 殆どのパターンはブラシで塗る
			Pen foregroundPen = null;
			// Only one of brush and pen reaches the foreground GeometryDrawing. Line geometries
			// enclose no area, so they must be stroked. Rectangle-only patterns have thickness 0
			// and are filled instead.
			if (penThickness > 0)
			{
				//ペンで描く柄
				foregroundPen = new Pen(colorBrush, penThickness);
				foregroundPen.Freeze();
				// The fill brush is dropped once the pen owns the color. A pen pattern that also
				// contains rectangles, such as Gray75 or SemiGray75, therefore shows only their
				// outlines.
				colorBrush = null;
			}

			// TileMode.Tile repeats the viewbox content every width by height units. For example,
			// Gray8 repeats every 8 units across and every 4 units down.
			DrawingBrush brush = new System.Windows.Media.DrawingBrush();
			brush.TileMode = TileMode.Tile;
			brush.Viewport = new Rect(0, 0, width, height);
			brush.Viewbox = new Rect(0, 0, width, height);
			// With absolute units on both rectangles, the tile size is fixed in device-independent
			// units and does not stretch with the size of the area being painted.
			brush.ViewportUnits = BrushMappingMode.Absolute;
			brush.ViewboxUnits = BrushMappingMode.Absolute;

			// The drawing groups the background and the pattern, so that one drawing becomes the
			// tile content.
			DrawingGroup drawing = new DrawingGroup();
			// Aliased edges keep the 1-unit dots and thin lines crisp, instead of blending their
			// edges into the background color.
			RenderOptions.SetEdgeMode(drawing, System.Windows.Media.EdgeMode.Aliased);
			// The order matters: the background square is drawn first and the pattern on top of
			// it. The background brush is a new instance and gets frozen together with the
			// DrawingBrush.
			drawing.Children.Add(new GeometryDrawing(new SolidColorBrush(backgroundColor), null, _backgroundPatternGeometry));
			drawing.Children.Add(new GeometryDrawing(colorBrush, foregroundPen, patternGeometry));
			brush.Drawing = drawing;
			// Freezing the brush also freezes the drawing group, both GeometryDrawings and the
			// background brush. The frozen result is what ConvertCore stores in the cache.
			brush.Freeze();

			return brush;
		}

		/// <summary>
		/// Same two-step scheme as the instance method, but for the drawing PatternType enum. Every
		/// geometry coordinate and both tile sides are multiplied by scale, and transparent lowers
		/// the brush opacity. Geometry is stored in _drawingGeometryGroups at scale 1 and in
		/// _unawarenessGeometryGroups otherwise. The returned brush is new on every call and is not
		/// cached here.
		/// </summary>
		internal static System.Windows.Media.Brush CreatePatternBrush(
			GrapeCity.Drawing.PatternType patternType,
			System.Windows.Media.Color patternColor,
			System.Windows.Media.Color backgroundColor,
			double scale = 1.0
			, double transparent = 0.0)
		{
			double width, height;
			int penThickness;

			// The enum value cast to int is the array index, so it must be below PatternCount.
			int index = (int)patternType;
			// This local shares its name with the static field and hides it inside this method.
			// From here on it refers to whichever array this call reads and writes.
			GeometryGroup[] _geometryGroups;
			GeometryGroup patternGeometry;
			// At exactly scale 1, the geometry is kept in _drawingGeometryGroups. Any other scale
			// uses the separate scaled array.
			if (scale == 1)
			{
				// Scale-1 geometry for this enum lives in its own array. Equal numeric values of
				// the two PatternType enums therefore never hand each other's shapes across.
				_geometryGroups = FillToBrushConverter._drawingGeometryGroups;
				patternGeometry = _geometryGroups[index];
			}
			else
			{
				_geometryGroups = _unawarenessGeometryGroups;
				// When the scale does not match, the scaled array is either created on first use
				// or wiped completely. That drops the geometry of every pattern built at the
				// earlier scale, and this pattern is rebuilt below.
				if (scale != _unawarenessScale)
				{
					if (_geometryGroups == null)
						_unawarenessGeometryGroups = _geometryGroups = new GeometryGroup[PatternCount];
					else
						Array.Clear(_geometryGroups);
					patternGeometry = null;
				}
				else
					patternGeometry = _geometryGroups[index];
			}

			// Reached when no stored geometry exists for this pattern at this scale. The group is
			// built, frozen and stored in whichever array was selected above.
			if (patternGeometry == null)
			{
				patternGeometry = new GeometryGroup();
				// Helper values named by their factor of scale: x25 is 2.5 times scale and x05 is
				// 0.5 times scale. Each case assigns only the ones it uses.
				double x2, x3, x4, x5, x6, x7, x8, x9, x05, x25, x35, x45;
				//背景の柄の作成
				switch (patternType)
				{
					// At scale 1.5, x4 is 6, giving 1.5 by 1.5 squares at (6, 0) and (0, 6) inside
					// a tile of 8 times 1.5, which is 12 units.
					case GrapeCity.Drawing.PatternType.Pattern5Percent:
						x4 = 4 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x4, scale, scale)));
						break;
					case GrapeCity.Drawing.PatternType.Pattern10Percent:
						x4 = 4 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 2 * scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, x4, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 6 * scale, scale, scale)));
						break;
					case GrapeCity.Drawing.PatternType.Pattern20Percent:
						x4 = 4 * scale;
						x2 = 2 * scale;
						x6 = 6 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x6, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x4, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, x4, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, x6, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x6, x6, scale, scale)));
						break;
					case GrapeCity.Drawing.PatternType.Pattern25Percent:
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(2 * scale, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, scale, scale, scale)));
						break;
					case GrapeCity.Drawing.PatternType.Pattern30Percent:
						x2 = 2 * scale;
						x3 = 3 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, x3, scale, scale)));
						break;
					case GrapeCity.Drawing.PatternType.Pattern40Percent:
						x2 = 2 * scale;
						x3 = 3 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, x3, scale, scale)));
						break;
					// A single diagonal stroked at thickness 1. The pen thickness is not
					// multiplied by scale, so at scale 2 the line stays 1 unit wide inside a 4 by
					// 4 tile.
					case GrapeCity.Drawing.PatternType.Pattern50Percent:
						x2 = 2 * scale;
						patternGeometry.Children.Add(new LineGeometry(new Point(0, 0), new Point(x2, x2)));
						break;
					case GrapeCity.Drawing.PatternType.Pattern60Percent:
						x2 = 2 * scale;
						x3 = 3 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 0, x3, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, x2, x2, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, x3, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, x3, scale, scale)));
						break;
					case GrapeCity.Drawing.PatternType.Pattern70Percent:
						x3 = 3 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, 0, x3, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, scale, 2 * scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, scale, scale, scale)));
						break;
					case GrapeCity.Drawing.PatternType.Pattern75Percent:
						x2 = 2 * scale;
						x3 = 3 * scale;
						x4 = 4 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, 0, x3, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, scale, x4, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x2, x2, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x3, x4, scale)));
						break;
					case GrapeCity.Drawing.PatternType.Pattern80Percent:
						x2 = 2 * scale;
						x3 = 3 * scale;
						x4 = 4 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 0, x4, x2)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x2, x2, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x3, x4, scale)));
						break;
					case GrapeCity.Drawing.PatternType.Pattern90Percent:
						x3 = 3 * scale;
						x4 = 4 * scale;
						x7 = 7 * scale;
						x8 = 8 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 0, x8, x3)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, x3, x7, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x4, x8, x3)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x7, x4, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(5 * scale, x7, x3, scale)));
						break;
					// Horizontal draws a band 3 units wide and 1 unit high in a 3 by 3 tile, which
					// repeats as one row in every three. Vertical uses the same tile with a 1-unit
					// column at x = 2.
					case GrapeCity.Drawing.PatternType.Horizontal:
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 0, 3 * scale, scale)));
						break;
					case GrapeCity.Drawing.PatternType.Vertical:
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(2 * scale, 0, scale, 3 * scale)));
						break;
					case GrapeCity.Drawing.PatternType.LightHorizontal:
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 0, 4 * scale, scale)));
						break;
					case GrapeCity.Drawing.PatternType.LightVertical:
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(2 * scale, 0, scale, 4 * scale)));
						break;
					// The dark variants use 2-unit bands in a 4 by 4 tile, where the light
					// variants use 1-unit bands in the same tile.
					case GrapeCity.Drawing.PatternType.DarkHorizontal:
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, scale, 4 * scale, 2 * scale)));
						break;
					case GrapeCity.Drawing.PatternType.DarkVertical:
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(2 * scale, 0, 3 * scale, 4 * scale)));
						break;
					case GrapeCity.Drawing.PatternType.NarrowHorizontal:
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 0, 2 * scale, scale)));
						break;
					case GrapeCity.Drawing.PatternType.NarrowVertical:
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, 0, scale, 2 * scale)));
						break;
					case GrapeCity.Drawing.PatternType.Cross:
						x4 = 4 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 0, x4, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(3 * scale, scale, scale, x4)));
						break;
					// DownwardDiagonal and DarkDownwardDiagonal build identical lines. Only the
					// pen differs: thickness 1 for this one and 2 for the dark one, both on a 4 by
					// 4 tile. The upward pair works the same way.
					case GrapeCity.Drawing.PatternType.DownwardDiagonal:
						x4 = 4 * scale;
						x05 = 0.5 * scale;
						x35 = 3.5 * scale;
						patternGeometry.Children.Add(new LineGeometry(new Point(x05, 0), new Point(x4, x35)));
						patternGeometry.Children.Add(new LineGeometry(new Point(x05, x35), new Point(scale, x4)));
						break;
					case GrapeCity.Drawing.PatternType.UpwardDiagonal:
						x4 = 4 * scale;
						x05 = 0.5 * scale;
						patternGeometry.Children.Add(new LineGeometry(new Point(x05, x4), new Point(x4, x05)));
						patternGeometry.Children.Add(new LineGeometry(new Point(x05, x05), new Point(scale, scale)));
						break;
					// The light diagonals use four filled 1-unit squares that step one unit each
					// row, forming a staircase rather than a stroked line.
					case GrapeCity.Drawing.PatternType.LightDownwardDiagonal:
						x2 = 2 * scale;
						x3 = 3 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, x3, scale, scale)));
						break;
					case GrapeCity.Drawing.PatternType.LightUpwardDiagonal:
						x2 = 2 * scale;
						x3 = 3 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x3, scale, scale)));
						break;
					case GrapeCity.Drawing.PatternType.DarkDownwardDiagonal:
						x4 = 4 * scale;
						x05 = 0.5 * scale;
						x35 = 3.5 * scale;
						patternGeometry.Children.Add(new LineGeometry(new Point(x05, 0), new Point(x4, x35)));
						patternGeometry.Children.Add(new LineGeometry(new Point(x05, x35), new Point(scale, x4)));
						break;
					case GrapeCity.Drawing.PatternType.DarkUpwardDiagonal:
						x4 = 4 * scale;
						x05 = 0.5 * scale;
						patternGeometry.Children.Add(new LineGeometry(new Point(x05, x4), new Point(x4, x05)));
						patternGeometry.Children.Add(new LineGeometry(new Point(x05, x05), new Point(scale, scale)));
						break;
					// The wide diagonals use an 8 by 8 tile and a 2-unit pen. Their two lines are
					// offset, so the segments continue across the tile edges when the tiles
					// repeat.
					case GrapeCity.Drawing.PatternType.WideDownwardDiagonal:
						x4 = 4 * scale;
						x35 = 3.5 * scale;
						x8 = 8 * scale;
						patternGeometry.Children.Add(new LineGeometry(new Point(x35, 0), new Point(x8, x4)));
						patternGeometry.Children.Add(new LineGeometry(new Point(0, x35), new Point(x4, x8)));
						break;
					// The coordinates run past the tile on both sides. At scale 1, the first line
					// goes from (-1, 4.5) to (4.5, -1), and the second from (2.5, 9) to (9, 2.5).
					case GrapeCity.Drawing.PatternType.WideUpwardDiagonal:
						x45 = 4.5 * scale;
						x25 = 2.5 * scale;
						x9 = 9 * scale;
						patternGeometry.Children.Add(new LineGeometry(new Point(-scale, x45), new Point(x45, -scale)));
						patternGeometry.Children.Add(new LineGeometry(new Point(x25, x9), new Point(x9, x25)));
						break;
					case GrapeCity.Drawing.PatternType.DashedHorizontal:
						x4 = 4 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, 0, x4, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x4, x4, scale)));
						break;
					case GrapeCity.Drawing.PatternType.DashedVertical:
						x4 = 4 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, 0, scale, x4)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x4, scale, x4)));
						break;
					case GrapeCity.Drawing.PatternType.DashedDownwardDiagonal:
						x2 = 2 * scale;
						x3 = 3 * scale;
						x4 = 4 * scale;
						x5 = 5 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, x3, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, x4, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, x5, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x5, x3, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(6 * scale, x4, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(7 * scale, x5, scale, scale)));
						break;
					case GrapeCity.Drawing.PatternType.DashedUpwardDiagonal:
						x2 = 2 * scale;
						x3 = 3 * scale;
						x4 = 4 * scale;
						x5 = 5 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, x3, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, x4, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x5, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(7 * scale, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(6 * scale, x3, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x5, x4, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, x5, scale, scale)));
						break;
					// Two crossing lines stroked at thickness 1 in an 8 by 8 tile. The second line
					// stops at 7, so it does not meet the first at the corner.
					case GrapeCity.Drawing.PatternType.DiagonalCross:
						x7 = 7 * scale;
						x8 = 8 * scale;
						patternGeometry.Children.Add(new LineGeometry(new Point(0, 0), new Point(x8, x8)));
						patternGeometry.Children.Add(new LineGeometry(new Point(x7, 0), new Point(0, x7)));
						break;
					case GrapeCity.Drawing.PatternType.SmallCheck:
						x2 = 2 * scale;
						x3 = 3 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, scale, x2, x2)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x3, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, x3, scale, scale)));
						break;
					// LargeCheck fills two 4 by 4 squares in opposite quadrants of an 8 by 8 tile.
					case GrapeCity.Drawing.PatternType.LargeCheck:
						x4 = 4 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, 0, x4, x4)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x4, x4, x4)));
						break;
					case GrapeCity.Drawing.PatternType.SmallGrid:
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 0, 4 * scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, scale, scale, 3 * scale)));
						break;
					case GrapeCity.Drawing.PatternType.LargeGrid:
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 0, 8 * scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(4 * scale, scale, scale, 7 * scale)));
						break;
					case GrapeCity.Drawing.PatternType.DottedGrid:
						x2 = 2 * scale;
						x4 = 4 * scale;
						x6 = 6 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x6, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, x4, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, x6, scale, scale)));
						break;
					case GrapeCity.Drawing.PatternType.SmallConfetti:
						x2 = 2 * scale;
						x3 = 3 * scale;
						x4 = 4 * scale;
						x5 = 5 * scale;
						x6 = 6 * scale;
						x7 = 7 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x5, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, x3, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x7, x4, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, x5, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x6, x6, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, x7, scale, scale)));
						break;
					case GrapeCity.Drawing.PatternType.LargeConfetti:
						x2 = 2 * scale;
						x3 = 3 * scale;
						x4 = 4 * scale;
						x6 = 6 * scale;
						x7 = 7 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, 0, x2, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x6, 0, x2, x2)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, x2, x2, x2)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x3, scale, x2)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, x4, x2, x2)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x7, x3, scale, x2)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x6, x2, x2)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, x7, scale, x2)));
						break;
					case GrapeCity.Drawing.PatternType.HorizontalBrick:
						x3 = 3 * scale;
						x4 = 4 * scale;
						x8 = 8 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 0, x8, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x4, x8, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, scale, scale, x3)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 5 * scale, scale, x3)));
						break;
					// Three connected segments at scale 1: from (4, 0) to (0, 4), then on to (4,
					// 8), then on to (8, 4). They are stroked at thickness 1 in an 8 by 8 tile.
					case GrapeCity.Drawing.PatternType.DiagonalBrick:
						x4 = 4 * scale;
						x8 = 8 * scale;
						patternGeometry.Children.Add(new LineGeometry(new Point(x4, 0), new Point(0, x4)));
						patternGeometry.Children.Add(new LineGeometry(new Point(0, x4), new Point(x4, x8)));
						patternGeometry.Children.Add(new LineGeometry(new Point(x4, x8), new Point(x8, x4)));
						break;
					case GrapeCity.Drawing.PatternType.SolidDiamond:
						x2 = 2 * scale;
						x3 = 3 * scale;
						x5 = 5 * scale;
						x7 = 7 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x7, 0, scale, x7)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(6 * scale, scale, scale, x5)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(5 * scale, x2, scale, x3)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(4 * scale, x3, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, scale, scale, x5)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, x2, scale, x3)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, x3, scale, scale)));
						break;
					case GrapeCity.Drawing.PatternType.OutlinedDiamond:
						x2 = 2 * scale;
						x3 = 3 * scale;
						x4 = 4 * scale;
						x5 = 5 * scale;
						x6 = 6 * scale;
						x7 = 7 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x5, scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x6, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x7, x3, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x4, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x6, x4, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, x5, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x5, x5, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, x6, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, x6, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, x7, scale, scale)));
						break;
					case GrapeCity.Drawing.PatternType.DottedDiamond:
						x2 = 2 * scale;
						x4 = 4 * scale;
						x6 = 6 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x6, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x4, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, x6, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x6, x6, scale, scale)));
						break;
					case GrapeCity.Drawing.PatternType.Plaid:
						x2 = 2 * scale;
						x3 = 3 * scale;
						x4 = 4 * scale;
						x5 = 5 * scale;
						x6 = 6 * scale;
						x7 = 7 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x6, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x5, scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x7, scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x6, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, x3, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, x3, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x5, x3, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x7, x3, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, x4, x4, x4)));
						break;
					case GrapeCity.Drawing.PatternType.Sphere:
						x2 = 2 * scale;
						x3 = 3 * scale;
						x4 = 4 * scale;
						x5 = 5 * scale;
						x6 = 6 * scale;
						x7 = 7 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, 0, x3, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x5, 0, x3, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, scale, x2, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x2, x4, x2)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, x4, x3, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x5, x4, x3, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x5, scale, x3)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, x5, scale, x3)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x7, x5, scale, x3)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x5, x6, x2, x2)));
						break;
					case GrapeCity.Drawing.PatternType.Weave:
						x2 = 2 * scale;
						x3 = 3 * scale;
						x4 = 4 * scale;
						x5 = 5 * scale;
						x6 = 6 * scale;
						x7 = 7 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, 0, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x5, scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x7, scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x6, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, x3, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, x3, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x5, x3, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x4, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, x4, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, x5, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x7, x5, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, x6, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x6, x6, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, x7, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x5, x7, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x7, x7, scale, scale)));
						break;
					case GrapeCity.Drawing.PatternType.Divot:
						x2 = 2 * scale;
						x3 = 3 * scale;
						x4 = 4 * scale;
						x5 = 5 * scale;
						x6 = 6 * scale;
						x7 = 7 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x7, scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x7, x3, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, x5, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, x6, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, x7, scale, scale)));
						break;
					case GrapeCity.Drawing.PatternType.Shingle:
						x2 = 2 * scale;
						x3 = 3 * scale;
						x4 = 4 * scale;
						x5 = 5 * scale;
						x6 = 6 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, 0, x2, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x5, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x6, x3, x2, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, x4, x2, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x2, x5, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, x6, scale, x2)));
						break;
					case GrapeCity.Drawing.PatternType.Wave:
						x2 = 2 * scale;
						x3 = 3 * scale;
						x4 = 4 * scale;
						x6 = 6 * scale;
						x7 = 7 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(0, scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x7, scale, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x3, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x6, x2, scale, scale)));
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(x4, x3, x2, scale)));
						break;
					// Trellis mixes a rectangle and a line in one group. Because its pen thickness
					// is 1, the fill brush is dropped and the rectangle is outlined, not filled.
					case GrapeCity.Drawing.PatternType.Trellis:
						x3 = 3 * scale;
						x4 = 4 * scale;
						patternGeometry.Children.Add(new RectangleGeometry(new Rect(scale, scale, x3, 2 * scale)));
						patternGeometry.Children.Add(new LineGeometry(new Point(scale, x4), new Point(x3, x4)));
						break;
					// Two lines meet at (4s, 0) and run down to the bottom corners of an 8 by 4
					// tile, so repeated tiles form a continuous zigzag.
					case GrapeCity.Drawing.PatternType.ZigZag:
						x4 = 4 * scale;
						patternGeometry.Children.Add(new LineGeometry(new Point(x4, 0), new Point(0, x4)));
						patternGeometry.Children.Add(new LineGeometry(new Point(x4, 0), new Point(8 * scale, x4)));
						break;
					// An unknown pattern returns null before anything is stored, so its slot stays
					// null and every later call rebuilds nothing and returns null again.
					default:
						return null;
				}
				// The group is frozen before it enters a static array that other calls will read.
				patternGeometry.Freeze();
				_geometryGroups[index] = patternGeometry;
			}


			// These tile sizes are base sizes at scale 1. They are multiplied by scale further
			// down, after the pen has been built.
			switch (patternType)
			{
				case GrapeCity.Drawing.PatternType.Pattern50Percent:
					width = height = 2;
					penThickness = 1;
					break;
				case GrapeCity.Drawing.PatternType.Horizontal:
				case GrapeCity.Drawing.PatternType.Vertical:
					width = 3;
					height = 3;
					penThickness = 0;
					break;
				case GrapeCity.Drawing.PatternType.Pattern25Percent:
				case GrapeCity.Drawing.PatternType.Pattern70Percent:
					width = 4;
					height = 2;
					penThickness = 0;
					break;
				case GrapeCity.Drawing.PatternType.Pattern30Percent:
				case GrapeCity.Drawing.PatternType.Pattern40Percent:
				case GrapeCity.Drawing.PatternType.Pattern60Percent:
				case GrapeCity.Drawing.PatternType.Pattern75Percent:
				case GrapeCity.Drawing.PatternType.Pattern80Percent:
				case GrapeCity.Drawing.PatternType.LightHorizontal:
				case GrapeCity.Drawing.PatternType.LightVertical:
				case GrapeCity.Drawing.PatternType.DarkHorizontal:
				case GrapeCity.Drawing.PatternType.DarkVertical:
				case GrapeCity.Drawing.PatternType.Cross:
				case GrapeCity.Drawing.PatternType.LightDownwardDiagonal:
				case GrapeCity.Drawing.PatternType.LightUpwardDiagonal:
				case GrapeCity.Drawing.PatternType.SmallCheck:
				case GrapeCity.Drawing.PatternType.SmallGrid:
					width = height = 4;
					penThickness = 0;
					break;
				case GrapeCity.Drawing.PatternType.WideDownwardDiagonal:
				case GrapeCity.Drawing.PatternType.WideUpwardDiagonal:
					width = height = 8;
					penThickness = 2;
					break;
				case GrapeCity.Drawing.PatternType.DiagonalBrick:
					width = height = 8;
					penThickness = 1;
					break;
				case GrapeCity.Drawing.PatternType.ZigZag:
					width = 8;
					height = 4;
					penThickness = 1;
					break;
				case GrapeCity.Drawing.PatternType.Wave:
					width = 8;
					height = 4;
					penThickness = 0;
					break;
				case GrapeCity.Drawing.PatternType.DarkDownwardDiagonal:
				case GrapeCity.Drawing.PatternType.DarkUpwardDiagonal:
					width = height = 4;
					penThickness = 2;
					break;
				case GrapeCity.Drawing.PatternType.NarrowHorizontal:
				case GrapeCity.Drawing.PatternType.NarrowVertical:
					width = height = 2;
					penThickness = 0;
					break;
				case GrapeCity.Drawing.PatternType.Pattern5Percent:
				case GrapeCity.Drawing.PatternType.Pattern10Percent:
				case GrapeCity.Drawing.PatternType.Pattern20Percent:
				case GrapeCity.Drawing.PatternType.Pattern90Percent:
				case GrapeCity.Drawing.PatternType.DashedHorizontal:
				case GrapeCity.Drawing.PatternType.DashedVertical:
				case GrapeCity.Drawing.PatternType.DashedDownwardDiagonal:
				case GrapeCity.Drawing.PatternType.DashedUpwardDiagonal:
				case GrapeCity.Drawing.PatternType.LargeCheck:
				case GrapeCity.Drawing.PatternType.LargeGrid:
				case GrapeCity.Drawing.PatternType.DottedGrid:
				case GrapeCity.Drawing.PatternType.SmallConfetti:
				case GrapeCity.Drawing.PatternType.LargeConfetti:
				case GrapeCity.Drawing.PatternType.HorizontalBrick:
				case GrapeCity.Drawing.PatternType.SolidDiamond:
				case GrapeCity.Drawing.PatternType.OutlinedDiamond:
				case GrapeCity.Drawing.PatternType.DottedDiamond:
				case GrapeCity.Drawing.PatternType.Plaid:
				case GrapeCity.Drawing.PatternType.Sphere:
				case GrapeCity.Drawing.PatternType.Weave:
				case GrapeCity.Drawing.PatternType.Divot:
				case GrapeCity.Drawing.PatternType.Shingle:
					width = height = 8;
					penThickness = 0;
					break;
				case GrapeCity.Drawing.PatternType.DiagonalCross:
					width = height = 8;
					penThickness = 1;
					break;
				case GrapeCity.Drawing.PatternType.DownwardDiagonal:
				case GrapeCity.Drawing.PatternType.UpwardDiagonal:
				case GrapeCity.Drawing.PatternType.Trellis:
					width = height = 4;
					penThickness = 1;
					break;
				default:
					return null;
			}

			// The pen below is created from the unscaled thickness chosen above, so strokes keep
			// the same width at every scale.
			SolidColorBrush foregroundColorBrush = new SolidColorBrush(patternColor);
			foregroundColorBrush.Freeze();
			// 殆どのパターンはブラシで塗る
			Pen foregroundPen = null;
			if (penThickness > 0)
			{
				//ペンで描く柄
				foregroundPen = new Pen(foregroundColorBrush, penThickness);
				foregroundPen.Freeze();
				foregroundColorBrush = null;
			}

			// Scales the tile to match the geometry. For example, an 8-unit tile at scale 1.25
			// becomes 10 units, which lines up with the coordinates built using the same factor.
			if(scale != 1.0)
            {
				width *= scale;
				height *= scale;
			}


			DrawingBrush brush = new System.Windows.Media.DrawingBrush();
			brush.TileMode = TileMode.Tile;
			brush.Viewport = new Rect(0, 0, width, height);
			brush.Viewbox = new Rect(0, 0, width, height);
			brush.ViewportUnits = BrushMappingMode.Absolute;
			brush.ViewboxUnits = BrushMappingMode.Absolute;

			// Same layering as the instance method: the background square first, then the pattern,
			// with aliased edges.
			DrawingGroup drawing = new DrawingGroup();
			RenderOptions.SetEdgeMode(drawing, System.Windows.Media.EdgeMode.Aliased);
			drawing.Children.Add(new GeometryDrawing(new SolidColorBrush(backgroundColor), null, _backgroundPatternGeometry));
			drawing.Children.Add(new GeometryDrawing(foregroundColorBrush, foregroundPen, patternGeometry));
			// The drawing is frozen on its own before it is attached. Freezing the brush
			// afterwards then finds it already frozen.
			drawing.Freeze();
			brush.Drawing = drawing;
			// Opacity is 1 minus transparent, narrowed to float first. A transparent value of 0.25
			// gives an opacity of 0.75, and the default of 0 leaves the brush fully opaque.
			brush.Opacity = 1f - (float)transparent;
			// The frozen brush goes straight to the caller, and each call returns a new
			// DrawingBrush even when the geometry is reused.
			brush.Freeze();

			return brush;
		}
	}
}
