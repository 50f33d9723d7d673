// Replacement for the maker's Common library: the wizard control that shows one page and walks Next/Prev.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using Common.Wizard.Delegates;
using Common.Wizard.Interfaces;

namespace Common.Wizard
{
    /// <summary>
    /// Shows the title, the current page and the navigation control. Moving asks the page's
    /// <c>CanLeavePage</c>, calls <c>OnLeave</c>, plays the out transition, calls the new page's <c>OnEnter</c>,
    /// plays the in transition and calls <c>OnEntered</c>. Pages may replace the transitions
    /// (<see cref="PageTransitionOverride"/>) and set the buttons (<see cref="PageButtonEnableOverride"/>).
    /// </summary>
    public class DefaultWizard : UserControl, IWizard
    {
        #region Fields

        private static readonly Duration s_fadeDuration = new Duration(TimeSpan.FromMilliseconds(150));

        private readonly TextBlock m_title = new TextBlock();
        private readonly ContentControl m_pageHost = new ContentControl();
        private readonly ContentControl m_navigationHost = new ContentControl();
        private INavigationControl m_navigationControl;
        private IWizardPage m_currentPage;
        private bool m_inTransition;
        private Action m_pendingMove;

        #endregion

        #region Events

        /// <summary>
        /// The navigation control asked for help.
        /// </summary>
        public event HelpClickHandler HelpClick;

        /// <summary>
        /// The navigation control asked to abort on the current page.
        /// </summary>
        public event AbortClickHandler AbortClick;

        #endregion

        #region Construction

