/*
 * Mutable data for one voice offered by a voice account: descriptive fields kept as strings, its
 * downloadable files and a sample file. SnapVoiceAccountCollection matches Identifier against
 * client identifiers to pick the installer.
 */
using System.Collections.Generic;
using Snap.Core.Common;
using Snap.Core.IO;

namespace Snap.Core.Tts
{
    public class VoiceAccountData
    {
        public string Identifier { get; set; }
        
        public string EngineId { get; set; }
        
        public string DisplayName { get; set; }
        
        public string Age { get; set; }
        
        public string Gender { get; set; }
        
        public string Locale { get; set; }
        
        public string VoiceVersion { get; set; }
        
        public string Expiry { get; set; }

        public IReadOnlyCollection<DownloadableFile> Files { get; set; }

        public DownloadableFile Sample { get; set; }
    }
}
