/*
 * Keeps the page's speech and audio-feedback volume and mute buttons showing the current levels
 * and mute states. StartUpdating subscribes to volume-change notifications, either once with a
 * null device id or per device through an output-device listener, and binds to the current user's
 * settings. StopUpdating undoes those subscriptions, and the _startedUpdating flag keeps repeated
 * start or stop calls from registering or releasing twice. Localization, volume changes, bound
 * setting changes, start and stop all end in UpdateVolumeButtons. It reads the volumes into one
 * snapshot and then picks each managed button's image and label from its content type and
 * commands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Extensions.Logging;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.WeakSubscription;
using Briteza.AudioOutputDevices;

namespace Snap.Core.EntityModel
{
	public class VolumeContentUpdater : ButtonContentUpdater, ILocalizable, IVolumeChangedHandler
	{
		private readonly ILogger _logger;
		private readonly ActiveContentTypeValueConverter _activeContentTypeConverter;

		/// <summary>
		/// Symbol ids passed to pageSet.GetImage for speech mute buttons; the two are swapped
		/// depending on mute state and on whether the button performs the mute action.
		/// </summary>
		private const int MuteSymbolId = 43568;
		private const int UnmuteSymbolId = 43567;

		/// <summary>
		/// Snapshot taken once per refresh so every button in a pass uses the same values; both
		/// volumes are stored multiplied by 100 for percent labels and image bins.
		/// </summary>
		private struct VolumeContentUpdaterState
		{
			public bool isSystemMuted;
			public float systemVolume;
			public bool isFeedbackMuted;
			public float feedbackVolume;
		}

		/// <summary>
		/// Per-button selector telling GetVolume whether to read the speech-device or feedback
		/// fields of the snapshot.
		/// </summary>
		private struct VolumeButtonState
		{
			public bool isSystemDevice;
		}

		public VolumeContentUpdater(Page ownerPage) : base(ownerPage)
		{
			this._logger = CoreIoc.Provider.Resolve<ILogger<VolumeContentUpdater>>();
			this._activeContentTypeConverter = new ActiveContentTypeValueConverter();
		}

		#region Services

		private IVolumeService _volumeService;
		private IVolumeService VolumeService => _volumeService ?? (_volumeService = CoreIoc.Provider.Resolve<IVolumeService>());

		private IUserService _userService;
		private IUserService UserService => _userService ?? (_userService = CoreIoc.Provider.Resolve<IUserService>());

		private IAudioOutputDeviceCollection _audioDeviceCollection;
		private IAudioOutputDeviceCollection AudioOutputDevices => _audioDeviceCollection ?? (_audioDeviceCollection = CoreIoc.Provider.Resolve<IAudioOutputDeviceCollection>());

		private IResourceService _resourceService;
		private IResourceService ResourceService => _resourceService ?? (_resourceService = CoreIoc.Provider.Resolve<IResourceService>());

		#endregion

		/// <summary>
		/// When the resolved collection is the empty implementation, updates come from a single
		/// registration with a null device id instead of per-device listening.
		/// </summary>
		private bool SupportsOutputDeviceListening => !(AudioOutputDevices is EmptyAudioOutputDeviceCollection);

		/// <summary>
		/// The setter discards the value: it exists only as a binding target, so any change to the
		/// bound user setting triggers a repaint. Without a user the getter falls back to 100.
		/// </summary>
		private int TouchExitFeedbackVolume
		{
			get => UserService.CurrentUser?.Settings.TouchExitFeedbackVolume ?? 100;
			set => UpdateVolumeButtons();
		}

		private int AuditoryTouchFeedbackVolume
		{
			get => UserService.CurrentUser?.Settings.AuditoryTouchFeedbackVolume ?? 100;
			set => UpdateVolumeButtons();
		}

		private int MouseDwellFeedbackVolume
		{
			get => UserService.CurrentUser?.Settings.MouseDwellFeedbackVolume ?? 100;
			set => UpdateVolumeButtons();
		}

		private int ScanningFeedbackVolume
		{
			get => UserService.CurrentUser?.Settings.ScanningFeedbackVolume ?? 100;
			set => UpdateVolumeButtons();
		}

		private int GazeSelectionFeedbackVolume
		{
			get => UserService.CurrentUser?.Settings.GazeSelectionFeedbackVolume ?? 100;
			set => UpdateVolumeButtons();
		}

		private bool MuteAudioFeedback
		{
			get => UserService.CurrentUser?.Settings.MuteAudioFeedback ?? false;
			set => UpdateVolumeButtons();
		}

		/// <summary>
		/// Shared by all instances; each entry links one of the repaint-only properties above to
		/// the user setting of the same name.
		/// </summary>
		private static readonly SimpleOneWayBindingDescription<VolumeContentUpdater, UserSettings> UserSettingsBindingDescription =
			new SimpleOneWayBindingDescription<VolumeContentUpdater, UserSettings>
			{
				{ updater => updater.TouchExitFeedbackVolume, settings => settings.TouchExitFeedbackVolume },
				{ updater => updater.AuditoryTouchFeedbackVolume, settings => settings.AuditoryTouchFeedbackVolume },
				{ updater => updater.MouseDwellFeedbackVolume, settings => settings.MouseDwellFeedbackVolume },
				{ updater => updater.ScanningFeedbackVolume, settings => settings.ScanningFeedbackVolume },
				{ updater => updater.GazeSelectionFeedbackVolume, settings => settings.GazeSelectionFeedbackVolume },
				{ updater => updater.MuteAudioFeedback, settings => settings.MuteAudioFeedback },
			};

		public override bool ActiveInNonUseMode => true;

		public void Localize()
		{
			UpdateVolumeButtons();
		}

		public void HandleVolumeChanged(string deviceId)
		{
			UpdateVolumeButtons();
		}

		/// <summary>
		/// Guards StartUpdating and StopUpdating so subscriptions are made and released once each,
		/// however many times either is called.
		/// </summary>
		private bool _startedUpdating;

		private IDisposable _currentUserSubscription;
		private Common.SimpleOneWayBindingContext<VolumeContentUpdater, UserSettings> _userSettingsBindingContext;
		/// <summary>
		/// Device ids registered through listener Added events, kept so StopUpdating can unregister
		/// each one; null while not listening per device.
		/// </summary>
		private HashSet<string> _registeredDevices;

		private IAudioOutputDeviceListener _audioOutputDeviceListener;

		public override void StartUpdating()
		{
			if (!_startedUpdating)
			{
				if (!SupportsOutputDeviceListening)
				{
					// A null device id is used here, and StopUpdating unregisters with the same
					// null id.
					VolumeService.RegisterForVolumeChangeNotifications(null, this);
				}
				else
				{
					// The set must exist before the handlers are attached, because the Added
					// handler writes into it as soon as listening starts.
					_registeredDevices = new HashSet<string>();
					_audioOutputDeviceListener = AudioOutputDevices.GetDeviceListener();
					_audioOutputDeviceListener.Added += AudioOutputDeviceListenerOnAdded;
					_audioOutputDeviceListener.Removed += AudioOutputDeviceListenerOnRemoved;
					_audioOutputDeviceListener.StartListening();
				}
				// The ??= keeps a single current-user subscription; the direct call right after
				// binds the settings of whichever user is current now.
				_currentUserSubscription ??= UserService.SafeWeakSubscribe<IUser>(nameof(IUserService.CurrentUser), OnCurrentUserChanged);
				OnCurrentUserChanged();
				_startedUpdating = true;
			}

			// Runs even when already started, so a repeated start still refreshes the buttons.
			UpdateVolumeButtons();
		}

		/// <summary>
		/// The previous binding context is disposed first so an earlier user's settings no longer
		/// trigger repaints; with no current user, nothing new is bound.
		/// </summary>
		private void OnCurrentUserChanged(object sender = null, PropertyChangedEventArgs args = null)
		{
			_userSettingsBindingContext?.Dispose();
			if (UserService.CurrentUser == null)
			{
				return;
			}
			_userSettingsBindingContext = new SimpleOneWayBindingContext<VolumeContentUpdater, UserSettings>(this, UserService.CurrentUser.Settings, UserSettingsBindingDescription, true);
		}

		public override void StopUpdating()
		{
			if (_startedUpdating)
			{
				if (!SupportsOutputDeviceListening)
				{
					VolumeService.UnregisterForVolumeChangeNotifications(null, this);
				}
				else
				{
					// Listening stops and the handlers are detached before the registered devices
					// are unregistered and the set is cleared, so no Added event can write into a
					// null set.
					_audioOutputDeviceListener.StopListening();
					_audioOutputDeviceListener.Removed -= AudioOutputDeviceListenerOnRemoved;
					_audioOutputDeviceListener.Added -= AudioOutputDeviceListenerOnAdded;
					_audioOutputDeviceListener.Dispose();
					_audioOutputDeviceListener = null;
					foreach (var device in _registeredDevices)
					{
						VolumeService.UnregisterForVolumeChangeNotifications(device, this);
					}
					_registeredDevices = null;
				}
				_userSettingsBindingContext?.Dispose();
				_userSettingsBindingContext = null;
				_currentUserSubscription?.Dispose();
				_currentUserSubscription = null;
				_startedUpdating = false;
			}

			// Repaints after stopping.
			UpdateVolumeButtons();
		}

		protected override bool IsManagedButton(Button button)
			=> button.ActiveContentType == ActiveContentType.SpeechVolume
			   || button.ActiveContentType == ActiveContentType.FeedbackVolume
			   || button.ActiveContentType == ActiveContentType.SpeechMuteUnmute
			   || button.ActiveContentType == ActiveContentType.FeedbackMuteUnmute;

		/// <summary>
		/// Speech types read the speech output device; the feedback types read the audio-feedback
		/// settings.
		/// </summary>
		private static bool IsSystemType(ActiveContentType activeContentType)
			=> activeContentType == ActiveContentType.SpeechMuteUnmute || activeContentType == ActiveContentType.SpeechVolume;

		/// <summary>
		/// Both ids become an empty string when there is no user or no settings.
		/// </summary>
		private string GetSystemDeviceId() => UserService?.CurrentUser?.Settings?.SpeechOutputDeviceId ?? "";
		private string GetFeedbackDeviceId() => UserService?.CurrentUser?.Settings?.GetAudioFeedbackDeviceId() ?? "";

		private void UpdateVolumeButtons()
		{
			if (ManagedButtons == null || ManagedButtons.Count == 0)
			{
				return;
			}

			if (ContentUpdateCancellationToken.IsCancellationRequested)
			{
				return;
			}

			if (UserService.CurrentUser == null)
			{
				return;
			}

			try
			{
				VolumeContentUpdaterState state;
				// Speech volume and mute come from VolumeService for the speech output device;
				// feedback volume and mute come from the user's settings.
				state.systemVolume = VolumeService.GetDeviceVolume(GetSystemDeviceId()) * 100;
				state.feedbackVolume = UserService.CurrentUser.Settings.GetAudioFeedbackVolume() * 100;
				state.isSystemMuted = VolumeService.GetDeviceMute(GetSystemDeviceId());
				state.isFeedbackMuted = UserService.CurrentUser.Settings.MuteAudioFeedback;

				var pageSet = OwnerPage.PageSet;

				if (ManagedButtons == null || ManagedButtons.Count == 0)
				{
					return;
				}
				foreach (var button in ManagedButtons)
				{
					VolumeButtonState buttonState;
					buttonState.isSystemDevice = IsSystemType(button.ActiveContentType);
					// A muted source yields volume 0, so its volume button shows bin "1" and "0%".
					var volume = GetVolume(out var mute, ref state, ref buttonState);
					switch (button.ActiveContentType)
					{
						case ActiveContentType.SpeechMuteUnmute:
							// A button whose commands include VolumeMute shows the action it
							// performs, otherwise it shows the state. Example: muted with
							// VolumeMute present gives UnmuteSymbolId and "Unmute"; muted without
							// it gives MuteSymbolId and "Muted".
							var isControlForUnmute = button.CommandSequence.Commands.Any(c => c is VolumeMute);
							int id;
							string label;
							if (mute)
							{
								id = isControlForUnmute ? UnmuteSymbolId : MuteSymbolId;
								label = isControlForUnmute ? "Unmute" : "Muted";
							}
							else
							{
								id = isControlForUnmute ? MuteSymbolId : UnmuteSymbolId;
								label = isControlForUnmute ? "Mute" : "NotMuted";
							}

							button.CurrentImage = pageSet.GetImage(0, id);
							button.CurrentLabel = label.Localize(button.LanguageModel.CultureInfo);
							break;

						case ActiveContentType.FeedbackMuteUnmute:
							// Same choice as the speech case, keyed on FeedbackVolumeMute: muted
							// with that command shows "UnmuteAudioFeedback", without it
							// "AudioFeedbackMuted".
							var isControlForFeedbackUnmute = button.CommandSequence.Commands.Any(c => c is FeedbackVolumeMute);
							string feedbackResource, feedbackLabel;
							if (mute)
							{
								feedbackResource = isControlForFeedbackUnmute ? "feedback_volume_unmute.emf" : "feedback_volume_mute.emf";
								feedbackLabel = isControlForFeedbackUnmute ? "UnmuteAudioFeedback" : "AudioFeedbackMuted";
							}
							else
							{
								feedbackResource = isControlForFeedbackUnmute ? "feedback_volume_mute.emf" : "feedback_volume_unmute.emf";
								feedbackLabel = isControlForFeedbackUnmute ? "MuteAudioFeedback" : "AudioFeedbackNotMuted";
							}
							button.CurrentImage = ResourceService.GetImage(feedbackResource);
							button.CurrentLabel = feedbackLabel.Localize(button.LanguageModel.CultureInfo);
							break;

						case ActiveContentType.SpeechVolume:
							string systemResource;
							string systemVolumeBin = VolumeBinFromLevel(volume);
							// The first up or down command picks the arrow image; a button with
							// neither gets the plain image. Example: volume 50 with VolumeUp gives
							// "volume_up_2.emf".
							var systemCommand = button.CommandSequence.Commands
								.FirstOrDefault(c => c is VolumeUp || c is VolumeDown);
							switch (systemCommand)
							{
								case VolumeUp _:
									systemResource = $"volume_up_{systemVolumeBin}.emf";
									break;

								case VolumeDown _:
									systemResource = $"volume_down_{systemVolumeBin}.emf";
									break;

								default:
									systemResource = $"volume_{systemVolumeBin}.emf";
									break;
							}
							button.CurrentImage = ResourceService.GetImage(systemResource);
							var volumeLabel = _activeContentTypeConverter.ConvertUsingCultureInfo(
								button.ActiveContentType, typeof(string), default, button.LanguageModel.CultureInfo);
							// The label prefix comes from the content-type converter in the
							// button's culture; F0 rounds to a whole percent, so 66.6 shows as
							// "67%".
							button.CurrentLabel = $"{volumeLabel}: {volume:F0}%";
							break;

						case ActiveContentType.FeedbackVolume:
							string feedbackVolumeResource;
							string feedbackVolumeBin = VolumeBinFromLevel(volume);
							var feedbackVolumeCommand = button.CommandSequence.Commands
								.FirstOrDefault(c => c is FeedbackVolumeUp || c is FeedbackVolumeDown);
							switch (feedbackVolumeCommand)
							{
								case FeedbackVolumeUp _:
									feedbackVolumeResource = $"feedback_volume_up_{feedbackVolumeBin}.emf";
									break;

								case FeedbackVolumeDown _:
									feedbackVolumeResource = $"feedback_volume_down_{feedbackVolumeBin}.emf";
									break;

								default:
									feedbackVolumeResource = $"feedback_volume_{feedbackVolumeBin}.emf";
									break;
							}
							button.CurrentImage = ResourceService.GetImage(feedbackVolumeResource);
							var feedbackVolumeLabel = _activeContentTypeConverter.ConvertUsingCultureInfo(
								button.ActiveContentType, typeof(string), default, button.LanguageModel.CultureInfo);
							button.CurrentLabel = $"{feedbackVolumeLabel}: {volume:F0}%";
							break;
					}
				}
			}
			catch (Exception e)
			{
				// Errors are logged and not rethrown; buttons updated before the failure keep
				// their new content, later ones keep their old content.
				_logger.LogError(e, "Error attempting to update active volume content.");
			}
		}

		private void AudioOutputDeviceListenerOnAdded(object sender, IAudioOutputDevice e)
		{
			// Registration and the tracked set are updated together so StopUpdating can unregister
			// every device still present.
			VolumeService.RegisterForVolumeChangeNotifications(e.Identifier, this);
			_registeredDevices.Add(e.Identifier);
		}

		private void AudioOutputDeviceListenerOnRemoved(object sender, IAudioOutputDevice e)
		{
			// Removing the id keeps StopUpdating from unregistering a device that is already gone.
			VolumeService.UnregisterForVolumeChangeNotifications(e.Identifier, this);
			_registeredDevices.Remove(e.Identifier);
		}

		/// <summary>
		/// Maps a 0–100 level to an image bin: up to 33 gives "1", above 33 up to 66 gives "2",
		/// anything higher gives "3". Example: 33.5 gives "2", 67 gives "3".
		/// </summary>
		private static string VolumeBinFromLevel(float volume)
		{
			switch (volume)
			{
				case var _ when volume <= 33: return "1";
				case var _ when volume > 33 && volume <= 66: return "2";
				default: return "3";
			}
		}
		/// <summary>
		/// Returns the snapshot volume for the button's source, or 0 when that source is muted, and
		/// reports the mute flag through the out parameter.
		/// </summary>
		private static float GetVolume(out bool mute, ref VolumeContentUpdaterState state, ref VolumeButtonState buttonState)
		{
			if (buttonState.isSystemDevice)
			{
				mute = state.isSystemMuted;
				return !mute ? state.systemVolume : 0;
			}

			mute = state.isFeedbackMuted;
			return !mute ? state.feedbackVolume : 0;
		}
	}

	/// <summary>
	/// Applies LocalizableEnumValueConverter to CopyToActionsOption values without adding members.
	/// </summary>
	internal class CopyToActionsOptionValueConverter
		: LocalizableEnumValueConverter<CopyToActionsOption>
	{
	}
}
