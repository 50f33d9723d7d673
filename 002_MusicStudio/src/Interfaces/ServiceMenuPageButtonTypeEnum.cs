namespace MusicStudio.Interfaces
{
  /// <summary>
  /// Typen der Service-Menu-Page Button.
  /// </summary>
  public enum ServiceMenuPageButtonTypeEnum
  {
    /// <summary>
    /// Zeige Ainet Menü Seite.
    /// </summary>
    AinetMenu,
    /// <summary>
    /// Zeige Popup Nachricht.
    /// </summary>
    InAppMessage
  }
}
