using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Common.Command;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;
using Snap.Core.ViewModels;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command;

/// <summary>
/// The behavior support button editor view
/// </summary>
/// <seealso cref="WizardPageBase" />
/// <seealso cref="Microsoft.UI.Xaml.Markup.IComponentConnector" />
/// <seealso cref="Snap.Windows.WinUI.Common.Views.Editor.Common.Command.BehaviorSupportButtonEditorView" />
public sealed partial class BehaviorSupportButtonEditorView : WizardPageBase
{
	/// <summary>
	/// The binding description
	/// </summary>
	private static readonly SimpleOneWayBindingDescription<BehaviorSupportButtonEditorView, BehaviorSupportButtonEditorViewModel> BindingDescription;

	/// <summary>
	/// The binding context
	/// </summary>
	private SimpleOneWayBindingContext<BehaviorSupportButtonEditorView,BehaviorSupportButtonEditorViewModel> _bindingContext;

	/// <summary>
	/// The content editor view
	/// </summary>
	private ContentEditorView _contentEditorView;

	/// <summary>
	/// Initializes the static binding description.
	/// </summary>
	static BehaviorSupportButtonEditorView()
	{
		var description = new SimpleOneWayBindingDescription<BehaviorSupportButtonEditorView, BehaviorSupportButtonEditorViewModel>();
		// Binding the view model's ContentEditorViewModel to the property of the same name means
		// each new value rebuilds the hosted editor through that property's setter.
		description.Add(v => v.ContentEditorViewModel, vm => vm.ContentEditorViewModel);
		BindingDescription = description;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="BehaviorSupportButtonEditorView"/> class.
	/// </summary>
	public BehaviorSupportButtonEditorView()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Gets the view model.
	/// </summary>
	/// <value>
	/// The view model.
	/// </value>
	public new BehaviorSupportButtonEditorViewModel ViewModel => (BehaviorSupportButtonEditorViewModel) base.DataContext;

	/// <summary>
	/// Gets or sets the content editor view model.
	/// </summary>
	/// <value>
	/// The content editor view model.
	/// </value>
	public ContentEditorViewModel ContentEditorViewModel
	{
		get => _contentEditorView?.ViewModel;
		set
		{
			// Any current editor is taken out of the container and disposed before a replacement
			// is built, so at most one content editor is ever hosted.
			if (_contentEditorView != null)
			{
				ContentEditorContainer.Children.Remove(_contentEditorView);
				_contentEditorView?.UnconventionalDispose();
				_contentEditorView = null;
			}

			// A null value leaves the container empty and the getter returns null.
			if (value == null)
			{
				return;
			}

			_contentEditorView = new ContentEditorView(value);
			ContentEditorContainer.Children.Add(_contentEditorView);
		}
	}

	/// <summary>
	/// Method to unconventionally dispose, the unconventional way.
	/// </summary>
	/// <param name="disposing"><c>true</c> to release managed resources.</param>
	protected override void UnconventionalDispose(bool disposing)
	{
		if (disposing)
		{
			// The hosted editor is disposed along with the page but is not removed from the
			// container here.
			_contentEditorView?.UnconventionalDispose();
			_contentEditorView = null;

			_bindingContext?.Dispose();
			_bindingContext = null;
		}

		base.UnconventionalDispose(disposing);
	}

	/// <summary>
	/// Initializes the bindings.
	/// </summary>
	protected override void InitializeBindings()
	{
		// Bindings can be set up more than once, so the previous context is disposed first so that
		// only one stays live.
		_bindingContext?.Dispose();
		_bindingContext = null;
		_bindingContext = new SimpleOneWayBindingContext<BehaviorSupportButtonEditorView, BehaviorSupportButtonEditorViewModel>(this, ViewModel, BindingDescription, true);

		base.InitializeBindings();
	}

	/// <summary>
	/// Called when [loaded].
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="routedEventArgs">The routed event arguments.</param>
	protected override void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
	{
		base.OnLoaded(sender, routedEventArgs);
		// Focus goes to the hosted editor only when the page loads. An editor set after loading
		// gets no focus from here, and nothing happens when no editor is hosted.
		_contentEditorView?.HandleFocus(FocusState.Programmatic);
	}

}
