/*
 * Enumerates content kinds with consecutive values from InvalidType = 0 to Empty = 18, so under
 * [Flags] they are plain numbers rather than single bits. The numbers differ from IntentType's:
 * IntentQuestion is 1 here, and IntentPersonal is 11.
 */
using System;
using System.Resources;
using System.Text.Json;
using System.Xml.Serialization;
using Snap.Core.Common;
using Briteza.DataStructures;

namespace Snap.Core.ContentGeneration.Impl
{
    [Flags]
    public enum SnapContentType
    {
        InvalidType = 0,
        IntentQuestion,
        IntentComment,
        IntentPositive,
        IntentNegative,
        IntentWord,
        BehaviorSupportFirstThen,
        BehaviorSupportMiniSchedule,
        BehaviorSupportScriptMonologue,
        BehaviorSupportScriptDialogue,
        BehaviorSupportSocialNarrative,
        IntentPersonal,
        Root,
        SubContexts,
        TalkTopics,
        WordLists,
        ParentNode,
        CurrentNode,
        Empty
    }
}
