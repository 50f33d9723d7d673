/*
 * Draws a circular progress arc. Percentage is a fraction where 1 is a full turn, and it is turned
 * into Angle in degrees. Every change of Angle, Radius, StrokeThickness or SegmentColor calls
 * RenderArc, which recomputes the start and end points of the arc segment in the XAML path. The
 * arc starts at the top centre of a square of side 2 × Radius, and its end moves through the right
 * middle at 90° and the bottom centre at 180°.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MusicStudio.Controls
{
	public partial class CircularProgressControl : UserControl
	{
		public CircularProgressControl()
		{
			InitializeComponent();

			// Percentage still holds its default 0 here, so Angle changes from its registered
			// default 120 to 0. That change runs OnPropertyChanged and gives the first RenderArc
			// call, after InitializeComponent has created the named path parts.
			Angle = Percentage * 360;
		}

		public int Radius
		{
			get { return (int)GetValue(RadiusProperty); }
			set { SetValue(RadiusProperty, value); }
		}

		public Brush SegmentColor
		{
			get { return (Brush)GetValue(SegmentColorProperty); }
			set { SetValue(SegmentColorProperty, value); }
		}

		public int StrokeThickness
		{
			get { return (int)GetValue(StrokeThicknessProperty); }
			set { SetValue(StrokeThicknessProperty, value); }
		}

		public double Percentage
		{
			get { return (double)GetValue(PercentageProperty); }
			set { SetValue(PercentageProperty, value); }
		}

		protected double Angle
		{
			get { return (double)GetValue(AngleProperty); }
			set { SetValue(AngleProperty, value); }
		}

		public static readonly DependencyProperty PercentageProperty = DependencyProperty.Register("Percentage", typeof(double), typeof(CircularProgressControl), new PropertyMetadata(0d, OnPercentageChanged));
		public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(int), typeof(CircularProgressControl), new PropertyMetadata(5, OnPropertyChanged));
		public static readonly DependencyProperty SegmentColorProperty = DependencyProperty.Register("SegmentColor", typeof(Brush), typeof(CircularProgressControl), new PropertyMetadata(new SolidColorBrush(Colors.Red), OnPropertyChanged));
		public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register("Radius", typeof(int), typeof(CircularProgressControl), new PropertyMetadata(25, OnPropertyChanged));
		/// <summary>
		/// The default 120 lasts only until the constructor runs; within this class Angle is set
		/// only from Percentage.
		/// </summary>
		protected static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(CircularProgressControl), new PropertyMetadata(120d, OnPropertyChanged));

		private static void OnPercentageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			var userControl = sender as CircularProgressControl;

			// Example: 0.25 gives 90°. Percentage itself does not redraw; the change of Angle runs
			// OnPropertyChanged, which calls RenderArc.
			userControl.Angle = userControl.Percentage * 360;
		}

		private static void OnPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			var userControl = sender as CircularProgressControl;
			userControl.RenderArc();
		}
		public void RenderArc()
		{
			Point startPoint = new Point(Radius, 0);
			// ComputeCartesianCoordinate returns a point around the origin, and adding Radius to
			// both coordinates moves it into the square whose top-left is (0,0), like startPoint.
			// Example: Angle 90 and Radius 25 give (25, 0), then (50, 25).
			Point endPoint = ComputeCartesianCoordinate(Angle, Radius);
			endPoint.X += Radius;
			endPoint.Y += Radius;

			pathRoot.Width = Radius * 2 + StrokeThickness;
			pathRoot.Height = Radius * 2 + StrokeThickness;
			pathRoot.Margin = new Thickness(StrokeThickness, StrokeThickness, 0, 0);

			// ArcSegment has to be told when the sweep passes half a circle: 270° needs the large
			// arc and 90° the small one.
			bool largeArc = Angle > 180.0;
			Size outerArcSize = new Size(Radius, Radius);

			pathFigure.StartPoint = startPoint;

			// At 0° or 360° the end point rounds to the start point (Radius, 0), and an arc whose
			// two ends coincide draws nothing. Nudging the end 0.01 to the left leaves an almost
			// full circle at 360°.
			if (startPoint.X == Math.Round(endPoint.X) && startPoint.Y == Math.Round(endPoint.Y))
			{
				endPoint.X -= 0.01;
			}

			arcSegment.Point = endPoint;
			arcSegment.Size = outerArcSize;
			arcSegment.IsLargeArc = largeArc;

		}

		private Point ComputeCartesianCoordinate(double angle, double radius)
		{
			// convert to radians
			double angleRad = (Math.PI / 180.0) * (angle - 90);

			// Subtracting 90 before the conversion makes 0° point straight up, because screen Y
			// grows downward. With radius 25, angle 0 gives (0, -25) and angle 90 gives (25, 0).
			double x = radius * Math.Cos(angleRad);
			double y = radius * Math.Sin(angleRad);

			return new Point(x, y);
		}
	}
}
