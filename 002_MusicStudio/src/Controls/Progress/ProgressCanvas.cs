/*
 * Draws an animated progress wave as a row of dots on a canvas. A wave of 100 samples is computed
 * once; each timer tick shifts the starting sample by 3, copies the shifted wave into the dot
 * positions with a little random jitter and redraws. The timer runs only while the canvas is
 * visible, and in design mode no timer is made and a fixed frame is drawn instead. The first and
 * last dots use brushes of falling opacity, so the row fades out at both ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using System.Timers;
using Common;

namespace MusicStudio.Controls.Progress
{
    class ProgressCanvas : Canvas
    {
        /// <summary>
        /// Precomputed wave samples, one for each dot, indexed with a wrapping start offset.
        /// </summary>
        private double[] m_aValueCache;
        private System.Windows.Forms.Timer m_animationTimer;
        private int m_nCurrentStartOffset = 0;
        private Brush m_pointBrush;
        private Brush[] m_aFadeBrushes;
        /// <summary>
        /// Current vertical value for each dot, in the same units as the cache; OnRender scales it
        /// to pixels.
        /// </summary>
        private double[] m_aCurrentPositions;

        /**
         * Default Constructor.
         */
        public ProgressCanvas()
            :
            base()
        {

            // Brushes are cloned from the shared white brush and frozen before their opacity is
            // set, which keeps the shared brush unchanged.
            m_pointBrush = Brushes.White.Clone();
            m_pointBrush.Opacity = 0.8d;
            m_pointBrush.Freeze();
            int nCacheSize = 100;
            m_aValueCache = new double[nCacheSize];
            for (int i = 0; i < nCacheSize; ++i)
            {
                // Sample position runs from 0 to 0.99 in steps of 0.01.
                double position = i * (1.0d / m_aValueCache.Length);
                // Mix of three waves, halved; its magnitude stays below about 0.82, so dots stay
                // inside the canvas height.
                m_aValueCache[i] = ((Math.Sin(position * 2 * Math.PI) + (Math.Cos(position * 6 * Math.PI) / 2) + (Math.Sin(position * 100) / 7)) / 2);
            }

            m_aFadeBrushes = new Brush[20];
            for (int i = 0; i < m_aFadeBrushes.Length; ++i)
            {
                m_aFadeBrushes[i] = m_pointBrush.Clone();
                // Opacity rises linearly from 0 to just under 0.8: i=0 gives 0, i=10 gives 0.4,
                // i=19 gives 0.76.
                m_aFadeBrushes[i].Opacity = (i * m_pointBrush.Opacity) / m_aFadeBrushes.Length;
                m_aFadeBrushes[i].Freeze();
            }

            m_aCurrentPositions = new double[m_aValueCache.Length];

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                m_animationTimer = new System.Windows.Forms.Timer();
                // A Windows Forms timer raises Tick on the thread that created it, here the UI
                // thread; 50 ms gives about 20 frames a second.
                m_animationTimer.Interval = 50;
            }
            else
            {
                // In the designer four updates produce a static frame to show.
                for (int i = 0; i < 4; ++i)
                {
                    updatePositions();
                }
                this.InvalidateVisual();
            }


        }

        /**
         * Destructor
         */
        ~ProgressCanvas()
        {
            if (m_animationTimer != null)
            {
                if (m_animationTimer.Enabled)
                {
                    m_animationTimer.Stop();
                    m_animationTimer.Tick -= m_animationTimer_Tick;
                }
                m_animationTimer.Dispose();
                m_animationTimer = null;
            }
            m_aCurrentPositions = null;
            m_aFadeBrushes = null;
            m_aValueCache = null;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // The Tick handler is attached when the canvas becomes visible and detached when it is
            // hidden, so the animation runs only on screen.
            if (e.Property.Name == "IsVisible" && m_animationTimer != null)
            {
                if ((Boolean)e.NewValue)
                {
                    m_animationTimer.Tick += new EventHandler(m_animationTimer_Tick);
                    m_animationTimer.Start();
                }
                else
                {
                    m_animationTimer.Stop();
                    m_animationTimer.Tick -= m_animationTimer_Tick;
                }
            }
        }

        private void m_animationTimer_Tick(object sender, EventArgs e)
        {
            if (IsVisible)
            {
                // The offset runs 0, 3, … 99 and then resets to 0 once it passes the cache length.
                m_nCurrentStartOffset += 3;
                if (m_nCurrentStartOffset > m_aValueCache.Length)
                {
                    m_nCurrentStartOffset = 0;
                }
                updatePositions();
                this.InvalidateVisual();
            }
        }

        private void updatePositions()
        {
            Random r = new Random();
            for (int i = 0; i < m_aValueCache.Length; ++i)
            {
                // The modulo wraps the shifted index back into the cache.
                int cacheIndex = (i + m_nCurrentStartOffset) % m_aValueCache.Length;
                double dist = m_aValueCache[cacheIndex] - m_aCurrentPositions[i];
                // Adding the distance sets the dot exactly onto the shifted wave value; the jitter
                // below then moves it by at most 1/30 either way.
                m_aCurrentPositions[i] += dist;
                m_aCurrentPositions[i] += ((r.NextDouble() * 2) - 1) / 30;
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // The origin moves to the vertical middle, and heights are negated below so positive
            // values are drawn upward.
            dc.PushTransform(new TranslateTransform(0, ActualHeight / 2));
            double width = ActualWidth / m_aCurrentPositions.Length;
            for (int i = 0; i < m_aCurrentPositions.Length; ++i)
            {
                double position = i * width;
                // Example: a value of 0.5 on a canvas 40 high puts the dot 10 pixels above the
                // middle.
                double height = m_aCurrentPositions[i] * ActualHeight / 2;
                Brush drawBrush;
                // The first 20 dots take fade brushes 0 to 19; dots 81 to 99 take brushes 19 down
                // to 1; dot 80 and those before it use the full brush.
                if (i < m_aFadeBrushes.Length)
                {
                    drawBrush = m_aFadeBrushes[i];
                }
                else if (i > m_aCurrentPositions.Length - m_aFadeBrushes.Length)
                {
                    drawBrush = m_aFadeBrushes[m_aCurrentPositions.Length - i];
                }
                else
                {
                    drawBrush = m_pointBrush;
                }
                // Each dot is a circle of radius 0.75 with no outline.
                dc.DrawEllipse(drawBrush, null, new Point(position, -height), 0.75, 0.75);
            }
            dc.Pop();
        }
    }
}
