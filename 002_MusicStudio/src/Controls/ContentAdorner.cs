using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MusicStudio.Controls
{
	/// <summary>
	/// Shows a templated ContentControl above the adorned element, offset by PlacementOffset. It
	/// ignores hit tests so it never takes mouse input away from the elements beneath it.
	/// </summary>
	public class ContentAdorner : Adorner
	{
		private ContentControl m_child;
		private Point m_placementOffset = new Point(0, 0);

		public ContentAdorner(UIElement adornedElement, DataTemplate contentTemplate)
			: base(adornedElement)
		{
			m_child = new ContentControl();
			m_child.ContentTemplate = contentTemplate;

			this.IsHitTestVisible = false;

			// The child must be added as both a logical and a visual child. Without this it gets
			// no inherited resources and is never rendered.
			this.AddLogicalChild(m_child);
			this.AddVisualChild(m_child);
		}

		public void setContentTemplate(DataTemplate contentTemplate)
		{
			m_child.ContentTemplate = contentTemplate;
		}

		public object Content
		{
			get { return m_child.Content; }
			set { m_child.Content = value; }
		}

		public Point PlacementOffset
		{
			get
			{
				return m_placementOffset;
			}
			// The adorner layer caches transforms, so it is asked to update and pick up the new
			// offset. Before the adorner is attached there is no layer, and the offset is simply
			// stored.
			set
			{
				m_placementOffset.X = value.X;
				m_placementOffset.Y = value.Y;
				AdornerLayer layer = this.Parent as AdornerLayer;
				if (layer != null)
				{
					layer.Update(AdornedElement);
				}
			}
		}

		// X and Y are offset from top-left of adorned element
		// No size or clipping is restricted, can extend beyond the content area of an element.
		/// <summary>
		/// NOTE that this can be called many times, whenever the adorner layer needs updating.
		/// </summary>
		public override GeneralTransform
			GetDesiredTransform(GeneralTransform transform)
		{
			// The offset is applied after the base transform, so it moves in the adorned element's
			// coordinate space.
			GeneralTransformGroup result =
				new GeneralTransformGroup();

			result.Children.Add(base.GetDesiredTransform(transform));

			result.Children.Add(
					new TranslateTransform(m_placementOffset.X, m_placementOffset.Y));

			return result;
		}

		#region Overrides of ArrangeMeasure etc...

		/// <summary>
		/// There is always exactly one child, so the index is ignored.
		/// </summary>
		protected override Visual GetVisualChild(int index)
		{
			return m_child;
		}

		protected override int VisualChildrenCount
		{
			get { return 1; }
		}

		protected override Size MeasureOverride(Size constraint)
		{
			m_child.Measure(constraint);

			return m_child.DesiredSize;
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			m_child.Arrange(new Rect(finalSize));
			return finalSize;
		}
		#endregion
	}
}
