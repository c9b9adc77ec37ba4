/*
 * Turns a fill-effect choice and two colors into two forms: a GrapeCity.Spreadsheet
 * GradientFillEffect built from an angle and gradient stops, and a WPF GradientBrush for on-screen
 * previews. GetGradientBrush dispatches to one private builder per effect. Each builder places its
 * start/end or origin points using the shared unit-box Point properties. GetFillEffect reads those
 * same points back off a brush to recover the effect, so a brush made here maps back to the effect
 * that made it. GetFillEffectCategory groups effects into families, and no state is kept between
 * calls.
 */
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Media;

using GrapeCity.Spreadsheet;

using Color = System.Windows.Media.Color;
using GradientStop = System.Windows.Media.GradientStop;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
	/// <summary>
	/// Fill Effect 관련 폼 정의
	/// </summary>
	internal static class FillEffectHelper
	{
		/// <summary>
		/// Builds the spreadsheet-model gradient for fillEffect. Each of the twelve linear effects
		/// gets an angle and two or three stops, and FromCenter is built from coordinates and the
		/// two colors. Any other value, including FromCorner1 to FromCorner4, leaves
		/// GradientFillEffect.Empty. Variants ending in 2 use their variant 1 angle plus 180
		/// degrees with the same stop order. Variants ending in 3 reuse the variant 1 angle with
		/// color1, color2, color1 at offsets 0.0, 0.5 and 1.0.
		/// </summary>
		public static GradientFillEffect GetGradientFillEffect(FillEffect fillEffect, GrapeCity.Spreadsheet.Color color1, GrapeCity.Spreadsheet.Color color2)
		{
			// Filled fresh on each call; each linear case adds its stops in ascending offset order
			// before converting to the array Create takes.
			List<GrapeCity.Spreadsheet.GradientStop> gradientStopList = new List<GrapeCity.Spreadsheet.GradientStop>();

			// Returned unchanged for any effect the switch does not handle.
			GradientFillEffect gradientFillEffect = GrapeCity.Spreadsheet.GradientFillEffect.Empty;

			#region 색조합 채우기

			GrapeCity.Spreadsheet.GradientStop gradientStop;
			float degree = 0;

			switch (fillEffect)
			{
				// Example: color1 red and color2 blue give angle 90 with red at offset 0.0 and
				// blue at 1.0; the matching WPF brush from GetHorizontal1 runs from TopCenter to
				// BottomCenter.
				case FillEffect.Horizontal1:

					degree = 90.0f;
					gradientStop = new GrapeCity.Spreadsheet.GradientStop(0.0, color1);
					gradientStopList.Add(gradientStop);

					gradientStop = new GrapeCity.Spreadsheet.GradientStop(1.0, color2);
					gradientStopList.Add(gradientStop);

					gradientFillEffect = GradientFillEffect.Create(degree, gradientStopList.ToArray());
					break;
				// Same stops as Horizontal1 at 270 degrees, which is 90 + 180, so the blend runs
				// the other way, as GetHorizontal2 does by swapping its start and end points.
				case FillEffect.Horizontal2:

					degree = 270.0f;
					gradientStop = new GrapeCity.Spreadsheet.GradientStop(0.0, color1);
					gradientStopList.Add(gradientStop);

					gradientStop = new GrapeCity.Spreadsheet.GradientStop(1.0, color2);
					gradientStopList.Add(gradientStop);

					gradientFillEffect = GradientFillEffect.Create(degree, gradientStopList.ToArray());
					break;
				// Three stops mirrored around the middle, color1 at both ends and color2 at 0.5,
				// at the Horizontal1 angle of 90.
				case FillEffect.Horizontal3:

					degree = 90.0f;
					gradientStop = new GrapeCity.Spreadsheet.GradientStop(0.0, color1);
					gradientStopList.Add(gradientStop);

					gradientStop = new GrapeCity.Spreadsheet.GradientStop(0.5, color2);
					gradientStopList.Add(gradientStop);

					gradientStop = new GrapeCity.Spreadsheet.GradientStop(1.0, color1);
					gradientStopList.Add(gradientStop);

					gradientFillEffect = GradientFillEffect.Create(degree, gradientStopList.ToArray());
					break;
				// Angle 0, paired with the left-to-right WPF brush from GetVertical1.
				case FillEffect.Vertical1:

					degree = 0.0f;
					gradientStop = new GrapeCity.Spreadsheet.GradientStop(0.0, color1);
					gradientStopList.Add(gradientStop);

					gradientStop = new GrapeCity.Spreadsheet.GradientStop(1.0, color2);
					gradientStopList.Add(gradientStop);

					gradientFillEffect = GradientFillEffect.Create(degree, gradientStopList.ToArray());
					break;
				// 180 is 0 + 180, the reverse of Vertical1.
				case FillEffect.Vertical2:

					degree = 180.0f;
					gradientStop = new GrapeCity.Spreadsheet.GradientStop(0.0, color1);
					gradientStopList.Add(gradientStop);

					gradientStop = new GrapeCity.Spreadsheet.GradientStop(1.0, color2);
					gradientStopList.Add(gradientStop);

					gradientFillEffect = GradientFillEffect.Create(degree, gradientStopList.ToArray());
					break;
				// Mirrored three-stop form at the Vertical1 angle.
				case FillEffect.Vertical3:

					degree = 0.0f;
					gradientStop = new GrapeCity.Spreadsheet.GradientStop(0.0, color1);
					gradientStopList.Add(gradientStop);

					gradientStop = new GrapeCity.Spreadsheet.GradientStop(0.5, color2);
					gradientStopList.Add(gradientStop);

					gradientStop = new GrapeCity.Spreadsheet.GradientStop(1.0, color1);
					gradientStopList.Add(gradientStop);

					gradientFillEffect = GradientFillEffect.Create(degree, gradientStopList.ToArray());
					break;
				// 45 degrees, paired with the TopLeft to BottomRight brush from GetDiagonalUp1.
				case FillEffect.DiagonalUp1:

					degree = 45.0f;
					gradientStop = new GrapeCity.Spreadsheet.GradientStop(0.0, color1);
					gradientStopList.Add(gradientStop);

					gradientStop = new GrapeCity.Spreadsheet.GradientStop(1.0, color2);
					gradientStopList.Add(gradientStop);

					gradientFillEffect = GradientFillEffect.Create(degree, gradientStopList.ToArray());
					break;
				// 225 is 45 + 180, the reverse of DiagonalUp1.
				case FillEffect.DiagonalUp2:

					degree = 225.0f;
					gradientStop = new GrapeCity.Spreadsheet.GradientStop(0.0, color1);
					gradientStopList.Add(gradientStop);

					gradientStop = new GrapeCity.Spreadsheet.GradientStop(1.0, color2);
					gradientStopList.Add(gradientStop);

					gradientFillEffect = GradientFillEffect.Create(degree, gradientStopList.ToArray());
					break;
				// Mirrored three-stop form at the DiagonalUp1 angle.
				case FillEffect.DiagonalUp3:

					degree = 45.0f;
					gradientStop = new GrapeCity.Spreadsheet.GradientStop(0.0, color1);
					gradientStopList.Add(gradientStop);

					gradientStop = new GrapeCity.Spreadsheet.GradientStop(0.5, color2);
					gradientStopList.Add(gradientStop);

					gradientStop = new GrapeCity.Spreadsheet.GradientStop(1.0, color1);
					gradientStopList.Add(gradientStop);

					gradientFillEffect = GradientFillEffect.Create(degree, gradientStopList.ToArray());
					break;
				// 135 degrees, paired with the TopRight to BottomLeft brush from GetDiagonalDown1.
				case FillEffect.DiagonalDown1:

					degree = 135.0f;
					gradientStop = new GrapeCity.Spreadsheet.GradientStop(0.0, color1);
					gradientStopList.Add(gradientStop);

					gradientStop = new GrapeCity.Spreadsheet.GradientStop(1.0, color2);
					gradientStopList.Add(gradientStop);

					gradientFillEffect = GradientFillEffect.Create(degree, gradientStopList.ToArray());
					break;
				// 315 is 135 + 180, the reverse of DiagonalDown1.
				case FillEffect.DiagonalDown2:

					degree = 315.0f;
					gradientStop = new GrapeCity.Spreadsheet.GradientStop(0.0, color1);
					gradientStopList.Add(gradientStop);

					gradientStop = new GrapeCity.Spreadsheet.GradientStop(1.0, color2);
					gradientStopList.Add(gradientStop);

					gradientFillEffect = GradientFillEffect.Create(degree, gradientStopList.ToArray());
					break;
				// Mirrored three-stop form at the DiagonalDown1 angle.
				case FillEffect.DiagonalDown3:

					degree = 135.0f;
					gradientStop = new GrapeCity.Spreadsheet.GradientStop(0.0, color1);
					gradientStopList.Add(gradientStop);

					gradientStop = new GrapeCity.Spreadsheet.GradientStop(0.5, color2);
					gradientStopList.Add(gradientStop);

					gradientStop = new GrapeCity.Spreadsheet.GradientStop(1.0, color1);
					gradientStopList.Add(gradientStop);

					gradientFillEffect = GradientFillEffect.Create(degree, gradientStopList.ToArray());
					break;
				// Uses the Create overload taking coordinates and two colors instead of an angle
				// and stop list. Every coordinate is 0.5, so passing toYValue before toValue does
				// not change the result.
				case FillEffect.FromCenter:

					float fromValue = 0.5f, fromYValue = 0.5f;
					float toValue = 0.5f, toYValue = 0.5f;

					gradientFillEffect = GradientFillEffect.Create(fromValue, fromYValue, toYValue, toValue, color1, color2);

					break;
				// FromCorner1 to FromCorner4 and any unknown value land here and keep the Empty
				// result.
				default:
					break;
			}
			#endregion //색조합 채우기

			return gradientFillEffect;
		}

		/// <summary>
		/// Builds a new WPF brush by dispatching to the matching private builder. Unlike
		/// GetGradientFillEffect, this also covers the four corner effects. A value matching no
		/// case returns null.
		/// </summary>
		public static GradientBrush GetGradientBrush(FillEffect fillEffect, Color color1, Color color2)
		{
			GradientBrush gradientBrush = null;

			switch (fillEffect)
			{
				case FillEffect.Horizontal1:
					gradientBrush = GetHorizontal1(color1, color2);
					break;
				case FillEffect.Horizontal2:
					gradientBrush = GetHorizontal2(color1, color2);
					break;
				case FillEffect.Horizontal3:
					gradientBrush = GetHorizontal3(color1, color2);
					break;
				case FillEffect.Vertical1:
					gradientBrush = GetVertical1(color1, color2);
					break;
				case FillEffect.Vertical2:
					gradientBrush = GetVertical2(color1, color2);
					break;
				case FillEffect.Vertical3:
					gradientBrush = GetVertical3(color1, color2);
					break;
				case FillEffect.DiagonalUp1:
					gradientBrush = GetDiagonalUp1(color1, color2);
					break;
				case FillEffect.DiagonalUp2:
					gradientBrush = GetDiagonalUp2(color1, color2);
					break;
				case FillEffect.DiagonalUp3:
					gradientBrush = GetDiagonalUp3(color1, color2);
					break;
				case FillEffect.DiagonalDown1:
					gradientBrush = GetDiagonalDown1(color1, color2);
					break;
				case FillEffect.DiagonalDown2:
					gradientBrush = GetDiagonalDown2(color1, color2);
					break;
				case FillEffect.DiagonalDown3:
					gradientBrush = GetDiagonalDown3(color1, color2);
					break;
				case FillEffect.FromCorner1:
					gradientBrush = GetCorner1(color1, color2);
					break;
				case FillEffect.FromCorner2:
					gradientBrush = GetCorner2(color1, color2);
					break;
				case FillEffect.FromCorner3:
					gradientBrush = GetCorner3(color1, color2);
					break;
				case FillEffect.FromCorner4:
					gradientBrush = GetCorner4(color1, color2);
					break;
				case FillEffect.FromCenter:					//중앙에서 모서리쪽으로
					gradientBrush = GetCenter(color1, color2);
					break;
				default:
					break;
			}

			return gradientBrush;
		}

		#region private static methods

		/// <summary>
		/// Recovers the effect by comparing a brush's geometry with the same unit points the
		/// builders use. Linear brushes are matched by exact StartPoint and EndPoint equality. For
		/// the forward directions, the stop count then separates variant 1 (exactly two stops) from
		/// variant 3 (any other count); reversed directions ignore the count. Radial brushes are
		/// matched on GradientOrigin alone. A null brush, another brush type, or points that match
		/// none of these, even slightly off, fall through to Horizontal1.
		/// </summary>
		public static FillEffect GetFillEffect(GradientBrush gradientBrush)
		{
			if (gradientBrush is LinearGradientBrush)
			{
				LinearGradientBrush linearGradientBrush = gradientBrush as LinearGradientBrush;

				if (linearGradientBrush.StartPoint == TopCenter &&
					linearGradientBrush.EndPoint == BottomCenter)
				{
					// Example: GetHorizontal3 adds three stops, so Count is 3 and the result is
					// Horizontal3, while GetHorizontal1 adds two and yields Horizontal1.
					if (linearGradientBrush.GradientStops.Count == 2)
						return FillEffect.Horizontal1;
					else
						return FillEffect.Horizontal3;
				}
				else if (linearGradientBrush.StartPoint == BottomCenter &&
							linearGradientBrush.EndPoint == TopCenter)
				{
					// The reversed direction has only a variant 2, so the stop count is not
					// checked.
					return FillEffect.Horizontal2;
				}
				else if (linearGradientBrush.StartPoint == MiddleLeft &&
							linearGradientBrush.EndPoint == MiddleRight)
				{
					if (linearGradientBrush.GradientStops.Count == 2)
						return FillEffect.Vertical1;
					else
						return FillEffect.Vertical3;
				}
				else if (linearGradientBrush.StartPoint == MiddleRight &&
							linearGradientBrush.EndPoint == MiddleLeft)
				{
					return FillEffect.Vertical2;
				}
				else if (linearGradientBrush.StartPoint == TopLeft &&
							linearGradientBrush.EndPoint == BottomRight)
				{
					if (linearGradientBrush.GradientStops.Count == 2)
						return FillEffect.DiagonalUp1;
					else
						return FillEffect.DiagonalUp3;
				}
				else if (linearGradientBrush.StartPoint == BottomRight &&
							linearGradientBrush.EndPoint == TopLeft)
				{
					return FillEffect.DiagonalUp2;
				}
				else if (linearGradientBrush.StartPoint == TopRight &&
							linearGradientBrush.EndPoint == BottomLeft)
				{
					if (linearGradientBrush.GradientStops.Count == 2)
						return FillEffect.DiagonalDown1;
					else
						return FillEffect.DiagonalDown3;
				}
				else if (linearGradientBrush.StartPoint == BottomLeft &&
							linearGradientBrush.EndPoint == TopRight)
				{
					return FillEffect.DiagonalDown2;
				}
			}
			else if (gradientBrush is RadialGradientBrush)
			{
				RadialGradientBrush radialGradientBrush = gradientBrush as RadialGradientBrush;

				// Only the origin is compared; Center and radii are not read, so any radial brush
				// whose origin sits on one of these points maps to that effect.
				if (radialGradientBrush.GradientOrigin == TopLeft)
				{
					return FillEffect.FromCorner1;
				}
				else if (radialGradientBrush.GradientOrigin == TopRight)
				{
					return FillEffect.FromCorner2;
				}
				else if (radialGradientBrush.GradientOrigin == BottomLeft)
				{
					return FillEffect.FromCorner3;
				}
				else if (radialGradientBrush.GradientOrigin == BottomRight)
				{
					return FillEffect.FromCorner4;
				}
				else if (radialGradientBrush.GradientOrigin == MiddleCenter)
				{
					return FillEffect.FromCenter;
				}
			}

			// Fallback for null, unknown brush types and unmatched geometry.
			return FillEffect.Horizontal1;
		}

		/// <summary>
		/// The three numbered variants of each linear direction share one category, the four
		/// corners share FromCorner, and FromCenter stands alone; any other value maps to
		/// Horizontal.
		/// </summary>
		public static FillEffectCategory GetFillEffectCategory(FillEffect fillEffect)
		{
			switch (fillEffect)
			{
				case FillEffect.Horizontal1:
				case FillEffect.Horizontal2:
				case FillEffect.Horizontal3:
					return FillEffectCategory.Horizontal;

				case FillEffect.Vertical1:
				case FillEffect.Vertical2:
				case FillEffect.Vertical3:
					return FillEffectCategory.Vertical;

				case FillEffect.DiagonalUp1:
				case FillEffect.DiagonalUp2:
				case FillEffect.DiagonalUp3:
					return FillEffectCategory.DiagonalUp;

				case FillEffect.DiagonalDown1:
				case FillEffect.DiagonalDown2:
				case FillEffect.DiagonalDown3:
					return FillEffectCategory.DiagonalDown;

				case FillEffect.FromCorner1:
				case FillEffect.FromCorner2:
				case FillEffect.FromCorner3:
				case FillEffect.FromCorner4:
					return FillEffectCategory.FromCorner;

				case FillEffect.FromCenter:
					return FillEffectCategory.FromCenter;

				default:
					return FillEffectCategory.Horizontal;
			}
		}

		/// <summary>
		/// Coordinates are relative to the brush's unit box, with x growing rightward, y downward
		/// and (0,0) at the top-left corner; WPF gradient brushes use this bounding-box space by
		/// default. Each access returns a new Point. Point equality compares X and Y values, which
		/// lets GetFillEffect match brushes built from these properties.
		/// </summary>
		private static Point TopLeft
		{
			get
			{
				return new Point(0.0, 0.0);
			}
		}

		private static Point TopCenter
		{
			get
			{
				return new Point(0.5, 0.0);
			}
		}

		private static Point TopRight
		{
			get
			{
				return new Point(1.0, 0.0);
			}
		}

		private static Point MiddleLeft
		{
			get
			{
				return new Point(0.0, 0.5);
			}
		}

		private static Point MiddleCenter
		{
			get
			{
				return new Point(0.5, 0.5);
			}
		}

		private static Point MiddleRight
		{
			get
			{
				return new Point(1.0, 0.5);
			}
		}

		private static Point BottomLeft
		{
			get
			{
				return new Point(0.0, 1.0);
			}
		}

		private static Point BottomCenter
		{
			get
			{
				return new Point(0.5, 1.0);
			}
		}

		private static Point BottomRight
		{
			get
			{
				return new Point(1.0, 1.0);
			}
		}

		/// <summary>
		/// Two-stop linear brush with color1 at the top edge blending to color2 at the bottom. The
		/// other linear builders differ only in their point pair and, for the variants ending in 3,
		/// a mirrored third stop.
		/// </summary>
		private static GradientBrush GetHorizontal1(Color color1, Color color2)
		{
			LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
			linearGradientBrush.StartPoint = TopCenter;
			linearGradientBrush.EndPoint = BottomCenter;

			var stop1 = new GradientStop(color1, 0.0);
			var stop2 = new GradientStop(color2, 1.0);

			linearGradientBrush.GradientStops.Add(stop1);
			linearGradientBrush.GradientStops.Add(stop2);

			return linearGradientBrush;
		}

		/// <summary>
		/// Swaps GetHorizontal1's start and end, so color1 sits at the bottom and color2 at the
		/// top.
		/// </summary>
		private static GradientBrush GetHorizontal2(Color color1, Color color2)
		{
			LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
			linearGradientBrush.StartPoint = BottomCenter;
			linearGradientBrush.EndPoint = TopCenter;

			var stop1 = new GradientStop(color1, 0.0);
			var stop2 = new GradientStop(color2, 1.0);

			linearGradientBrush.GradientStops.Add(stop1);
			linearGradientBrush.GradientStops.Add(stop2);

			return linearGradientBrush;
		}

		/// <summary>
		/// Same direction as GetHorizontal1 but with three stops, giving color1 at the top and
		/// bottom edges and color2 across the middle. GetFillEffect tells the two apart only by
		/// stop count.
		/// </summary>
		private static GradientBrush GetHorizontal3(Color color1, Color color2)
		{
			LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
			linearGradientBrush.StartPoint = TopCenter;
			linearGradientBrush.EndPoint = BottomCenter;

			var stop1 = new GradientStop(color1, 0.0);
			var stop2 = new GradientStop(color2, 0.5);
			var stop3 = new GradientStop(color1, 1.0);

			linearGradientBrush.GradientStops.Add(stop1);
			linearGradientBrush.GradientStops.Add(stop2);
			linearGradientBrush.GradientStops.Add(stop3);

			return linearGradientBrush;
		}

		/// <summary>
		/// color1 at the left edge blending to color2 at the right edge.
		/// </summary>
		private static GradientBrush GetVertical1(Color color1, Color color2)
		{
			LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
			linearGradientBrush.StartPoint = MiddleLeft;
			linearGradientBrush.EndPoint = MiddleRight;

			var stop1 = new GradientStop(color1, 0.0);
			var stop2 = new GradientStop(color2, 1.0);

			linearGradientBrush.GradientStops.Add(stop1);
			linearGradientBrush.GradientStops.Add(stop2);

			return linearGradientBrush;
		}

		/// <summary>
		/// Reverse of GetVertical1, with color1 on the right and color2 on the left.
		/// </summary>
		private static GradientBrush GetVertical2(Color color1, Color color2)
		{
			LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
			linearGradientBrush.StartPoint = MiddleRight;
			linearGradientBrush.EndPoint = MiddleLeft;

			var stop1 = new GradientStop(color1, 0.0);
			var stop2 = new GradientStop(color2, 1.0);

			linearGradientBrush.GradientStops.Add(stop1);
			linearGradientBrush.GradientStops.Add(stop2);

			return linearGradientBrush;
		}

		/// <summary>
		/// color1 at both side edges and color2 along the vertical middle line.
		/// </summary>
		private static GradientBrush GetVertical3(Color color1, Color color2)
		{
			LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
			linearGradientBrush.StartPoint = MiddleLeft;
			linearGradientBrush.EndPoint = MiddleRight;

			var stop1 = new GradientStop(color1, 0.0);
			var stop2 = new GradientStop(color2, 0.5);
			var stop3 = new GradientStop(color1, 1.0);

			linearGradientBrush.GradientStops.Add(stop1);
			linearGradientBrush.GradientStops.Add(stop2);
			linearGradientBrush.GradientStops.Add(stop3);

			return linearGradientBrush;
		}

		/// <summary>
		/// Runs corner to corner from top-left to bottom-right, with color1 at the top-left corner.
		/// </summary>
		private static GradientBrush GetDiagonalUp1(Color color1, Color color2)
		{
			LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
			linearGradientBrush.StartPoint = TopLeft;
			linearGradientBrush.EndPoint = BottomRight;

			var stop1 = new GradientStop(color1, 0.0);
			var stop2 = new GradientStop(color2, 1.0);

			linearGradientBrush.GradientStops.Add(stop1);
			linearGradientBrush.GradientStops.Add(stop2);

			return linearGradientBrush;
		}

		/// <summary>
		/// Reverse of GetDiagonalUp1, with color1 at the bottom-right corner.
		/// </summary>
		private static GradientBrush GetDiagonalUp2(Color color1, Color color2)
		{
			LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
			linearGradientBrush.StartPoint = BottomRight;
			linearGradientBrush.EndPoint = TopLeft;

			var stop1 = new GradientStop(color1, 0.0);
			var stop2 = new GradientStop(color2, 1.0);

			linearGradientBrush.GradientStops.Add(stop1);
			linearGradientBrush.GradientStops.Add(stop2);

			return linearGradientBrush;
		}

		/// <summary>
		/// color1 at the top-left and bottom-right corners, with color2 halfway along the diagonal.
		/// </summary>
		private static GradientBrush GetDiagonalUp3(Color color1, Color color2)
		{
			LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
			linearGradientBrush.StartPoint = TopLeft;
			linearGradientBrush.EndPoint = BottomRight;

			var stop1 = new GradientStop(color1, 0.0);
			var stop2 = new GradientStop(color2, 0.5);
			var stop3 = new GradientStop(color1, 1.0);

			linearGradientBrush.GradientStops.Add(stop1);
			linearGradientBrush.GradientStops.Add(stop2);
			linearGradientBrush.GradientStops.Add(stop3);

			return linearGradientBrush;
		}

		/// <summary>
		/// Runs from top-right to bottom-left, with color1 at the top-right corner.
		/// </summary>
		private static GradientBrush GetDiagonalDown1(Color color1, Color color2)
		{
			LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
			linearGradientBrush.StartPoint = TopRight;
			linearGradientBrush.EndPoint = BottomLeft;

			var stop1 = new GradientStop(color1, 0.0);
			var stop2 = new GradientStop(color2, 1.0);

			linearGradientBrush.GradientStops.Add(stop1);
			linearGradientBrush.GradientStops.Add(stop2);

			return linearGradientBrush;
		}

		/// <summary>
		/// Reverse of GetDiagonalDown1, with color1 at the bottom-left corner.
		/// </summary>
		private static GradientBrush GetDiagonalDown2(Color color1, Color color2)
		{
			LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
			linearGradientBrush.StartPoint = BottomLeft;
			linearGradientBrush.EndPoint = TopRight;

			var stop1 = new GradientStop(color1, 0.0);
			var stop2 = new GradientStop(color2, 1.0);

			linearGradientBrush.GradientStops.Add(stop1);
			linearGradientBrush.GradientStops.Add(stop2);

			return linearGradientBrush;
		}

		/// <summary>
		/// color1 at the top-right and bottom-left corners, with color2 halfway between.
		/// </summary>
		private static GradientBrush GetDiagonalDown3(Color color1, Color color2)
		{
			LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
			linearGradientBrush.StartPoint = TopRight;
			linearGradientBrush.EndPoint = BottomLeft;

			var stop1 = new GradientStop(color1, 0.0);
			var stop2 = new GradientStop(color2, 0.5);
			var stop3 = new GradientStop(color1, 1.0);

			linearGradientBrush.GradientStops.Add(stop1);
			linearGradientBrush.GradientStops.Add(stop2);
			linearGradientBrush.GradientStops.Add(stop3);

			return linearGradientBrush;
		}

		/// <summary>
		/// Radial brush centered on and originating at the top-left corner, with radii of half the
		/// box. color1 at the corner blends to color2 at half the width and height from it, and
		/// WPF's default pad spread fills the rest with color2. The other corner builders change
		/// only the corner point.
		/// </summary>
		private static GradientBrush GetCorner1(Color color1, Color color2)
		{
			RadialGradientBrush radialGradientBrush = new RadialGradientBrush();
			radialGradientBrush.GradientOrigin = TopLeft;
			radialGradientBrush.Center = TopLeft;
			radialGradientBrush.RadiusX = 0.5;
			radialGradientBrush.RadiusY = 0.5;

			var stop1 = new GradientStop(color1, 0.0);
			var stop2 = new GradientStop(color2, 1.0);

			radialGradientBrush.GradientStops.Add(stop1);
			radialGradientBrush.GradientStops.Add(stop2);

			return radialGradientBrush;
		}

		/// <summary>
		/// Same radial shape anchored at the top-right corner, which GetFillEffect reads back as
		/// FromCorner2.
		/// </summary>
		private static GradientBrush GetCorner2(Color color1, Color color2)
		{
			RadialGradientBrush radialGradientBrush = new RadialGradientBrush();
			radialGradientBrush.GradientOrigin = TopRight;
			radialGradientBrush.Center = TopRight;
			radialGradientBrush.RadiusX = 0.5;
			radialGradientBrush.RadiusY = 0.5;

			var stop1 = new GradientStop(color1, 0.0);
			var stop2 = new GradientStop(color2, 1.0);

			radialGradientBrush.GradientStops.Add(stop1);
			radialGradientBrush.GradientStops.Add(stop2);

			return radialGradientBrush;
		}

		/// <summary>
		/// Same radial shape anchored at the bottom-left corner.
		/// </summary>
		private static GradientBrush GetCorner3(Color color1, Color color2)
		{
			RadialGradientBrush radialGradientBrush = new RadialGradientBrush();
			radialGradientBrush.GradientOrigin = BottomLeft;
			radialGradientBrush.Center = BottomLeft;
			radialGradientBrush.RadiusX = 0.5;
			radialGradientBrush.RadiusY = 0.5;

			var stop1 = new GradientStop(color1, 0.0);
			var stop2 = new GradientStop(color2, 1.0);

			radialGradientBrush.GradientStops.Add(stop1);
			radialGradientBrush.GradientStops.Add(stop2);

			return radialGradientBrush;
		}

		/// <summary>
		/// Same radial shape anchored at the bottom-right corner.
		/// </summary>
		private static GradientBrush GetCorner4(Color color1, Color color2)
		{
			RadialGradientBrush radialGradientBrush = new RadialGradientBrush();
			radialGradientBrush.GradientOrigin = BottomRight;
			radialGradientBrush.Center = BottomRight;
			radialGradientBrush.RadiusX = 0.5;
			radialGradientBrush.RadiusY = 0.5;

			var stop1 = new GradientStop(color1, 0.0);
			var stop2 = new GradientStop(color2, 1.0);

			radialGradientBrush.GradientStops.Add(stop1);
			radialGradientBrush.GradientStops.Add(stop2);

			return radialGradientBrush;
		}

		/// <summary>
		/// Center is a literal Point equal to MiddleCenter. Radii of 0.5 make the ellipse touch all
		/// four edge midpoints, so color1 in the middle blends to color2 at the edges, and the
		/// corners outside the ellipse pad with color2.
		/// </summary>
		private static GradientBrush GetCenter(Color color1, Color color2)
		{
			RadialGradientBrush radialGradientBrush = new RadialGradientBrush();
			radialGradientBrush.GradientOrigin = MiddleCenter;
			radialGradientBrush.Center = new Point(0.5, 0.5);
			radialGradientBrush.RadiusX = 0.5;
			radialGradientBrush.RadiusY = 0.5;

			var stop1 = new GradientStop(color1, 0.0);
			var stop2 = new GradientStop(color2, 1.0);

			radialGradientBrush.GradientStops.Add(stop1);
			radialGradientBrush.GradientStops.Add(stop2);

			return radialGradientBrush;
		}

		#endregion //private static methods
	}
}
