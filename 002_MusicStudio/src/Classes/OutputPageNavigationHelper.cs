namespace MusicStudio.Classes {
    using Common;
    using MusicStudio.Interfaces;
    using MusicStudio.Pages;

    /// <summary>
    /// Wizard navigation that skips folder or file output pages the current project's
    /// IOutputPageSelection flags do not allow.
    /// </summary>
    public static class OutputPageNavigationHelper {
        public static IWizardPage GetNextWizardPage(IWizardPage realNextPage) {
            IOutputPageSelection option = AppInfo.GetProjectAs<IOutputPageSelection>();
            if (option == null || realNextPage == null) {
                // Without the option interface, no page is skipped.
                return realNextPage;
            }
            // Walks past consecutive disallowed pages; returns null if the chain runs out.
            while (realNextPage != null) {
                if (realNextPage is OutputFolderPage && !option.OutputPageSelection.HasFlag(OutputPagesChangeOptions.ChangeFolders)) {
                    // skip folder-output-pages, if the user has no support for them!
                    realNextPage = realNextPage.Next;
                } else if (realNextPage is OutputFilePage && !option.OutputPageSelection.HasFlag(OutputPagesChangeOptions.ChangeFilenames)) {
                    // skip file-output-pages, if the user has no support for them!
                    realNextPage = realNextPage.Next;
                } else {
                    break;
                }
            }
            return realNextPage;
        }

        public static IWizardPage GetPrevWizardPage(IWizardPage realPrevPage) {
            IOutputPageSelection option = AppInfo.GetProjectAs<IOutputPageSelection>();
            if (option == null || realPrevPage == null) {
                return realPrevPage;
            }
            // Mirrors GetNextWizardPage, walking backwards through Prev.
            while (realPrevPage != null) {
                if (realPrevPage is OutputFolderPage && !option.OutputPageSelection.HasFlag(OutputPagesChangeOptions.ChangeFolders)) {
                    // skip folder-output-pages, if the user has no support for them!
                    realPrevPage = realPrevPage.Prev;
                } else if (realPrevPage is OutputFilePage && !option.OutputPageSelection.HasFlag(OutputPagesChangeOptions.ChangeFilenames)) {
                    // skip file-output-pages, if the user has no support for them!
                    realPrevPage = realPrevPage.Prev;
                } else {
                    break;
                }
            }
            return realPrevPage;
        }
    }
}
