/*
 * A base for bindable items: it raises PropertyChanged with one cached event-args object per
 * property name and sets Dirty whenever it notifies.
 */
using System.ComponentModel;
using System.Collections.Generic;

namespace MusicStudio.Classes
{
  public class BaseBindingItem : INotifyPropertyChanged
  {
    public static readonly bool IsInDesignMode = DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject());

    public event PropertyChangedEventHandler PropertyChanged;
    private readonly Dictionary<string, PropertyChangedEventArgs> _propertyChangedArgsCache = new Dictionary<string, PropertyChangedEventArgs>();

    public BaseBindingItem()
    {
      // New items start dirty.
      this.Dirty = true;
    }

    #region properties
    public bool Dirty
    {
      get;
      set;
    }
    #endregion


    protected void OnPropertyChanged(string name)
    {
      var propertyChanged = this.PropertyChanged;
      // With no subscribers, nothing is raised and Dirty is not set.
      if (propertyChanged != null && this._propertyChangedArgsCache != null)
      {
        // Each name gets one args instance, which is reused on every later notification.
        if (!this._propertyChangedArgsCache.ContainsKey(name))
          this._propertyChangedArgsCache[name] = new PropertyChangedEventArgs(name);

        propertyChanged(this, this._propertyChangedArgsCache[name]);
        this.Dirty = true;
      }
    }
  }
}
