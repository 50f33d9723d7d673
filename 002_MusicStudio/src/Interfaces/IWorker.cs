namespace MusicStudio.Interfaces
{
  using static MusicStudio.Types;


  /// <summary>
  /// Stellt einen Worker für asynchrone Prozesse dar.
  /// </summary>
  public interface IWorker
  {
    /// <summary>
    /// Gibt an, ob der Prozess abgebrochen wurde.
    /// </summary>
    bool Aborted { get; set; }


    /// <summary>
    /// Wird bei Fortschritt eines Prozesses aufgerufen.
    /// </summary>
    event ProgressHandler Progress;


    /// <summary>
    /// Führt den asynchronen Prozess aus.
    /// </summary>
    void Execute();
  }
}
