using System;
using System.Collections.Generic;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Activities
{
    /// <summary>
    /// The properties of an activity as its project keeps them (ContentPropertyList), for the
    /// activity's settings pages to show and change. A null text leaves the kept value as it is
    /// when saved. ThumbnailUrl holds the thumbnail as a PNG data URL.
    /// </summary>
    [RubiconObjectProxyable]
    public class ActivityProperties
    {
        public string FileName { get; set; }
        public string Target { get; set; }
        public DateTime? CreatedAt { get; set; }
        public string CreatedBy { get; set; }
        public string CreatedWith { get; set; }
        public DateTime? ModifiedAt { get; set; }
        public string ModifiedWith { get; set; }
        public string Description { get; set; }
        public string DeveloperKey { get; set; }
        public string Tags { get; set; }
        public string ProjectFileType { get; set; }
        public string ProjectOpenAction { get; set; }
        public string ProjectOpenActionWhen { get; set; }
        public string ProjectOpenPage { get; set; }
        public string HelpText { get; set; }
        public string ProjectOwner { get; set; }
        public string ProjectSku { get; set; }
        public string Version { get; set; }
        public string FromVersion { get; set; }
        public string FromFile { get; set; }
        public bool NonAccessible { get; set; }
        public string ContentVersion { get; set; }
        public string ProductId { get; set; }
        public string ProductUrl { get; set; }
        public bool HasCompletion { get; set; }
        public bool HasScore { get; set; }
        public bool HasPerfEvents { get; set; }
        public bool EmbedSymbols { get; set; }
        public bool SmallPageThumbnails { get; set; }
        public string ThumbnailUrl { get; set; }
        public bool HasThumbnail { get; set; }
        public ActivityContentType ContentType { get; set; }
        public List<ActivityCategory> Categories { get; set; }
    }
}
