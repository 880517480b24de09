using System.Globalization;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.LanguageModel;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Briteza.AccessIt;
using Briteza.LanguageModel.Core;
using Microsoft.Extensions.Logging;

namespace Snap.Core.Commands.MessageWindow
{
    [CommandAttribute(nameof(Strings.BoldCmdNameKey), nameof(Strings.BoldCmdDescKey), CommandCategoryType.MessageWindow, false, CommandScope.System)]
    public class Bold : KeyboardCommand
    {
        public override void DeepCopyParameters(CommandHandler dstCommandHandler) { }

        /// <summary>
        /// Looked up in the page set by a fixed image id.
        /// </summary>
        public override IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel) => pageSet.GetImage(0, 43351);

        public override string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel) => Localizer.Instance.Localize(nameof(Strings.BoldCmdNameKey), languageModel.CultureInfo);

        /// <summary>
        /// With no parameters, two handlers are equal exactly when both are Bold.
        /// </summary>
        public override bool Equals(CommandHandler other) => other is Bold;

        protected override void Execute(IKeyboardService keyboardService)
        {
            // Only KeyDown is called, with the Control modifier attached to the injected key.
            keyboardService.KeyDown(new InjectedKey { Key = KeyCode.B, Modifiers = KeyModifier.Control });
        }
    }

    [CommandAttribute(nameof(Strings.ItalicCmdNameKey), nameof(Strings.ItalicCmdDescKey), CommandCategoryType.MessageWindow, false, CommandScope.System)]
    public class Italic : KeyboardCommand
    {
        public override void DeepCopyParameters(CommandHandler dstCommandHandler) { }

        /// <summary>
        /// Looked up in the page set by a fixed image id.
        /// </summary>
        public override IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel) => pageSet.GetImage(0, 43352);

        public override string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel) => Localizer.Instance.Localize(nameof(Strings.ItalicCmdNameKey), languageModel.CultureInfo);

        public override bool Equals(CommandHandler other) => other is Italic;

        protected override void Execute(IKeyboardService keyboardService)
        {
            keyboardService.KeyDown(new InjectedKey { Key = KeyCode.I, Modifiers = KeyModifier.Control });
        }
    }

    [CommandAttribute(nameof(Strings.UndoMessageWindowCmdNameKey), nameof(Strings.UndoMessageWindowCmdDescKey), CommandCategoryType.MessageWindow, false, CommandScope.System)]
    public class UndoMessageWindow : KeyboardCommand
    {
        public override void DeepCopyParameters(CommandHandler dstCommandHandler) { }

        public override bool Equals(CommandHandler other) => other is UndoMessageWindow;

        protected override void Execute(IKeyboardService keyboardService)
        {
            // Ctrl+Z is sent with a single KeyDown call.
            keyboardService.KeyDown(new InjectedKey { Key = KeyCode.Z, Modifiers = KeyModifier.Control });
        }
    }

    [CommandAttribute(nameof(Strings.RedoMessageWindowCmdNameKey), nameof(Strings.RedoMessageWindowCmdDescKey), CommandCategoryType.MessageWindow, false, CommandScope.System)]
    public class RedoMessageWindow : KeyboardCommand
    {
        public override void DeepCopyParameters(CommandHandler dstCommandHandler) { }

        public override bool Equals(CommandHandler other) => other is RedoMessageWindow;

        protected override void Execute(IKeyboardService keyboardService)
        {
            // Ctrl+Y is sent with a single KeyDown call.
            keyboardService.KeyDown(new InjectedKey { Key = KeyCode.Y, Modifiers = KeyModifier.Control });
        }
    }
}
