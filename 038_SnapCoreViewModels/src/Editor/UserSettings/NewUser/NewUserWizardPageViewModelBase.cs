/*
 * Base for new-user wizard pages: each page names its PageType, exposes change-notifying flags for
 * the progress indicator and exit button, both true until a subclass sets them, and reports its
 * disappearance to the parent wizard.
 */
using Snap.Core.ViewModels.Common;
using System;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
    public abstract class NewUserWizardPageViewModelBase : WizardPageViewModelBase, INewUserWizardPage
    {
        private readonly NewUserWizardViewModel _parentWizard;
        private bool _showPageProgress = true;
        private bool _showExitButton = true;
        
        protected NewUserWizardPageViewModelBase(NewUserWizardViewModel parentWizard, string titleKey = null, Version screenVersion = null) : base(titleKey, false)
        {
            _parentWizard = parentWizard;
        }

        public abstract NewUserWizardPageType PageType { get; }

        /// <summary>
        /// Virtual so a page can override it; the setter raises a change only when the value
        /// differs.
        /// </summary>
        public virtual bool ShowPageProgress
        {
            get { return _showPageProgress; }
            protected set
            {
                if (_showPageProgress == value)
                {
                    return;
                }
                _showPageProgress = value;
                RaisePropertyChanged(() => ShowPageProgress);
            }
        }

        public virtual bool ShowExitButton
        {
            get { return _showExitButton; }
            protected set
            {
                if (_showExitButton == value)
                {
                    return;
                }
                _showExitButton = value;
                RaisePropertyChanged(() => ShowExitButton);
            }
        }

        /// <summary>
        /// Tells the parent wizard which page type disappeared; does nothing when no parent was
        /// supplied.
        /// </summary>
        public void OnPageDisappeared()
        {
            _parentWizard?.RaisePageDisappeared(PageType);
        }
    }
}
