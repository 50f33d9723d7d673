/*
 * Wizard page contract that adds a read-only page title.
 */
using Common;

namespace MusicStudio.Interfaces
{
    public interface IMusicStudioWizardPage : IWizardPage
    {
        string PageTitle { get; }
    }
}
