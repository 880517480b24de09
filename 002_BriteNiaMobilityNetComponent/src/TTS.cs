/*
 * Wraps a native synthesis engine, reached through the BABILE calls, as a .NET object. Load picks
 * a voice from EnumInfo, and LoadIni creates the engine, handing it markCB and registering tagCB.
 * Each speak method first runs PrepareText, which converts the text to the voice's code page in
 * native memory. _SpeakCommon then calls BABILE_readTextShort over that memory, and the callbacks
 * fill m_wpalist and m_taglist with word, viseme, bookmark and voice events. ProcessSamples sends
 * each chunk of audio and its events to handlers, a wav file, a JSON history or a player queue.
 * SetText and ReadBuffer offer a pull-based path over the same cursor fields, so a voice must be
 * loaded first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using BriteNia.MobilityNetComponent.wrapper;

namespace BriteNia.MobilityNetComponent
{
	/// <summary>
	/// Synthesiser engine object
	/// </summary>
	[Description("Synthesiser engine")]
	public class TTS
	{
		#region TTSEvents
		/// <summary>
		/// Raised through OnTTSViseme or DispatchEvent only while AllowedEvents contains the Viseme
		/// flag. The other event kinds below are gated the same way by their own flags.
		/// </summary>
		[Description("Viseme event")]
		[Category("TTS Events")]
		public event EventHandler<TTSVisemeEventArgs> TTSViseme;

		[Description("Position of word")]
		[Category("TTS Events")]
		public event EventHandler<TTSWordPositionEventArgs> TTSWordPosition;

		[Description("Bookmark")]
		[Category("TTS Events")]
		public event EventHandler<TTSBookmarkEventArgs> TTSBookmark;

		[Description("Start of text")]
		[Category("TTS Events")]
		public event EventHandler<TTSTextStartEventArgs> TTSTextStart;

		[Description("End of text")]
		[Category("TTS Events")]
		public event EventHandler<TTSTextEndEventArgs> TTSTextEnd;

		/// <summary>
		/// Not filtered by AllowedEvents. ProcessSamples raises it for every chunk when the target
		/// includes DEST_BUFFER, including the final empty chunk.
		/// </summary>
		[Description("Audio buffer available")]
		[Category("TTS Events")]
		public event EventHandler<TTSAudioBufferEventArgs> TTSAudioBuffer;

		/// <summary>
		/// The mask gates both the live events and which events ProcessSamples copies into m_allwpa
		/// for the JSON or wav-metadata output.
		/// </summary>
		[Description("Mask of allowed events")]
		public TTSEventFlags AllowedEvents { get; set; } = TTSEventFlags.Viseme | TTSEventFlags.Word | TTSEventFlags.Bookmark | TTSEventFlags.TextStart | TTSEventFlags.TextEnd | TTSEventFlags.Voice;
		#endregion

		#region TTSProperties
		[Description("Status of engine")]
		public bool IsSpeaking
		{
			get
			{
				// Reads SpeechStatus, so with a sound card target this stays true while the player
				// is still playing queued audio after synthesis has finished.
				return SpeechStatus is SpeechStatus.TTS_PROCESSING or SpeechStatus.TTS_SPEAKING;
			}
		}

		public bool IsPaused
		{
			get
			{
				return SpeechStatus is SpeechStatus.TTS_PAUSED;
			}
		}

		/// <summary>
		/// Holds the last native error code. It starts as E_BABILE_NOTVALIDPARAMETER until a Load
		/// succeeds or Unload resets it.
		/// </summary>
		public BABILE_ERROR BabilEError { get; internal set; } = BABILE_ERROR.E_BABILE_NOTVALIDPARAMETER;
		public string CurrentText { get; internal set; } = "";
		public VoiceInfo CurrentVoice { get; internal set; }
		/// <summary>
		/// Set from the loaded voice and used to decode native strings in GetStringFromNative and
		/// markCB. It stays at 1252 until a voice is loaded or after Unload.
		/// </summary>
		public int CurrentCodePage = 1252;
		/// <summary>
		/// Receives the engine's own code page setting during Load, where it is compared with
		/// CurrentCodePage.
		/// </summary>
		public int CurrentCodePageBabile = 1252;

		public string GetVoiceVersionEx()
		{
			// Without an engine the result is an empty string; otherwise the native call fills the
			// builder and its content is returned.
			if(m_tts==IntPtr.Zero)
			{
				return "";
			}
			StringBuilder fileContent = new StringBuilder(4096);
			BABILE.BABILE_getVersionEx(m_tts, fileContent, 2048);
			return fileContent.ToString();
		}
		#region DeviceId
		public int DeviceId { get; set; } = -1;
		#endregion

		#region TTSSpeed
		private int _speed = 100;
		/// <summary>
		/// Read-through cache: the getter refreshes _speed from the engine whenever one is loaded,
		/// ignoring the call's error code. The setter keeps the value only if the engine accepts
		/// it, so an assignment before Load is dropped and the getter returns the last cached
		/// value, 100 by default.
		/// </summary>
		public int Speed
		{
			get
			{
				if(m_tts != IntPtr.Zero)
				{
					_ = BABILE.BABILE_getSetting(m_tts, BABILE_Param.BABIL_PARM_SPEED, out _speed);
				}
				return _speed;
			}
			set
			{
				if((m_tts != IntPtr.Zero) && (BABILE.BABILE_setSetting(m_tts, BABILE_Param.BABIL_PARM_SPEED, value) == BABILE_ERROR.E_BABILE_NOERROR))
				{
					_speed = value;
				}
			}
		}
		#endregion

		#region TTSAudioBoost

		int _audioboost = 0;
		/// <summary>
		/// Same cached get/accepted-set pattern as Speed, on the audio boost pre-emphasis setting,
		/// with a default of 0.
		/// </summary>
		public int AudioBoost
		{
			get
			{
				if(m_tts != IntPtr.Zero)
				{
					_ = BABILE.BABILE_getSetting(m_tts, BABILE_Param.BABIL_PARM_AUDIOBOOST_PREEMPH, out _audioboost);
				}
				return _audioboost;
			}
			set
			{
				if((m_tts != IntPtr.Zero) && (BABILE.BABILE_setSetting(m_tts, BABILE_Param.BABIL_PARM_AUDIOBOOST_PREEMPH, value) == BABILE_ERROR.E_BABILE_NOERROR))
				{
					_audioboost = value;
				}
			}
		}

		#endregion

		#region TTSVolume
		private int _volume = 100;
		/// <summary>
		/// Same cached get/accepted-set pattern as Speed, on the volume ratio setting.
		/// </summary>
		public int Volume
		{
			get
			{
				if(m_tts != IntPtr.Zero)
				{
					_ = BABILE.BABILE_getSetting(m_tts, BABILE_Param.BABIL_PARM_VOLUMERATIO, out _volume);
				}
				return _volume;
			}
			set
			{
				if((m_tts != IntPtr.Zero) && (BABILE.BABILE_setSetting(m_tts, BABILE_Param.BABIL_PARM_VOLUMERATIO, value) == BABILE_ERROR.E_BABILE_NOERROR))
				{
					_volume = value;
				}
			}
		}
		#endregion
		#region VoiceShaping
		private int _voiceshaping = 100;
		/// <summary>
		/// Same cached get/accepted-set pattern as Speed, on the voice-shape setting.
		/// </summary>
		public int VoiceShaping
		{
			get
			{
				if(m_tts != IntPtr.Zero)
				{
					_ = BABILE.BABILE_getSetting(m_tts, BABILE_Param.BABIL_PARM_SEL_VOICESHAPE, out _voiceshaping);
				}
				return _voiceshaping;
			}
			set
			{
				if((m_tts != IntPtr.Zero) && (BABILE.BABILE_setSetting(m_tts, BABILE_Param.BABIL_PARM_SEL_VOICESHAPE, value) == BABILE_ERROR.E_BABILE_NOERROR))
				{
					_voiceshaping = value;
				}
			}
		}
		#endregion
		#region Pitch
		private int _pitch = 100;
		[Description("Only for Colibri voices")]
		public int Pitch
		{
			get
			{
				if(m_tts != IntPtr.Zero)
				{
					_ = BABILE.BABILE_getSetting(m_tts, BABILE_Param.BABIL_PARM_PITCH, out _pitch);
				}
				return _pitch;
			}
			set
			{
				// Values outside 30..500 never reach the engine and leave the cached pitch
				// unchanged. For example, setting 20 keeps the previous value.
				if((m_tts != IntPtr.Zero) && (value >= 30) && (value <= 500) && (BABILE.BABILE_setSetting(m_tts, BABILE_Param.BABIL_PARM_PITCH, value) == BABILE_ERROR.E_BABILE_NOERROR))
				{
					_pitch = value;
				}
			}
		}
		#endregion
		#endregion

		#region TTSMethods
    #region ResetSettings
    /// <summary>
    /// Returns false without an engine. The cached settings above pick up the restored defaults on
    /// their next get, because the getters read from the engine.
    /// </summary>
    public bool ResetSettings()
    {
			if(m_tts==IntPtr.Zero)
			{
				return false;
			}
      BABILE.BABILE_setDefaultParams(m_tts);
      return true;
    }
		#endregion

		public SpeechStatus SpeechStatus
		{
			get
			{
				// For sound card output the player's status wins, because audio keeps playing
				// after the synthesis loop has set _speechstatus back to stopped.
				if((m_ttsplayer != null) && (TargetType==DESTType.DEST_SOUNDCARD))
				{
					return m_ttsplayer.SpeechStatus;
				}
				return _speechstatus;
			}
			internal set
			{
				_speechstatus = value;
			}
		}

		#region TTSConstructor
		~TTS()
		{
			// Releases the native engine when the object is collected without Unload having been
			// called; zeroing the handles keeps the release from running twice.
			if(m_tts != IntPtr.Zero)
			{
				BABILE.BABILE_unload(m_tts, m_tts_pdata);
				m_tts = IntPtr.Zero;
				m_tts_pdata = IntPtr.Zero;
			}
		}
		public void Unload()
		{
			if(m_tts!= IntPtr.Zero)
			{
				BABILE.BABILE_unload(m_tts, m_tts_pdata);
				m_tts = IntPtr.Zero;
				m_tts_pdata = IntPtr.Zero;
			}
			// Clearing CurrentVoice makes the next Load of the same voice name reload it instead
			// of returning early.
			CurrentVoice = null;
      BabilEError = BABILE_ERROR.E_BABILE_NOERROR;
      CurrentCodePage = 1252;
		}

    /// <summary>
    /// Loads a voice from the internal ini
    /// </summary>
    /// <param name="voicename">The short ref name of a voice (see GetVoices)</param>
		[Description("Loads a voice")]
    public LoadError Load(string voicename)
    {
			// An unknown voice name returns E_ERROR_NOVOICE without touching the current engine.
			if(EnumInfo.Voices.ContainsKey(voicename))
			{
				VoiceInfo voiceInfo = EnumInfo.Voices[voicename];
				// If the same voice is already current, Load returns success without reloading, so
				// engine settings survive.
				if((CurrentVoice == null) || (CurrentVoice.Name != voicename))
				{
					// LoadIni unloads any previous engine first, so a failed load leaves no voice
					// loaded.
					BABILE_ERROR err = LoadIni(voiceInfo.DataPath);
					// Any non-negative native code counts as success.
					if(err >= 0)
					{
                    BabilEError = BABILE_ERROR.E_BABILE_NOERROR;
						CurrentVoice = voiceInfo;
                CurrentCodePage = CurrentVoice.CodePage;
                // Aligns the engine's code page with the voice's declared one. BabilEError ends up
                // holding the result of these calls, yet Load still reports success whatever they
                // return.
                BabilEError = BABILE.BABILE_getSetting(m_tts, BABILE_Param.BABIL_PARM_CODEPAGE, out CurrentCodePageBabile);
                if ((BabilEError == BABILE_ERROR.E_BABILE_NOERROR) && (CurrentCodePageBabile != CurrentCodePage)) 
                {
                    BabilEError = BABILE.BABILE_setSetting(m_tts, BABILE_Param.BABIL_PARM_CODEPAGE, CurrentCodePage);
                }
						return LoadError.E_SUCCESS;
					}
					BabilEError = err;
					CurrentVoice = null;
					// Failure codes map as follows: below -1000 gives E_ERROR_INITVOICE, the
					// license code gives E_ERROR_INVALID_LICENSE, and anything else gives
					// E_ERROR_ENGINE.
					if(BabilEError < (BABILE_ERROR)(-1000))
					{
						return LoadError.E_ERROR_INITVOICE;
					}
					if(BabilEError == BABILE_ERROR.E_BABILE_LICENSE)
					{
						return LoadError.E_ERROR_INVALID_LICENSE;
					}
					return LoadError.E_ERROR_ENGINE;
				}
				return LoadError.E_SUCCESS;

			}
			return LoadError.E_ERROR_NOVOICE;
		}
		#endregion
		#region TTSStop
		/// <summary>
		/// Stop the synthesis
		/// </summary>
		/// <returns>E_SUCCESS</returns>
		[Description("Stop the synthesis")]
		[Category("Speak")]
		public async Task<SpeakError> Stop()
		{
			// Cancels the source that the running _SpeakCommon loop and ProcessSamples check.
			// Because _SpeakCommon creates a fresh source at the start of each run, a Stop issued
			// before a run starts does not affect that run.
			stopSource.Cancel();
			if(TargetType==DESTType.DEST_SOUNDCARD)
			{
				m_ttsplayer.Stop();
			}
			// Polls every 100 ms on the thread pool until the status leaves processing/speaking,
			// then always returns E_SUCCESS. If nothing is running it completes at once.
			return await Task.Run(async () =>
				{
					while (IsSpeaking)
					{
						await Task.Delay(100);
					}
					return SpeakError.E_SUCCESS;
				});
		}
		#endregion
		#region TTSPause
		/// <summary>
		/// Pause the speech
		/// </summary>
		/// <returns>E_SUCCESS, E_ERROR_AUDIODEVICE, E_ERROR_ACCESS_DENIED</returns>
		[Description("Pause the speech")]
		[Category("Speak")]
		public SpeakError Pause()
		{
			// Pausing acts only on the player's output; the synthesis loop keeps producing and
			// enqueuing audio.
			if(TargetType != DESTType.DEST_SOUNDCARD)
			{
				return SpeakError.E_ERROR_ACCESS_DENIED;
			}
			if(m_ttsplayer==null)
			{
				return SpeakError.E_ERROR_AUDIODEVICE;
			}
			// The loop in _SpeakCommon and any wait on the player are unaffected by this flag.
			m_ttsplayer.Paused = true;
			return SpeakError.E_SUCCESS;
		}
		#endregion
		#region  TTSResume
		/// <summary>
		/// Resume the speech
		/// </summary>
		/// <returns>E_SUCCESS, E_ERROR_AUDIODEVICE, E_ERROR_ACCESS_DENIED</returns>
		[Description("Resume the speech")]
		[Category("Speak")]
		public SpeakError Resume()
		{
			if(TargetType != DESTType.DEST_SOUNDCARD)
			{
				return SpeakError.E_ERROR_ACCESS_DENIED;
			}
			if(m_ttsplayer==null)
			{
				return SpeakError.E_ERROR_AUDIODEVICE;
			}
			 m_ttsplayer.Paused = false;
			return SpeakError.E_SUCCESS;
		}
		#endregion
		#region TTSSpeakToBufferAsync
		/// <summary>
		/// Start a synthesis, sending the audio buffer to TTSAudioBuffer event
		/// </summary>
		/// <param name="text">The text to be spoken</param>
		/// <returns>E_SUCCESS or an error</returns>
		[Description("Start a synthesis, sending the audio buffer to TTSAudioBuffer event")]
		[Category("Speak")]
		public async Task<SpeakError> SpeakToBufferAsync(string text)
		{
			// Refuses to start while status is TTS_PROCESSING, and also returns
			// E_ERROR_INVALIDTEXT whenever PrepareText fails.
			if((m_tts == IntPtr.Zero) || (CurrentVoice==null))
			{
				return SpeakError.E_ERROR_NOVOICE;
			}
			if(SpeechStatus == SpeechStatus.TTS_PROCESSING)
			{
				return SpeakError.E_ERROR_SPEAKING;
			}
			if(!PrepareText(text))
			{
				return SpeakError.E_ERROR_INVALIDTEXT;
			}
			TargetType = DESTType.DEST_BUFFER;
			// With _wav null, the audio reaches callers only through TTSAudioBuffer events raised
			// by ProcessSamples.
			_wav = null;
			// Do asynchronous call
			return await Task.Run(() => _SpeakCommon());
		}
		#endregion
		#region TTSSpeakToFileAsync
		/// <summary>
		/// Write the synthesis to a wav file, optionally with events as json
		/// </summary>
		/// <param name="text">The text to be spoken</param>
		/// <param name="filename">The resulting file</param>
		/// <param name="eventfname">json keyword or json file name</param>
		/// <returns>E_SUCCESS or an error</returns>
		[Description("Write the synthesis to a wav file, optionally with events as json")]
		[Category("Speak")]
		public async Task<SpeakError> SpeakToFileAsync(string text, string filename, string eventfname=null)
		{
			if((m_tts == IntPtr.Zero) || (CurrentVoice == null))
			{
				return SpeakError.E_ERROR_NOVOICE;
			}
			if(SpeechStatus == SpeechStatus.TTS_PROCESSING)
			{
				return SpeakError.E_ERROR_SPEAKING;
			}
			if (!PrepareText(text))
			{
				return SpeakError.E_ERROR_INVALIDTEXT;
			}
			TargetType = DESTType.DEST_FILE;
			_wav = null;
			_events = null;
			try
			{
				// The wav writer is opened before synthesis starts, so any exception from it, such
				// as a bad path, is reported as E_ERROR_ACCESS_DENIED.
				_wav = new AudioFileWriter(filename,CurrentVoice.Frequency);
			}
			catch(Exception)
			{
				return SpeakError.E_ERROR_ACCESS_DENIED;
			}
			m_filename = filename;
			// The keyword "json" puts events next to the wav file, for example "out.wav" becomes
			// "out.wav.json". Any other non-null name is used as a path, and null writes no event
			// file. The value "wav" is also checked case-insensitively in _SpeakCommon, which then
			// embeds the events in the wav metadata.
			if((eventfname!=null)&&(string.Compare(eventfname,"json")==0))
			{
				m_eventfname = m_filename+".json";
			}
			else
			{
				m_eventfname = eventfname;
			}
			// Do asynchronous call
			return await Task.Run(() => _SpeakCommon());
		}
		#endregion

		#region TTSSpeakToFile
		/// <summary>
		/// Write speech synthesis to a file
		/// </summary>
		/// <param name="text">The text to be spoken</param>
		/// <param name="filename">The resulting wav file</param>
		/// <param name="eventfname">Optionally a .json file</param>
		/// <returns>E_SUCCESS or an error</returns>
		[Obsolete("Prefer using await SpeakToFileAsync")]
		[Description("Blocking write of speech synthesis to a file")]
		[Category("Speak")]
		public SpeakError SpeakToFile(string text, string filename, string eventfname = null)
		{
			if((m_tts == IntPtr.Zero) || (CurrentVoice == null))
			{
				return SpeakError.E_ERROR_NOVOICE;
			}
			if(SpeechStatus == SpeechStatus.TTS_PROCESSING)
			{
				return SpeakError.E_ERROR_SPEAKING;
			}
			if (!PrepareText(text))
			{
				return SpeakError.E_ERROR_INVALIDTEXT;
			}
			TargetType = DESTType.DEST_FILE;
			_wav = null;
			_events = null;
			try
			{
				_wav = new AudioFileWriter(filename,CurrentVoice.Frequency);
			}
			catch(Exception)
			{
				return SpeakError.E_ERROR_ACCESS_DENIED;
			}
			m_filename = filename;
			// Same "json" keyword handling as SpeakToFileAsync, compared with ==.
			if(eventfname=="json")
			{
				m_eventfname = m_filename+".json";
			}
			else
			{
				m_eventfname = eventfname;
			}

			// Do synchronous call
			return _SpeakCommon(false).Result;
		}
		#endregion

		#region TTSStartSynthesis
		/// <summary>
		/// Set the text to be synthesised step by step with ReadBuffer
		/// </summary>
		/// <param name="text">The text to be spoken</param>
		[Description("Set the text to be spoken with ReadBuffer")]
		public SpeakError SetText(string text)
		{
			// Returns E_ERROR_INVALIDTEXT when no voice is loaded, because PrepareText then
			// returns false. The status check done by the speak methods is not made here.
			if (!PrepareText(text))
			{
				return SpeakError.E_ERROR_INVALIDTEXT;
			}
			// Resets the engine and the same cursor and event state that _SpeakCommon resets, so
			// the next ReadBuffer starts at the beginning of the new text.
			BABILE.BABILE_reset(m_tts);
			BABILE.BABILE_resetError(m_tts);
			m_texttmp = 0;
			m_textpos = 0;
			m_btextdone = false;
			m_allwpa.Clear();
			m_wpalist.Clear();
			m_nextposlist.Clear();
			m_prevpos = MAX_TXT_SIZE;
			m_lastpos = 0;
			m_nextposid = 0;
			m_taglist.Clear();
			m_taglistid = 0;
			m_startbuffer = 0;
			return SpeakError.E_SUCCESS;
		}
		#endregion
		#region ReadBuffer
		/// <summary>
		/// Read an audio buffer
		/// </summary>
		/// <param name="e">The extracted audio and the events available</param>
		/// <returns>SpeakError Code</returns>
		public SpeakError ReadBuffer(out TTSAudioBufferEventArgs e)
		{
            var s = SpeakError.E_SUCCESS;
			// Each call asks the engine for at most 2048 samples.
			uint nWanted = 2048;
			short[] buffer = new short[nWanted];
			uint samples;
			int tmp;
			// Popolate buffer
			short[] audiobuffer = new short[0];
			// e is assigned up front so the out parameter is valid on the early error returns.
			e = new TTSAudioBufferEventArgs(this, audiobuffer, [], 0);
			// Cleared so that the callbacks fired during this read collect only this buffer's
			// events.
			m_wpalist.Clear();
			try{
				if(!m_btextdone)
				{
					// While text remains, the native pointer is advanced by m_textpos bytes. After
					// the engine signals the end, a null pointer drains the audio it still holds.
					tmp = BABILE.BABILE_readTextShort(m_tts, m_babiletext+m_textpos, buffer, nWanted, out samples);
				}
				else
				{
					tmp = BABILE.BABILE_readTextShort(m_tts, IntPtr.Zero, buffer, nWanted, out samples);
				}
			}
			catch(Exception)
			{
				return SpeakError.E_ERROR_PROCESS;
			}
            if ((tmp < 0) || ((int)samples < 0))
            {
                return SpeakError.E_ERROR_PROCESS;
            }
			// Once draining produces no more samples, the caller gets E_NOMOREDATA.
			if (samples == 0 && m_btextdone)
			{
				s = SpeakError.E_NOMOREDATA;
				return s;
			}
			// Zero bytes consumed with zero samples means all text has been handed over, so the
			// reader switches to drain mode and queues a TextEnd event.
			if((tmp==0)&&(samples==0))
			{
				m_btextdone = true;
				m_wpalist.Add(new WP(0, 0, 0, TTSEventKind.TextEnd, 0));
			}
			if((tmp !=0)&&(samples>0))
			{
				// Records the byte offset where the next native chunk begins. markCB reads it to
				// rebase word positions.
				m_nextposlist.Add(m_textpos+tmp);
			}
			m_textpos += tmp;
			audiobuffer = new short[samples];
			Array.Copy(buffer, audiobuffer, samples);
			// The args carry this buffer's samples, its events and its start sample. The running
			// total then advances; for example, after buffers of 2048 and 1500 samples the next
			// start is 3548.
			e = new TTSAudioBufferEventArgs(this, audiobuffer, m_wpalist, (uint)m_startbuffer);
			m_startbuffer += (int)samples;
			return s;
		}
		#endregion
		#region RaiseEvent
		protected internal void OnTTSViseme(WP wp)
		{
			if(AllowedEvents.HasFlag(TTSEventFlags.Viseme))
			{
				TTSViseme?.Invoke(this, new TTSVisemeEventArgs(this, wp));
			}
		}
		protected internal void OnTTSWordPosition(WP wp)
		{
			if(AllowedEvents.HasFlag(TTSEventFlags.Word))
			{
				TTSWordPosition?.Invoke(this, new TTSWordPositionEventArgs(this, wp));
			}
		}
		protected internal void OnTTSBookmark(WP wp)
		{
			if(AllowedEvents.HasFlag(TTSEventFlags.Bookmark))
			{
				TTSBookmark?.Invoke(this, new TTSBookmarkEventArgs(this, wp));
			}
		}
		protected internal void OnTTSTextStart(WP wp)
		{
			if(AllowedEvents.HasFlag(TTSEventFlags.TextStart))
			{
				TTSTextStart?.Invoke(this, new TTSTextStartEventArgs(this, wp));
			}
		}
		protected internal void OnTTSTextEnd(WP wp)
		{
			if(AllowedEvents.HasFlag(TTSEventFlags.TextEnd))
			{
				TTSTextEnd?.Invoke(this, new TTSTextEndEventArgs(this, wp));
			}
		}
		/// <summary>
		/// Uses the current m_startbuffer as the start sample of the buffer being delivered.
		/// </summary>
		protected internal void OnTTSAudioBuffer(short[] buffer, List<WP> wps)
		{
			TTSAudioBuffer?.Invoke(this, new TTSAudioBufferEventArgs(this, buffer, wps, (uint)m_startbuffer));
		}

		internal void SendEvents()
		{
			// Stamps each pending event with the current buffer start and raises it through its On
			// method. Nothing is raised for a file target, and kinds outside the switch, such as
			// Voice, are skipped.
			if(TargetType==DESTType.DEST_FILE)return;
			foreach(var wp in m_wpalist)
			{
				wp.BufferStart = m_startbuffer;
				switch(wp.Type)
				{
					case TTSEventKind.Viseme:
						OnTTSViseme(wp);
						break;
					case TTSEventKind.Word:
						OnTTSWordPosition(wp);
						break;
					case TTSEventKind.BookMark:
						OnTTSBookmark(wp);
						break;
					case TTSEventKind.TextStart:
						OnTTSTextStart(wp);
						break;
					case TTSEventKind.TextEnd:
						OnTTSTextEnd(wp);
						break;
				}
			}
		}


		internal void SendEventsJson()
		{
			// Writes only when an event file name is set. The whole run history in m_allwpa is
			// serialized indented with null members omitted, and write errors are swallowed so the
			// synthesis result is unaffected.
			if(m_eventfname==null || m_eventfname.Length==0)return;

			var opts = new JsonSerializerOptions
			{
				WriteIndented = true,
				DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
			};
			try
			{
				string jsonString = JsonSerializer.Serialize(m_allwpa, opts);
				File.WriteAllText(m_eventfname, jsonString);
			}
			catch (Exception)
			{
			}
			return;

		}
		#endregion
		#region Internals
		/// <summary>
		/// The values are single bits, so ProcessSamples tests the target with HasFlag.
		/// </summary>
		[Flags]
		internal enum DESTType
		{
			DEST_BUFFER = 1,
			DEST_FILE = 2,
			DEST_SOUNDCARD = 4,
		}

		/// <summary>
		/// Also serves as the "no word seen yet" value of m_prevpos in markCB.
		/// </summary>
		internal const int MAX_TXT_SIZE = 131072;
		internal TTS.DESTType TargetType = TTS.DESTType.DEST_BUFFER;
		internal IntPtr m_babiletext = IntPtr.Zero;
    /// <summary>
    /// Bytes per entry of the UTF-8 position map: 0 means no map, and 1, 2 or 4 selects
    /// m_babilepos8, m_babilepos16 or m_babilepos32.
    /// </summary>
    internal int m_posmapsize = 1;
		internal IntPtr m_tts = IntPtr.Zero;
    internal IntPtr m_tts_pdata = IntPtr.Zero;
		internal SpeechStatus _speechstatus = SpeechStatus.TTS_STOPPED;
		/// <summary>
		/// Position maps are indexed by byte offset in the native UTF-8 text. Each value is the
		/// count of encoded characters before that byte, and one extra last entry holds the text
		/// length.
		/// </summary>
		internal byte[] m_babilepos8;
		internal ushort[] m_babilepos16;
		internal uint[] m_babilepos32;
    internal uint m_texttmp = 0;
		internal int m_textpos = 0;
		internal bool m_btextdone = false;
		internal List<WP> m_taglist = new List<WP>();
		internal List<WP> m_wpalist = new List<WP>();
		internal List<WP> m_allwpa = new List<WP>();
		/// <summary>
		/// Byte offsets at which each later readTextShort chunk started; m_nextposid indexes the
		/// next one for markCB to use.
		/// </summary>
		internal List<int> m_nextposlist = new List<int>();
		internal EnumInfo EnumInfo;
		internal AudioFileWriter _wav = null;
		internal StreamWriter _events = null;
		internal string m_filename = "";
		internal string m_eventfname = "";
		internal ITTSPlayer m_ttsplayer = null;
		/// <summary>
		/// Holding the delegates in fields keeps them reachable while the native engine holds their
		/// function pointers.
		/// </summary>
		internal BB_pMarkCallback cb;
		internal BB_pTagCallBack tagcb;
		internal int totlen = 0;
    internal int m_lastpos = 0;
		/// <summary>
		/// Holds the last word position reported by markCB.
		/// </summary>
		internal int m_prevpos = MAX_TXT_SIZE;
    internal int m_nextposid = 0;
		internal uint m_startposid = 0;
		internal int m_taglistid = 0;
		/// <summary>
		/// Sample index, within the whole output, at which the buffer currently being produced
		/// starts.
		/// </summary>
		internal int m_startbuffer = 0;
		/// <summary>
		/// Replaced at the start of every _SpeakCommon run.
		/// </summary>
		internal CancellationTokenSource stopSource=new CancellationTokenSource();
		/// <summary>
		/// Creation of a TTS engine, through the Synthesiser factory
		/// </summary>
		/// <param name="einfo">the enumeration of the available voices and the license data</param>
		internal TTS(EnumInfo einfo)
		{
			EnumInfo = einfo;
			CurrentVoice = null;
		}
    #endregion

    #region TTSUtilities
    internal (int,int) GetOriginalPosition(int pos,int len)
    {
      // Maps a byte span of the native text to a span of the original string, and returns the
      // input unchanged when there is no map. For example, "é a" encodes as C3 A9 20 61 with map
      // [0,0,1,2,3], so pos 2 and len 2 become (1, 3-1=2).
      if((m_babilepos8 == null) && (m_babilepos16 == null) && (m_babilepos32 == null))
      {
        return (pos,len);
      }
      if(m_posmapsize==0)
      {
        return (pos,len);
      }
			switch (m_posmapsize)
			{
				case 1:
					return ((int)m_babilepos8[pos],(m_babilepos8[pos + len] - m_babilepos8[pos]));
				case 2:
					return ((int)m_babilepos16[pos], (m_babilepos16[pos + len] - m_babilepos16[pos]));
				case 4:
					return ((int)m_babilepos32[pos], (int)(m_babilepos32[pos + len] - m_babilepos32[pos]));
				default:
					return (pos,len);
			}
    }
    /// <summary>
    /// Prepare text to be spoken
    /// </summary>
    /// <param name="text">The source text</param>
    /// <returns>true if all went well</returns>
    internal bool PrepareText(string text)
		{
			// Returns false without a loaded engine and voice, and leaves the previous native text
			// in place.
			if((m_tts != IntPtr.Zero)&&(CurrentVoice != null))
			{
				// Check if there is an cleanup to do
				if(m_babiletext != IntPtr.Zero)
				{
					// Frees the previous native copy before allocating the new one.
					Marshal.FreeHGlobal(m_babiletext);
					m_babiletext = IntPtr.Zero;
				}
				Encoding enc = Encoding.GetEncoding(CurrentVoice.CodePage);
				// Converts the UTF-16 text to the voice's code page; characters it cannot
				// represent follow that encoding's default fallback.
				byte[] source = Encoding.Convert(System.Text.Encoding.Unicode, enc, Encoding.Unicode.GetBytes(text));
				// Copy s in a native string
				m_babiletext = Marshal.AllocHGlobal(source.Length + 1);
				Marshal.Copy(source, 0, m_babiletext, source.Length);
				// Add trailing \0
				Marshal.WriteByte(m_babiletext, source.Length, 0);
				// Clean old byte map
				if(m_babilepos8 != null)
				{
					m_babilepos8 = null;
				}
				if(m_babilepos16 != null)
				{
					m_babilepos16 = null;
				}
				if(m_babilepos32 != null)
				{
					m_babilepos32 = null;
				}
        // Only UTF-8 voices get a map; other code pages keep m_posmapsize 0, so
        // GetOriginalPosition passes positions through unchanged.
        m_posmapsize = 0;
        // Create a new map if needed
        if (CurrentVoice.CodePage == System.Text.Encoding.UTF8.CodePage)
        {
          // compute needed size for babile map
          m_posmapsize = 1;
          // Entry width is chosen from the UTF-16 length of the text: 300 chars give 2 bytes and
          // 70000 chars give 4.
          if (text.Length > 256) m_posmapsize++;
          if (text.Length > 65536) m_posmapsize = m_posmapsize + 2;
          int i = 0;
          uint j = 0;

          // build the map
          if (m_posmapsize == 1)
            m_babilepos8 = new byte[source.Length + 1];
          else if (m_posmapsize == 2)
            m_babilepos16 = new ushort[source.Length + 1];
          else
            m_babilepos32 = new uint[source.Length + 1];

          // Each UTF-8 sequence is classified by its lead byte (0xxxxxxx is 1 byte, 110xxxxx is 2,
          // 1110xxxx is 3, 11110xxx is 4). Its continuation bytes receive the same value as the
          // lead byte, and the inner i++ steps skip them in the outer loop.
          for (i = 0; i < source.Length; i++)
          {
            if (m_posmapsize == 1)
              m_babilepos8[i] = (byte)j;
            else if (m_posmapsize == 2)
              m_babilepos16[i] = (ushort)j;
            else if (m_posmapsize == 4)
              m_babilepos32[i] = (uint)j;

            if ((source[i] & 0x80) == 0)
              j += 1;
            else if ((source[i] & 0xE0) == 0xC0)
            {
              i++;
              if (m_posmapsize == 1)
                m_babilepos8[i] = (byte)j;
              else if (m_posmapsize == 2)
                m_babilepos16[i] = (ushort)j;
              else if (m_posmapsize == 4)
                m_babilepos32[i] = (uint)j;
              j += 1;
            }
            else if ((source[i] & 0xF0) == 0xE0)
            {
              for (int k = 0; k < 2; k++)
              {
                i++;
                if (m_posmapsize == 1)
                  m_babilepos8[i] = (byte)j;
                else if (m_posmapsize == 2)
                  m_babilepos16[i] = (ushort)j;
                else if (m_posmapsize == 4)
                  m_babilepos32[i] = (uint)j;
              }
              j += 1;
            }
            else if ((source[i] & 0xF8) == 0xF0)
            {
              for (int k = 0; k < 3; k++)
              {
                i++;
                if (m_posmapsize == 1)
                  m_babilepos8[i] = (byte)j;
                else if (m_posmapsize == 2)
                  m_babilepos16[i] = (ushort)j;
                else if (m_posmapsize == 4)
                  m_babilepos32[i] = (uint)j;
              }
              j += 1;

            }
          }
          // The extra final entry lets GetOriginalPosition compute a length for a span that ends
          // at the end of the text.
          if (m_posmapsize == 1)
            m_babilepos8[m_babilepos8.Length - 1] = (byte)(text.Length);
          else if (m_posmapsize == 2)
            m_babilepos16[m_babilepos16.Length - 1] = (ushort)(text.Length);
          else
            m_babilepos32[m_babilepos32.Length - 1] = (uint)(text.Length);
        }

        CurrentText = text;
        return true;
      }
      return false;
    }
    /// <summary>
    /// Extract a string from native struct with proper encoding
    /// </summary>
    /// <param name="p">the native string pointer</param>
    /// <returns>a valid string</returns>
    internal string GetStringFromNative(IntPtr p)
    {
      string s;

      // UTF-8 strings decode directly, with null read as an empty string.
      if (CurrentCodePage == Encoding.UTF8.CodePage)
      {
        return Marshal.PtrToStringUTF8(p) ?? "";
      }
      else
      {
        // For other code pages the ANSI read supplies the length; that many raw bytes are then
        // decoded with CurrentCodePage.
        s = Marshal.PtrToStringAnsi(p);
        if (s != null)
        {
          byte[] b = new byte[s.Length];
          Marshal.Copy(p, b, 0, s.Length);
          byte[] utf8b = Encoding.Convert(Encoding.GetEncoding(CurrentCodePage), Encoding.Unicode, b);
          return Encoding.Unicode.GetString(utf8b);
        }
        else
          return "";
      }
    }
    /// <summary>
    /// Common code for synchronous and asynchronous calls
    /// </summary>
    internal async Task<SpeakError> _SpeakCommon(bool sync=true)
    {
			// A fresh token source per run means a Stop issued earlier does not cancel this run.
			stopSource = new CancellationTokenSource();
						SpeechStatus = SpeechStatus.TTS_PROCESSING;
            uint nWanted = 2048;
            // The buffer has room for twice nWanted, but each read asks for nWanted samples.
            short[] buffer = new short[nWanted * 2];
            int pos = 0;
            int tmp = 0;
            uint samples = 0;
			uint totalsamples = 0;
            // Clears the engine and every cursor, tag and event list so that positions and sample
            // indexes restart at zero.
            BABILE.BABILE_reset(m_tts);
            BABILE.BABILE_resetError(m_tts);
            m_allwpa.Clear();
            m_wpalist.Clear();
            m_prevpos = MAX_TXT_SIZE;
            m_lastpos = 0;
            m_nextposid = 0;
			m_nextposlist.Clear();
            m_taglist.Clear();
            m_taglistid = 0;
            m_startbuffer = 0;
			CancellationToken stopToken = stopSource.Token;
            // Processing of the data buffer (encapsulated to ease native pointer computation)
            do
            {
                m_wpalist.Clear();
                // m_startbuffer advances by the previous chunk before the next read, so callbacks
                // fired during that read see the start index of the buffer being produced.
                if (samples > 0)
                {
                    m_startbuffer += (int)samples;
                }
                try
                {
                    // tmp is the number of text bytes the engine consumed, and pos accumulates it
                    // to move the native pointer forward.
                    tmp = BABILE.BABILE_readTextShort(m_tts, m_babiletext + pos, buffer, nWanted, out samples);
                }
                catch (Exception)
                {
                    return SpeakError.E_ERROR_PROCESS;
                }
                // A negative result ends the loop; after cleanup it is stored in BabilEError and
                // reported as E_ERROR_PROCESS.
                if ((tmp < 0) || ((int)samples < 0))
                {
                    break;
                }
                // Test end of buffer
                if ((tmp == 0) && (samples == 0))
                {
                    do
                    {
                        m_wpalist.Clear();
                        tmp = BABILE.BABILE_readTextShort(m_tts, IntPtr.Zero, buffer, nWanted, out samples);
                        if (samples > 0)
                        {
							short[] audiobuffer = new short[samples];
							Array.Copy(buffer, audiobuffer, samples);
							ProcessSamples(audiobuffer);
							totalsamples += samples;
                        }
                        m_startbuffer += (int)samples;
                    }
					while (samples > 0 && !stopToken.IsCancellationRequested);
					// The TextEnd event queued here is delivered by the final empty ProcessSamples
					// call after the loop.
					m_wpalist.Add(new WP(0, 0, 0, TTSEventKind.TextEnd, 0, ""));
					break;
                }
                // Do we have some samples to play?
                if ((tmp != 0) && (samples > 0))
                {
					m_nextposlist.Add(pos + tmp);
                }
				if(samples>0)
				{
					totalsamples += samples;
					short[] audiobuffer = new short[samples];
					Array.Copy(buffer, audiobuffer, samples);
					ProcessSamples(audiobuffer);
				}
                // Update cursor and loop
                pos += tmp;

				// Only the asynchronous path yields between chunks. The loop otherwise repeats
				// until cancellation or one of the breaks.
				if(sync)
				{
					await Task.Yield();
				}
            }
            while (!stopToken.IsCancellationRequested);
            // Finalize file
			ProcessSamples([]);
            BABILE.BABILE_reset(m_tts);
						SpeechStatus = SpeechStatus.TTS_STOPPED;
            // An event name of "wav", in any case, stores the voice name and the serialized events
            // as metadata inside the wav file.
            if ((m_eventfname != null) && (String.Compare(m_eventfname,"wav",true)==0))
            {
							_wav?.SetMetaData(CurrentVoice.Name, JsonSerializer.Serialize(m_allwpa));
            }
						_wav?.Close();
						_wav = null;

            SendEventsJson();
            _events?.Close();
            _events?.Dispose();
        // Check if SoundCard is used and wait till the sound is ended
        if (TargetType == DESTType.DEST_SOUNDCARD)
            {
				// For sound card output the call returns only after the player has finished
				// speaking or a stop is requested.
				while(m_ttsplayer.SpeechStatus==SpeechStatus.TTS_SPEAKING && !stopToken.IsCancellationRequested)
				{
					m_ttsplayer.WaitEnd();
				}
            }
            if (tmp < 0)
            {
                BabilEError = (BABILE_ERROR)tmp;
                return SpeakError.E_ERROR_PROCESS;
            }
					return SpeakError.E_SUCCESS;
    }

    internal void DispatchEvent(TTSEventArgs wp)
    {
			// Raises an already built args object on the event matching its kind, filtered by
			// AllowedEvents. The as-casts yield null if the object's type does not match its kind.
			switch(wp.Kind)
			{
				case TTSEventKind.Viseme:
					if(AllowedEvents.HasFlag(TTSEventFlags.Viseme))
					{
					TTSViseme?.Invoke(this, wp as TTSVisemeEventArgs);
					}
					break;
				case TTSEventKind.Word:
					if (AllowedEvents.HasFlag(TTSEventFlags.Word))
					{
					TTSWordPosition?.Invoke(this, wp as TTSWordPositionEventArgs);
					}
					break;
				case TTSEventKind.BookMark:
					if (AllowedEvents.HasFlag(TTSEventFlags.Bookmark))
					{
					TTSBookmark?.Invoke(this, wp as TTSBookmarkEventArgs);
					}
					break;
				case TTSEventKind.TextStart:
					if (AllowedEvents.HasFlag(TTSEventFlags.TextStart))
					{
					TTSTextStart?.Invoke(this, wp as TTSTextStartEventArgs);
					}
					break;
				case TTSEventKind.TextEnd:
					if (AllowedEvents.HasFlag(TTSEventFlags.TextEnd))
					{
					TTSTextEnd?.Invoke(this, wp as TTSTextEndEventArgs);
					}
					break;
			}
    }
		internal TTSEventArgs WPToArgs(WP wp, int bufferposition)
		{
			// Stamps the buffer position on the event. Kinds without a case, such as Voice, become
			// a plain TTSEventArgs.
			wp.BufferStart = bufferposition;
			switch(wp.Type)
			{
				case TTSEventKind.Viseme:
					return new TTSVisemeEventArgs(this, wp);
				case TTSEventKind.Word:
					return new TTSWordPositionEventArgs(this, wp);
				case TTSEventKind.BookMark:
					return new TTSBookmarkEventArgs(this, wp);
				case TTSEventKind.TextStart:
					return new TTSTextStartEventArgs(this, wp);
				case TTSEventKind.TextEnd:
					return new TTSTextEndEventArgs(this, wp);
			}
			return new TTSEventArgs();
		}

		internal void ProcessSamples(short[] audiobuffer)
		{
			// Every allowed event is kept in m_allwpa as the full-run history used for JSON and
			// wav metadata.
			foreach (WP wp in m_wpalist)
			{
				switch (wp.Type)
				{
					case TTSEventKind.Viseme:
						if (AllowedEvents.HasFlag(TTSEventFlags.Viseme))
						{
							m_allwpa.Add(wp);
						}
						break;
					case TTSEventKind.Word:
						if (AllowedEvents.HasFlag(TTSEventFlags.Word))
						{
							m_allwpa.Add(wp);
						}
						break;
					case TTSEventKind.BookMark:
						if (AllowedEvents.HasFlag(TTSEventFlags.Bookmark))
						{
							m_allwpa.Add(wp);
						}
						break;
					case TTSEventKind.TextStart:
						if (AllowedEvents.HasFlag(TTSEventFlags.TextStart))
						{
							m_allwpa.Add(wp);
						}
						break;
					case TTSEventKind.TextEnd:
						if (AllowedEvents.HasFlag(TTSEventFlags.TextEnd))
						{
							m_allwpa.Add(wp);
						}
						break;
				}
			}
			// After a stop request, the chunk's pending events are replaced by a single TextEnd so
			// listeners still see an end.
			if(stopSource.Token.IsCancellationRequested)
			{
				m_wpalist.Clear();
				m_wpalist.Add(new WP(0, 0, 0, TTSEventKind.TextEnd, 0, ""));
			}
			if(TargetType.HasFlag(DESTType.DEST_BUFFER))
			{
				// In the buffer path _wav is null when started from SpeakToBufferAsync, so only
				// the event carries the audio.
				_wav?.WriteSamples(audiobuffer, 0, audiobuffer.Length);
				OnTTSAudioBuffer(audiobuffer, m_wpalist);
			}
			if(TargetType.HasFlag(DESTType.DEST_FILE))
			{
				_wav?.WriteSamples(audiobuffer, 0, audiobuffer.Length);
				SendEvents();
			}
			if(TargetType.HasFlag(DESTType.DEST_SOUNDCARD))
			{
				// Create list of events here
				var l = new List<TTSEventArgs>();
				// Events are converted to args stamped with m_startbuffer and queued with the
				// audio, so the player receives them together with that chunk.
				foreach(var wp in m_wpalist)
				{
					l.Add(WPToArgs(wp, m_startbuffer));
				}
				m_ttsplayer?.Enqueue(audiobuffer, l);
			}
		}
    /// <summary>
    /// Callback for TAG events, mainly to get bookmarks
    /// </summary>
    internal int tagCB(IntPtr obj, ref BABILE_TagStr str)
    {
      // A "mrk" tag becomes a bookmark at in_position-1 with its value as parameter, and the
      // callback returns 0. A "vce" tag is queued as a voice entry and, like any other tag, gets
      // 1. Queued tags wait until markCB flushes them.
      string name = GetStringFromNative(str.in_name);
      if (name.Equals("mrk",StringComparison.InvariantCultureIgnoreCase))
      {
        string param = GetStringFromNative(str.in_val);
        var wrp = new WP(0, (int)str.in_position-1, (int)str.in_length, TTSEventKind.BookMark, 0, param);
                m_taglist.Add(wrp);
        return 0; // we have prepared everything ok continue
      }
      if (name.Equals("vce",StringComparison.InvariantCultureIgnoreCase))
      {
        string param = GetStringFromNative(str.in_val);
				var wrp = new WP(0, (int)str.in_position, (int)str.in_length, TTSEventKind.Voice, 0, param);
				m_taglist.Add(wrp);
            }
            return 1;
    }
    /// <summary>
    /// Callback for WORD and VISEME events
    /// </summary>
    internal int markCB(ref BABILE_sEventCallBackStruct cb)
    {
        switch (cb.event_type)
        {
			// Viseme events take the engine's sample offset and viseme id and are collected for
			// the current chunk.
			case BABILE_SYNCENVENT.BABILE_SYNCPHOCALL:
            {
					var wrp = new WP(cb.off, 0, cb.len, TTSEventKind.Viseme, cb.viseme);
					m_wpalist.Add(wrp);
				return 0; // Normal processing
            }
			case BABILE_SYNCENVENT.BABILE_SYNCWORCALL:
            {
                // A word at position 0 marks the start of a new native chunk. TextStart is added
                // only for the very first buffer of the run.
                if (cb.pos == 0)
                {
                    // This is the beginning of a new wav being processed
                    if (m_startbuffer == 0)
                    {
						var wrp = new WP(0, 0, 0, TTSEventKind.TextStart, 0);
						m_wpalist.Add(wrp);
                    }
                    // Check if begin of first wpa
                    if (m_prevpos == MAX_TXT_SIZE)
                    {
                        m_lastpos = 0;
                    }
                    else
                    {
						// when numbers are not converted, nextposlist can be empty
                        if (m_nextposid < m_nextposlist.Count)
                        {
                            m_lastpos = m_nextposlist[m_nextposid];
                            m_nextposid++;
                        }
                    }
                }
                m_prevpos = cb.pos;
                // Flush Tag lists if necessary
                while (m_taglistid < m_taglist.Count)
                {
					var wrp = m_taglist[m_taglistid];
					if(wrp.Position>cb.pos+m_lastpos)
					{
						// Event is too far away
						break;
					}
					// remove offset due to multiple texts 
                    TTSEventKind type = wrp.Type;
                    if (type == TTSEventKind.BookMark)
                        {
						var wrp2 = new WP(cb.off, wrp.Position+m_lastpos, wrp.Length, type, 0, wrp.Param);
						m_wpalist.Add(wrp2);
						}
                    else // Voice
						{
                            var wrp2 = new WP(cb.off, cb.pos + m_lastpos, cb.len, type, 0, wrp.Param);
                            m_wpalist.Add(wrp2);
                    }
					m_taglistid++;
	             } 
                // send the WORD event first
                // Read the word from the native text, in the current code page
                var b = new byte[cb.len];
                Marshal.Copy(m_babiletext + cb.pos + m_lastpos, b, 0, cb.len);
                var utf8b = Encoding.Convert(Encoding.GetEncoding(CurrentCodePage), Encoding.Unicode, b);
                var str = Encoding.Unicode.GetString(utf8b);
                var wp = new WP(cb.off, cb.pos + m_lastpos, cb.len, TTSEventKind.Word, 0, str);
				m_wpalist.Add(wp);
                break;
            }
        }
        // Event types other than viseme and word are ignored, and the callback returns 0.
        return 0;
    }
    #endregion

    /// <summary>
    /// Returns twice its argument, for example 21 gives 42.
    /// </summary>
    public static int pCB(int v)
    {
      return v * 2;
    }
    #region TTSLoadIni
    /// <summary>
    /// Loads a voice from its ini file (single load)
    /// </summary>
		internal BABILE_ERROR LoadIni(string inipath)
		{
			// Delete previous instance
			if(m_tts != IntPtr.Zero)
			{
				// Any previous engine is released first, so a failed load leaves m_tts at zero.
				BABILE.BABILE_unload(m_tts, m_tts_pdata);
				m_tts = IntPtr.Zero;
				m_tts_pdata = IntPtr.Zero;
			}
			// Prepare babile engine
			IntPtr tts = IntPtr.Zero;
			IntPtr tts_pdata = IntPtr.Zero;
			// The delegates are stored in fields before being handed to native code.
			cb = new BB_pMarkCallback(markCB);
			tagcb = new BB_pTagCallBack(tagCB);
			uint Challenge;
			uint Signature;
			string VoiceRef = "";
			StringBuilder challenge = new StringBuilder(4096);

			// The check classifies the voice. A result of -1 returns the license error, 0 loads
			// with the OEM credentials from EnumInfo (an oemUID of 0 is sent as 1), and 1 loads
			// with the returned challenge, signature and reference string. Any other value skips
			// loading and returns E_BABILE_NOERROR with no engine.
			int ret = (int)BABILE.BABILE_checkVoice(inipath, out Challenge, out Signature, challenge);

			if(ret == -1) // not a supported voice
			{
				return BABILE_ERROR.E_BABILE_LICENSE;
			}

			BABILE_ERROR _err = BABILE_ERROR.E_BABILE_NOERROR;

			if(ret == 0)
			{
				_err = BABILE.BABILE_load(out tts, out tts_pdata, inipath, (EnumInfo.oemUID == 0 ? 1 : EnumInfo.oemUID), EnumInfo.oemPassword, EnumInfo.oemLicense, cb);
			}
			else if(ret == 1) //=> a challenge voice
			{
				VoiceRef = (challenge.ToString());
				_err = BABILE.BABILE_load(out tts, out tts_pdata, inipath, Challenge, Signature, VoiceRef, cb);
			}

			// The engine handle is kept whenever it is non-zero, and the load's code is returned
			// in either case.
			if(tts != IntPtr.Zero)
			{
				m_tts = tts;
				m_tts_pdata = tts_pdata;
				_ = BABILE.BABILE_setSetting(m_tts, BABILE_Param.BABIL_PARM_SYNC, (IntPtr)3); // Get visemes and words and phonemes
					// The tag callback is registered as a setting holding its function pointer,
					// separately from the mark callback passed to BABILE_load.
					_ = BABILE.BABILE_setSetting(m_tts, BABILE_Param.BABIL_PARM_PTR_TAGCALLFCT, Marshal.GetFunctionPointerForDelegate(tagcb));
                return _err;
			}

			return _err;
		}
		#endregion
		#endregion
	}
}
