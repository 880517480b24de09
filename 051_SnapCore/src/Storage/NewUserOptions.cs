/*
 * Carries the choices for creating a new user: page set and whether it is synced, optional grid
 * size, settings, default voice, and voices paired with a string key.
 */
using System;
using System.Collections.Generic;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Briteza.Tts;
using Snap.Core.Services;

namespace Snap.Core.Storage
{
	public struct NewUserOptions
	{
		public IPageSetDescriptor PageSet { get; set; }
		public bool IsSyncedPageSet { get; set; }
		public GridDimension? GridDimension { get; set; }
		public UserSettings Settings { get; set; }
		public TtsVoiceInfo Voice { get; set; }
		public IEnumerable<Tuple<string, TtsVoiceInfo>> LanguageSpecificVoices { get; set; }
	}
}
