/*
 * Models a playable sound with a unique id, an audio-cue flag, optional TTS bookmark info and
 * finished callbacks. Subclasses start playback in DoPlayNow and call DonePlayNow when it ends.
 * URIRequestSoundItem sends playback requests to the audio service, keyed by the item's Guid.
 * TTSSoundItem speaks text or a flattened prompt and turns speech progress into Start, Mark and
 * End bookmark callbacks.
 */
using System;
using System.Collections.Generic;
using PelteMex.Core;
using PelteMex.Rubicon.TTS;
using System.Text.RegularExpressions;
using PelteMex.Rubicon.Rubicon;
using System.IO;

namespace PelteMex.Rubicon.Media
{
	public abstract class SoundItem
	{
		public SoundItem() : this(false, null, null)
		{
		}
		public SoundItem(bool isAudioCue, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback)
		{
			IsAudioCue = isAudioCue;
			this._bookmarkInfo = bookmarkInfo;
			// Its string form is the RequestId that lets later halt, pause and resume requests
			// target this item.
			SoundItemId = Guid.NewGuid();
			this._finishedCallbacks += finishedCallback;
			IsItemCompleted = false;
		}
		/// <summary>
		/// Adds to the existing callbacks rather than replacing them, and all of them run on
		/// completion.
		/// </summary>
		public void SetCallback(SoundFinishedCallback finishedCallback)
		{
			this._finishedCallbacks += finishedCallback;
		}
		public void PlayNow()
		{
			this.DoPlayNow();
		}
		protected abstract void DoPlayNow();
		public abstract void Halt();
		public abstract void Pause();
		public abstract void Resume();
		protected event SoundFinishedCallback _finishedCallbacks;
		/// <summary>
		/// Callbacks run before IsItemCompleted is set, so they still see the item as incomplete;
		/// if one throws, the flag is not set.
		/// </summary>
		protected void DonePlayNow()
		{
			if (_finishedCallbacks != null)
			{
				_finishedCallbacks();
			}
			IsItemCompleted = true;
		}
		public bool IsAudioCue { get; set; }
		protected TTSBookmarkInfo _bookmarkInfo;
		public Guid SoundItemId { get; }
		public bool IsItemCompleted { get; protected set; }
	}
	
	public class URIRequestSoundItem : SoundItem
	{
		public URIRequestSoundItem(string fileName, IAudioPlaybackService _audioService) : this(fileName, _audioService, null)
		{
			
		}
		public URIRequestSoundItem(string requestUri, IAudioPlaybackService audioService, SoundFinishedCallback finishedCallback)
			: base(false, null, finishedCallback)
		{
			this._requestUri = requestUri;
			this._audioService = audioService;
		}
		
		/// <summary>
		/// Returns at once; completion comes later, when the service invokes the wrapped callback,
		/// which leads to DonePlayNow.
		/// </summary>
		protected override void DoPlayNow()
		{
			PlayAudioFromUriRequest request = new PlayAudioFromUriRequest();
			request.RequestUri = _requestUri;
			request.RequestId = SoundItemId.ToString();
			request.PlaybackCompleteCallback =
				RubiconCallbackBuilder.Instance.Create<string>(_player_ItemCompleted);

			_audioService.ProcessAudioPlaybackRequest(request);
		}
		
		private void _player_ItemCompleted(string id)
		{
			this.DonePlayNow();
		}
		
		/// <summary>
		/// Marks the item completed directly, without running the finished callbacks itself.
		/// </summary>
		public override void Halt()
		{
			HaltAudioItemByIdRequest request = new HaltAudioItemByIdRequest();
			request.RequestId = SoundItemId.ToString();
			_audioService.ProcessAudioPlaybackRequest(request);
			this.IsItemCompleted = true;
		}
		
		public override void Pause()
		{
			PauseAudioItemByIdRequest request = new PauseAudioItemByIdRequest();
			request.RequestId = SoundItemId.ToString();
			_audioService.ProcessAudioPlaybackRequest(request);
		}
		
