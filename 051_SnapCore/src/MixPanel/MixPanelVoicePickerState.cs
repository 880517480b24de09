using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using Briteza.Tts;
using Snap.Core.Tts;
using Snap.Core.Utilities;

namespace Snap.Core.MixPanel;

/// <summary>
/// Holds state info collected on voice picker open and context resolved when the dialog closes.
/// Bundles the context with the voice active when the picker opened, so the selection tracker
/// can read both pieces in one place.
/// </summary>
public record MixPanelVoicePickerState(MixPanelVoicePickerContext Context, TtsVoiceInfo InitialVoice);
