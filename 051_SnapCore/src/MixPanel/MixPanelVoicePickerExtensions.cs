using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Snap.Core.Tts;
using Snap.Core.Utilities;
using Briteza.Tts;

namespace Snap.Core.MixPanel;

/// <summary>
/// Class containing all MixPanel track methods handling the Voice/Voice Engine Settings picker (<see cref="UserControls.VoicesSettingUserControl" />)
/// </summary>
public static class MixPanelVoicePickerExtensions
{
	private const string VoicePickerAccessedFromKey = "accessed_from";

	/// <summary>
	/// Method to track the event that when <see cref="UserControls.VoicesSettingUserControl" /> is opened.
	/// </summary>
	/// <param name="service">    MixPanel service. </param>
	/// <param name="logger">        Logger that will be used in case of exceptions. </param>
	/// <param name="context">    Context. </param>
	/// <param name="installedVoiceCount"> Number of installed <see cref="ITtsService" /> inside of <see cref="ITtsService" />. </param>
	/// <param name="initialVoice"> Voice that user selected at the beginning. </param>
	/// <param name="currentState"> Current state inside of ViewModel, can be null. </param>
	/// <param name="newState"> New state from current state or new value via parameter passed. </param>
	public static void TrackVoicePickerOpened(this IMixPanelService service, ILogger logger, MixPanelVoicePickerContext context, int installedVoiceCount, TtsVoiceInfo initialVoice, MixPanelVoicePickerState currentState, out MixPanelVoicePickerState newState)
	{
		// A non-null state means the picker is already tracked, so the existing state and its
		// initial voice are kept and no second opened event is sent.
		if (currentState != null)
		{
			newState = currentState;
			return;
		}

		// The state keeps the context and initial voice so TrackVoiceSelected can compare against
		// them and report where the picker was opened from.
		newState = new MixPanelVoicePickerState(context, initialVoice);

		Dictionary<string, object?> properties = new()
		{
			{
				VoicePickerAccessedFromKey, context.ToEventProperty()
			},
			{
				"installed_voice_count", installedVoiceCount
			}
		};

		// The send is not awaited; its failures go to FireAndForget with the logger instead of
		// reaching the caller.
		service.TrackEventAsync(MixPanelEvents.VoicePickerOpened, properties).FireAndForget(logger);
	}

	/// <summary>
	/// Method to track the event that a voice has been selected when <see cref="UserControls.VoicesSettingUserControl" /> is closed (only if a change is detected with <see cref="MixPanelVoicePickerState" />).
	/// </summary>
	/// <remarks>
	/// If current voice is the same as the state, function returns without registering the change and logging because this is not mandatory that we want to know that voice picker was opened (when both were different not null., this is due to that there are some rare cases if user opens voice picker but does not select a different voice.
	/// </remarks>
	/// <param name="service">    MixPanel service. </param>
	/// <param name="logger">        Logger that will be used in case of exceptions. </param>
	/// <param name="state">           Current picker state having all the picker information. </param>
	/// <param name="currentVoice"> Currently selected voice. </param>
	/// <param name="engineRegistry"> <see cref="ITtsEngineRegistry" /> that contains the methods to get <see cref="TtsEngineKind" /> from <see cref="TtsVoiceInfo.EngineUid" /> . </param>
	public static void TrackVoiceSelected(this IMixPanelService service, ILogger logger, MixPanelVoicePickerState state, TtsVoiceInfo currentVoice, ITtsEngineRegistry engineRegistry)
	{
		// With no state, no opened event was recorded, so no selection is reported either.
		if (state == null)
		{
			return;
		}

		// Discard if first changed selection
		if (state.InitialVoice != null && state.InitialVoice.IsEquivalent(currentVoice))
		{
			return;
		}

		// Both null means nothing changed; when only one side is null the event is still sent,
		// with null name and language for the missing side.
		if (state.InitialVoice == null && currentVoice == null)
		{
			return;
		}

		// Tracked event
		Dictionary<string, object?> properties = new()
		{
			{
				VoicePickerAccessedFromKey, state.Context.ToEventProperty()
			},
			{
				"new_voice_name", currentVoice?.DisplayName
			},
			{
				"new_voice_language", currentVoice?.Language
			},
			{
				"new_engine_kind", engineRegistry.GetEngineKind(currentVoice?.EngineUid).ToMixPanelEventProperty()
			},
			{
				"previous_voice_name", state.InitialVoice?.DisplayName
			},
			{
				"previous_voice_language", state.InitialVoice?.Language
			},
			{
				"previous_engine_kind", engineRegistry.GetEngineKind(state.InitialVoice?.EngineUid).ToMixPanelEventProperty()
			}
		};


		service.TrackEventAsync(MixPanelEvents.VoiceSelected, properties).FireAndForget(logger);
	}

	/// <summary>
	/// These strings are the values sent as the accessed_from property.
	/// </summary>
	private static string ToEventProperty(this MixPanelVoicePickerContext context)
	{
		return context switch
		{
			MixPanelVoicePickerContext.UserSpeakingVoiceSettings => "user_speaking_voice_settings",
			MixPanelVoicePickerContext.LanguageSpecificVoicesSettings => "language_specific_voices_settings",
			MixPanelVoicePickerContext.AccessMethodFeedback => "access_method_feedback",
			MixPanelVoicePickerContext.NewUserWizard => "new_user_wizard",
			_ => HandleUnknownContext(context)
		};

		// Unmapped contexts fall back to the enum member name, so new members still produce a
		// value instead of throwing.
		static string HandleUnknownContext(MixPanelVoicePickerContext context)
		{
			return context.ToString();
		}
	}

	/// <summary>
	/// Converts a <see cref="TtsEngineKind" /> value to its corresponding string representation for MixPanel event properties.
	/// </summary>
	/// <param name="engineKind">The <see cref="TtsEngineKind" /> value to convert.</param>
	/// <returns>A string representing the <see cref="TtsEngineKind" /> value, suitable for use as a MixPanel event property.</returns>
	public static string ToMixPanelEventProperty(this TtsEngineKind engineKind)
	{
		// Engine kinds not listed here are reported as "unknown".
		return engineKind switch
		{
			TtsEngineKind.Native => "native",
			TtsEngineKind.Welderia => "welderia",
			TtsEngineKind.WelderiaMov => "welderia_mov",
			TtsEngineKind.Nuance => "nuance",
			TtsEngineKind.VoiceKeeper => "voice_keeper",
			TtsEngineKind.MicrosoftNeural => "microsoft_neural",
			TtsEngineKind.ElevenLabs => "eleven_labs",
			_ => "unknown"
		};
	}
}
