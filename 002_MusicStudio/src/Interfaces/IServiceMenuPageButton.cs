namespace MusicStudio.Interfaces
{
  using System.Windows.Media;


  /// <summary>
  /// Stellt ein Menü-Button-Objekt bereit.
  /// </summary>
  public interface IServiceMenuPageButton
  {
    /// <summary>
    /// Typ des Button.
    /// </summary>
    ServiceMenuPageButtonTypeEnum ButtonType { get; set; }
    /// <summary>
    /// Icon des Button.
    /// </summary>
    ImageSource Icon { get; set; }
    /// <summary>
    /// Inhalt des Button.
    /// </summary>
    object Content { get; set; }
    /// <summary>
    /// ToolTip für Button.
    /// </summary>
    object ToolTip { get; set; }
  }
}
