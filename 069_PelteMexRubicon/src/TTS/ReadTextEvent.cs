// The events a text-to-speech service reports an utterance with (Start, Word with its text
// offset, End, Interrupted) are Briteza.Tts's; the engine names them without a namespace.
global using ReadTextEvent = Briteza.Tts.ReadTextEvent;
global using ReadTextTrigger = Briteza.Tts.ReadTextTrigger;
