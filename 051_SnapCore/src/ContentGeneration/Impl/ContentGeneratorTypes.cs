using Snap.Core.Common;
using Snap.Core.ContentGeneration;
using Snap.Core.EntityModel;
using Briteza.Shared;

namespace Snap.Core.ContentGeneration.Impl;

public enum BaseContentType
{
    Intent,
    Root,
    SubContexts,
    TalkTopics,
    WordLists,
    BehaviorSupportFirstThen,
    BehaviorSupportMiniSchedule,
    BehaviorSupportScriptMonologue,
    BehaviorSupportScriptDialogue,
    BehaviorSupportSocialNarrative,
    ParentNode,
    CurrentNode,
    Empty
}

/// <summary>
/// These are slot names with one member per slot: four events, six items, five mini-schedule
/// activities and six social-narrative lines.
/// </summary>
public enum BehaviorSupportItem
{
    First,
    Next,
    Then,
    Last,
    Title,
    Event_1,
    Event_2,
    Event_3,
    Event_4,
    Item_1,
    Item_2,
    Item_3,
    Item_4,
    Item_5,
    Item_6,
    ScriptItem,
    Activity1,
    Activity2,
    Activity3,
    Activity4,
    Activity5,
    SocalNarLine1,
    SocalNarLine2,
    SocalNarLine3,
    SocalNarLine4,
    SocalNarLine5,
    SocalNarLine6
}
