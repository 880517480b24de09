using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using System;
using Briteza.Access;
using Briteza.DataStructures;
using Briteza.IrAbstractionComponent;

namespace Snap.Core.ViewModels.CopyTo
{
	/// <summary>
	/// The <see cref="CopyToMode"/>'s version of the top bar at the top of the screen.
	/// </summary>
	public class CopyToTopBarViewModel : SnapViewModelBase, ILocalizable, IDisposable
	{
		/// <summary>
		/// These descriptions are shared by every instance. Each instance creates its own binding
		/// contexts from them in the constructor.
		/// </summary>
		private static readonly SimpleOneWayBindingDescription<CopyToTopBarViewModel, IUser> UserBindingDescription;
		private static readonly SimpleOneWayBindingDescription<CopyToTopBarViewModel, ICopyToMode> CopyToModeBindingDescription;

		private readonly IBritezaImage _pauseAccessMethodImg;
		private readonly IBritezaImage _playAccessMethodImg;
		private readonly IUser _user;
		private IAccessMethod _accessMethod;
		private AccessMethodState _accessMethodState;
		private SimpleOneWayBindingContext<CopyToTopBarViewModel, ICopyToMode> _copyToModeBinding;
		private SimpleOneWayBindingContext<CopyToTopBarViewModel, IUser> _userBinding;
		private CopyToState _copyToState;
		private string _copyToReadyInstructions;
		private string _copyToCopiedInstructions;

		/// <summary>
		/// The user's AccessMethodState and AccessMethod flow one way into the matching properties
		/// here. The CopyToMode's CopyToState does the same.
		/// </summary>
		static CopyToTopBarViewModel()
		{
			SimpleOneWayBindingDescription<CopyToTopBarViewModel, IUser> userBindingDescription = new SimpleOneWayBindingDescription<CopyToTopBarViewModel, IUser>();
			userBindingDescription.Add(vm => vm.AccessMethodState, m => m.AccessMethodState);
			userBindingDescription.Add(vm => vm.AccessMethod, m => m.AccessMethod);
			UserBindingDescription = userBindingDescription;

			SimpleOneWayBindingDescription<CopyToTopBarViewModel, ICopyToMode> copyToModeBindingDescription = new SimpleOneWayBindingDescription<CopyToTopBarViewModel, ICopyToMode>();
			copyToModeBindingDescription.Add(vm => vm.CopyToState, m => m.CopyToState);
			CopyToModeBindingDescription = copyToModeBindingDescription;
		}

		/// <summary>
		/// The title color for this <see cref="CopyToTopBarViewModel"/>.
		/// </summary>
		public BritezaColor TitleColor { get; }

		/// <summary>
		/// The icon representing the Access Method in use for this app instance.
		/// </summary>
		public AccessibilitySelectableViewModel PauseAccessMethodButtonData { get; }

		/// <summary>
		/// The background color for this <see cref="CopyToMode"/>.
		/// </summary>
		public BritezaColor BackgroundColor { get; }

		/// <summary>
		/// The current state of the Copy To mode.
		/// </summary>
		public CopyToState CopyToState
		{
			get => _copyToState;
			set
			{
				if (_copyToState == value)
					return;

				_copyToState = value;

				// InstructionsText is derived from the state, so it is raised as well.
				RaisePropertyChanged(() => InstructionsText);
				RaisePropertyChanged(() => CopyToState);
			}
		}

		/// <summary>
		/// The text instructions for the "Ready" state of Copy To Mode.
		/// </summary>
		public string CopyToReadyInstructions
		{
			get => _copyToReadyInstructions;
			private set
			{
				// Ordinal comparison. Setting identical text raises no notifications.
				if (string.Equals(_copyToReadyInstructions, value, StringComparison.Ordinal))
					return;

				_copyToReadyInstructions = value;

				RaisePropertyChanged(() => InstructionsText);
				RaisePropertyChanged(() => CopyToReadyInstructions);
			}
		}

		/// <summary>
		/// The text instructions for the "Copied" state of Copy To Mode.
		/// </summary>
		public string CopyToCopiedInstructions
		{
			get => _copyToCopiedInstructions;
			private set
			{
				if (string.Equals(_copyToCopiedInstructions, value, StringComparison.Ordinal))
					return;

				_copyToCopiedInstructions = value;

				RaisePropertyChanged(() => InstructionsText);
				RaisePropertyChanged(() => CopyToCopiedInstructions);
			}
		}

		/// <summary>
		/// The instructions to show on this topbar.
		/// </summary>
		public string InstructionsText
		{
			get
			{
				// Any state other than ReadyToCopy shows the copied instructions.
				switch (CopyToState)
				{
					case CopyToState.ReadyToCopy:
						return CopyToReadyInstructions;

					default:
						return CopyToCopiedInstructions;
				}
			}
		}

