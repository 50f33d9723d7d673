/*
 * Contract for a disposable wizard project that creates its worker, reacts to page navigation, and
 * persists settings under a base ID.
 */
using System;
using Common;

namespace MusicStudio.Interfaces
{
    public interface IProject : IDisposable
    {
        IWorker CreateWorker();

        void CleanUp();

        /// <summary>
        /// The nextPage flag gives the direction of navigation for all three page hooks;
        /// CanLeavePage can block the move.
        /// </summary>
        bool CanLeavePage(bool nextPage, IWizardPage page);
        void OnEnterPage(bool nextPage, IWizardPage page);
        void OnLeavePage(bool nextPage, IWizardPage page);

        void Load(string baseID);
        void Store(string baseID);

        string ID { get; }
        bool CloseAppWithoutMessage { get; set; }
    }
}
