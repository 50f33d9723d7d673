namespace MusicStudio.Interfaces
{
    /// <summary>
    /// Projects that offer an extra settings dialog.
    /// </summary>
    public interface IExtendedProjectSettings
    {
        /// <summary>
        /// Indicates whether settings for this project can be edited.
        /// </summary>
        bool HasExtendedSettings { get; }

        /// <summary>
        /// Show Settings dialog, if available.
        /// </summary>
        void ShowExtendedSettingsDialog();
    }
}
