/*
 * Draws a round progress indicator. Setting the Percentage dependency property, a fraction where
 * 1.0 means 100, makes the change callback write a rounded percent string into the protected
 * PercentageText property for the XAML to show. Each size change resizes the border circle and
 * sets the progress circle's radius from the smaller of the actual width and height, so the ring
 * stays round in a non-square layout. In design mode the control shows 0.61.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using MusicStudio.Classes;

namespace MusicStudio.Controls
{
    /// <summary>
    /// Interaction logic for CircularProgressBar.xaml
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        public CircularProgressBar()
            : base()
        {
            InitializeComponent();

            SizeChanged += new SizeChangedEventHandler(CircularProgressBar_SizeChanged);

            if (AppInfo.IsDesignMode)
            {
                Percentage = 0.61;
            }
        }

        public double Percentage
        {
            get { return (double)GetValue(PercentageProperty); }
            set { SetValue(PercentageProperty, value); }
        }

        public static readonly DependencyProperty PercentageProperty =
            DependencyProperty.Register("Percentage", typeof(double), typeof(CircularProgressBar), new UIPropertyMetadata(0.0, OnPercentageChanged));

        private static void OnPercentageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            CircularProgressBar progressBar = sender as CircularProgressBar;

            // Math.Round with no mode uses banker's rounding, so 0.625 becomes 62.5 and then
            // "62%", while 0.615 becomes "62%" too.
            progressBar.PercentageText = ((int)Math.Round(progressBar.Percentage * 100, 0)).ToString() + "%";
        }

        protected static readonly DependencyProperty PercentageTextProperty =
            DependencyProperty.Register("PercentageText", typeof(string), typeof(CircularProgressBar), new UIPropertyMetadata("0%"));


        protected string PercentageText
        {
            get { return (string)GetValue(PercentageTextProperty); }
            set { SetValue(PercentageTextProperty, value); }
        }

        #region Internal

        private void CircularProgressBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateProgressCircles();
        }

        private void CircularProgressBar_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateProgressCircles();
        }

        private void UpdateProgressCircles()
        {
            // Example: a 100x80 control with border stroke 2 and progress stroke 6 gives a border
            // circle of 80 - 4 = 76 and a radius of 40 - 4 - 6 = 30.
            double dSmallest = Math.Min(ActualWidth, ActualHeight);
            double dParentSize = dSmallest;

            double dBorderSize = dParentSize - (borderCircle.StrokeThickness * 2);
            // Clamps at zero keep the sizes from going negative when the control is smaller than
            // its strokes; WPF rejects a negative Width.
            if (dBorderSize < 0)
                dBorderSize = 0;

            borderCircle.Width = dBorderSize;
            borderCircle.Height = dBorderSize;

            // Update the progress circle
            double dProgressCircleRadius = dParentSize / 2;
            dProgressCircleRadius = dProgressCircleRadius - (borderCircle.StrokeThickness * 2);
            if (dProgressCircleRadius < 0)
                dProgressCircleRadius = 0;

            double dHalfTotalProgressThickness = 0;

            dProgressCircleRadius = dProgressCircleRadius - dHalfTotalProgressThickness;
            if (dProgressCircleRadius < 0)
                dProgressCircleRadius = 0;

            dProgressCircleRadius = dProgressCircleRadius - progressCircle.StrokeThickness;
            if (dProgressCircleRadius < 0)
                dProgressCircleRadius = 0;

            // The cast truncates, so a computed radius of 30.7 becomes 30.
            progressCircle.Radius = (int)dProgressCircleRadius;
        }

        #endregion
    }
}
