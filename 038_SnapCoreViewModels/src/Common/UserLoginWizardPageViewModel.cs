/*
 * Presents a UserLoginViewModel as a wizard page. A binding context pairs the page's ActionCommand
 * with the login model's PrimaryCommand and ActionButtonLabel with its PrimaryCommandText.
 * NextEnabled follows whether the current action command can execute. Disposal tears down the
 * binding context, the command subscription and the login model.
 */
using System;
using Snap.Core.Common;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Snap.Core.ViewModels.Common
{
    public class UserLoginWizardPageViewModel : WizardPageViewModelBase
    {
        /// <summary>
        /// Shared by every instance; each entry pairs a page property with the login model property
        /// it is linked to.
        /// </summary>
        static readonly SimpleOneWayBindingDescription<UserLoginWizardPageViewModel, UserLoginViewModel>
            BindingDescription =
                new SimpleOneWayBindingDescription<UserLoginWizardPageViewModel, UserLoginViewModel>
                {
                    {vm => vm.ActionCommand, m => m.PrimaryCommand},
                    {vm => vm.ActionButtonLabel, m => m.PrimaryCommandText}
                };
        
        IMvxCommand _actionCommand;
       
        SimpleOneWayBindingContext<UserLoginWizardPageViewModel, UserLoginViewModel> _bindingContext;

        /// <summary>
        /// When emailSeed is null the login model starts with a null EmailAddress; the callback and
        /// readonlyLogin go straight to the login model.
        /// </summary>
        public UserLoginWizardPageViewModel(Action<QuadaDorLoginToken> onLoginChanged, string emailSeed = null, bool readonlyLogin = false)
            : base("MyBrametoLogin", false)
        {

            LoginViewModel = new UserLoginViewModel(onLoginChanged, readonlyLogin){EmailAddress = emailSeed};
            // Built only after LoginViewModel is assigned, because the context needs the model
            // instance as its source.
            _bindingContext = new SimpleOneWayBindingContext<UserLoginWizardPageViewModel, UserLoginViewModel>(
                this, LoginViewModel, BindingDescription);
            Localize();
        }


        UserLoginViewModel _loginViewModel;
        public UserLoginViewModel LoginViewModel
        {
            get => _loginViewModel;
            private set
            {
                if (Equals(_loginViewModel, value))
                    return;
                _loginViewModel = value;
                RaisePropertyChanged(() => LoginViewModel);
            }
        }

        public IMvxCommand ActionCommand
        {
            get => _actionCommand;
            set
            {
                if (Equals(_actionCommand, value))
                    return;
                // Unhook the previous command first, so its CanExecuteChanged stops driving
                // NextEnabled for this page.
                if (_actionCommand != null)
                    _actionCommand.CanExecuteChanged -= OnActionCanExecuteChanged;
                _actionCommand = value;
                RaisePropertyChanged(() => ActionCommand);
                // Assigning null leaves NextEnabled at its last value. Otherwise NextEnabled is
                // seeded from CanExecute at once, because the event only reports later changes.
                if (_actionCommand != null)
                {
                    NextEnabled = _actionCommand.CanExecute();
                    _actionCommand.CanExecuteChanged += OnActionCanExecuteChanged;
                }
            }
        }

        /// <summary>
        /// Has no field of its own: it reads and writes the base NextButtonLabel, so the wizard's
        /// next button shows whatever text is bound here.
        /// </summary>
        public string ActionButtonLabel
        {
            get => NextButtonLabel;
            set
            {
                if (string.Equals(ActionButtonLabel, value, StringComparison.Ordinal))
                    return;
                NextButtonLabel = value;
                RaisePropertyChanged(() => ActionButtonLabel);
            }
        }
     
        
        protected override void UnconventionalDispose(bool disposing)
        {
            if (disposing)
            {
               // The binding context is disposed before the login model it links to.
               _bindingContext?.Dispose();
               _bindingContext = null;
               if (_actionCommand != null)
                   _actionCommand.CanExecuteChanged -= OnActionCanExecuteChanged;
               LoginViewModel?.Dispose();
               LoginViewModel = null;
            }
            base.UnconventionalDispose(disposing);
        }

        void OnActionCanExecuteChanged(object sender, EventArgs e)
        {
            NextEnabled = _actionCommand.CanExecute();
        }
    }
}
