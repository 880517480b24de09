/*
 * Serves as the user-profile page of the new-user wizard, hosting a language picker that follows
 * the view model. A static one-way binding description copies the view model's LanguageViewModel
 * into the view's LanguageViewModel property, whose setter swaps the picker view inside
 * LanguagePickerContainer. Focusing the language text box runs the view model's edit-language
 * command, and the name box takes focus on load.
 */
using System.Linq.Expressions;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;
using Microsoft.UI.Xaml.Markup;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

public sealed partial class NewUserWizardUserProfileView : WizardPageBase
{
    /// <summary>
    /// Built once in the static constructor at the end; its single entry maps vm.LanguageViewModel
    /// onto v.LanguageViewModel.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<NewUserWizardUserProfileView, NewUserWizardUserProfileViewModel> BindingDescription;

    private SimpleOneWayBindingContext<NewUserWizardUserProfileView, NewUserWizardUserProfileViewModel> _bindingContext = null!;
    private NewUserWizardLanguageView? _languageView;

    public NewUserWizardUserProfileView()
    {
        this.InitializeComponent();
        this.LanguageTextBox.GotFocus += this.LanguageTextBox_GotFocus;
    }

    public NewUserWizardUserProfileViewModel ViewModel
        => (NewUserWizardUserProfileViewModel)this.DataContext;

    public NewUserWizardLanguageViewModel? LanguageViewModel
    {
        get => this._languageView?.ViewModel;
        // Each assignment first removes and disposes any current picker, so at most one is hosted;
        // assigning null leaves the container without a picker.
        set
        {
            if (this._languageView is not null)
            {
                this.LanguagePickerContainer.Children.Remove(this._languageView);
                this._languageView.Dispose();
                this._languageView = null;
            }

            if (value is null)
            {
                return;
            }

            this._languageView = new NewUserWizardLanguageView(value);
            this.LanguagePickerContainer.Children.Add(this._languageView);
        }
    }

    protected override void InitializeBindings()
    {
        base.InitializeBindings();

        // Disposes any earlier context before creating the next, so repeated calls keep only one
        // live binding context.
        this._bindingContext?.Dispose();
        this._bindingContext = null!;
        this._bindingContext = new SimpleOneWayBindingContext<NewUserWizardUserProfileView, NewUserWizardUserProfileViewModel>(this, this.ViewModel, BindingDescription, true);
    }

    protected override void OnLoaded(object sender, RoutedEventArgs e)
    {
        base.OnLoaded(sender, e);
        this.NameTextBox.Focus(FocusState.Programmatic);
    }

    /// <summary>
    /// Unhooks the focus handler and disposes the picker and binding context only when disposing,
    /// before the base class runs.
    /// </summary>
    protected override void UnconventionalDispose(bool disposing)
    {
        if (disposing)
        {
            this.LanguageTextBox.GotFocus -= this.LanguageTextBox_GotFocus;
            this._languageView?.Dispose();
            this._languageView = null;

            this._bindingContext?.Dispose();
            this._bindingContext = null!;
        }

        base.UnconventionalDispose(disposing);
    }

    private void LanguageTextBox_GotFocus(object sender, RoutedEventArgs e)
    {
        // Executes only when CanExecute allows; otherwise focusing the box does nothing.
        if (this.ViewModel.EditLanguageCommand.CanExecute())
        {
            this.ViewModel.EditLanguageCommand.Execute();
        }
    }

    static NewUserWizardUserProfileView()
    {
        BindingDescription = new SimpleOneWayBindingDescription<NewUserWizardUserProfileView, NewUserWizardUserProfileViewModel>
        {
            { v => v.LanguageViewModel, vm => vm.LanguageViewModel },
        };
    }
}
