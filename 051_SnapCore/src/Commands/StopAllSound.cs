/*
 * Stops all sound by calling HaltAll on the Sas member of an ISnapSas resolved from the container
 * on first use. The command takes no parameters, so any two instances compare equal and nothing is
 * deep-copied. For auto-populated buttons it supplies a localized label and a library symbol
 * image.
 */
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Tts;
using System;
using Briteza.LanguageModel.Core;
using Snap.Core.EntityModel;

namespace Snap.Core.Commands
{
    [Command(nameof(Strings.StopAllSoundCmdNameKey), nameof(Strings.StopAllSoundCmdDescKey), CommandCategoryType.Speaking)]
    public class StopAllSound : CommandHandler<Button>, IButtonAutoPopulator
    {
        /// <summary>
        /// Passed to pageSet.GetImage as the library symbol id, with page-set image id 0, to build
        /// the auto-populated button image.
        /// </summary>
        private static readonly int QuietSymbolId = 231;

        /// <summary>
        /// The lazy wrapper delays container resolution until the first Execute, so building the
        /// command never touches the container; each instance resolves at most once.
        /// </summary>
        private readonly Lazy<ISnapSas> _sasHelper = new Lazy<ISnapSas>(() => CoreIoc.Provider.Resolve<ISnapSas>());

        /// <inheritdoc/>
        public override bool ExtendsVisitMode { get { return false; } }

        /// <inheritdoc/>
        public override bool ParticipatesInVisitMode { get { return true; } }

        /// <inheritdoc/>
        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize("StopAllSoundCmdNameKey", languageModel.CultureInfo);
        }

        /// <inheritdoc/>
        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            return pageSet.GetImage(0, QuietSymbolId);            
        }

        /// <inheritdoc/>
        public override bool Equals(CommandHandler other)
        {
            // The command carries no parameters, so type alone decides equality and
            // DeepCopyParameters has nothing to copy.
            return other is StopAllSound;
        }

        /// <inheritdoc/>
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }

        /// <inheritdoc/>
        public override void Execute(Button button)
        {
            _sasHelper.Value.Sas.HaltAll();
        }
    }
}
