/*
 * Drives an external secondary display, showing either the whole current sentence or, while speech
 * plays, a scrolling window of the spoken text with a dotted "composing" animation between
 * utterances. Property setters, app lifecycle callbacks, device availability events and timer
 * ticks each queue their work through `DoLockedOperation` on the one-slot semaphore `_asyncLock`.
 * Only that queued work calls the `...LockedAsync` helpers, which read and change the shared state
 * fields and talk to `_primaryDisplay`. In `UpdateOnSpeaking` mode those helpers run a small state
 * machine (Idle, Composing, Speaking, PostSpeech) that the idle and dots timers advance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.Utilities;
using Briteza.DataStructures;
using Briteza.SecondaryDisplay;

namespace Snap.Core.Services.Impl
{
	public sealed class SecondaryDisplayController : ISecondaryDisplayController, INotifyPropertyChanged, ILocalizable, IDisposable, IApplicationEventHandler
	{
		/// <summary>
		/// Timeouts are milliseconds: they are passed to `UITimer.Start` and compared against
		/// differences of `Environment.TickCount`.
		/// </summary>
		private const int PostSpeechIdleTimeout = 3000;
		private const int ComposingIdleTimeout = 10000;
		private const int ComposingDotsTimeout = 800;
		/// <summary>
		/// The dots frame cycles 0,1,…,6 and then wraps back to 0, giving seven frames per cycle.
		/// </summary>
		private const int MaxComposingDots = 6;
		private const int MinComposingDots = 0;
		private static readonly BritezaColor DisplayBackgroundColor = BritezaColors.PureBlack;
		private static readonly BritezaColor DisplayForegroundColor = BritezaColors.PureWhite;

		private readonly ILogger<SecondaryDisplayController> _logger;
		private readonly SemaphoreSlim _asyncLock;
		private readonly CancellationTokenSource _asyncLockCts;
		private readonly UITimer _composingDotsTimer;
		private readonly ISecondaryDisplayService _displayService;
		private readonly IGlobalSettings _globalSettings;
		private readonly UITimer _idleTimer;
		private readonly ISecondaryDisplayRenderer _renderer;

		private IApplicationEventService _applicationEventService;
		/// <summary>
		/// Every line the renderer produced for the current text; `_displayLines` is the part of it
		/// actually on screen.
		/// </summary>
		private IReadOnlyList<string> _allDisplayLines;
		private float _brightness;
		/// <summary>
		/// -1 means no window has been drawn yet, so the next highlight always redraws.
		/// </summary>
		private int _currentTopLine;
		private DisplayInfo _displayInfo;
		private IReadOnlyList<string> _displayLines;
		private bool _enabled;
		private string _fontFamily;
		private SimpleOneWayBindingContext<SecondaryDisplayController, IGlobalSettings> _globalSettingsBindingContext;
		private bool _grammarIsRightToLeft;
		/// <summary>
		/// Tick of the last state change or composing edit; `OnIdleTick` measures the idle timeouts
		/// from it.
		/// </summary>
		private int _lastEventTick;
		private SecondaryDisplayMode _mode;
		private int _numComposingDots;
		private PageSet _pageSet;
		/// <summary>
		/// Text that arrived while speaking, held until `SpeakingFinished`: null means none
		/// arrived, an empty sequence means the text was cleared.
		/// </summary>
		private ISecondaryDisplayTokenSequence _postSpeechTokenSequence;
		private ISnapSecondaryDisplayAsync _primaryDisplay;
		private SecondaryDisplayMode _settingsSecondaryDisplayMode;
		private SecondaryDisplayState _state;
		/// <summary>
		/// Last text given to `UpdateText`, kept even while disabled so a mode switch can redraw
		/// it.
		/// </summary>
		private ISecondaryDisplayTokenSequence _textTokenSequence = new SentenceTokenSequenceParser(null);
		private IUser _user;
		private SimpleOneWayBindingContext<SecondaryDisplayController, IUser> _userBinding;

		public SecondaryDisplayController(ILogger<SecondaryDisplayController> logger, ISecondaryDisplayService displayService, ISecondaryDisplayRenderer renderer, IGlobalSettings globalSettings, IApplicationEventService applicationEventService, IMainThreadDispatcher mainThreadDispatcher)
		{
			_logger = logger;
			// Placeholder size used for rendering until `SetEnabledLockedAsync` reads the real one
			// from the device.
			DisplayInfo = new DisplayInfo(null, 480, 128);
			_asyncLock = new SemaphoreSlim(1, 1);
			_asyncLockCts = new CancellationTokenSource();
			_idleTimer = new UITimer(mainThreadDispatcher);
			_composingDotsTimer = new UITimer(mainThreadDispatcher);
			_renderer = renderer;
			_displayService = displayService;
			_globalSettings = globalSettings;
			_applicationEventService = applicationEventService;

			Localize();

			// Keeps `SettingsSecondaryDisplayMode` in step with the global setting of the same
			// purpose.
			_globalSettingsBindingContext = new SimpleOneWayBindingContext<SecondaryDisplayController, IGlobalSettings>(this, globalSettings, GlobalSettingsBindingDescription, true);

			_displayService.AvailabilityChanged += DisplayAvailabilityChanged;
			// Runs the availability handler once with the current device, so a display present at
			// construction is treated like one that just arrived.
			DisplayAvailabilityChanged(_displayService.Display != null, _displayService.Display);
		}

		/// <summary>
		/// Bound to the user's page set; a change stores the value at once, then queues a reset
		/// that clears both the screen and the stored text when enabled.
		/// </summary>
		private PageSet PageSet
		{
			get => _pageSet;
			set
			{
				_pageSet = value;
				_asyncLock.DoLockedOperation(async ct =>
				{
					if (!Enabled)
						return;

					await ResetLockedAsync(true, true);
				}, _asyncLockCts.Token).FireAndForget(_logger);
			}
		}

		/// <summary>
		/// The new value is stored inside the queued work, so the getter returns the old mode until
		/// that work runs.
		/// </summary>
		private SecondaryDisplayMode SettingsSecondaryDisplayMode
		{
			get => _settingsSecondaryDisplayMode;
			set
			{
				_asyncLock.DoLockedOperation(async ct =>
				{
					_settingsSecondaryDisplayMode = value;
					if (Enabled)
						await SetModeLockedAsync(_settingsSecondaryDisplayMode);
				}, _asyncLockCts.Token).FireAndForget(_logger);
			}
		}

		/// <summary>
		/// Reconnects and powers the device back on, then reapplies the mode, which resets and
		/// redraws. The brightness read back is stored through `SetField` directly, so no second
		/// device write is queued.
		/// </summary>
		public Task OnAppDidBecomeActive()
		{
			return _asyncLock.DoLockedOperation(async ct =>
			{
				if (!Enabled)
					return;

				try
				{
					await _primaryDisplay.ConnectAsync();
					await _primaryDisplay.PowerOnAsync();
					await SetModeLockedAsync(_settingsSecondaryDisplayMode);

					var brightness = await _primaryDisplay.GetBrightnessAsync();
					SetField(ref _brightness, (float) Math.Round(brightness, 1), nameof(Brightness));
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, "Exception thrown during SecondaryDisplayController.OnAppDidBecomeActive.");
				}
			}, _asyncLockCts.Token);
		}

		/// <summary>
		/// Resets without clearing the screen, since the device is powered off right after.
		/// `Enabled` stays true, so becoming active restores the display.
		/// </summary>
		public Task OnAppWillResignActive()
		{
			return _asyncLock.DoLockedOperation(async ct =>
			{
				if (!Enabled)
					return;

				try
				{
					await ResetLockedAsync(false, false);

					await _primaryDisplay.PowerOffAsync();
					await _primaryDisplay.DisconnectAsync();

					SetField(ref _brightness, 0.0f, nameof(Brightness));
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, "Exception thrown during SecondaryDisplayController.OnAppWillResignActive.");
				}
			}, _asyncLockCts.Token);
		}

		/// <summary>
		/// Cancels the token handed to every queued operation, then detaches handlers and bindings.
		/// Power-off and disconnect run outside the lock and are not awaited.
		/// </summary>
		public void Dispose()
		{
			_asyncLockCts.Cancel();
			_displayService.AvailabilityChanged -= DisplayAvailabilityChanged;
			_userBinding?.Dispose();
			_userBinding = null;
			_globalSettingsBindingContext?.Dispose();
			_globalSettingsBindingContext = null;
			_applicationEventService.UnRegisterApplicationEventHandler(this);
			_primaryDisplay?.PowerOffAsync().FireAndForget(_logger);
			_primaryDisplay?.DisconnectAsync().FireAndForget(_logger);
			GC.SuppressFinalize(this);
		}

		public void Localize()
		{
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public bool HasSecondaryDisplay => _primaryDisplay != null;

		public BritezaColor BackgroundColor => DisplayBackgroundColor;

		public BritezaColor ForegroundColor => DisplayForegroundColor;

		public string FontFamily
		{
			get => _fontFamily;
			set => SetField(ref _fontFamily, value);
		}

		public bool GrammarIsRightToLeft
		{
			get => _grammarIsRightToLeft;
			set => SetField(ref _grammarIsRightToLeft, value);
		}

		public DisplayInfo DisplayInfo
		{
			get => _displayInfo;
			private set => SetField(ref _displayInfo, value);
		}

		public IReadOnlyList<string> DisplayLines
		{
			get => _displayLines;
			private set => SetField(ref _displayLines, value);
		}

		public SecondaryDisplayMode Mode => _mode;

		/// <summary>
		/// The old binding is disposed before the new one is made. A new binding pushes the user's
		/// page set, whose setter resets the display; a null user resets directly here.
		/// </summary>
		public IUser User
		{
			get => _user;
			set
			{
				_userBinding?.Dispose();
				_userBinding = null;

				_user = value;
				if (_user != null)
				{
					_userBinding = new SimpleOneWayBindingContext<SecondaryDisplayController, IUser>(this, _user, UserBindingDescription, true);
				}
				else
				{
					_asyncLock.DoLockedOperation(async ct =>
					{
						if (!Enabled)
							return;

						await ResetLockedAsync(true, true);
					}, _asyncLockCts.Token).FireAndForget(_logger);
				}
			}
		}

		/// <summary>
		/// Reports the requested value at once. Queued work then writes it to the device and
		/// replaces it with the value read back, rounded to one decimal, or with 0 when disabled or
		/// on failure. For example, 0.47 read back as 0.46 becomes 0.5.
		/// </summary>
		public float Brightness
		{
			get => _brightness;
			set
			{
				SetField(ref _brightness, value);
				_asyncLock.DoLockedOperation(async ct => { await SetBrightnessLockedAsync(value); }, _asyncLockCts.Token).FireAndForget(_logger);
			}
		}

		/// <summary>
		/// Setting this also saves the choice to the global settings.
		/// </summary>
		public bool Enabled
		{
			get => _enabled;
			set => SetEnabled(value, true);
		}

		/// <summary>
		/// Tokens are stored even when disabled, because `UpdateTextLockedAsync` saves them before
		/// checking `Enabled`.
		/// </summary>
		public Task UpdateText(ISecondaryDisplayTokenSequence tokens)
		{
			return _asyncLock.DoLockedOperation(async ct =>
			{
				await UpdateTextLockedAsync(tokens);
			}, _asyncLockCts.Token);
		}

		/// <summary>
		/// Empty tokens end in Idle, which clears the screen. Otherwise the text is laid out for
		/// Speaking, but nothing is drawn until the first highlight range arrives.
		/// </summary>
		public Task UpdateSpeakingText(ISecondaryDisplayTokenSequence tokens)
		{
			return _asyncLock.DoLockedOperation(async ct =>
			{
				if (!Enabled || _mode != SecondaryDisplayMode.UpdateOnSpeaking)
					return;

				await SetStateLockedAsync(tokens.IsEmpty ? SecondaryDisplayState.Idle : SecondaryDisplayState.Speaking, tokens);
			}, _asyncLockCts.Token);
		}

		/// <summary>
		/// The spoken text stays on screen in PostSpeech for three seconds. Text typed during
		/// speech skips that wait and goes straight to Composing, or to Idle if it was cleared.
		/// </summary>
		public Task SpeakingFinished()
		{
			return _asyncLock.DoLockedOperation(async ct =>
			{
				if (!Enabled || _mode != SecondaryDisplayMode.UpdateOnSpeaking)
					return;

				if (_postSpeechTokenSequence == null)
					await SetStateLockedAsync(SecondaryDisplayState.PostSpeech, null);
				else if (_postSpeechTokenSequence.IsEmpty)
					await SetStateLockedAsync(SecondaryDisplayState.Idle, null);
				else
					await SetStateLockedAsync(SecondaryDisplayState.Composing, _postSpeechTokenSequence);
			}, _asyncLockCts.Token);
		}

		/// <summary>
		/// Scrolling follows the spoken word only while in the Speaking state.
		/// </summary>
		public Task UpdateHighlightTextRange(BritezaRange<int> highlightRange)
		{
			return _asyncLock.DoLockedOperation(async ct =>
			{
				if (!Enabled || _mode != SecondaryDisplayMode.UpdateOnSpeaking || _state != SecondaryDisplayState.Speaking)
					return;

				await MaybeUpdateDisplayLinesLockedAsync(highlightRange);
			}, _asyncLockCts.Token);
		}

		/// <summary>
		/// `SetEnabled` has already set `_enabled` before this runs. The final `SetField` can turn
		/// it back to false when there is no display or any device call throws. On enable,
		/// assigning `Brightness` goes through its setter, which queues a separate device write.
		/// </summary>
		private async Task SetEnabledLockedAsync(bool enabled)
		{
			try
			{
				if (enabled && _primaryDisplay != null)
				{
					await _primaryDisplay.ConnectAsync();
					await _primaryDisplay.PowerOnAsync();

					DisplayInfo = await _primaryDisplay.GetDisplayInfoAsync();

					var brightness = await _primaryDisplay.GetBrightnessAsync();
					Brightness = (float) Math.Round(brightness, 1);

					_applicationEventService.RegisterApplicationEventHandler(this);
				}
				else if (_primaryDisplay == null)
				{
					enabled = false;
				}
				else
				{
					_applicationEventService.UnRegisterApplicationEventHandler(this);

					await ResetLockedAsync(false, false);

					await _primaryDisplay.PowerOffAsync();
					await _primaryDisplay.DisconnectAsync();

					SetField(ref _brightness, 0.0f, nameof(Brightness));
				}
			}
			catch (Exception ex)
			{
				enabled = false;
				_logger.LogError(ex, "Exception thrown during SetEnabledLockedAsync");
			}
			SetField(ref _enabled, enabled, nameof(Enabled));
		}

		/// <summary>
		/// Clears the screen but keeps the stored text, so switching to sentence mode redraws the
		/// last sentence immediately.
		/// </summary>
		private async Task SetModeLockedAsync(SecondaryDisplayMode mode)
		{
			await ResetLockedAsync(true, false);

			SetField(ref _mode, mode, nameof(Mode));

			if (mode == SecondaryDisplayMode.SentenceSymbolicBased)
				await UpdateTextLockedAsync(_textTokenSequence);
			else
				await SetStateLockedAsync(SecondaryDisplayState.Idle, null);
		}

		/// <summary>
		/// In sentence mode the text is drawn whole. In speaking mode it only drives state changes:
		/// Idle becomes Composing on non-empty text; Composing returns to Idle on empty text or
		/// extends its ten-second window; Speaking holds the text for later; PostSpeech moves on at
		/// once.
		/// </summary>
		private async Task UpdateTextLockedAsync(ISecondaryDisplayTokenSequence tokens)
		{
			_textTokenSequence = tokens;

			if (!Enabled)
				return;

			if (_mode == SecondaryDisplayMode.SentenceSymbolicBased)
			{
				// Lines are wrapped to the current display size and font, so a font or size change
				// needs a fresh render.
				_allDisplayLines = _renderer.GetTextLines(tokens, _displayInfo.Width, _displayInfo.Height, FontFamily).AsReadOnly();
				await SetDisplayTextLockedAsync(_allDisplayLines);
			}
			else if (_state == SecondaryDisplayState.Idle)
			{
				if (!tokens.IsEmpty)
					await SetStateLockedAsync(SecondaryDisplayState.Composing, tokens);
			}
			else if (_state == SecondaryDisplayState.Composing)
			{
				if (tokens.IsEmpty)
				{
					await SetStateLockedAsync(SecondaryDisplayState.Idle, tokens);
				}
				else
				{
					_idleTimer.Start(ComposingIdleTimeout, OnIdleTick);
					_lastEventTick = Environment.TickCount;
				}
			}
			else if (_state == SecondaryDisplayState.Speaking)
			{
				_postSpeechTokenSequence = tokens;
			}
			else if (_state == SecondaryDisplayState.PostSpeech)
			{
				await SetStateLockedAsync(tokens.IsEmpty ? SecondaryDisplayState.Idle : SecondaryDisplayState.Composing, tokens);
			}
		}

		/// <summary>
		/// Every transition drops held post-speech text and restarts the idle clock.
		/// `SpeakingFinished` passes that text in as an argument before it is nulled here.
		/// </summary>
		private async Task SetStateLockedAsync(SecondaryDisplayState state, ISecondaryDisplayTokenSequence tokens)
		{
			_postSpeechTokenSequence = null;
			_lastEventTick = Environment.TickCount;

			if (state == SecondaryDisplayState.Idle)
			{
				_idleTimer.Stop();
				_composingDotsTimer.Stop();
				// Clears only when something is showing, sparing a device call on repeated Idle
				// transitions.
				if (_displayLines != null && _displayLines.Count > 0)
					await SetDisplayTextLockedAsync(null);
			}
			else if (state == SecondaryDisplayState.Composing)
			{
				_idleTimer.Start(ComposingIdleTimeout, OnIdleTick);
				_numComposingDots = MinComposingDots;
				// Queues the first frame (zero dots) through the lock. By the time it runs,
				// `_state` has been set to Composing below, which the tick checks.
				OnComposingDotsTick();
				_composingDotsTimer.Start(ComposingDotsTimeout, OnComposingDotsTick);
			}
			else if (state == SecondaryDisplayState.Speaking)
			{
				_idleTimer.Stop();
				_composingDotsTimer.Stop();
				_currentTopLine = -1;
				_allDisplayLines = _renderer.GetTextLines(tokens, _displayInfo.Width, _displayInfo.Height, FontFamily).AsReadOnly();
			}
			else if (state == SecondaryDisplayState.PostSpeech)
			{
				_composingDotsTimer.Stop();
				_idleTimer.Start(PostSpeechIdleTimeout, OnIdleTick);
			}

			// Assigned last, after the timers are set, so queued ticks see the new state.
			_state = state;
		}

		/// <summary>
		/// Null or empty input clears the device. The property always ends as what is actually
		/// shown: null when there is no device or renderer, when clearing, or on failure.
		/// </summary>
		private async Task SetDisplayTextLockedAsync(IReadOnlyList<string> displayLines)
		{
			if (_primaryDisplay == null || _renderer == null)
			{
				displayLines = null;
			}
			else
			{
				try
				{
					if (displayLines == null || displayLines.Count == 0)
					{
						await _primaryDisplay?.ClearAsync(BackgroundColor.R, BackgroundColor.G, BackgroundColor.B);
						displayLines = null;
					}
					else
					{
						var rgbImage = _renderer.Render(displayLines, DisplayInfo.Width, DisplayInfo.Height, SecondaryDisplayColorType.Rgb565, _mode == SecondaryDisplayMode.UpdateOnSpeaking, FontFamily, GrammarIsRightToLeft, BackgroundColor, ForegroundColor);
						await _primaryDisplay.SetImageAsync(new System.IO.MemoryStream(rgbImage), 0, 0, DisplayInfo.Width, DisplayInfo.Height);
					}
				}
				catch (Exception ex)
				{
					displayLines = null;
					_logger.LogError(ex, "Exception thrown during SetDisplayTextLockedAsync");
				}
			}

			DisplayLines = displayLines;
		}

		/// <summary>
		/// Reads the value back after writing it, so the property shows the level the device
		/// accepted.
		/// </summary>
		private async Task SetBrightnessLockedAsync(float brightness)
		{
			if (!Enabled)
			{
				brightness = 0.0f;
			}
			else
			{
				try
				{
					await _primaryDisplay.SetBrightnessAsync(brightness);

					var actualBrightness = await _primaryDisplay.GetBrightnessAsync();
					brightness = (float) Math.Round(actualBrightness, 1);
				}
				catch (Exception)
				{
					brightness = 0.0f;
				}
			}

			SetField(ref _brightness, brightness, nameof(Brightness));
		}

		private async Task MaybeUpdateDisplayLinesLockedAsync(BritezaRange<int> highlightRange)
		{
			if (_allDisplayLines == null || _allDisplayLines.Count == 0 || highlightRange.Length == 0)
				return;

			var topLine = 0;

			var textIndex = 0;
			var found = false;
			foreach (var line in _allDisplayLines)
			{
				for (var i = 0; i < line.Length; ++i)
				{
					// For a character outside the Basic Multilingual Plane the low surrogate is
					// skipped, so a surrogate pair counts as one step.
					if (char.ConvertToUtf32(line, i) > 0xFFFF)
						++i;

					if (textIndex + i >= highlightRange.Location)
					{
						found = true;
						break;
					}
				}

				if (found)
					break;

				textIndex += line.Length;
				++topLine;
			}

			topLine -= topLine % _renderer.MaxDisplayLines;

			if (_allDisplayLines.Count >= _renderer.MaxDisplayLines && topLine == _allDisplayLines.Count - 1)
				--topLine;

			// Highlights within the same page cost no redraw.
			if (topLine == _currentTopLine)
				return;

			_currentTopLine = topLine;

			var newDisplayLines = new List<string>();
			for (var i = topLine; i < _allDisplayLines.Count; ++i)
			{
				newDisplayLines.Add(_allDisplayLines[i]);
				if (newDisplayLines.Count >= _renderer.MaxDisplayLines)
					break;
			}

			await SetDisplayTextLockedAsync(newDisplayLines.AsReadOnly());
		}

		/// <summary>
		/// `clearDisplay` is false before power-off, where clearing the device is pointless.
		/// `clearTokens` also forgets the stored sentence, as when the page set or user changes.
		/// </summary>
		private async Task ResetLockedAsync(bool clearDisplay, bool clearTokens)
		{
			_idleTimer.Stop();
			_composingDotsTimer.Stop();

			_state = SecondaryDisplayState.Idle;
			_currentTopLine = -1;
			_allDisplayLines = null;
			DisplayLines = null;
			_postSpeechTokenSequence = null;

			if (clearTokens)
				_textTokenSequence = new SentenceTokenSequenceParser(null);

			try
			{
				if (clearDisplay)
					await _primaryDisplay?.ClearAsync(BackgroundColor.R, BackgroundColor.G, BackgroundColor.B);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Exception thrown during ResetLockedAsync");
			}
		}

		/// <summary>
		/// Timer callback that queues its work through the lock. In Idle or Speaking it stops the
		/// timer; in Composing or PostSpeech it returns to Idle only once strictly more than the
		/// state's timeout has passed since `_lastEventTick`.
		/// </summary>
		private void OnIdleTick()
		{
			_asyncLock.DoLockedOperation(async ct =>
			{
				if (!Enabled)
					return;

				try
				{
					if (_state == SecondaryDisplayState.Idle || _state == SecondaryDisplayState.Speaking)
					{
						_idleTimer.Stop();
						return;
					}

					if (_state == SecondaryDisplayState.Composing || _state == SecondaryDisplayState.PostSpeech)
					{
						var timeout = _state == SecondaryDisplayState.Composing ? ComposingIdleTimeout : PostSpeechIdleTimeout;
						if (Environment.TickCount - _lastEventTick > timeout)
							await SetStateLockedAsync(SecondaryDisplayState.Idle, null);
					}
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, "Exception thrown during OnIdleTick.");
				}
			}, _asyncLockCts.Token).FireAndForget(_logger);
		}

		/// <summary>
		/// Draws the current number of dots as a single line, then advances the count, wrapping
		/// after six.
		/// </summary>
		private void OnComposingDotsTick()
		{
			_asyncLock.DoLockedOperation(async ct =>
			{
				if (!Enabled)
					return;

				try
				{
					if (_state != SecondaryDisplayState.Composing)
					{
						_composingDotsTimer.Stop();
						return;
					}

					var numDots = new System.Text.StringBuilder();
					for (var i = 0; i < _numComposingDots; ++i)
						numDots.Append('.');
					await SetDisplayTextLockedAsync(new List<string> { numDots.ToString() });

					++_numComposingDots;
					if (_numComposingDots > MaxComposingDots)
						_numComposingDots = MinComposingDots;
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, "Exception thrown during OnComposingDotsTick.");
				}
			}, _asyncLockCts.Token).FireAndForget(_logger);
		}

		/// <summary>
		/// With `persistSetting` false, as on device changes, the saved preference is left alone.
		/// `_enabled` changes at once so readers see it, while the device work is queued and may
		/// revert it.
		/// </summary>
		private void SetEnabled(bool enabled, bool persistSetting)
		{
			if (persistSetting && _globalSettings.UseSecondaryDisplay != enabled)
			{
				_globalSettings.UseSecondaryDisplay = enabled;
				_globalSettings.Save(true);
			}

			if (enabled == _enabled)
				return;

			SetField(ref _enabled, enabled, nameof(Enabled));

			QueueApplyEnabled(enabled);
		}

		/// <summary>
		/// After a successful enable, the configured mode is reapplied so the screen matches the
		/// current mode and text.
		/// </summary>
		private void QueueApplyEnabled(bool enabled)
		{
			_asyncLock.DoLockedOperation(async ct =>
			{
				await SetEnabledLockedAsync(enabled);
				if (_enabled)
					await SetModeLockedAsync(_settingsSecondaryDisplayMode);
			}, _asyncLockCts.Token).FireAndForget(_logger);
		}

		/// <summary>
		/// Enabled becomes the saved preference combined with whether a device exists. Losing the
		/// device disables without overwriting the preference, and a returning device re-enables.
		/// </summary>
		private void DisplayAvailabilityChanged(bool displayAvailable, ISnapSecondaryDisplayAsync display)
		{
			if (_primaryDisplay == display)
				return;
			SetField(ref _primaryDisplay, display, nameof(HasSecondaryDisplay));
			var wasEnabled = _enabled;
			SetEnabled(_globalSettings.UseSecondaryDisplay && _primaryDisplay != null, false);
			// A different display arriving while already enabled still has to be prepared.
			if (wasEnabled && _enabled)
				QueueApplyEnabled(true);
		}

		private void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// When called from a property setter, `CallerMemberName` supplies the name; other callers
		/// pass `nameof`. Equal values raise no event.
		/// </summary>
		private void SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
				return;
			field = value;
			OnPropertyChanged(propertyName);
		}

		/// <summary>
		/// Maps the global setting's mode onto `SettingsSecondaryDisplayMode`.
		/// </summary>
		private static readonly SimpleOneWayBindingDescription<SecondaryDisplayController, IGlobalSettings> GlobalSettingsBindingDescription =
			new SimpleOneWayBindingDescription<SecondaryDisplayController, IGlobalSettings>()
			{
				{ vm => vm.SettingsSecondaryDisplayMode, m => m.SecondaryDisplayMode },
			};

		/// <summary>
		/// Maps the user's page set onto the private `PageSet` property.
		/// </summary>
		private static readonly SimpleOneWayBindingDescription<SecondaryDisplayController, IUser> UserBindingDescription =
			new SimpleOneWayBindingDescription<SecondaryDisplayController, IUser>()
			{
				{ vm => vm.PageSet, m => m.PageSet },
			};
	}
}