		public override void Resume()
		{
			ResumeAudioItemByIdRequest request = new ResumeAudioItemByIdRequest();
			request.RequestId = SoundItemId.ToString();
			_audioService.ProcessAudioPlaybackRequest(request);
		}
		
		private string _requestUri;
		private IAudioPlaybackService _audioService;
	}

	public class TTSSoundItem : SoundItem
	{
		/// <summary>
		/// Public constructors set one of _text and _promptBuilder and pass null for the other;
		/// with both null, DoPlayNow speaks nothing.
		/// </summary>
		private string _text;
		private MyPromptBuilder _promptBuilder;
		private ITextToSpeechService _ttsService;

		public TTSSoundItem(string text, bool isAudCue, ITextToSpeechService ttsService)
			: this(null, text, isAudCue, ttsService, null, null)
		{
		}
		public TTSSoundItem(string text, bool isAudCue, ITextToSpeechService ttsService, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback)
			: this(null, text, isAudCue, ttsService, bookmarkInfo, finishedCallback)
		{
		}
		public TTSSoundItem(MyPromptBuilder pb, bool isAudCue, ITextToSpeechService ttsService)
			: this(pb, null, isAudCue, ttsService, null, null)
		{
		}
		public TTSSoundItem(MyPromptBuilder pb, bool isAudCue, ITextToSpeechService ttsService, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback)
			: this(pb, null, isAudCue, ttsService, bookmarkInfo, finishedCallback)
		{
		}
		private TTSSoundItem(MyPromptBuilder pb, string text, bool isAudCue, ITextToSpeechService ttsService, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback)
			: base(isAudCue, bookmarkInfo, finishedCallback)
		{
			_ttsService = ttsService;
			_text = text;
			_promptBuilder = pb;
		}

		/// <summary>
		/// Pairs each bookmark's character offset in the spoken string with its name, in prompt
		/// order; filled by ToTtsString and drained by TrySendQueuedBookmarkEvents.
		/// </summary>
		private Queue<KeyValuePair<int,string>> _bookmarkPosition  = new Queue<KeyValuePair<int, string>>();


		/// <summary>
		/// If building the string or starting speech throws, DonePlayNow still runs so the finished
		/// callbacks fire.
		/// </summary>
		protected override void DoPlayNow()
		{
			try
			{
				if (_text != null)
				{
					if (IsAudioCue)
					{
						_ttsService.SpeakAudioCue(_text, OnSpeakWord);
					}
					else
					{
						_ttsService.Speak(_text, OnSpeakWord);
					}
				}
				else if (_promptBuilder != null)
				{
					if (IsAudioCue)
					{
						_ttsService.SpeakAudioCue(ToTtsString(_promptBuilder, 0, _promptBuilder.Length -1), OnSpeakWord);
					}
					else
					{
						_ttsService.Speak(ToTtsString(_promptBuilder, 0, _promptBuilder.Length - 1),OnSpeakWord);
					}
				}
			}
			catch
			{
				DonePlayNow();
			}
		}

		/// <summary>
		/// Halt, Pause and Resume act on the speech service as a whole, not on this item by id.
		/// </summary>
		public override void Halt()
		{
			_ttsService.Halt();
		}

		public override void Pause()
		{
			_ttsService.Pause();
		}

		public override void Resume()
		{
			_ttsService.Resume();
		}

		/// <summary>
		/// Joins the text items of the inclusive range. Spelling start and end items switch
		/// spelling on or off for the text that follows, and each bookmark is queued at
		/// words.Length. Example: Text "Hello", Bookmark "b1", Text " world" yields "Hello world"
		/// and queues (5, "b1").
		/// </summary>
		string ToTtsString(MyPromptBuilder prompt, int startIdx, int endIdx)
		{
			string words = string.Empty;
			bool doSpell = false;
			for (int i = startIdx; i <= endIdx; ++i)
			{
				MyPromptItem item = prompt[i];
				switch (item.ItemType)
				{
					case MyPromptItemType.PromptStart:
					case MyPromptItemType.PromptEnd:
						//do nothing
						break;
					case MyPromptItemType.Text:
						if (item.TextValue != null)
						{
							words += ToTTSChunk(item.TextValue, doSpell);
						}
						break;
					case  MyPromptItemType.Bookmark:
						_bookmarkPosition.Enqueue(new KeyValuePair<int,string>(words.Length, item.TextValue));
						break;
					case MyPromptItemType.SpellingStart:
						doSpell = true;
						break;
					case MyPromptItemType.SpellingEnd:
						doSpell = false;
						break;
					default:
						break;
				}
			}
			return words;
		}

