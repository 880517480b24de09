/*
 * Pairs two delegates for one tag category: GetTags reads the user's selected tags, and Update
 * adds a tag (true) or removes it (false).
 */
using System;
using System.Collections.Generic;
using Snap.Core;
using Snap.Core.LanguageModel;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Editor.Symbols
{
    public class TagSettingsUpdater
    {
        public Func<IUserService, List<Tag>> GetTags { get; set; }
        public Action<Tag, bool> Update { get; set; }
    }
}
