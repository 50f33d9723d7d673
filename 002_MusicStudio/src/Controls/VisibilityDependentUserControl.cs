/*
 * Turns every IsVisible change into a call to the virtual OnVisibilityChanged, passing the old and
 * new values, so subclasses react by overriding that method.
 */
using System.Windows.Controls;
using System.Windows;
namespace MusicStudio.Controls
{
    public class VisibilityDependentUserControl: UserControl
    {
        public VisibilityDependentUserControl()
        {

        }


        protected virtual void OnVisibilityChanged(bool oldValue, bool newValue)
        {
        }


        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // The property is matched by name, and the event's old and new values are unboxed as
            // bool.
            if (e.Property.Name == "IsVisible")
            {
                this.OnVisibilityChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }
    }
}