		/// <summary>
		/// Determines whether or not to show the <see cref="PauseAccessMethodButtonData"/>.
		/// </summary>
		public bool PauseAccessMethodButtonHidden
		{
			get
			{
				// The button is shown only when an access method exists, its type is Scanning,
				// MouseDwell or GazeSelection, and that type's setting is enabled.
				// Every other type keeps it hidden.
				return !( AccessMethod != null &&
				          ( ( AccessMethod.Type == Briteza.Access.AccessMethodType.Scanning &&
				              _user.Settings.ScanningPauseAccessMethodButtonEnabled ) ||
				            ( AccessMethod.Type == Briteza.Access.AccessMethodType.MouseDwell &&
				              _user.Settings.MouseDwellPauseAccessMethodButtonEnabled ) ||
				            ( AccessMethod.Type == Briteza.Access.AccessMethodType.GazeSelection &&
				              _user.Settings.GazeSelectionPauseAccessMethodButtonEnabled ) ) );
			}
		}
		/// <summary>
		/// The access method that is in use.
		/// </summary>
		public IAccessMethod AccessMethod
		{
			get => _accessMethod;
			set
			{
				// Replacing the access method can change its type, so visibility and the command's
				// can-execute are refreshed.
				if (Equals(_accessMethod, value))
					return;

				_accessMethod = value;
				RaisePropertyChanged(() => PauseAccessMethodButtonHidden);
				RaisePropertyChanged(() => AccessMethod);
				PauseAccessMethodButtonData.SingleTappedCommand.TryRaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// The state of the current access method - scan paused, dwelling, etc.
		/// </summary>
		public AccessMethodState AccessMethodState
		{
			get => _accessMethodState;
			set
			{
				if (_accessMethodState == value)
					return;

				_accessMethodState = value;
				RaisePropertyChanged(() => AccessMethodState);
				// The pause image shows while running. Every other state shows play.
				PauseAccessMethodButtonData.Image = _accessMethodState == AccessMethodState.Started ? _pauseAccessMethodImg : _playAccessMethodImg;
			}
		}

		/// <summary>
		/// Constructs a new instance for <paramref name="pageSet"/>.
		/// </summary>
		public CopyToTopBarViewModel(PageSet pageSet)
		{
			_user = pageSet.User;
			TitleColor = BritezaColors.White;
			BackgroundColor = BritezaColors.BlueCopyToButtonTopBar;

			IResourceService resourceService = CoreIoc.Provider.Resolve<IResourceService>();
			_pauseAccessMethodImg = resourceService.GetImage(@"AccessMethodPause.emf");
			_playAccessMethodImg = resourceService.GetImage(@"AccessMethodPlay.emf");

			// This is created before the bindings because the AccessMethod and AccessMethodState
			// setters dereference it.
			PauseAccessMethodButtonData = new AccessibilitySelectableViewModel
			{
				CaregiverAccessible = true,
				Image = _pauseAccessMethodImg,
				PlaySelectionFeedbackSound = false,
				SingleTappedCommand = new BritezaCommand(() =>
				{
					// Pause/play the access method.
					if (_accessMethod == null)
					{
						// With no access method, a tap does nothing.
						return;
					}

					// Reads the access method's live state rather than the bound copy. Any state
					// other than Running leads to Start.
					if (_accessMethod.State == AccessMethodState.Started)
					{
						_accessMethod.Pause();
					}
					else
					{
						_accessMethod.Start();
					}
				}
				),
			};

			_userBinding = new SimpleOneWayBindingContext<CopyToTopBarViewModel, IUser>(this, _user, UserBindingDescription);
			_copyToModeBinding = new SimpleOneWayBindingContext<CopyToTopBarViewModel, ICopyToMode>(this, pageSet.CopyToMode, CopyToModeBindingDescription);

			// Fills both instruction texts. It can be called again to refresh them in the current
			// language.
			Localize();
		}

		/// <inheritdoc />
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <inheritdoc />
		public void Localize()
		{
			CopyToReadyInstructions = Strings.CopyToReadyInstructions;
			CopyToCopiedInstructions = Strings.CopyToCopiedInstructions;
		}

		private void Dispose(bool disposing)
		{
			// Only the bindings are released, so the finalizer path has nothing to do.
			if (!disposing)
				return;

			_userBinding?.Dispose();
			// Nulling the fields makes a repeated Dispose a no-op.
			_userBinding = null;

			_copyToModeBinding?.Dispose();
			_copyToModeBinding = null;
		}
	}
}