        public DefaultWizard()
        {
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(m_pageHost, 1);
            Grid.SetRow(m_navigationHost, 2);
            grid.Children.Add(m_title);
            grid.Children.Add(m_pageHost);
            grid.Children.Add(m_navigationHost);
            Content = grid;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The buttons below the page; their clicks move the wizard.
        /// </summary>
        public INavigationControl NavigationControl
        {
            get { return m_navigationControl; }
            set
            {
                if (m_navigationControl != null)
                {
                    m_navigationControl.NextClick -= navigation_NextClick;
                    m_navigationControl.PrevClick -= navigation_PrevClick;
                    m_navigationControl.HelpClick -= navigation_HelpClick;
                    m_navigationControl.AbortClick -= navigation_AbortClick;
                }
                m_navigationControl = value;
                m_navigationControl.NextClick += navigation_NextClick;
                m_navigationControl.PrevClick += navigation_PrevClick;
                m_navigationControl.HelpClick += navigation_HelpClick;
                m_navigationControl.AbortClick += navigation_AbortClick;
                m_navigationHost.Content = value;
            }
        }

        /// <summary>
        /// The shown page; setting it enters and shows the page.
        /// </summary>
        public IWizardPage CurrentPage
        {
            get { return m_currentPage; }
            set { show(value, true); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Moves to the current page's <c>Next</c>.
        /// </summary>
        public void NextPage()
        {
            move(true);
        }

        /// <summary>
        /// Moves to the current page's <c>Prev</c>.
        /// </summary>
        public void PreviousPage()
        {
            move(false);
        }

        public void HideNavigationControl(bool animate)
        {
            setVisible(m_navigationHost, false, animate);
        }

        public void ShowNavigationControl(bool animate)
        {
            setVisible(m_navigationHost, true, animate);
        }

        public void HideTitle(bool animate)
        {
            setVisible(m_title, false, animate);
        }

        /// <summary>
        /// A move asked for during a transition runs once the transition is over.
        /// </summary>
        private void move(bool forward)
        {
            if (m_inTransition)
            {
                m_pendingMove = () => move(forward);
                return;
            }

            // The page is asked first: its answer may decide which page comes next.
            IWizardPage from = m_currentPage;
            if (!from.CanLeavePage(forward))
                return;
            IWizardPage to = forward ? from.Next : from.Prev;
            if (to == null)
                return;

            m_inTransition = true;
            from.OnLeave(forward);
            playTransition(from, forward ? PageTransitionOverride.TransitionTypeEnum.NEXT_OUT : PageTransitionOverride.TransitionTypeEnum.PREV_OUT, () =>
            {
                ((UIElement)from).BeginAnimation(OpacityProperty, null);
                show(to, forward);
            });
        }

        private void show(IWizardPage page, bool forward)
        {
            m_inTransition = true;
            m_currentPage = page;

            // Buttons start enabled, Next only where there is a next page; the page may change them in OnEnter, its attributes decide last.
            m_navigationControl.NextButtonEnabled = page.Next != null;
            m_navigationControl.PreviousButtonEnabled = true;
            m_navigationControl.AbortButtonEnabled = true;
            m_navigationControl.HelpButtonEnabled = !string.IsNullOrEmpty(page.HelpTopic);
            m_navigationControl.HelpTopic = page.HelpTopic;

            page.OnEnter(forward);
            m_pageHost.Content = page;
            m_title.SetBinding(TextBlock.TextProperty, new Binding("PageTitle") { Source = page });
            applyButtonOverrides(page);

            playTransition(page, forward ? PageTransitionOverride.TransitionTypeEnum.NEXT_IN : PageTransitionOverride.TransitionTypeEnum.PREV_IN, () =>
            {
                m_inTransition = false;
                page.OnEntered(forward);
                Action pending = m_pendingMove;
                m_pendingMove = null;
                if (pending != null)
                    pending();
            });
        }

        private void applyButtonOverrides(IWizardPage page)
        {
            foreach (PropertyInfo property in page.GetType().GetProperties())
            {
                foreach (PageButtonEnableOverride attribute in Attribute.GetCustomAttributes(property, typeof(PageButtonEnableOverride)))
                {
                    bool enabled = (bool)property.GetValue(page);
                    switch (attribute.ButtonType)
                    {
                        case PageButtonEnableOverride.PageButtonTypeEnum.PrevButton:
                            m_navigationControl.PreviousButtonEnabled = enabled;
                            break;
                        case PageButtonEnableOverride.PageButtonTypeEnum.HomeButton:
                            m_navigationControl.AbortButtonEnabled = enabled;
                            break;
                        case PageButtonEnableOverride.PageButtonTypeEnum.NextButton:
                            m_navigationControl.NextButtonEnabled = enabled;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Plays the page's storyboard for <paramref name="type"/>, or a short fade, then calls <paramref name="done"/>.
        /// </summary>
        private static void playTransition(IWizardPage page, PageTransitionOverride.TransitionTypeEnum type, Action done)
        {
            FrameworkElement element = (FrameworkElement)page;
            Storyboard storyboard = findTransition(page, type);
            if (storyboard == null)
            {
                bool fadeIn = type == PageTransitionOverride.TransitionTypeEnum.NEXT_IN || type == PageTransitionOverride.TransitionTypeEnum.PREV_IN;
                DoubleAnimation fade = new DoubleAnimation(fadeIn ? 0 : 1, fadeIn ? 1 : 0, s_fadeDuration);
                Storyboard.SetTarget(fade, element);
                Storyboard.SetTargetProperty(fade, new PropertyPath(OpacityProperty));
                storyboard = new Storyboard();
                storyboard.Children.Add(fade);
            }
            else if (storyboard.IsFrozen)
            {
                storyboard = storyboard.Clone();
            }
            storyboard.Completed += (s, e) => done();
            storyboard.Begin(element);
        }

        private static Storyboard findTransition(IWizardPage page, PageTransitionOverride.TransitionTypeEnum type)
        {
            foreach (PropertyInfo property in page.GetType().GetProperties())
            {
                foreach (PageTransitionOverride attribute in Attribute.GetCustomAttributes(property, typeof(PageTransitionOverride)))
                {
                    if (attribute.TransitionType == type)
                        return (Storyboard)property.GetValue(page);
                }
            }
            return null;
        }

        /// <summary>
        /// Shows or collapses <paramref name="element"/>, fading when <paramref name="animate"/> is set.
        /// </summary>
        private static void setVisible(UIElement element, bool visible, bool animate)
        {
            if (!animate)
            {
                element.BeginAnimation(OpacityProperty, null);
                element.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                return;
            }

            DoubleAnimation fade = new DoubleAnimation(visible ? 1 : 0, s_fadeDuration);
            if (visible)
                element.Visibility = Visibility.Visible;
            else
                fade.Completed += (s, e) => { if (element.Opacity == 0) element.Visibility = Visibility.Collapsed; };
            element.BeginAnimation(OpacityProperty, fade);
        }

        private void navigation_NextClick(object sender, RoutedEventArgs e)
        {
            NextPage();
        }

        private void navigation_PrevClick(object sender, RoutedEventArgs e)
        {
            PreviousPage();
        }

        private void navigation_HelpClick(object sender, string helpTopic)
        {
            if (HelpClick != null)
                HelpClick(sender, helpTopic);
        }

        private void navigation_AbortClick(object sender, RoutedEventArgs e)
        {
            if (AbortClick != null)
                AbortClick(this, m_currentPage);
        }

        #endregion
    }
}
