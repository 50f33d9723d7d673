namespace MusicStudio.Interfaces
{
  /// <summary>
  /// Typen der MainMenu Buttons.
  /// </summary>
  public enum MainMenuPageButtonTypeEnum
  {
    /// <summary>
    /// Typ nicht definiert.
    /// </summary>
    UNDEFINED,
    /// <summary>
    /// Disc auslesen.
    /// </summary>
    RIP_DISC,
    /// <summary>
    /// Disc brennen.
    /// </summary>
    BURN,
    /// <summary>
    /// Audio CD erstellen
    /// </summary>
    BURN_AUDIO,
    /// <summary>
    /// Audio CD Kopie erstellen
    /// </summary>
    BURN_COPY_AUDIO,
    /// <summary>
    /// Mp3 CD erstellen.
    /// </summary>
    BURN_MP3,
    /// <summary>
    /// Wma CD erstellen.
    /// </summary>
    BURN_WMA,
    /// <summary>
    /// Mixed CD erstellen.
    /// </summary>
    BURN_MIXED,
    /// <summary>
    /// Dateien organisieren.
    /// </summary>
    ORGANIZE,
    /// <summary>
    /// Modify group and its sub-actions; the sub-actions share the MODIFY_ prefix with the group
    /// button.
    /// </summary>
    MODIFY,
    MODIFY_FILE_TAGS,
    MODIFY_CONVERT,
    MODIFY_NORMALIZE,
    MODIFY_ANALYZE,
    /// <summary>
    /// Dateien bearbeiten.
    /// </summary>
    MODIFY_EDIT_FILES,
    /// <summary>
    /// Aufnahme starten.
    /// </summary>
    RECORD,
    /// <summary>
    /// These entries are appended after the documented ones, so existing values keep their numbers.
    /// </summary>
    COVER_EDITOR,
    TRACK_MIXER,
    VIDEO2MUSIC,
    PLAYLIST_GENERATOR,
    AUDIO_SPLITTER
  }
}
