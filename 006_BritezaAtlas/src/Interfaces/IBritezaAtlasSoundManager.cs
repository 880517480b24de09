/*
 * Sound contract: PlaySound plays a named file with optional queueing and a finish action, or
 * plays raw bytes. Speak takes a queue of BritezaAtlasSoundItem entries and a
 * BritezaAtlasSpeechEvent callback. Recording returns its bytes from EndAudioRecording.
 */
using System;
using System.Collections.Generic;

namespace Briteza.Atlas.Interfaces
{
	public interface IBritezaAtlasSoundManager
	{
		void HaltQueuedSounds();

		void HaltAllSounds();

		bool IsPlaying();

		bool IsPlayingAudioCue();

		bool PlaySound(string fileName, bool queue, Action finishedAction);

		bool PlaySound(byte[] data);

		bool Speak(Queue<BritezaAtlasSoundItem> soundItems, BritezaAtlasSpeechEvent speechCallback, Action finishedAction);

		bool StartAudioRecording();

		byte[] EndAudioRecording();
	}
}
