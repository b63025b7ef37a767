/*
 * Connects page and sidebar requests to whoever has assigned its callbacks. Each Select method
 * records the chosen tab and, unless it was already current, runs that page's Selected callback
 * and then its Displayed callback. Sidebar and calculator methods just run their callback, and
 * unassigned callbacks are skipped.
 */
using System;
using ObreLix.Models.Enum;

namespace ObreLix.ViewModels.Controls.Navigation
{
    public class PageNavigation
    {
        public Action OnMaPageSelected { get; set; }
        public Action OnIcPageSelected { get; set; }
        public Action OnPyPageSelected { get; set; }
        public Action OnVcPageSelected { get; set; }
        public Action OnCalculatorMode { get; set; }

        public Action OnMaPageDisplayed { get; set; }
        public Action OnIcPageDisplayed { get; set; }
        public Action OnPyPageDisplayed { get; set; }
        public Action OnVcPageDisplayed { get; set; }

        public Action OnCloseSidebar { get; set; }
        public Action OnShowCommentSidebar { get; set; }
        public Action OnShowExportSidebar { get; set; }
        public Action OnShowVersionSidebar { get; set; }

        /// <summary>
        /// Starts at None, so the first Select of any page always runs its callbacks.
        /// </summary>
        private NavigationPagesIndex selectedPageIndexTab = NavigationPagesIndex.None;

        public void SelectMa()
        {
            // Repeats are ignored: calling SelectMa twice runs the callbacks once, until another
            // page is chosen or ResetSelection runs.
            if (selectedPageIndexTab == NavigationPagesIndex.Ma) return;
            // The tab is recorded before the callbacks run, so a callback that selects the same
            // page again returns at once.
            selectedPageIndexTab = NavigationPagesIndex.Ma;
            OnMaPageSelected?.Invoke();
            OnMaPageDisplayed?.Invoke();
        }

        public void SelectIc()
        {
            if (selectedPageIndexTab == NavigationPagesIndex.Ic) return;
            selectedPageIndexTab = NavigationPagesIndex.Ic;
            OnIcPageSelected?.Invoke();
            OnIcPageDisplayed?.Invoke();
        }

        public void SelectPy()
        {
            if (selectedPageIndexTab == NavigationPagesIndex.Py) return;
            selectedPageIndexTab = NavigationPagesIndex.Py;
            OnPyPageSelected?.Invoke();
            OnPyPageDisplayed?.Invoke();
        }

        public void SelectVc()
        {
            if (selectedPageIndexTab == NavigationPagesIndex.Vc) return;
            selectedPageIndexTab = NavigationPagesIndex.Vc;
            OnVcPageSelected?.Invoke();
            OnVcPageDisplayed?.Invoke();
        }

        public void ResetSelection()
        {
            // After this, selecting the current page again runs its callbacks anew.
            selectedPageIndexTab = NavigationPagesIndex.None;
        }

        public void ShowExportSidebar()
        {
            OnShowExportSidebar?.Invoke();
        }

        public void ShowCommentSidebar()
        {
            OnShowCommentSidebar?.Invoke();
        }

        public void ShowVersionSidebar()
        {
            OnShowVersionSidebar?.Invoke();
        }

        public void CloseSidebar()
        {
            OnCloseSidebar?.Invoke();
        }

        public void OnSetCalculatorMode()
        {
            OnCalculatorMode?.Invoke();
        }
    }
}