		string ToTTSChunk(string text, bool doSpell)
		{
			// Outside spelling mode, whitespace before a period, comma or exclamation mark is
			// dropped and line feeds are removed, so "Done  ." becomes "Done.".
			if(!doSpell)
			{
				text = Regex.Replace(text, @"\s{1,}[.]", ".");
				text = Regex.Replace(text, @"\s{1,}[,]", ",");
				text = Regex.Replace(text, @"\s{1,}[!]", "!");// Remove the leading spaces before the end of sentence punction, so that it will not mis-play tone.
				return text.Replace("\n", "");
			}
			// In spelling mode the text is lowercased and a space goes between adjacent word
			// characters, so each one is voiced separately; "AB-c" gives "a b-c", because the
			// hyphen resets lastWasWord.
			text = text.ToLowerInvariant();
			bool lastWasWord = false; 
			string strValue = "";
			for(int idx = 0; idx < text.Length; ++idx)
			{
				char ch = text[idx];
				if (IsWordChar(ch))
				{
					if (lastWasWord && doSpell)
					{
						strValue += " ";
					}
					lastWasWord = true;
				}
				else
				{
					lastWasWord = false;
				}
				strValue += ch;
			}
			return strValue.Replace("\n", "");
		}

		bool IsWordChar(char ch)
		{
			return (!char.IsWhiteSpace(ch) && !char.IsPunctuation(ch));
		}

		/// <summary>
		/// Start and End triggers send the matching bookmark callback with an empty name, and End
		/// also completes the item; any other trigger releases queued bookmarks up to the reported
		/// offset.
		/// </summary>
		void OnSpeakWord(string speechText, ReadTextEvent readTextEvent, object tag)
		{
			if (readTextEvent.Trigger == ReadTextTrigger.Start)
			{
				this.SendBookmarkEvent(TTSBookmarkCallbackType.Start, string.Empty);
				return;
			}
			if (readTextEvent.Trigger == ReadTextTrigger.End)
			{
				this.SendBookmarkEvent(TTSBookmarkCallbackType.End, string.Empty);
				DonePlayNow();
				return;
			}
			TrySendQueuedBookmarkEvents(readTextEvent);
		}
		
		/// <summary>
		/// Sends a Mark for each front bookmark whose offset is at or below the reported
		/// TextOffset. With (5, "b1") and (12, "b2") queued and offset 7, only b1 is sent.
		/// Bookmarks still queued when End arrives are not sent.
		/// </summary>
		private void TrySendQueuedBookmarkEvents(ReadTextEvent readTextEvent)
		{
			string lastSendBookmark = null;
			while (true)
			{
				if (_bookmarkPosition.Count == 0)
				{
					break;
				}
				KeyValuePair<int, string> pair = _bookmarkPosition.Peek();
				if (readTextEvent.TextOffset < pair.Key)
				{
					break;
				}
				lastSendBookmark = _bookmarkPosition.Dequeue().Value;
				this.SendBookmarkEvent(TTSBookmarkCallbackType.Mark, lastSendBookmark);
			}
		}
		
		/// <summary>
		/// Sends nothing unless bookmark info with a callback was supplied; the info object is
		/// passed back to its own callback.
		/// </summary>
		private void SendBookmarkEvent(TTSBookmarkCallbackType bookmarkCallbackType, string bookmark)
		{
			if (_bookmarkInfo != null && _bookmarkInfo.Callback != null)
			{
				_bookmarkInfo.Callback(bookmarkCallbackType, bookmark, _bookmarkInfo);
			}
		}

	}
}
