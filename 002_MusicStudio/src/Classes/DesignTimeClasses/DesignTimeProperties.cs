/*
 * Provides an attached Background property that takes effect only in the designer. Setting it
 * copies the brush onto the element's own Background through reflection; at run time the change
 * handler returns at once. Design mode is read once, from the default value of
 * DesignerProperties.IsInDesignModeProperty on FrameworkElement, and then cached.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace MusicStudio.Classes.DesignTimeClasses
{
	public static class DesignTimeProperties
	{
		public static DependencyProperty BackgroundProperty = DependencyProperty.RegisterAttached("Background", typeof(Brush), typeof(DesignTimeProperties), new PropertyMetadata(OnDesignTimeBackgroundChanged));

		private static bool? inDesignMode;

		private static bool InDesignMode
		{
			get
			{
				if (!inDesignMode.HasValue)
				{
					var prop = DesignerProperties.IsInDesignModeProperty;
					inDesignMode = (bool)DependencyPropertyDescriptor
							 .FromProperty(prop, typeof(FrameworkElement))
							 .Metadata.DefaultValue;
				}
				return inDesignMode.GetValueOrDefault(false);
			}
		}

		public static Brush GetBackground(DependencyObject dependencyObject)
		{
			return (Brush)dependencyObject.GetValue(BackgroundProperty);
		}

		public static void SetBackground(DependencyObject dependencyObject, Brush value)
		{
			dependencyObject.SetValue(BackgroundProperty, value);
		}

		private static void OnDesignTimeBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (!InDesignMode)
			{
				return;
			}
			// The target type must have a public Background property, because GetProperty's result
			// is used without a check.
			d.GetType().GetProperty("Background").SetValue(d, e.NewValue, null);
		}
	}
}
