/*
 * Base for pages of the new-user wizard. Navigation sets the page's DataContext to the navigation
 * parameter, builds bindings, then picks a slide transition from the navigation mode. When the
 * page unloads, it tells its wizard-page view model that it disappeared and disposes itself, which
 * detaches its Loaded and Unloaded handlers.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

using Page = Microsoft.UI.Xaml.Controls.Page;

/// <summary>
/// The base class for wizard view.
/// </summary>
public class WizardPageBase : Page, IDisposable
{
	public WizardPageBase()
	{
		Loaded += OnLoaded;
		Unloaded += OnUnloaded;
	}

	public void Dispose()
	{
		// Only the disposing path detaches handlers; this class has no finalizer that passes
		// false.
		UnconventionalDispose(true);

		GC.SuppressFinalize(this);
	}

	protected virtual void UnconventionalDispose(bool disposing)
	{
		if (!disposing)
			return;

		Loaded -= OnLoaded;
		Unloaded -= OnUnloaded;
	}

	protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
	{
		base.OnNavigatingFrom(e);
		InitTransitions(e.NavigationMode, true);
	}

	protected override void OnNavigatedTo(NavigationEventArgs e)
	{
		// Set before InitializeBindings so overrides bind against the passed view model.
		DataContext = e.Parameter;
		InitializeBindings();
		base.OnNavigatedTo(e);
		InitTransitions(e.NavigationMode, false);
	}

	private void InitTransitions(NavigationMode mode, bool isFrom)
	{
		Transitions = FactoryTransition(mode, isFrom);
	}

	protected virtual void InitializeBindings()
	{
	}

	protected virtual void OnLoaded(object sender, RoutedEventArgs e)
	{
	}

	/// <summary>
	/// After this Dispose, OnLoaded and OnUnloaded no longer fire if the same instance is loaded
	/// again.
	/// </summary>
	protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
	{
		if (DataContext is INewUserWizardPage wizardPage)
			wizardPage.OnPageDisappeared();

		Dispose();
	}


	/// <summary>
	/// Derived classes can override this method to introduce page specific transitions.
	/// </summary>
	protected virtual TransitionCollection FactoryTransition(NavigationMode mode, bool isFrom)
	{
		// No animation for a refresh, or for the first page when the frame has no back stack.
		if (mode == NavigationMode.Refresh || (mode == NavigationMode.New && !Frame.CanGoBack))
			return null;

		var theme = new PaneThemeTransition();
		// Back slides the leaving page toward the right and brings the arriving page in from the
		// left; Forward and New use the opposite edges.
		if (mode == NavigationMode.Back)
			theme.Edge = isFrom ? EdgeTransitionLocation.Right : EdgeTransitionLocation.Left;
		else if (mode == NavigationMode.Forward || mode == NavigationMode.New)
			theme.Edge = isFrom ? EdgeTransitionLocation.Left : EdgeTransitionLocation.Right;

		return [theme];
	}
}
