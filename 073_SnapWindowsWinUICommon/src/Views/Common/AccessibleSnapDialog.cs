/*
 * Serves as the base for dialogs with primary, secondary and exit buttons taken from the control
 * template, each paired with a selectable view model dependency property. On load, and on each
 * later size change, it writes every button's rectangle in application coordinates into its view
 * model's AccessibilityBounds, inside a begin/end notification pair that subclasses implement. The
 * primary and secondary view models also set the button texts from their labels, and the exit
 * button's position sets the title's maximum width.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Windows.WinUI.Common.Common;

namespace Snap.Windows.WinUI.Common.Views.Common
{
	public abstract class AccessibleSnapDialog : SnapDialog
	{
		#region Dependency Properties Declarations

		/// <summary>
		/// The change callback copies the view model's Label into PrimaryButtonText, so null clears
		/// the text.
		/// </summary>
		public static readonly DependencyProperty PrimaryButtonViewModelProperty =
			DependencyPropertyHelper.CreateDependencyProperty<AccessibleSnapDialog>(
																					nameof(PrimaryButtonViewModel),
																					OnPrimaryButtonViewModelChanged);

		public static readonly DependencyProperty SecondaryButtonViewModelProperty =
			DependencyPropertyHelper.CreateDependencyProperty<AccessibleSnapDialog>(
																					nameof(SecondaryButtonViewModel),
																					OnSecondaryButtonViewModelChanged);

		/// <summary>
		/// Registered without a change callback, so the exit view model only supplies bounds and no
		/// button text.
		/// </summary>
		public static readonly DependencyProperty ExitButtonViewModelProperty =
			DependencyPropertyHelper.CreateDependencyProperty<AccessibleSnapDialog>(
																					nameof(ExitButtonViewModel));

		#endregion Dependency Properties Declarations

		#region Attributes

		private AccessibleButton _exitButton;
		/// <summary>
		/// Subclasses may schedule this; Dispose cancels it if set.
		/// </summary>
		protected IDispatchAction _idleNotification;

		private AccessibleButton _primaryButton;
		private AccessibleButton _secondaryButton;

		private TextBlock _titleTextBlock;

		#endregion Attributes

		#region Properties

		/// <summary>
		/// Title TextBlock
		/// </summary>
		public TextBlock TitleTextBlock => _titleTextBlock ?? (_titleTextBlock = GetTemplateChild("TitleTextBlock") as TextBlock);

		public AccessibilitySelectableViewModel PrimaryButtonViewModel
		{
			get => (AccessibilitySelectableViewModel)GetValue(PrimaryButtonViewModelProperty);
			set => SetValue(PrimaryButtonViewModelProperty, value);
		}

		public AccessibilitySelectableViewModel SecondaryButtonViewModel
		{
			get => (AccessibilitySelectableViewModel)GetValue(SecondaryButtonViewModelProperty);
			set => SetValue(SecondaryButtonViewModelProperty, value);
		}

		public AccessibilitySelectableViewModel ExitButtonViewModel
		{
			get => (AccessibilitySelectableViewModel)GetValue(ExitButtonViewModelProperty);
			set => SetValue(ExitButtonViewModelProperty, value);
		}

		/// <summary>
		/// The template lookup is cached once it succeeds; a null result, as before the template is
		/// applied, is retried on the next access.
		/// </summary>
		public AccessibleButton ExitButton => _exitButton ?? (_exitButton = GetTemplateChild("ExitButton") as AccessibleButton);

		public AccessibleButton PrimaryButton => _primaryButton ?? (_primaryButton = GetTemplateChild("PrimaryButton") as AccessibleButton);

		public AccessibleButton SecondaryButton => _secondaryButton ?? (_secondaryButton = GetTemplateChild("SecondaryButton") as AccessibleButton);

		#endregion Properties

		#region Construction and Cleanup

		protected AccessibleSnapDialog()
			: this(null)
		{
		}

		protected AccessibleSnapDialog(string styleName)
			: base(styleName)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_idleNotification?.Cancel();

				// Undoes the subscription made in OnLoaded.
				SizeChanged -= OnSizeChanged;
			}

			base.Dispose(disposing);
		}

		#endregion Construction and Cleanup

		#region Overrides

		protected override void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			base.OnLoaded(sender, routedEventArgs);
			// Bounds are computed once at load, then SizeChanged keeps them current.
			HandleSizeChanged();
			SizeChanged += OnSizeChanged;
		}

		protected void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			HandleSizeChanged();
		}

		protected virtual void HandleSizeChanged()
		{
			UpdateAccessibilityBounds();
		}

		#endregion Overrides

		#region Methods

		/// <summary>
		/// Each button is skipped unless both the template part and its view model exist.
		/// </summary>
		protected virtual void OnUpdateAccessibilityBounds()
		{
			if (PrimaryButton != null && PrimaryButtonViewModel != null)
			{
				PrimaryButtonViewModel.AccessibilityBounds = PrimaryButton.ToApplicationRect().ToBritezaAccessRect();
			}

			if (SecondaryButton != null && SecondaryButtonViewModel != null)
			{
				SecondaryButtonViewModel.AccessibilityBounds = SecondaryButton.ToApplicationRect().ToBritezaAccessRect();
			}

			if (ExitButton != null && ExitButtonViewModel != null)
			{
				ExitButtonViewModel.AccessibilityBounds = ExitButton.ToApplicationRect().ToBritezaAccessRect();
			}
		}

		protected abstract void NotifyPageUiStateChangeBegin();

		protected abstract void NotifyPageUiStateChangeEnd();

		protected void UpdateAccessibilityBounds()
		{
			// Without a DataContext neither the notifications nor the bound updates are made.
			if (DataContext == null)
			{
				return;
			}

			// Bounds are written right away and again at low dispatcher priority once pending
			// layout has run; only that deferred pass sends the end notification, so every Begin
			// is matched by one End.
			NotifyPageUiStateChangeBegin();
			DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () => { OnUpdateAccessibilityBounds(); NotifyPageUiStateChangeEnd(); });
			OnUpdateAccessibilityBounds();
		}

		protected override void UpdateTitleMaxWidth()
		{
			if (ExitButton == null)
			{
				return;
			}

			var width = ActualWidth;
			double titleSpace;
			// titleSpace is the width from the exit button's left edge to the dialog's right edge;
			// reserving it on both sides keeps the title centered. Example: width 400 with the
			// button at x 350 gives 50 and a maximum title width of 300.
			var point = ExitButton.TransformToVisual(this).TransformPoint(default);
			titleSpace = width - point.X;

			var computedMaxTitleWidth = ActualWidth - 2 * titleSpace;

			// A negative result is ignored, and changes of 1 or less are skipped so small layout
			// jitter does not reset the title width.
			if (computedMaxTitleWidth >= 0 && Math.Abs(TitleMaxWidth - computedMaxTitleWidth) > 1)
			{
				TitleMaxWidth = computedMaxTitleWidth;
			}
		}

		private static void OnPrimaryButtonViewModelChanged(AccessibleSnapDialog dialog, DependencyPropertyChangedEventArgs args)
		{
			dialog.PrimaryButtonText = dialog.PrimaryButtonViewModel?.Label;
		}

		private static void OnSecondaryButtonViewModelChanged(AccessibleSnapDialog dialog, DependencyPropertyChangedEventArgs args)
		{
			dialog.SecondaryButtonText = dialog.SecondaryButtonViewModel?.Label;
		}

		#endregion Methods
	}
}
