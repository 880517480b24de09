/*
 * Declares the callback type for post-processing a button's commands.
 */
using System.Runtime.CompilerServices;
using Snap.Core.Common;
using Snap.Core.ContentGeneration.Impl;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using Snap.Core.LanguageModel;
using Snap.Core.Services;
using Briteza.DataStructures;
using Snap.Core.DataModel.SearchEngine;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;
using SymbolTokenHighlight = Snap.Core.DataModel.Impl.MessageWindow.SymbolTokenHighlight;
using TextTokenHighlight = Snap.Core.DataModel.Impl.MessageWindow.TextTokenHighlight;
using SymbolCaret = Snap.Core.DataModel.Impl.MessageWindow.SymbolCaret;
using TextCaret = Snap.Core.DataModel.Impl.MessageWindow.TextCaret;

namespace Snap.Core.DataModel.Impl
{
    /// <summary>
    /// buttonId holds a Button object, not a number, and a method such as
    /// IPageSetSearchEngine.PostProcessButtonCommands(Button) matches this signature, so it can be
    /// assigned to it.
    /// </summary>
    public delegate void PostProcessButtonCommandsHandler(Button buttonId);
}
