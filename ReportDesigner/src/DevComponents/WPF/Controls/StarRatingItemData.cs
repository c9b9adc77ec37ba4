/*
 * Builds a star-shaped path geometry from a point count and inner and outer diameters on first
 * read of PathData; the nested converter sets those three values from a string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
namespace DevComponents.WPF.Controls
{
	[TypeConverter(typeof(StarRatingItemData.StarDataTypeConverter))]
	public class StarRatingItemData : PathRatingItemData
	{
		#region Constructors


		public StarRatingItemData()
		{
			Points = 5;
			InnerDiameter = 9.75;
			OuterDiameter = 25;
			BaseColor = Colors.Yellow;
		}

		#endregion Constructors

		#region Public Properties


		public int Points { get; set; }

		public double InnerDiameter { get; set; }

		public double OuterDiameter { get; set; }

		public override Geometry PathData
		{
			get
			{
				// The star is built only while the base value is null, so later changes to Points
				// or the diameters don't alter the stored geometry.
				if (base.PathData == null)
				{
					PathData = CreateStar(Points, InnerDiameter, OuterDiameter);
				}

				return base.PathData;
			}
		}

		#endregion Public Properties

		#region Private

		private static PathGeometry CreateStar(int points, double innerDiameter, double outerDiameter)
		{
			// Vertices alternate every pi/points radians from the top: for 5 points, inner
			// vertices fall at 36, 108 … 324 degrees and outer ones at 72 … 360, the last meeting
			// the start point.
			var angle = Math.PI / points;
			var theta = angle;
			var innerRadius = innerDiameter / 2.0;
			var outerRaduis = outerDiameter / 2.0;

			// create the path
			var star = new PathFigure()
			{
				StartPoint = GetPoint(0.0, outerRaduis, outerRaduis),
				IsClosed = true,
				IsFilled = true
			};

			while (theta < 2.0 * Math.PI)
			{
				star.Segments.Add(new LineSegment() { Point = GetPoint(theta, innerRadius, outerRaduis), IsStroked = true });
				star.Segments.Add(new LineSegment() { Point = GetPoint(theta += angle, outerRaduis, outerRaduis), IsStroked = true });
				theta += angle;
			}

			var pgc = new PathFigureCollection(new List<PathFigure>() { star });
			var myPathGeometry = new PathGeometry() { Figures = pgc };
			return myPathGeometry;
		}

		private static Point GetPoint(double radians, double radius, double outerRadius)
		{
			// Adding the outer radius puts the star in a box of outerDiameter at the origin; the
			// negated cosine makes angle 0 the top, since screen y grows downward.
			return new Point((radius * Math.Sin(radians)) + outerRadius, (-radius * Math.Cos(radians)) + outerRadius);
		}

		#endregion Private

		private class StarDataTypeConverter : TypeConverter
		{
			public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
			{
				return (sourceType == typeof(string));
			}

			public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
			{
				// Missing values keep the constructor defaults, so "6, 10" gives 6 points, inner
				// 10 and outer 25; the diameters parse with the invariant culture.
				var values = ((string)value).Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

				var data = new StarRatingItemData();

				if (values.Length > 0)
					data.Points = int.Parse(values[0]);

				if (values.Length > 1)
					data.InnerDiameter = double.Parse(values[1], CultureInfo.InvariantCulture);

				if (values.Length > 2)
					data.OuterDiameter = double.Parse(values[2], CultureInfo.InvariantCulture);

				return data;
			}
		}
	}
}
