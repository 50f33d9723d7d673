// Replacement for the maker's Common library: the wizard's contracts (pages, navigation control, page attributes).
using System;
using System.Windows;
using Common.Wizard.Delegates;

namespace Common
{
    /// <summary>
    /// A page the wizard shows and walks through.
    /// </summary>
    public interface IWizardPage
    {
        IWizardPage Next { get; set; }
        IWizardPage Prev { get; set; }

        /// <summary>
        /// Help topic the navigation control hands to its help click.
        /// </summary>
        string HelpTopic { get; }

        /// <summary>
        /// False keeps the page open.
        /// </summary>
        bool CanLeavePage(bool nextPage);
        void OnLeave(bool nextPage);
        void OnEnter(bool nextPage);
        void OnEntered(bool nextPage);
    }

    /// <summary>
    /// The buttons the wizard navigates with.
    /// </summary>
    public interface INavigationControl
    {
        event RoutedEventHandler AbortClick;
        event HelpClickHandler HelpClick;
        event RoutedEventHandler NextClick;
        event RoutedEventHandler PrevClick;

        string HelpTopic { get; set; }
        bool NextButtonEnabled { get; set; }
        bool PreviousButtonEnabled { get; set; }
        bool HelpButtonEnabled { get; set; }
        bool AbortButtonEnabled { get; set; }
        Visibility Visibility { get; set; }

        void DoClickHelp(object sender);
        void DoClickAbort(object sender);
    }
}

namespace Common.Wizard.Delegates
{
    /// <summary>
    /// Help was asked for <paramref name="helpTopic"/>.
    /// </summary>
    public delegate void HelpClickHandler(object sender, string helpTopic);

    /// <summary>
    /// The user wants to abort the wizard on <paramref name="currentPage"/>.
    /// </summary>
    public delegate void AbortClickHandler(object sender, IWizardPage currentPage);
}

namespace Common.Wizard.Interfaces
{
    /// <summary>
    /// A wizard hosting pages.
    /// </summary>
    public interface IWizard
    {
        event HelpClickHandler HelpClick;
        event AbortClickHandler AbortClick;

        INavigationControl NavigationControl { get; }

        /// <summary>
        /// The shown page; setting it shows the page.
        /// </summary>
        IWizardPage CurrentPage { get; set; }

        void NextPage();
        void PreviousPage();
        void HideNavigationControl(bool animate);
        void ShowNavigationControl(bool animate);
        void HideTitle(bool animate);
    }
}

namespace Common.Wizard
{
    /// <summary>
    /// Marks a <c>Storyboard</c> property of a page as the transition the wizard plays instead of its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class PageTransitionOverride : Attribute
    {
        /// <summary>
        /// NEXT_* are played on the way forward, PREV_* backward; *_OUT on the page left, *_IN on the page entered.
        /// </summary>
        public enum TransitionTypeEnum
        {
            NEXT_OUT,
            NEXT_IN,
            PREV_OUT,
            PREV_IN
        }

        public PageTransitionOverride(TransitionTypeEnum transitionType)
        {
            TransitionType = transitionType;
        }

        public TransitionTypeEnum TransitionType { get; private set; }
    }

    /// <summary>
    /// Marks a <c>bool</c> property of a page as the enabled state of one navigation button while the page is shown.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class PageButtonEnableOverride : Attribute
    {
        /// <summary>
        /// The buttons: back, home (abort) and next.
        /// </summary>
        public enum PageButtonTypeEnum
        {
            PrevButton,
            HomeButton,
            NextButton
        }

        public PageButtonEnableOverride(PageButtonTypeEnum buttonType)
        {
            ButtonType = buttonType;
        }

        public PageButtonTypeEnum ButtonType { get; private set; }
    }
}
